/*
 * Supports editing the DOM tree through a node. insertBefore, replaceNode and appendChild each
 * take another node and return a node, and firstChild reads the node's first child. These calls
 * change the live document, so any later read of firstChild reflects inserts and appends made
 * before it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752584.aspx
    [ComImport, TypeIdentifier, Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLDOMNode
    {
        // https://msdn.microsoft.com/en-us/library/hh802325.aspx
        // https://msdn.microsoft.com/en-us/library/3e48yw5a.aspx
        // https://msdn.microsoft.com/en-us/library/a8ce71b3.aspx
        [DispId(-2147417061)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLDOMNode insertBefore([In, MarshalAs(UnmanagedType.Interface)] IHTMLDOMNode newChild, [In, Optional, MarshalAs(UnmanagedType.Struct)] object refChild);

        // https://msdn.microsoft.com/en-us/library/ms533294.aspx
        [DispId(-2147417045)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLDOMNode replaceNode([In, MarshalAs(UnmanagedType.Interface)] IHTMLDOMNode replacement);

        // https://msdn.microsoft.com/en-us/library/hh826061.aspx
        [DispId(-2147417039)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLDOMNode appendChild([In, MarshalAs(UnmanagedType.Interface)] IHTMLDOMNode newChild);

        // https://msdn.microsoft.com/en-us/library/ff469473.aspx
        IHTMLDOMNode firstChild {
            // Read this again after each insert or append, because it reflects the current first
            // child; a node with no children gives null.
            [DispId(-2147417036)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

    }
}
