using System;

namespace Welvera.View.Custom
{
    public class ClickArgs : EventArgs
    {
        public object Path { get; set; }
        public bool favoriteSet { get; set; }
    }
}
