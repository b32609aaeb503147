/*
 * Declares a dispatch-only view of an HTML document so managed code can reach its body, selection,
 * root element and window. It can also read or set the background and foreground colors, probe and
 * run editing commands by name, and create elements and style sheets. Every member carries a
 * dispatch ID and is called through IDispatch, so those IDs, not the member order, decide which
 * document member runs. Returned objects are typed with the other interfaces in this namespace,
 * which carry the element, selection and style work further.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 109, 114

    // https://msdn.microsoft.com/en-us/library/aa752434.aspx
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface DispHTMLDocument
    {
        // https://msdn.microsoft.com/en-us/library/aa768269.aspx
        IHTMLElement body
        {
            // Returns the body element, which sits below the root element that documentElement
            // returns.
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
        }

        // https://msdn.microsoft.com/query/ms535862.aspx
        IHTMLSelectionObject selection
        {
            // The selection object reports and clears what the user has selected;
            // IHTMLSelectionObject shows how its type affects what createRange returns.
            [DispId(1017)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
        }

        // https://msdn.microsoft.com/en-us/library/ms534237.aspx
        object bgColor
        {
            // The color travels as a VARIANT boxed in object, so a caller may pass a color name or
            // a number and must check the type it reads back.
            [DispId(-501)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
            // Getter and setter share one dispatch ID, which is how IDispatch pairs them into a
            // single property.
            [DispId(-501)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/aa768385.aspx
        // https://www.w3schools.com/html/html_colors.asp
        object fgColor
        {
            // Text color of the document, marshaled the same way as bgColor.
            [DispId(-2147413110)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
            [DispId(-2147413110)]
            [param: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms536676.aspx
        [DispId(1059)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        bool queryCommandSupported([In, MarshalAs(UnmanagedType.BStr)] string cmdID);

        // https://msdn.microsoft.com/en-us/library/ms533049.aspx
        [DispId(1065)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In, Optional, DefaultParameterValue(false)] bool showUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] object value);

        // https://msdn.microsoft.com/en-us/library/ms536389.aspx
        [DispId(1067)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IHTMLElement createElement([In, MarshalAs(UnmanagedType.BStr)] string eTag);

        // https://msdn.microsoft.com/en-us/library/ms535874.aspx
        IHTMLWindow2 parentWindow
        {
            // Returns the window that contains this document.
            [DispId(1034)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
        }

        // https://msdn.microsoft.com/en-us/library/ms535987.aspx
        [DispId(1071)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IHTMLStyleSheet createStyleSheet([In, MarshalAs(UnmanagedType.BStr)] string bstrHref = "", [In] int lIndex = -1);

        // https://msdn.microsoft.com/en-us/library/ms535867.aspx
        IHTMLElement documentElement
        {
            // Returns the root element, the topmost element in the document tree.
            [DispId(1075)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.PreserveSig)]
            get;
        }

    }
}
