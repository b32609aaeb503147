/*
 * Configures a script element: src names an external script, text holds inline code, and defer
 * asks for execution to be delayed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752040.aspx
    [ComImport, Guid("3050F28B-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLScriptElement
    {
        // https://msdn.microsoft.com/en-us/library/ms534869.aspx
        string src
        {
            // Each property's getter and setter share one dispatch ID; if they differed, reads and
            // writes would reach different members.
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1001)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms535897.aspx
        string text
        {
            [DispId(1006)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1006)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms534600.aspx
        bool defer
        {
            [DispId(1007)]
            get;
            [DispId(1007)]
            [param: In]
            set;
        }

    }
}
