using System;
using System.Windows.Forms;

namespace Welvera.Utils
{
    public static class GUIUtils
    {
        /// <summary>
        /// Runs code on the control's UI thread, waiting for it, or at once when already there.
        /// Also callable as control.ControlInvoke(code). A control without a handle yet belongs to
        /// the thread of its nearest parent that has one, as .NET's InvokeRequired has it (Mono's
        /// looks at the control alone, so a hidden control shown from a worker got its window on
        /// that worker, and a later invoke on it waited for the ended worker for ever).
        /// </summary>
        public static void ControlInvoke(this Control control, Action code)
        {
            while (!control.IsHandleCreated && control.Parent != null)
            {
                control = control.Parent;
            }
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
