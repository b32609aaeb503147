/*
 * Drives the Preferences, AddAccount and EditAccount windows against a server run in the test
 * process. Each test starts the server, signs in with the seeded user and pumps the message loop
 * until both mailboxes, their passwords, the archive's folder and the file sync are in place.
 * Dispose then closes the client and stops the server. Questions and message boxes opened inside
 * the windows' handlers are read into shown and answered from the answers queue, so a test queues
 * its answers before the click and compares shown afterwards. Exceptions escaping the windows'
 * handlers are collected and checked once cleanup is done. Private controls and handlers are
 * reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Welvera.NotifyIcon;
using Welvera.Views;
using Welvera.WSClient;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// Preferences and the account windows, signed in to the server stand-in (started here on
    /// 127.0.0.1:8080 with its seed: user welvera@localhost, mailboxes welvera@localhost (id 1,
    /// primary) and archive@localhost (id 2)). The questions and messages the windows show are
    /// answered by a timer ticking inside their modal loops.
    /// </summary>
    public class PreferencesFormTests : IDisposable
    {
        private const string User = TestServer.User, Archive = "archive@localhost";
        /// <summary>
        /// A new server for each test instance, stopped in Dispose or when setup fails.
        /// </summary>
        private readonly WelveraServer.WelveraServer server = new WelveraServer.WelveraServer();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "welvera-prefs-" + Path.GetRandomFileName());
        /// <summary>
        /// The texts of the dialogs, in the order the timer found them.
        /// </summary>
        private readonly List<string> shown = new List<string>();
        /// <summary>
        /// Answers are used first in, first out; a dialog found with none queued gets OK.
        /// </summary>
        private readonly Queue<DialogResult> answers = new Queue<DialogResult>();
        /// <summary>
        /// A Windows Forms timer ticks from the message loop, and a modal ShowDialog keeps the loop
        /// running, so dialogs opened during a click are still answered. It ticks every 100 ms.
        /// </summary>
        private readonly System.Windows.Forms.Timer answering = new System.Windows.Forms.Timer { Interval = 100 };
        private FormPreferences form;
        /// <summary>
        /// Exceptions a window's handler left: the program shows them and goes on (Program.Main),
        /// where Mono without a handler ends every window. Races of Mono's text box layout, whose
        /// state the program's UI threads share without a lock (Document.RecalculateDocument, which
        /// fails in Line.RecalculateLine's cache or on a line another thread removed), are not its own.
        /// </summary>
        private readonly List<Exception> windowExceptions = new List<Exception>();

        public PreferencesFormTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            Directory.CreateDirectory(folder);
            // The sync's downloads wait on IMAP connections that the licence check never opens; with
            // enough pool threads the window's two-second refresh does not queue behind them.
            ThreadPool.SetMinThreads(64, 64);
            TestServer.Start(server);
            Program.preferences = new Preferences { wsUrl = "ws://127.0.0.1:8080/bt-api-1.0/api", folderLocation = folder, computerName = "desk", username = User, password = TestServer.Password, firstFullSynchronizationOfGetFilesWasMade = false };
            // The app icon exists before sign-in, so code that uses it during the sync finds one.
            typeof(Program).GetProperty("appIcon").SetValue(null, new WelveraAppIcon());
            DataCache.emails.clear();
            Program.loadSystemAuth();
            // xUnit does not call Dispose when the constructor throws, so the server is stopped
            // here before the failure goes on.
            try
            {
                // The archive's folder is expected to be made under folderLocation during sign-in,
                // since it is not created here; later tests write into it.
                TestWindows.Pump(() => DataCache.emails.Count == 2 && DataCache.emails.getAll().Values.All(e => e.password != null) && Directory.Exists(Path.Combine(folder, Archive)), "mailboxes and passwords fetched");
                TestWindows.Pump(() => TestServer.Synchronized(Program.wsClient), "files synchronized");
            }
            catch
            {
                server.Stop();
                throw;
            }

            // The handler and the answering timer are set up only once setup has succeeded.
            Application.ThreadException += KeepWindowException;
            answering.Tick += (sender, e) => AnswerDialogs();
            answering.Start();
        }

        public void Dispose()
        {
            try
            {
                answering.Dispose();
                if (form != null)
                    form.Dispose();
            }
            finally
            {
                Application.ThreadException -= KeepWindowException;
                Program.wsClient.close();
                server.Stop();
            }
            // Only exceptions from the text box layout race are tolerated; any other exception
            // left by a window fails the test.
            Assert.DoesNotContain(windowExceptions, e => !e.StackTrace.Contains("System.Windows.Forms.Document.RecalculateDocument"));
        }

        private void KeepWindowException(object sender, ThreadExceptionEventArgs e)
        {
            // The exception is only collected here; Dispose decides whether it fails the test.
            windowExceptions.Add(e.Exception);
        }

        /// <summary>
        /// Records the text of every question or message box open and answers it with the next
        /// queued answer (OK when none is queued).
        /// </summary>
        private void AnswerDialogs()
        {
            // The open forms are copied into a list first, so the loop does not walk the live
            // collection while windows open or close.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                // A DlgQuestion gives its text from its first Label; other forms are read through
                // a private msgbox_text field. Forms with neither, such as the preferences window,
                // are skipped.
                FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                string text = dialog is DlgQuestion ? dialog.Controls.OfType<Label>().First().Text
                    : message != null ? (string)message.GetValue(dialog) : null;
                // The Tag marks a dialog already answered, so a dialog still open at the next
                // tick, 100 ms later, is not recorded or answered twice.
                if (text == null || dialog.Tag != null)
                    continue;
                dialog.Tag = "answered";
                shown.Add(text);
                DialogResult answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.OK;
                // The result is posted to the dialog's own thread, and setting DialogResult there
                // ends its modal loop.
                dialog.BeginInvoke((Action)(() => dialog.DialogResult = answer));
            }
        }

        private T Get<T>(object owner, string field)
        {
            // Reads a private instance field by name from the object's runtime type.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private DataGridView Grid
        {
            get { return Get<DataGridView>(form, "dgvAccounts"); }
        }

        private void OpenPreferences()
        {
            form = new FormPreferences();
            form.Show();
            // The window is ready once it is enabled and has one row for each cached mailbox.
            TestWindows.Pump(() => form.Enabled && Grid.Rows.Count == DataCache.emails.Count, "preferences loaded");
        }

        private void SelectRow(string email)
        {
            // Setting the current cell selects the row whose bound account has this address;
            // Single throws unless exactly one row matches.
            Grid.CurrentCell = Grid.Rows.Cast<DataGridViewRow>().Single(r => ((FormPreferences.EMailAccount)r.DataBoundItem).Email == email).Cells[3];
        }

        private void Save(string computerName, string folderLocation)
        {
            Get<TextBox>(form, "textBoxComputerName").Text = computerName;
            Get<TextBox>(form, "textBoxFolderLocation").Text = folderLocation;
            // PerformClick runs the save handler on the test thread, so its questions are answered
            // by the timer while it waits.
            Get<Button>(form, "buttonSave").PerformClick();
        }

        private static string Stored()
        {
            // Returns null when no settings file has been written yet, so a missing file and
            // unchanged content are told apart.
            return File.Exists(Preferences.ConfigFullFileName) ? File.ReadAllText(Preferences.ConfigFullFileName) : null;
        }

        [Fact]
        public void SaveRefusesAnEmptyNameThenStoresNameAndFolderMovingTheContents()
        {
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "kept");
            string busy = folder + "-busy", moved = folder + "-moved";
            Directory.CreateDirectory(busy);
            File.WriteAllText(Path.Combine(busy, "other.txt"), "other");
            OpenPreferences();
            var client = Program.wsClient;
            // Snapshot of the stored settings, compared after the cancelled save to show nothing
            // was written.
            string before = Stored();

            // A name of only a space counts as empty and is refused next to the text box.
            Save(" ", folder);
            Assert.Equal("Set valid computer name", Get<ErrorProvider>(form, "errorProvider").GetError(Get<TextBox>(form, "textBoxComputerName")));

            // A non-empty destination asks first; cancelling there stores and moves nothing.
            answers.Enqueue(DialogResult.Yes);
            answers.Enqueue(DialogResult.Cancel);
            Save("office-pc", busy);
            Assert.Equal(new[] { "Would you like to move all contents from old Welvera folder to new?", "Destination directory " + busy + " is not empty and all its contents will be replaced!" }, shown);
            Assert.True(File.Exists(Path.Combine(folder, "kept.txt")) && form.Visible);
            Assert.Equal(before, Stored());

            answers.Enqueue(DialogResult.Yes);
            Program.preferences.firstFullSynchronizationOfGetFilesWasMade = false;
            Save("office-pc", moved);

            // A new Preferences reads back what the save stored.
            Preferences stored = new Preferences();
            Assert.Equal("office-pc", stored.computerName);
            Assert.Equal(moved, stored.folderLocation);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(moved, "kept.txt")));
            Assert.False(Directory.Exists(folder));
            Assert.False(form.Visible);
            // Saving replaces the web-socket client; the test waits until the new one has
            // synchronized too.
            TestWindows.Pump(() => Program.wsClient != client && TestServer.Synchronized(Program.wsClient), "connection reloaded");
        }

        [Fact]
        public void LaunchAtStartupMakesAndRemovesTheStartupShortcut()
        {
            // Each round opens a new window and disposes it, so the next OpenPreferences starts
            // fresh.
            foreach (bool launch in new[] { true, false })
            {
                OpenPreferences();
                Get<CheckBox>(form, "checkBoxLaunchAtStartup").Checked = launch;
                Save("desk", folder);
                Assert.Equal(launch, File.Exists(Preferences.PathToStartupShortcut()));
                form.Dispose();
            }
        }

        [Fact]
        public void GridListsTheMailboxesAndDeleteRefusesThePrimaryAndRemovesAnother()
        {
            OpenPreferences();
            // Sorted by address before comparing, so the grid's own order does not matter here.
            var rows = Grid.Rows.Cast<DataGridViewRow>().Select(r => (FormPreferences.EMailAccount)r.DataBoundItem).OrderBy(a => a.Email).ToList();
            Assert.Equal(new[] { Archive, User }, rows.Select(a => a.Email));
            Assert.Equal(new[] { "Archive", "Primary account" }, rows.Select(a => a.Description));
            Assert.All(rows, a => Assert.Equal("Local mail server", a.EmailProvider));
            Assert.All(rows, a => Assert.Equal("Active", a.Status));

            // A second click on a column header sorts it descending; the two-second refresh keeps the order.
            MethodInfo headerClick = typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
            // Column 1 is clicked twice through the protected handler, with row -1, the header
            // row. The expected order afterwards is descending, User before Archive.
            for (int click = 0; click < 2; click++)
                headerClick.Invoke(Grid, new object[] { new DataGridViewCellMouseEventArgs(1, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
            // Waits past one two-second refresh, so the order checked is the one after the grid
            // was refilled.
            DateTime refreshed = DateTime.Now.AddSeconds(2.5);
            TestWindows.Pump(() => DateTime.Now > refreshed, "refreshed");
            Assert.Equal(new[] { User, Archive }, Grid.Rows.Cast<DataGridViewRow>().Select(r => ((FormPreferences.EMailAccount)r.DataBoundItem).Email));

            SelectRow(User);
            Get<Button>(form, "buttonDeleteEmail").PerformClick();
            // No answer is queued, so the refusal is closed with OK.
            TestWindows.Pump(() => shown.Count == 1, "refusal shown");
            Assert.Equal("You can not delete your primary account.", shown[0]);

            SelectRow(Archive);
            // Yes confirms the deletion of the archive mailbox.
            answers.Enqueue(DialogResult.Yes);
            Get<Button>(form, "buttonDeleteEmail").PerformClick();
            Assert.Equal("Are you sure you want to delete account: " + Archive + " ?", shown[1]);
            TestWindows.Pump(() => DataCache.emails.get(Archive) == null, "mailbox deleted on the server");
            TestWindows.Pump(() => Grid.Rows.Count == 1, "row gone");
        }

        [Fact]
        public void MarkingAnotherAccountPrimaryMovesTheFiles()
        {
            File.WriteAllText(Path.Combine(folder, "old.txt"), "old");
            File.WriteAllText(Path.Combine(folder, Archive, "new.txt"), "new");
            OpenPreferences();

            SelectRow(Archive);
            // The menu handler is invoked directly with the row selected, as the context menu
            // would do.
            typeof(FormPreferences).GetMethod("markPrimaryMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });

            Assert.True(File.Exists(Path.Combine(folder, User, "old.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "new.txt")));
            Assert.False(Directory.Exists(Path.Combine(folder, Archive)));
            // The cache is emptied and refilled from the server, so the primary seen comes from
            // there and not from local state.
            DataCache.emails.clear();
            Program.wsClient.requestGetMailbox(0);
            TestWindows.Pump(() => DataCache.emails.Count == 2 && DataCache.emails.getPrimary().email == Archive, "primary on the server");
        }

        /// <summary>
        /// A mailbox this device still lists after it was deleted on the server is refused there and
        /// the primary stays; another row, right-clicked, becomes the primary without a folder of its
        /// own, and the files are still moved.
        /// </summary>
        [Fact]
        public void MarkingPrimaryKeepsTheFlagsWhenRefusedThenMarksTheRightClickedRowThoughItHasNoFolder()
        {
            // This mailbox exists only in the local cache, so the server refuses to make it
            // primary.
            DataCache.emails.add(new EmailAddress { id = 99, email = "gone@localhost", description = "Gone" });
            File.WriteAllText(Path.Combine(folder, "old.txt"), "old");
            // The archive has no folder here, which the second half needs.
            Directory.Delete(Path.Combine(folder, Archive), true);
            OpenPreferences();
            MethodInfo markPrimary = typeof(FormPreferences).GetMethod("markPrimaryMenuItem", BindingFlags.NonPublic | BindingFlags.Instance);

            SelectRow("gone@localhost");
            markPrimary.Invoke(form, new object[] { null, EventArgs.Empty });
            // The server's refusal is shown, and the existing primary keeps its flag.
            Assert.Equal(new[] { "Server error. Please try again later." }, shown);
            Assert.Equal(User, DataCache.emails.getPrimary().email);

            // The row's right click, as its handler makes it before the menu.
            typeof(FormPreferences).GetMethod("selectClickedRow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { Grid.Rows.Cast<DataGridViewRow>().Single(r => ((FormPreferences.EMailAccount)r.DataBoundItem).Email == Archive).Index });
            markPrimary.Invoke(form, new object[] { null, EventArgs.Empty });
            Assert.True(File.Exists(Path.Combine(folder, User, "old.txt")));
            Assert.Equal(Archive, DataCache.emails.getPrimary().email);
        }

        [Fact]
        public void InvalidCredentialClickOpensTheAccountsEditorWhichSendsTheNewPassword()
        {
            // ShowPreferences opens the windows on a thread other than the test's, so the editor's
            // controls are only touched through Invoke.
            EmailAddress archive = DataCache.emails.get(Archive);
            new ContextMenus().ShowPreferences(archive);
            EditAccount editor = null;
            TestWindows.Pump(() => (editor = Application.OpenForms.OfType<EditAccount>().FirstOrDefault(f => f.Visible)) != null, "editor opened");

            editor.Invoke((Action)(() =>
            {
                // The editor's password box is the only text box that masks with '*'.
                editor.Controls.OfType<TextBox>().Single(t => t.PasswordChar == '*').Text = "new-secret";
                editor.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            }));
            TestWindows.Pump(() => !editor.Visible, "editor closed");
            Assert.Equal("new-secret", archive.password);

            // The cached password is set to something else before asking the server, so the wait
            // below only ends once the server returns the new password.
            archive.password = "stale";
            Program.wsClient.requestGetMailboxPass(archive);
            TestWindows.Pump(() => archive.password == "new-secret", "password stored on the server");
            FormPreferences preferences = Application.OpenForms.OfType<FormPreferences>().Single();
            // Closed on its own thread; isPreferencesLoaded turns false once the preferences
            // window is gone.
            preferences.Invoke((Action)preferences.Close);
            TestWindows.Pump(() => !ContextMenus.isPreferencesLoaded, "preferences closed");
        }

        [Fact]
        public void AddAccountRefusesEmptyFieldsStopsAtTheLicenceCheckAndBehindItTheGridShowsTheNewMailbox()
        {
            AddAccount add = new AddAccount();
            add.Show();
            ComboBox providers = Get<ComboBox>(add, "comboBoxImap");
            // Four providers are expected in the list once it is filled.
            TestWindows.Pump(() => providers.Items.Count == 4, "providers listed");
            Button save = Get<Button>(add, "buttonSave");

            save.PerformClick();
            TestWindows.Pump(() => shown.Count == 1 && save.Enabled, "empty address refused");
            TextBox email = Get<TextBox>(add, "textBoxEmail");
            email.Text = "someone@example.org";
            save.PerformClick();
            TestWindows.Pump(() => shown.Count == 2 && save.Enabled, "no provider refused");

            email.Text = "someone@gmail.com";
            // Runs the handler for leaving the address box, which picks the provider from the
            // address's domain.
            typeof(AddAccount).GetMethod("textBoxEmail_Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(add, new object[] { add, EventArgs.Empty });
            Assert.Equal("Gmail", providers.Text);
            // Renamed on the server since the list was filled: the old name finds no provider.
            EmailProtocol gmail = DataCache.protocols.getByName("Gmail");
            // The name shown in the list no longer matches any cached provider, so the save is
            // refused as if none were chosen; the name is restored afterwards.
            gmail.name = "Google Mail";
            save.PerformClick();
            TestWindows.Pump(() => shown.Count == 3 && save.Enabled, "renamed provider refused");
            gmail.name = "Gmail";

            providers.SelectedItem = "Local mail server";
            email.Text = "new@localhost";
            save.PerformClick();
            TestWindows.Pump(() => shown.Count == 4 && save.Enabled, "empty password refused");

            Get<TextBox>(add, "textBoxPassword").Text = "new-pass";
            save.PerformClick();
            // The fifth message comes from the connection check.
            TestWindows.Pump(() => shown.Count == 5 && save.Enabled, "licence check reached");
            string noHost = "Please select an email host from list or click 'Other' from list and fill email host settings.";
            Assert.Equal(new[] { "Please fill in your email address.", noHost, noHost, "Please fill in your email password.",
                "Could not connect to mailbox new@localhost on 127.0.0.1 with filled credentials. Please check filled email address, password and email host settings." }, shown);
            add.Close();

            // Behind the check, as AddAccount goes on once the mailbox answered.
            OpenPreferences();
            Program.wsClient.requestAddMailbox(new EmailAddress { email = "new@localhost", password = "new-pass", description = "New", primary = false }, DataCache.protocols.getByName("Local mail server"));
            // Blocks until the server has answered the add request; a null addMailboxError means
            // it was accepted.
            Program.wsClient.addMailboxSignal.WaitOne();
            Assert.Null(Program.wsClient.addMailboxError);
            // The list is reloaded from the server, and the grid's refresh must show the new
            // mailbox.
            DataCache.emails.clear();
            Program.wsClient.requestGetMailbox(0);
            TestWindows.Pump(() => Grid.Rows.Cast<DataGridViewRow>().Any(r => ((FormPreferences.EMailAccount)r.DataBoundItem).Email == "new@localhost"), "new mailbox listed");
        }
    }
}
