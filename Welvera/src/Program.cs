using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using CSharpAnalytics;
using log4net;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;
using Welvera.NotifyIcon;
using Welvera.ShellCommunication;
using Welvera.Utils;
using Welvera.Views;
using Welvera.WSClient;

namespace Welvera
{
    /// <summary>
    /// Starts the program: it opens the database, then with no stored user shows the sign-in window;
    /// otherwise it shows the tray icon, answers the shell extension and keeps the server connection.
    /// </summary>
    internal static class Program
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Preferences preferences { get; set; }
        public static WebSocketClient wsClient { get; private set; }
        public static WelveraAppIcon appIcon { get; private set; }
        public static volatile bool pleaseExit;

        /// <summary>
        /// Set before Exit to start the program again once this one has ended.
        /// </summary>
        public static bool Restart { private get; set; }

        private static ServiceHost shellHost;

        [STAThread]
        public static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An exception a window's handler leaves (e.g. a malformed address on Send) is shown
            // and the window goes on, as Windows does; Mono, which takes the session for a
            // non-interactive one, would print it and end the program.
            Application.ThreadException += (sender, e) =>
            {
                LOGGER.Error(e.Exception.Message, e.Exception);
                MessageBox.Show(e.Exception.Message, "Error");
            };

            // Settings, database and shell extension files live here, before a user has signed in
            // too: the providers the sign-in window lists are stored already.
            System.IO.Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            preferences = new Preferences();

            if (String.IsNullOrEmpty(preferences.username) || String.IsNullOrEmpty(preferences.password))
            {
                // The server's greeting makes the client fetch the providers the sign-in window lists.
                loadSystemAuth();
                Application.Run(new FmSignIn());
            }
            else if (args.Length >= 3 && args[0] == "openVirtualItem")
            {
                // A virtual file's shortcut: only its window, beside the program in the tray.
                Application.Run(VirtualItemForm(args));
            }
            else
            {
                appIcon = new WelveraAppIcon();
                appIcon.Display();
                HostShellServer();
                loadSystemAuth();
                HandleArguments(args);
                Application.Run();
            }

            if (Restart)
            {
                Process.Start(Preferences.PathToExecutable());
            }
        }

        /// <summary>
        /// "StartTour" comes from the sign-in window.
        /// </summary>
        private static void HandleArguments(string[] args)
        {
            if (args.Length > 0 && args[0] == "StartTour")
            {
                new FmTour(false).Show();
            }
        }

        /// <summary>
        /// "openVirtualItem id=… fileName=…" comes from the shortcuts that stand for virtual files.
        /// </summary>
        private static Form VirtualItemForm(string[] args)
        {
            long id = long.Parse(args[1].Substring("id=".Length));
            string fileName = HttpUtility.UrlDecode(args[2].Substring("fileName=".Length));
            return new FmOpenOrDownloadVirtualAttachment(id, fileName);
        }

        /// <summary>
        /// Connects to the server named in the preferences, replacing the connection there was.
        /// </summary>
        public static void loadSystemAuth()
        {
            if (wsClient != null)
            {
                wsClient.close();
            }
            ShellServer.welveraFolder = preferences.folderLocation;
            wsClient = new WebSocketClient(preferences.wsUrl);
            wsClient.connect();
        }

        /// <summary>
        /// Answers the shell extension on net.tcp://localhost:8000; its requests open the windows
        /// for the file they name.
        /// </summary>
        private static void HostShellServer()
        {
            ShellServer.welveraFolder = preferences.folderLocation;
            ShellServer.FileVersionsCallback += (sender, e) => ShowForFile(e.message, att => new FmVersions(att));
            ShellServer.EmailContentCallback += (sender, e) => ShowForFile(e.message, att => new FmReplyNote(att));
            ShellServer.ReplyCallback += (sender, e) => ShowForFile(e.message, att => new FmReplyNote(att, FmReplyNote.FormType.REPLY));
            ShellServer.ForwardCallback += (sender, e) => ShowForFile(e.message, att => new FmReplyNote(att, FmReplyNote.FormType.FORWARD));
            ShellServer.ForwardToCallback += (sender, e) => ShowForwardTo(e.message);
            try
            {
                shellHost = new ServiceHost(typeof(ShellServer));
                shellHost.AddServiceEndpoint(typeof(IShellMessage), new NetTcpBinding(), "net.tcp://localhost:8000");
                shellHost.Open();
                // Mono's ServiceHost.Open leaves its transaction as this thread's ambient one: SQLite would join it, never committed.
                System.Transactions.Transaction.Current = null;
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
        }

        private static void ShowForFile(string path, Func<Attachment, Form> createForm)
        {
            Attachment att = DataCache.files.getByPath(path);
            if (att == null)
            {
                LOGGER.Error("No synced attachment at " + path);
                return;
            }
            ShowDialogOnItsOwnThread(() => createForm(att));
        }

        /// <summary>
        /// The message is a JSON list of paths; the files found among the synced attachments are
        /// forwarded together.
        /// </summary>
        private static void ShowForwardTo(string message)
        {
            List<Attachment> attachments = new List<Attachment>();
            foreach (string path in JSONUtils.decode<List<string>>(message))
            {
                Attachment att = DataCache.files.getByPath(path);
                if (att != null)
                {
                    attachments.Add(att);
                }
            }
            if (attachments.Count > 0)
            {
                ShowDialogOnItsOwnThread(() => new FmReplyNote(attachments));
            }
        }

        /// <summary>
        /// Each window runs on its own STA thread with a message loop, owned by a minimized form
        /// hidden from the taskbar, as the tray menu opens its windows.
        /// </summary>
        private static void ShowDialogOnItsOwnThread(Func<Form> createForm)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Form pseudoForm = new Form() { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, StartPosition = FormStartPosition.CenterScreen, Icon = Properties.Resources.Logo };
                    pseudoForm.Show();
                    pseudoForm.TopMost = true;
                    pseudoForm.TopMost = false;
                    using (Form form = createForm())
                    {
                        form.ShowDialog(pseudoForm);
                    }
                    pseudoForm.Dispose();
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void CriticalExceptionCaught(string message, Exception ex)
        {
            LOGGER.Fatal(message, ex);
            AutoMeasurement.Client.TrackException(message, true);
        }

        /// <summary>
        /// Asks every worker to stop, then closes the mailbox pools, the server connection, the
        /// shell server and the tray icon.
        /// </summary>
        public static void ClearResources()
        {
            pleaseExit = true;
            foreach (KeyValuePair<string, EmailAddress> email in DataCache.emails.getAll())
            {
                try
                {
                    Pools.close(email.Value.id.ToString());
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                }
            }
            if (wsClient != null)
            {
                wsClient.close();
            }
            if (shellHost != null)
            {
                // Closed, not aborted: Mono's Abort closes its listener loop's stop signal without
                // waiting for the loop, whose last Set of that signal then ended the program.
                try
                {
                    shellHost.Close(TimeSpan.FromSeconds(1));
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                    shellHost.Abort();
                }
                shellHost = null;
            }
            if (appIcon != null)
            {
                appIcon.Dispose();
            }
        }

        /// <summary>
        /// Frees what the program holds, its workers stopped, and ends the message loop.
        /// </summary>
        public static void Exit()
        {
            ClearResources();
            Application.Exit();
        }
    }
}
