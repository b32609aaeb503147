/*
 * List kinds for the editor: Ordered is 0, Unordered is 1.
 */
namespace MSDN.Html.Editor
{
    // https://html.com/lists/#h-html-ordered-and-unordered-lists
    public enum HtmlListType
    {
        Ordered = 0,
        Unordered = 1,

    }
}
