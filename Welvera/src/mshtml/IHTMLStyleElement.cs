/*
 * Gets the style sheet object behind a style element, so its rules can be read or replaced through
 * IHTMLStyleSheet.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752224.aspx
    [ComImport, TypeIdentifier, Guid("3050F375-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLStyleElement
    {
        // https://msdn.microsoft.com/en-us/library/ms535872.aspx
        IHTMLStyleSheet styleSheet
        {
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
