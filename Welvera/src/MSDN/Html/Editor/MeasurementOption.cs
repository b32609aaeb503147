/*
 * Unit for a size value: pixels as 0, percent as 1.
 */
namespace MSDN.Html.Editor
{
    public enum MeasurementOption
    {
        Pixel = 0,
        Percent = 1,

    }
}
