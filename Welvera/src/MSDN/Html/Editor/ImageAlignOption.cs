/*
 * Nine image alignment keywords, AbsBottom through Top, listed alphabetically and numbered 0 to 8.
 */
namespace MSDN.Html.Editor
{
    public enum ImageAlignOption
    {
        AbsBottom = 0,
        AbsMiddle = 1,
        Baseline = 2,
        Bottom = 3,
        Left = 4,
        Middle = 5,
        Right = 6,
        TextTop = 7,
        Top = 8,

    }
}
