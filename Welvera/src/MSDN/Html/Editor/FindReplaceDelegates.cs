/*
 * Delegate signatures for find and replace: find first, find next and replace one return a bool,
 * replace all returns an int count, and reset takes nothing.
 */
namespace MSDN.Html.Editor
{
    internal delegate bool FindFirstDelegate(string findText, bool matchWhole, bool matchCase);

    internal delegate bool FindNextDelegate(string findText, bool matchWhole, bool matchCase);

    internal delegate int FindReplaceAllDelegate(string findText, string replaceText, bool matchWhole, bool matchCase);

    internal delegate bool FindReplaceOneDelegate(string findText, string replaceText, bool matchWhole, bool matchCase);

    internal delegate void FindReplaceResetDelegate();
}
