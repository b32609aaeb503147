/*
 * Reads or changes a style sheet's source address and its full rule text.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752348.aspx
    [ComImport, TypeIdentifier, Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLStyleSheet
    {
        // https://msdn.microsoft.com/query/ms534874.aspx
        string href
        {
            [DispId(1006)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1006)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms535276.aspx
        string cssText
        {
            [DispId(1014)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // Assigning cssText replaces every rule in the sheet at once, so to keep existing
            // rules, append to the current text.
            [DispId(1014)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }
}
