/*
 * Reads the user's current selection: type reports what kind of thing is selected, createRange
 * returns a range object for it, and empty clears it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752216.aspx
    [ComImport, Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLSelectionObject
    {
        // https://msdn.microsoft.com/en-us/library/aa747128.aspx
        [DispId(1001)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object createRange();

        // https://msdn.microsoft.com/en-us/library/ms533157.aspx
        [DispId(1002)]
        void empty();

        // https://msdn.microsoft.com/en-us/library/ms533767.aspx
        string type
        {
            // type is a string such as None, Text or Control, and a Control selection yields a
            // control range from createRange.
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

    }
}
