/*
 * Lets managed code count and walk a set of elements, either with foreach through GetEnumerator or
 * through item with a name or an index. The enumerator passes through a custom marshaler that
 * turns the COM enumerator into a .NET IEnumerator, and that is what makes foreach over this
 * interface work. item returns a plain IDispatch object, so callers cast it to the element
 * interface they need.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
#pragma warning disable 108, 114

    // https://msdn.microsoft.com/en-us/library/aa752112.aspx
    [ComImport, Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    [DefaultMember("item")]
    public interface IHTMLElementCollection : IEnumerable
    {
        // https://msdn.microsoft.com/en-us/library/aa752114.aspx
        int length
        {
            // Dispatch ID 1500 is shared by the getter and the setter, so both map to one length
            // property.
            [DispId(1500)]
            get;
            [DispId(1500)]
            [param: In]
            set;
        }

        // https://msdn.microsoft.com/en-us/library/c2wbxsc9.aspx
        // https://msdn.microsoft.com/en-us/library/58etb482.aspx
        // https://msdn.microsoft.com/en-us/library/system.runtime.interopservices.marshalas.aspx
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        // https://msdn.microsoft.com/en-us/library/aa752128.aspx
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object index);

    }
}
