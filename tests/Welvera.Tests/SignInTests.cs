using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;
using Welvera.Utils;
using Welvera.Views;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// The sign-in window against the server stand-in, started here on 127.0.0.1:8080 with its seed
    /// (user welvera@localhost / welvera-test; providers "Local mail server" on 127.0.0.1, Gmail,
    /// Outlook.com). The window is driven through its own controls and handlers.
    /// </summary>
    public class SignInTests : IDisposable
    {
        private const string User = TestServer.User, Password = TestServer.Password;
        private readonly WelveraServer.WelveraServer server = new WelveraServer.WelveraServer();
        private FmSignIn form;

        public SignInTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            TestServer.Start(server);
        }

        public void Dispose()
        {
            if (form != null)
            {
                SignTour.DirtyClosing = false;
                form.Close();
                form.Dispose();
                Program.wsClient.close();
            }
            server.Stop();
        }

        /// <summary>
        /// As Program.Main does with no stored user: connect (the greeting brings the providers),
        /// then show the window and let it load its texts and provider menu.
        /// </summary>
        private void OpenSignIn()
        {
            Program.preferences = new Preferences { wsUrl = "ws://127.0.0.1:8080/bt-api-1.0/api", username = null, password = null };
            Program.loadSystemAuth();
            TestWindows.Pump(() => DataCache.protocols.getByName("Local mail server") != null, "providers fetched");
            form = new FmSignIn();
            form.Show();
            // Loaded once the provider timer's first reload is done (it holds the window's lock
            // while it waits for this thread).
            TestWindows.Pump(() => form.UserPreference != null && Get<object>("timerProtocols") != null
                && Get<long>("_protocolsCount") == DataCache.protocols.Count, "window loaded");
            form.UserPreference.username = null;
        }

        private T Get<T>(string field)
        {
            return (T)typeof(FmSignIn).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private void Type(string textBox, string text)
        {
            Get<Control>(textBox).Text = text;
        }

        /// <summary>Types an address and leaves the field, which looks the provider up for a new user.</summary>
        private void TypeAddress(string address)
        {
            Type("tbEmail", address);
            typeof(FmSignIn).GetMethod("TbEmailLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        private void Continue()
        {
            Get<Button>("bContinue").PerformClick();
        }

        /// <summary>
        /// The message box the sign-in thread shows (Mono's box keeps its text in a field of its
        /// own), closed once seen; the window is usable again afterwards.
        /// </summary>
        private void MessageShown(string text)
        {
            Form box = null;
            TestWindows.Pump(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form)) != null, "message shown");
            Assert.Contains(text, box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(box) as string));
            box.Invoke((Action)box.Close);
            TestWindows.Pump(() => Get<Button>("bContinue").Enabled, "window usable again");
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessageAndTheWindowStaysUsable()
        {
            OpenSignIn();
            Type("tbEmail", User);
            Type("tbPasswd", "not-the-password");

            Continue();

            MessageShown("Wrong email or password.");
            // The sign-in thread clears the error and resets the signal right after the buttons.
            TestWindows.Pump(() => Program.wsClient.loginSignupError == null && !Program.wsClient.loginSignal.WaitOne(0), "ready for another try");
        }

        /// <summary>
        /// Signing in ends by starting the program again with "StartTour" and ending the process,
        /// so it runs in a process of its own: a small driver starts the program as the README does
        /// (Program.Main, no stored user), types the seeded user into the sign-in window and presses
        /// Continue. The preferences are saved encrypted, with the folder in the user's directory,
        /// and the program started again signs in with them.
        /// </summary>
        [Fact]
        public void ExistingUserSignsInAndTheProgramStartsAgainWithTheTour()
        {
            string root = Path.Combine(Path.GetTempPath(), "welvera-signin-" + Path.GetRandomFileName());
            string data = Path.Combine(root, "data"), home = Path.Combine(root, "home"), log = Path.Combine(root, "log.txt");
            Directory.CreateDirectory(home);
            string bin = Driver(root);

            Run("sh", "-c \"exec mono SignInDriver.exe " + User + " " + Password + " > " + log + " 2>&1\"", bin, data, home);

            Dictionary<string, string> saved = FileUtils.readToXML(Path.Combine(data, "Welvera", "data.xml"));
            Assert.Equal(User, EncryptUtils.Decrypt(saved["username"]));
            Assert.Equal(Password, EncryptUtils.Decrypt(saved["password"]));
            Assert.Equal(Path.Combine(home, "Welvera"), EncryptUtils.Decrypt(saved["folderLocation"]));
            Process restarted = null;
            TestWindows.Pump(() => (restarted = Started(data, "StartTour")) != null, "program started again with StartTour");
            try
            {
                TestWindows.Pump(() => File.ReadAllText(log).Contains("access_token|{\"action\":\"ACCESS_TOKEN\",\"status\":{\"code\":\"00\""), "signed in again");
            }
            finally
            {
                restarted.Kill();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Change User in the tray menu while Recently Received Files is open, answered Yes: the
        /// stored user is forgotten, and the program ends and is started again (in the sign-in window).
        /// </summary>
        [Fact]
        public void ChangeUserEndsTheProgramAndStartsItAgainInTheSignIn()
        {
            EndsAndStartsAgainWithoutTheStoredUser("--change-user");
        }

        /// <summary>
        /// Log Out in Preferences, answered Yes on the window's own thread: the tray icon of the main
        /// thread is let go, the stored user forgotten, and the program started again.
        /// </summary>
        [Fact]
        public void LogOutInPreferencesEndsTheProgramAndStartsItAgainInTheSignIn()
        {
            EndsAndStartsAgainWithoutTheStoredUser("--log-out");
        }

        /// <summary>
        /// Exit or Change User cuts the first sync's file list off: it is not recorded as finished,
        /// so the preferences file the Change User deleted is not written again.
        /// </summary>
        [Fact]
        public void AFileListCutOffByTheExitDoesNotSaveThePreferencesAgain()
        {
            Program.preferences = new Preferences();
            File.Delete(Preferences.ConfigFullFileName);
            PropertyInfo appIcon = typeof(Program).GetProperty("appIcon");
            appIcon.SetValue(null, Activator.CreateInstance(appIcon.PropertyType));
            Program.pleaseExit = true;
            try
            {
                new ImapOperations_DownloadAttachmentsForGetFilesCall().GetFilesCallEndedThatsAll(1700000000);
                Assert.False(File.Exists(Preferences.ConfigFullFileName));
            }
            finally
            {
                Program.pleaseExit = false;
                ((IDisposable)appIcon.GetValue(null)).Dispose();
                appIcon.SetValue(null, null);
            }
        }

        /// <summary>The driver started with the argument, the user stored: it ends, and the program starts again with none.</summary>
        private static void EndsAndStartsAgainWithoutTheStoredUser(string argument)
        {
            string root = StoredUser(out string data, out string home);
            string bin = Driver(root);
            Process old = Start("mono", "SignInDriver.exe " + argument, bin, data, home), restarted = null;
            try
            {
                TestWindows.Pump(() => (restarted = Started(data, argument, old.Id)) != null, "program started again", 60);
                Assert.True(old.WaitForExit(30000), "the old program ended");
                Assert.False(File.Exists(Path.Combine(data, "Welvera", "data.xml")));
            }
            finally
            {
                foreach (Process process in new[] { old, restarted }.Where(p => p != null && !p.HasExited))
                {
                    process.Kill();
                }
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A virtual file's shortcut starts the program with "openVirtualItem": the file being
        /// there, its window opens it and closes, and the program ends with it.
        /// </summary>
        [Fact]
        public void AVirtualItemsStartOpensItsFileAndEndsWithItsWindow()
        {
            string root = StoredUser(out string data, out string home);
            File.WriteAllText(Path.Combine(home, "Welvera", "plan one.txt"), "plan");

            Run("mono", "Welvera.exe openVirtualItem id=7 fileName=plan+one.txt", Path.GetDirectoryName(typeof(Program).Assembly.Location), data, home);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A virtual file that is not in the folder yet: its window's Cancel closes it, and the
        /// program ends with it.
        /// </summary>
        [Fact]
        public void AVirtualItemsWindowEndsTheProgramOnCancel()
        {
            string root = StoredUser(out string data, out string home);
            Run("mono", "SignInDriver.exe openVirtualItem id=8 fileName=missing.txt", Driver(root), data, home);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A virtual file listed in the items file with a leading zero in its id, as the file's
        /// format example has it: Download fetches it from its address, it takes its place in the
        /// folder and the program ends with its window.
        /// </summary>
        [Fact]
        public void AVirtualItemWithALeadingZeroInItsIdIsDownloaded()
        {
            string root = StoredUser(out string data, out string home);
            File.WriteAllText(Path.Combine(root, "remote.txt"), "remote text");
            // The items file, under both names Mono looks for (the literal one can't be written
            // here, where MONO_IOMAP maps the backslash).
            Directory.CreateDirectory(Path.Combine(root, "C:"));
            File.WriteAllLines(Path.Combine(root, "C:", "welveraVirtualItemsTest.txt"), new[] { new Uri(Path.Combine(root, "remote.txt")).AbsoluteUri, "text.txt", "09090" });
            Run("cp", @"C:/welveraVirtualItemsTest.txt 'C:\welveraVirtualItemsTest.txt'", root, null);

            Run("mono", Path.Combine(Driver(root), "SignInDriver.exe") + " openVirtualItem id=9090 fileName=text.txt download", root, data, home);
            Assert.Equal("remote text", File.ReadAllText(Path.Combine(home, "Welvera", "text.txt")));
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A root folder with data and home folders (the Welvera folder in home), the seeded user
        /// stored as a signed-in program leaves it.
        /// </summary>
        private static string StoredUser(out string data, out string home)
        {
            string root = Path.Combine(Path.GetTempPath(), "welvera-start-" + Path.GetRandomFileName());
            data = Path.Combine(root, "data");
            home = Path.Combine(root, "home");
            Directory.CreateDirectory(Path.Combine(data, "Welvera"));
            Directory.CreateDirectory(Path.Combine(home, "Welvera"));
            FileUtils.writeToXML(new Dictionary<string, string> { { "username", EncryptUtils.Encrypt(User) }, { "password", EncryptUtils.Encrypt(Password) },
                { "folderLocation", EncryptUtils.Encrypt(Path.Combine(home, "Welvera")) } }, Path.Combine(data, "Welvera", "data.xml"));
            return root;
        }

        /// <summary>The driver compiled beside Welvera.exe; that folder.</summary>
        private static string Driver(string root)
        {
            string bin = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            File.WriteAllText(Path.Combine(root, "SignInDriver.cs"), DriverSource);
            Run("mcs", "-nologo -r:System.Windows.Forms -out:SignInDriver.exe " + Path.Combine(root, "SignInDriver.cs"), bin, null);
            return bin;
        }

        /// <summary>
        /// Starts Program.Main. With "--change-user": once the tray is there, a single click on it
        /// opens Recently Received Files and, from there, the tray menu's Change User is answered
        /// Yes; with "--log-out": the tray menu's Preferences, its Log Out answered Yes; with "openVirtualItem …": that start, its window's Cancel pressed (Download with a
        /// fourth argument); else the sign-in window gets the user and password given.
        /// </summary>
        private const string DriverSource = @"
using System; using System.Linq; using System.Reflection; using System.Threading; using System.Windows.Forms;
class SignInDriver {
    static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }
    static void When(string form, Action<Form> action) {
        new Thread(() => {
            Form found;
            while ((found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == form)) == null) Thread.Sleep(100);
            found.BeginInvoke(action, found);
        }) { IsBackground = true }.Start();
    }
    [STAThread]
    static void Main(string[] args) {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        timer.Tick += (s, e) => {
            object icon = Type.GetType(""Welvera.Program, Welvera"").GetProperty(""appIcon"").GetValue(null);
            if (icon == null) return;
            timer.Stop();
            When(""DlgQuestion"", question => ((Button)question.AcceptButton).PerformClick());
            ToolStripItemCollection tray = ((NotifyIcon)Field(icon, ""_notification"")).ContextMenuStrip.Items;
            if (args[0] == ""--log-out"") {
                When(""FormPreferences"", preferences => ((Button)Field(preferences, ""bChangeUser"")).PerformClick());
                tray.Cast<ToolStripItem>().First(i => i.Text == ""Preferences..."").PerformClick();
                return;
            }
            When(""FmReceivedFiles"", files => tray.Cast<ToolStripItem>().First(i => i.Text == ""Change User"").PerformClick());
            icon.GetType().GetMethod(""_notification_MouseDown"", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        };
        if (args[0].StartsWith(""--"")) timer.Start();
        else if (args[0] == ""openVirtualItem"") When(""FmOpenOrDownloadVirtualAttachment"", item => ((Button)(args.Length > 3 ? item.AcceptButton : item.CancelButton)).PerformClick());
        else new Thread(() => {
            Form form = null;
            while (form == null || form.GetType().GetProperty(""UserPreference"").GetValue(form) == null) {
                Thread.Sleep(100);
                form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            }
            form.Invoke((Action)(() => {
                ((Control)Field(form, ""tbEmail"")).Text = args[0];
                ((Control)Field(form, ""tbPasswd"")).Text = args[1];
                ((Button)Field(form, ""bContinue"")).PerformClick();
            }));
        }) { IsBackground = true }.Start();
        Type.GetType(""Welvera.Program, Welvera"").GetMethod(""Main"").Invoke(null, new object[] { args[0] == ""openVirtualItem"" ? args : new string[0] });
    }
}";

        /// <summary>Starts a command, with its own data and home folders when given.</summary>
        private static Process Start(string command, string arguments, string directory, string data, string home = null)
        {
            ProcessStartInfo start = new ProcessStartInfo(command, arguments) { UseShellExecute = false, WorkingDirectory = directory };
            if (data != null)
            {
                start.EnvironmentVariables["XDG_DATA_HOME"] = data;
                start.EnvironmentVariables["HOME"] = home;
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
            }
            return Process.Start(start);
        }

        /// <summary>Runs a command to its end (at most a minute; else it is killed).</summary>
        private static void Run(string command, string arguments, string directory, string data, string home = null)
        {
            using (Process process = Start(command, arguments, directory, data, home))
            {
                bool ended = process.WaitForExit(60000);
                if (!ended)
                {
                    process.Kill();
                }
                Assert.True(ended, command + " " + arguments + " ended");
            }
        }

        /// <summary>A program started with the argument on the given data folder, other than the one given.</summary>
        private static Process Started(string data, string argument, int other = 0)
        {
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(proc + "/environ").Split('\0').Contains("XDG_DATA_HOME=" + data)
                        && File.ReadAllText(proc + "/cmdline").Contains(argument) && Path.GetFileName(proc) != other.ToString())
                    {
                        return Process.GetProcessById(int.Parse(Path.GetFileName(proc)));
                    }
                }
                catch (Exception)
                {
                    // not a process, or one that has ended
                }
            }
            return null;
        }

        /// <summary>
        /// Each case is refused by the Validating handlers: the error is shown and nothing goes on
        /// (the credentials are not even taken into the preferences). Under Mono the controls are
        /// validated in turn up to the first refusal: the terms, the password, the email, the provider.
        /// </summary>
        [Fact]
        public void ContinueIsRefusedUntilTheFieldsAreValid()
        {
            OpenSignIn();
            Action<string, string> refused = (control, error) =>
            {
                Continue();
                Assert.Equal(error, Get<ErrorProvider>("errorProvider").GetError(Get<Control>(control)));
                Assert.True(Get<Button>("bContinue").Enabled);
                Assert.Null(form.UserPreference.username);
            };

            Type("tbPasswd", Password);
            refused("tbEmail", "Please enter an email");      // left as the placeholder "Email"
            Type("tbEmail", "");
            refused("tbEmail", "Please enter an email");

            Get<RadioButton>("rbNewUser").Checked = true;      // a new user's placeholders
            Type("tbPasswd", "mail-pass");
            refused("pLicense", "Please accept license terms");
            Get<CheckBox>("chbAcceptTerms").Checked = true;
            refused("tbEmail", "Please enter an email");      // "Your email address"

            TypeAddress("anna@nowhere.example");
            refused("lChangeProvider", "Please select email provider");
        }

        /// <summary>
        /// The domain's first label is looked for in the provider names, then ".domain" in the IMAP
        /// and SMTP hosts; with no match no provider is chosen.
        /// </summary>
        [Fact]
        public void NewUsersProviderIsFoundFromTheAddress()
        {
            OpenSignIn();
            Get<RadioButton>("rbNewUser").Checked = true;

            TypeAddress("anna@gmail.com");
            Assert.Equal("Gmail", Get<Label>("lProviderName").Text);
            TypeAddress("anna@office365.com");
            Assert.Equal("Outlook.com", Get<Label>("lProviderName").Text);
            Assert.Equal("outlook.office365.com", Get<EmailProtocol>("chosenProtocol").imap);
            TypeAddress("anna@nowhere.example");
            Assert.Equal("<Not Selected>", Get<Label>("lProviderName").Text);
            Assert.Null(Get<EmailProtocol>("chosenProtocol"));
        }

        /// <summary>
        /// A provider the server sent without a name gets no menu item; one listed after it is still
        /// chosen from the menu.
        /// </summary>
        [Fact]
        public void AProviderListedAfterANamelessOneIsChosenFromTheMenu()
        {
            OpenSignIn();
            DataCache.protocols.add(new EmailProtocol { id = 901 });
            DataCache.protocols.add(new EmailProtocol { id = 902, name = "Company mail" });
            TestWindows.Pump(() => Get<long>("_protocolsCount") == DataCache.protocols.Count, "menu reloaded");
            ToolStripItem item = Get<ContextMenuStrip>("cmsProviders").Items.Cast<ToolStripItem>().Single(i => i.Text == "Company mail");
            typeof(FmSignIn).GetMethod("CmsProvidersClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, new ToolStripItemClickedEventArgs(item) });
            Assert.Equal("Company mail", Get<Label>("lProviderName").Text);
            DataCache.protocols.Clear();
        }

        /// <summary>
        /// The window's mailbox check stops at Chilkat's licence check ("Could not connect to
        /// mailbox"); behind it, the sign-up the window sends with the chosen provider creates the
        /// user, who can then sign in.
        /// </summary>
        [Fact]
        public void NewUserIsCreatedBySignupBehindTheMailboxCheck()
        {
            OpenSignIn();
            string address = "newcomer" + DateTime.Now.Ticks + "@local.test";
            Get<RadioButton>("rbNewUser").Checked = true;
            TypeAddress(address);
            Type("tbPasswd", "mail-pass");
            Get<CheckBox>("chbAcceptTerms").Checked = true;
            EmailProtocol chosen = Get<EmailProtocol>("chosenProtocol");
            Assert.Equal("Local mail server", chosen.name);

            Continue();
            MessageShown("Could not connect to mailbox " + address + " on 127.0.0.1");

            Program.wsClient.requestSignup(address, "mail-pass", null, null, chosen);
            Assert.True(Program.wsClient.signupSignal.WaitOne(10000), "signed up");
            Assert.Null(Program.wsClient.loginSignupError);
            Assert.Equal(address, Program.wsClient.user.email);

            Program.wsClient.requestLogin(address, "mail-pass", true);
            Assert.True(Program.wsClient.loginSignal.WaitOne(10000), "signed in");
            Assert.Null(Program.wsClient.loginSignupError);
        }
    }
}
