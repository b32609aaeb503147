/*
 * Window message ids for list views: First is 0x1000, so SetExtendedStyle is 0x1036 and
 * GetExtendedStyle is 0x1037.
 */
using System;
using System.Windows.Forms;

using WPARAM = System.IntPtr;
using LPARAM = System.IntPtr;
using LRESULT = System.IntPtr;

namespace Welvera
{
    public enum ListViewMessages
    {
        First = 0x1000,
        SetExtendedStyle = First + 54,
        GetExtendedStyle = First + 55
    }
}
