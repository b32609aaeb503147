using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// The test thread is the UI thread of the windows it opens: it runs their messages while it waits.
    /// </summary>
    internal static class TestWindows
    {
        public static void Pump(Func<bool> condition, string what, int seconds = 15)
        {
            for (int i = 0; i < seconds * 50 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition(), what);
        }
    }
}
