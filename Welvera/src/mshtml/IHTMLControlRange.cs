/*
 * Wraps a control selection, a set of elements selected as whole objects. length gives the count,
 * item fetches one element by index, and remove drops one element from the range.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa748557.aspx
    [ComImport, DefaultMember("item"), Guid("3050F29C-98B5-11CF-BB82-00AA00BDCE0B"),
    TypeIdentifier]
    public interface IHTMLControlRange
    {
        // https://msdn.microsoft.com/en-us/library/aa751315.aspx
        [DispId(1004)]
        void remove([In] int index);

        // https://msdn.microsoft.com/en-us/library/aa751320.aspx
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElement item([In] int index);
        
        // https://msdn.microsoft.com/en-us/library/aa751322.aspx
        int length
        {
            // Indexes for item and remove run from 0 to length minus 1, and a length of 0 means
            // the range is empty.
            [DispId(1005)]
            get;
        }
    }
}
