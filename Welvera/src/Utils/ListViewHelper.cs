using System.Reflection;
using System.Windows.Forms;

namespace Welvera.Utils
{
    public static class ListViewHelper
    {
        /// <summary>
        /// Turns on the protected DoubleBuffered property, so the list does not flicker on redraw.
        /// </summary>
        public static void EnableDoubleBuffer(ListView lv)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lv, true, null);
        }
    }
}
