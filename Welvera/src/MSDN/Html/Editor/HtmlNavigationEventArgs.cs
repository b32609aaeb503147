using System;

namespace MSDN.Html.Editor
{
    /// <summary>
    /// Arguments of HtmlNavigationEventHandler.
    /// </summary>
    public class HtmlNavigationEventArgs : EventArgs
    {
    }
}
