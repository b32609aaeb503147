using System;
using System.Windows.Forms;

namespace Welvera.Utils
{
    public static class GUIUtils
    {
        /// <summary>
        /// Runs code on the control's UI thread, waiting for it, or at once when already there.
        /// Also callable as control.ControlInvoke(code).
        /// </summary>
        public static void ControlInvoke(this Control control, Action code)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(code);
            }
            else
            {
                code();
            }
        }
    }
}
