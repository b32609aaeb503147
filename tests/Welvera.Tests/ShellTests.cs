using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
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
        private readonly string folder = Path.Combine(Path.GetTempPath(), "welvera-shell-" + Guid.NewGuid().ToString("N"));
        private readonly string fileA;
        private readonly string fileB;
        private readonly List<string> fired = new List<string>();
        private ServiceHost host;

        public ShellTests()
        {
            Directory.CreateDirectory(folder);
            fileA = Path.Combine(folder, "offer.pdf");
            fileB = Path.Combine(folder, "photo.jpg");
            File.WriteAllText(fileA, "a");
            File.WriteAllText(fileB, "b");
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
            ShellServer.welveraFolder = folder;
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
            ContextMenu extension = new ContextMenu();
            extension.Initialize(paths);
            return extension.QueryContextMenu();
        }

        private static string[] Items(ContextMenuStrip menu)
        {
            return menu.Items.Cast<ToolStripItem>().Select(i => i.Text + (i.Enabled ? "" : " (disabled)")).ToArray();
        }

        [Fact]
        public void OneSelectedItemGetsVersionsAndEmailContentEnabledOnlyForAFile()
        {
            HostShellServer();

            Assert.Equal(new[] { "Just test of Welvera", "File Versions...", "View Email Content..." }, Items(MenuFor(fileA)));
            Assert.Equal(new[] { "Just test of Welvera", "File Versions... (disabled)", "View Email Content... (disabled)" }, Items(MenuFor(folder)));
        }

        [Fact]
        public void SeveralFilesGetForwardToWhichSendsTheList()
        {
            HostShellServer();

            Assert.Equal(new[] { "Just test of Welvera", "Forward to... (disabled)" }, Items(MenuFor(fileA, folder)));
            ContextMenuStrip menu = MenuFor(fileA, fileB);
            Assert.Equal(new[] { "Just test of Welvera", "Forward to..." }, Items(menu));

            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Forward to...").PerformClick();
            Assert.Equal(new[] { "forward_to " + JSONUtils.encode(new List<string> { fileA, fileB }) }, fired);
        }

        [Fact]
        public void WithoutTheProgramOnlyTheTestItem()
        {
            for (int attempt = 0; ; attempt++)
            {
                TcpListener probe = new TcpListener(IPAddress.Any, 8000);
                try
                {
                    probe.Start();
                    probe.Stop();
                    break;
                }
                catch (SocketException) when (attempt < 120)
                {
                    Thread.Sleep(1000);
                }
            }

            Assert.Equal(new[] { "Just test of Welvera" }, Items(MenuFor(fileA)));
        }

        [Theory]
        [InlineData("File Versions...", "file_versions")]
        [InlineData("View Email Content...", "email_content")]
        public void ClickingAnItemRaisesTheMatchingServerEventWithThePath(string item, string action)
        {
            HostShellServer();

            ContextMenuStrip menu = MenuFor(fileA);
            menu.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();

            Assert.Equal(new[] { action + " " + fileA }, fired);
        }

        [Fact]
        public void ShellClientProbesAndQueriesTheFolder()
        {
            HostShellServer();
            ShellClient client = new ShellClient();

            Assert.True(client.isConnected());
            Assert.True(client.isWelveraFolder(fileA));
            Assert.False(client.isWelveraFolder(Path.Combine(Path.GetTempPath(), "elsewhere.pdf")));
        }
    }
}
