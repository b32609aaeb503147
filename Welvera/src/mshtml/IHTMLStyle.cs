/*
 * Reads and writes an element's inline font settings. Family, style, weight and size are CSS
 * values, and underline is a flag. Each getter and setter shares one dispatch ID, so a value
 * written through a property is the same value read back from it. Changes go into the element's
 * inline style in the live document.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752234.aspx
    [ComImport, TypeIdentifier, Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLStyle
    {
        // https://msdn.microsoft.com/query/Ms531075.aspx
        string fontFamily
        {
            // fontFamily takes a comma-separated CSS list of family names, which are tried in
            // order.
            [DispId(-2147413094)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147413094)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        // https://msdn.microsoft.com/query/Ms537946.aspx
        string fontStyle
        {
            [DispId(-2147413088)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147413088)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms530747.aspx
        string fontWeight
        {
            // fontWeight is a string, so numeric weights such as 700 are passed as text.
            [DispId(-2147413085)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147413085)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms534988.aspx
        object fontSize
        {
            // fontSize is boxed as a VARIANT, so it accepts a value such as a CSS length string
            // like 12pt.
            [DispId(-2147413093)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(-2147413093)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms534210.aspx
        bool textDecorationUnderline
        {
            // A bool view of whether text-decoration includes underline.
            [DispId(-2147413091)]
            get;
            [DispId(-2147413091)]
            [param: In]
            set;
        }
    }
}
