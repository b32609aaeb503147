/*
 * Signature for handlers that receive a sender and HtmlNavigationEventArgs navigation data.
 */
namespace MSDN.Html.Editor
{
    public delegate void HtmlNavigationEventHandler(object sender, HtmlNavigationEventArgs e);
}
