/*
 * Three scroll bar display settings, Yes, No and Auto, numbered 0 to 2.
 */
namespace MSDN.Html.Editor
{
    public enum DisplayScrollBarOption
    {
        Yes = 0,
        No = 1,
        Auto = 2,

    }
}
