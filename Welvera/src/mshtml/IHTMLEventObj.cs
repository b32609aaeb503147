/*
 * Reads and adjusts the event being handled: whether Ctrl was held, which key it carries, and its
 * return value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752156.aspx
    [ComImport, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLEventObj
    {
        // https://msdn.microsoft.com/en-us/library/ms533540.aspx
        bool ctrlKey
        {
            [DispId(1003)]
            get;
        }        

        // https://msdn.microsoft.com/en-us/library/ms533553.aspx
        object returnValue
        {
            // Setting returnValue to false is how a handler cancels the default action for the
            // event.
            [DispId(1007)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(1007)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/ms533557.aspx
        int keyCode
        {
            [DispId(1011)]
            get;
            // Because keyCode is writable, assigning it can replace the key the event carries.
            [DispId(1011)]
            [param: In]
            set;
        }

    }
}
