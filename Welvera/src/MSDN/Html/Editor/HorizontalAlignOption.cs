/*
 * Horizontal alignment choices, with Default as 0 ahead of Left, Center and Right.
 */
namespace MSDN.Html.Editor
{
    public enum HorizontalAlignOption
    {
        Default = 0,
        Left = 1,
        Center = 2,
        Right = 3,

    }
}
