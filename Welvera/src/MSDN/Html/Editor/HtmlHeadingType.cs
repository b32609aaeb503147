/*
 * Heading levels H1 to H5, where each value equals its level number.
 */
namespace MSDN.Html.Editor
{
    public enum HtmlHeadingType
    {
        H1 = 1,
        H2,
        H3,
        H4,
        H5,

    }
}
