using System;

namespace MSDN.Html.Editor
{
    /// <summary>
    /// Arguments of HtmlExceptionEventHandler.
    /// </summary>
    public class HtmlExceptionEventArgs : EventArgs
    {
    }
}
