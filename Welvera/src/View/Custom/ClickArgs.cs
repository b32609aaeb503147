using System;
using System.Collections.Generic;

namespace Welvera.View.Custom
{
    /// <summary>
    /// What a row action of CListView acts on: Path is the List&lt;object&gt; of the rows'
    /// attachments; favoriteSet is the favourite state asked for (favourite actions only).
    /// </summary>
    public class ClickArgs : EventArgs
    {
        public object Path { get; private set; }
        public bool favoriteSet { get; private set; }

        public ClickArgs(List<object> paths) : this(paths, false)
        {
        }

        public ClickArgs(List<object> paths, bool favoriteSet)
        {
            Path = paths;
            this.favoriteSet = favoriteSet;
        }
    }
}
