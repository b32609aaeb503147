/*
 * Vertical alignment choices: Default 0, Top 1 and Bottom 2.
 */
namespace MSDN.Html.Editor
{
    public enum VerticalAlignOption
    {
        Default = 0,
        Top = 1,
        Bottom = 2,

    }
}
