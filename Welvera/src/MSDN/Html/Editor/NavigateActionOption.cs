/*
 * Where a navigation opens: Default 0, NewWindow 1, SameWindow 2.
 */
namespace MSDN.Html.Editor
{
    public enum NavigateActionOption
    {
        Default = 0,
        NewWindow = 1,
        SameWindow = 2,

    }
}
