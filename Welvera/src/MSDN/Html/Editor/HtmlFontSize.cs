/*
 * Font sizes xxSmall to xxLarge numbered 1 to 7, with Default as 0.
 */
namespace MSDN.Html.Editor
{
    public enum HtmlFontSize
    {
        Default = 0,
        xxSmall = 1,
        xSmall = 2,
        Small = 3,
        Medium = 4,
        Large = 5,
        xLarge = 6,
        xxLarge = 7,

    }
}
