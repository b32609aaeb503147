using System;

namespace Welvera.Utils
{
    public static class VisibleMemoryReducer
    {
        /// <summary>
        /// Frees what the closed windows left behind, so the process shrinks back.
        /// </summary>
        public static void ReduceMemoryUsage()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
