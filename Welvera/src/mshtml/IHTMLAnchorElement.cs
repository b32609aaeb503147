/*
 * Exposes an anchor element's link target as a read-write href string. DefaultMember names href as
 * the default member, matching its dispatch ID 0.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752013.aspx
    [ComImport, TypeIdentifier, Guid("3050F1DA-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("href")]
    public interface IHTMLAnchorElement
    {
        // https://msdn.microsoft.com/query/Ms534664.aspx
        string href
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter marshals the managed string as a BStr into the element.
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }
}
