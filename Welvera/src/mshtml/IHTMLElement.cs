/*
 * Exposes an element's parent, its plain text and its full markup including its own tag. Setting
 * innerText or outerHTML changes the live document. Setting outerHTML replaces the element itself,
 * so the old reference no longer sits in the tree.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/ms536417.aspx
    [ComImport, TypeIdentifier, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
        // https://msdn.microsoft.com/en-us/library/ms535883.aspx
        IHTMLElement parentElement
        {
            // Reading this repeatedly walks up the tree, and it yields null above the topmost
            // element.
            [DispId(-2147418104)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        // https://msdn.microsoft.com/en-us/library/ms535232.aspx
        // https://msdn.microsoft.com/en-us/library/ms536414.aspx
        string innerText
        {
            [DispId(-2147417085)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // Assigned text goes in as literal characters, so markup in the string is not parsed
            // into elements.
            [DispId(-2147417085)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms536420.aspx
        // https://msdn.microsoft.com/en-us/library/ms535075.aspx
        string outerHTML
        {
            [DispId(-2147417084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147417084)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }
}
