/*
 * Tests the context menu extension and ShellClient against a ShellServer opened in this process on
 * port 8000. Each test instance makes its own temp folder with two files and subscribes to the
 * server's three static callback events, which record "action message" strings into fired. Dispose
 * unsubscribes, aborts any host and deletes the folder. Tests that need the server host it first;
 * tests of the program being absent first wait until no one holds the port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Welvera.ShellCommunication;
using Welvera.Utils;
using Xunit;
using ContextMenu = Welvera.ContextMenuExtension.ContextMenu;

namespace Welvera.Tests
{
    /// <summary>
    /// The context menu extension and ShellClient against a ShellServer hosted here on
    /// net.tcp://localhost:8000, as Program hosts it.
    /// </summary>
    public class ShellTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique per test instance, so instances never share files;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "welvera-shell-" + Guid.NewGuid().ToString("N"));
        private readonly string fileA;
        private readonly string fileB;
        /// <summary>
        /// Each server callback adds one "action message" entry; assertions compare the whole list,
        /// so one click must raise exactly one event.
        /// </summary>
        private readonly List<string> fired = new List<string>();
        private ServiceHost host;

        public ShellTests()
        {
            Directory.CreateDirectory(folder);
            fileA = Path.Combine(folder, "offer.pdf");
            fileB = Path.Combine(folder, "photo.jpg");
            File.WriteAllText(fileA, "a");
            File.WriteAllText(fileB, "b");
            // These events are static on ShellServer, so each handler must be removed in Dispose,
            // or later tests' clicks would also reach this instance's list.
            ShellServer.FileVersionsCallback += OnFileVersions;
            ShellServer.EmailContentCallback += OnEmailContent;
            ShellServer.ForwardToCallback += OnForwardTo;
        }

        public void Dispose()
        {
            ShellServer.FileVersionsCallback -= OnFileVersions;
            ShellServer.EmailContentCallback -= OnEmailContent;
            ShellServer.ForwardToCallback -= OnForwardTo;
            if (host != null)
            {
                // Abort tears the host down at once instead of waiting for a graceful close.
                host.Abort();
            }
            Directory.Delete(folder, true);
        }

        private void OnFileVersions(object sender, CallbackEventArgs e) { fired.Add("file_versions " + e.message); }
        private void OnEmailContent(object sender, CallbackEventArgs e) { fired.Add("email_content " + e.message); }
        private void OnForwardTo(object sender, CallbackEventArgs e) { fired.Add("forward_to " + e.message); }

        /// <summary>
        /// Someone else's program or test may hold the port for a while: wait for it.
        /// </summary>
        private void HostShellServer()
        {
            // A static field, set before opening, so isWelveraFolder answers against this test's
            // folder.
            ShellServer.welveraFolder = folder;
            // Only SocketException is retried, once a second: attempts 0 to 119 are caught, and at
            // attempt 120 the filter is false and the exception fails the test, so the wait is
            // about two minutes.
            for (int attempt = 0; ; attempt++)
            {
                host = new ServiceHost(typeof(ShellServer));
                host.AddServiceEndpoint(typeof(IShellMessage), new NetTcpBinding(), "net.tcp://localhost:8000");
                try
                {
                    host.Open();
                    return;
                }
                catch (SocketException) when (attempt < 120)
                {
                    // The failed host is aborted and a new one is built on the next pass, since a
                    // host that faulted while opening is not opened again.
                    host.Abort();
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Explorer's part: the selection handed in, the menu asked for.
        /// </summary>
        private static ContextMenuStrip MenuFor(params string[] paths)
        {
            // Initialize with the selection first, then QueryContextMenu, the order the shell
            // calls them in.
            ContextMenu extension = new ContextMenu();
            extension.Initialize(paths);
            return extension.QueryContextMenu();
        }

        private static string[] Items(ContextMenuStrip menu)
        {
            // Appending " (disabled)" lets one array comparison check both text and enabled state,
            // e.g. "File Versions... (disabled)".
            return menu.Items.Cast<ToolStripItem>().Select(i => i.Text + (i.Enabled ? "" : " (disabled)")).ToArray();
        }

        [Fact]
        public void OneSelectedItemGetsVersionsAndEmailContentEnabledOnlyForAFile()
        {
            HostShellServer();

            Assert.Equal(new[] { "Just test of Welvera", "File Versions...", "View Email Content..." }, Items(MenuFor(fileA)));
            // With the folder itself selected, the items still appear but are disabled.
            Assert.Equal(new[] { "Just test of Welvera", "File Versions... (disabled)", "View Email Content... (disabled)" }, Items(MenuFor(folder)));
        }

        [Fact]
        public void SeveralFilesGetForwardToWhichSendsTheList()
        {
            HostShellServer();

            // A file mixed with a folder disables Forward to; only a selection of files enables
            // it.
            Assert.Equal(new[] { "Just test of Welvera", "Forward to... (disabled)" }, Items(MenuFor(fileA, folder)));
            ContextMenuStrip menu = MenuFor(fileA, fileB);
            Assert.Equal(new[] { "Just test of Welvera", "Forward to..." }, Items(menu));

            // Single throws if no item, or more than one, has this text.
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Forward to...").PerformClick();
            // The paths reach the server as one JSON-encoded list, in selection order.
            Assert.Equal(new[] { "forward_to " + JSONUtils.encode(new List<string> { fileA, fileB }) }, fired);
        }

        /// <summary>Until no host holds the port.</summary>
        private static void WaitForFreePort()
        {
            for (int attempt = 0; ; attempt++)
            {
                // Binding port 8000 on any address succeeds only once nothing listens there; Stop
                // releases it again at once. The retry limit matches HostShellServer.
                TcpListener probe = new TcpListener(IPAddress.Any, 8000);
                try
                {
                    probe.Start();
                    probe.Stop();
                    return;
                }
                catch (SocketException) when (attempt < 120)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        [Fact]
        public void WithoutTheProgramOnlyTheTestItem()
        {
            WaitForFreePort();

            // With no server on the port, only the test item is shown.
            Assert.Equal(new[] { "Just test of Welvera" }, Items(MenuFor(fileA)));
        }

        /// <summary>
        /// A user without the rights to create the event source: here a log store that can't be
        /// made (Mono's local event log over a file).
        /// </summary>
        [Fact]
        public void WithoutTheProgramNorAnEventSourceOnlyTheTestItem()
        {
            WaitForFreePort();
            // A local event log over an ordinary file is a store that can't be made; the variable
            // is process-wide, so finally clears it for other tests.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + fileA);
            try
            {
                Assert.Equal(new[] { "Just test of Welvera" }, Items(MenuFor(fileA)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        /// <summary>
        /// On a fresh thread: a host opened here (HostShellServer above) left Mono's ambient
        /// transaction on the test's thread.
        /// </summary>
        private static void OnAThreadOfItsOwn(Action action)
        {
            Exception failed = null;
            // Exceptions are caught on the worker and asserted after Join, so the test fails
            // rather than the thread dying unobserved.
            Thread thread = new Thread(() => { try { action(); } catch (Exception e) { failed = e; } });
            thread.Start();
            thread.Join();
            Assert.Null(failed);
        }

        /// <summary>
        /// The program hosts the shell server on its main thread, where the windows a tray click
        /// opens run: a favourite set there afterwards is committed to SQLite.
        /// </summary>
        [Fact]
        public void TheProgramsShellHostLeavesWritesOnItsThreadCommitted()
        {
            // The primary address with id 1 is the one the attachment's emailId refers to.
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            Program.preferences = new Preferences { folderLocation = folder };
            DataCache.emails.add(new EmailAddress { id = 1, email = "me@example.org", primary = true });
            Attachment att = new Attachment { id = 9101, emailId = 1, name = "kept.pdf", extension = "pdf", path = "" };
            WaitForFreePort();
            OnAThreadOfItsOwn(() =>
            {
                // Tables and the row are made on the same thread that then hosts the program's
                // server.
                SQLiteCreateTables.getInstance();
                SQLiteUtils.insertAttachment(att);
                // Reflection reaches Program's private static HostShellServer and shellHost, so
                // renaming either fails only at run time.
                typeof(Program).GetMethod("HostShellServer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                ServiceHost programs = (ServiceHost)typeof(Program).GetField("shellHost", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                try
                {
                    Assert.Equal(CommunicationState.Opened, programs.State);
                    // The write happens after the host is open on this thread; the check on a
                    // second thread passes only if it was committed to SQLite.
                    att.favorite = true;
                    DataCache.files.update(att);
                }
                finally
                {
                    // Aborting in finally lets go of the host even when the assertion fails.
                    programs.Abort();
                }
            });

            // A separate thread reads the row back from the database to see the favourite flag.
            OnAThreadOfItsOwn(() => Assert.True(SQLiteUtils.getAllAttachments().Single(a => a.id == 9101).favorite));
        }

        [Theory]
        [InlineData("File Versions...", "file_versions")]
        [InlineData("View Email Content...", "email_content")]
        public void ClickingAnItemRaisesTheMatchingServerEventWithThePath(string item, string action)
        {
            HostShellServer();

            ContextMenuStrip menu = MenuFor(fileA);
            // For example, "File Versions..." must record "file_versions " followed by fileA: a
            // single path is sent as is, not as a JSON list.
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();

            Assert.Equal(new[] { action + " " + fileA }, fired);
        }

        [Fact]
        public void ShellClientProbesAndQueriesTheFolder()
        {
            HostShellServer();
            ShellClient client = new ShellClient();

            Assert.True(client.isConnected());
            // A file inside the folder set in HostShellServer counts; one directly in the temp
            // folder does not.
            Assert.True(client.isWelveraFolder(fileA));
            Assert.False(client.isWelveraFolder(Path.Combine(Path.GetTempPath(), "elsewhere.pdf")));
        }
    }
}
