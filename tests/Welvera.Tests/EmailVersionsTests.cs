/*
 * Runs the mail reply form and the versions form end to end, against a test mailbox on the test
 * host, an SMTP sink directory and, in one test, a local server. The constructor gives each test a
 * temporary file folder and a randomly named mailbox account. That account goes into the data
 * cache and into every connection pool. A timer records the text of each message box and closes it
 * while the test pumps window messages. Sending stops at the licence check: a log4net appender
 * records the thread that logged the refusal, and reflection takes the Chilkat mail out of that
 * thread's start delegate so the test can inspect it or send it itself. Private fields and
 * controls are read by name through reflection, so renaming any of them breaks these tests at run
 * time rather than at compile time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using log4net.Core;
using MimeKit;
using Newtonsoft.Json.Linq;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;
using Welvera.Views;
using Welvera.WSClient;
using Xunit;
using Attachment = Welvera.Models.Attachment;
using Timer = System.Windows.Forms.Timer;

namespace Welvera.Tests
{
    /// <summary>
    /// FmReplyNote and FmVersions driven through their own handlers, behind the licence check:
    /// the mailbox pools get connections the test logged in itself (loopback dovecot of
    /// tests/start-hosts.sh); a sent mail goes to its SMTP sink.
    /// </summary>
    public class EmailVersionsTests : IDisposable
    {
        /// <summary>
        /// Exact text of the box shown when a send is refused; SentToTheLicenceCheck waits until
        /// the closer timer has recorded this text.
        /// </summary>
        private const string CouldNotSend = "Your message could not be sent at this time.  Please try again.";
        /// <summary>
        /// A random folder under the temp path for each test instance; it becomes the preferences'
        /// folderLocation, so scanned and downloaded files from different tests don't share a
        /// place.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "welvera-mail-" + Path.GetRandomFileName());
        private readonly EmailAddress email;
        private readonly List<Form> forms = new List<Form>();
        /// <summary>Texts of the message boxes shown (and closed) while the test pumps messages.</summary>
        private readonly List<string> shown = new List<string>();
        /// <summary>
        /// A Windows Forms timer fires only while the test thread pumps messages, through
        /// Application.DoEvents or TestWindows.Pump, so boxes are recorded and closed only then.
        /// </summary>
        private readonly Timer messageBoxCloser = new Timer { Interval = 100 };

        /// <summary>
        /// Keeps the thread on which IMAPUtils.sendEmail met the licence check: Send's worker,
        /// whose closure holds the mail Send built.
        /// </summary>
        private class SendWorker : AppenderSkeleton
        {
            /// <summary>
            /// Static and shared by all tests; the constructor resets it to null, so it stays null
            /// unless a send reached the licence check, which one test asserts.
            /// </summary>
            public static Thread thread;
            protected override void Append(LoggingEvent e)
            {
                // Only this exact rendered message counts; every other logging event is ignored.
                if (e.RenderedMessage == "Component unlock failed")
                {
                    thread = Thread.CurrentThread;
                }
            }
        }

        static EmailVersionsTests()
        {
            // Runs once for the class and attaches the appender to log4net's root logger, so every
            // logged event reaches Append.
            log4net.Config.BasicConfigurator.Configure(new SendWorker());
        }

        public EmailVersionsTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            Directory.CreateDirectory(folder);
            // Replaces the program's preferences, so files the program stores land in this test's
            // temporary folder.
            Program.preferences = new Preferences { folderLocation = folder };
            // Program's static wsClient property is set through reflection to a client for a
            // loopback address, so the forms find a client in place.
            typeof(Program).GetProperty("wsClient").SetValue(null, new WebSocketClient("ws://127.0.0.1:9/none"));
            // The caches are static and outlive a test instance, so they are emptied before this
            // test's account is added.
            DataCache.files.Clear();
            DataCache.emails.clear();
            // The id falls in [1000, 1000000) and the local part is random, so each instance gets
            // its own mailbox; Mail filters the cache by this id.
            email = new EmailAddress { id = new Random().Next(1000, 1000000), email = "r" + Path.GetRandomFileName().Replace(".", "") + "@welvera.test", password = "welvera-test", imapName = TestMailbox.Host, imapPort = 993, smptName = TestMailbox.Host, smptPort = 25 };
            DataCache.emails.add(email);
            foreach (Pools.PoolType type in Enum.GetValues(typeof(Pools.PoolType)))
            {
                // For each pool type the account is added first, under the type's name; only then
                // can getConnection find it. Release hands the pool a connection TestMailbox has
                // already logged in, which the forms' operations then take.
                Pools.getPool(type).addEmail(email, type.ToString());
                Pools.getPool(type).getConnection(email.id.ToString()).Release(TestMailbox.Connected(email));
            }
            SendWorker.thread = null;
            messageBoxCloser.Tick += (s, e) =>
            {
                // ToList copies the matches because Close removes forms from OpenForms during the
                // loop; the message box is found by its type name and its text read from the
                // private msgbox_text field.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            messageBoxCloser.Start();
        }

        public void Dispose()
        {
            messageBoxCloser.Dispose();
            forms.ForEach(f => f.Dispose());
        }

        private static T Get<T>(object form, string field)
        {
            return Get<T>(form, form.GetType(), field);
        }

        /// <summary>
        /// Reads a private instance field declared on the given type; the shorter overload passes
        /// the object's runtime type.
        /// </summary>
        private static T Get<T>(object o, Type type, string field)
        {
            return (T)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static string Text(Form form, string control)
        {
            return Get<Control>(form, control).Text;
        }

        /// <summary>A mail with report.txt, scanned into the folder as the program does.</summary>
        private Attachment Mail(string subject)
        {
            // Appends a message carrying report.txt to INBOX and scans it synchronously; Single
            // throws unless exactly one file of this account has that subject, so each test uses
            // its own subject.
            TestMailbox.Append(email, "INBOX", subject, null, ("report.txt", "the report"));
            new ImapOperations().scan_synchronous(email);
            return DataCache.files.getAll().Single(a => a.emailId == email.id && a.getCurrentVersion().subject == subject);
        }

        private FmReplyNote Open(Attachment att)
        {
            FmReplyNote form = new FmReplyNote(att);
            forms.Add(form);
            form.Show();
            // The loader thread fills the attachment name and then enables the read-only editor last.
            TestWindows.Pump(() => Text(form, "labelTitle").StartsWith("Subject: ") && Text(form, "labelAttachments") != ""
                && Get<Control>(form, "htmlEditorControl").Enabled, "message loaded", 30);
            // About 200 ms of extra pumping (10 rounds of 20 ms) after the condition holds, so
            // events queued by the loader are handled before the test clicks.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return form;
        }

        private static void Click(Form form, string button)
        {
            // PerformClick raises the button's Click handler directly, as a user click would.
            Get<Button>(form, button).PerformClick();
        }

        /// <summary>
        /// The mail Send handed to IMAPUtils.sendEmail, where the licence check stopped it: the
        /// worker's start delegate (kept by Mono in a ThreadHelper) closes over it.
        /// </summary>
        private Chilkat.Email SentToTheLicenceCheck()
        {
            // Waits (up to 30 in TestWindows.Pump's units) for the refusal box; by then
            // SendWorker.thread has been recorded.
            TestWindows.Pump(() => shown.Contains(CouldNotSend), "send refused at the licence check", 30);
            // From the recorded thread, m_Delegate gives the Mono helper; its _start delegate's
            // target is the closure whose emailR field holds the mail.
            object helper = ((Delegate)Get<object>(SendWorker.thread, typeof(Thread), "m_Delegate")).Target;
            object closure = ((Delegate)Get<object>(helper, helper.GetType(), "_start")).Target;
            return (Chilkat.Email)closure.GetType().GetField("emailR").GetValue(closure);
        }

        [Fact]
        public void LoadingAMessageFillsTheFields()
        {
            Attachment att = Mail("Quarterly report");

            FmReplyNote form = Open(att);

            Assert.Equal("Subject: Quarterly report", Text(form, "labelTitle"));
            Assert.Equal("\"Ann Sender\" <ann@example.org>", Text(form, "labelFrom"));
            // The seeded message's TO holds the own account as "Me"; the field lists each address
            // followed by ", ".
            Assert.Equal("\"Me\" <" + email.email + ">, ", Text(form, "autoCompleteTextBoxTO"));
            Assert.Equal("carl@example.org, ", Text(form, "autoCompleteTextBoxCC"));
            Assert.Equal("", Text(form, "autoCompleteTextBoxBCC"));
            // The date label must match the attachment's own user-facing formatting.
            Assert.Equal(att.GetAttachmentStringDateAsUserString(), Text(form, "labelDate"));
            Assert.Equal("report.txt", Text(form, "labelAttachments"));
            Assert.Equal("see attached", Get<MSDN.Html.Editor.HtmlEditorControl>(form, "htmlEditorControl").BodyHtml);
            Assert.True(Get<Button>(form, "buttonReply").Visible && Get<Button>(form, "buttonReply").Enabled);
        }

        [Fact]
        public void ReplyAllLeavesOutTheOwnAccountReplyAnswersTheSenderAndCancelGoesBack()
        {
            Attachment att = Mail("Plans");
            AttachmentVersion version = att.getCurrentVersion();
            // Recipients are added in memory only; the own address in CC is upper-cased, so Reply
            // all must drop it regardless of case.
            version.recipients.Add(new AttachmentAddress(version, "Bob", "bob@example.org", AttachmentAddress.TypeOfAttachmentAddress.TO));
            version.recipients.Add(new AttachmentAddress(version, "Me", email.email.ToUpper(), AttachmentAddress.TypeOfAttachmentAddress.CC));
            version.recipients.Add(new AttachmentAddress(version, "Dan", "dan@example.org", AttachmentAddress.TypeOfAttachmentAddress.BCC));
            FmReplyNote form = Open(att);

            Click(form, "buttonReplayAll");
            Assert.Equal("Subject: Re: Plans", Text(form, "labelTitle"));
            Assert.Equal(email.email, Text(form, "labelFrom"));
            // Reply all puts the sender first, then the other TO addresses, each in angle brackets
            // without its name.
            Assert.Equal("<ann@example.org>, <bob@example.org>", Text(form, "autoCompleteTextBoxTO"));
            Assert.Equal("<carl@example.org>", Text(form, "autoCompleteTextBoxCC"));
            Assert.Equal("<dan@example.org>", Text(form, "autoCompleteTextBoxBCC"));

            Click(form, "buttonCancel");
            // Cancel restores the message asynchronously, so the test pumps until the title is
            // back.
            TestWindows.Pump(() => Text(form, "labelTitle") == "Subject: Plans", "back to the message", 30);
            Assert.Equal("\"Me\" <" + email.email + ">, ", Text(form, "autoCompleteTextBoxTO"));

            // Reply answers only the sender and clears CC.
            Click(form, "buttonReply");
            Assert.Equal("\"Ann Sender\" <ann@example.org>", Text(form, "autoCompleteTextBoxTO"));
            Assert.Equal("", Text(form, "autoCompleteTextBoxCC"));
            // The plain-text message is quoted below the room for the answer.
            Assert.Equal("\r\n\r\n\r\nsee attached", Get<MSDN.Html.Editor.HtmlEditorControl>(form, "htmlEditorControl").BodyHtml);
        }

        [Fact]
        public void ForwardThenSendDeliversTheMailWithTheFileToTheSmtpSink()
        {
            string subject = "Forward me " + Path.GetRandomFileName();
            FmReplyNote form = Open(Mail(subject));
            Click(form, "buttonForward");
            // The address is typed in the "Name <address>, " form the field itself uses.
            Get<TextBox>(form, "autoCompleteTextBoxTO").Text = "Bob <bob@example.org>, ";

            Click(form, "buttonSend");
            // Refused at the licence check, Send is pressed again as the message asks.
            SentToTheLicenceCheck();
            // Cleared so the second wait doesn't match the first refusal's box.
            shown.Clear();
            Click(form, "buttonSend");

            // Behind the licence check, the mail goes out as IMAPUtils.sendEmail sends it.
            Chilkat.MailMan mailMan = new Chilkat.MailMan { SmtpHost = email.smptName, SmtpPort = (int)email.smptPort, SmtpUsername = email.email, SmtpPassword = email.password, StartTLS = true };
            Assert.True(mailMan.SendEmail(SentToTheLicenceCheck()), mailMan.LastErrorText);
            MimeMessage received = null;
            // Each .eml in the sink is loaded until one has the "Fw: " subject; the assignment
            // inside the lambda keeps that message for the asserts.
            TestWindows.Pump(() => (received = Directory.GetFiles("/var/lib/welvera-test/smtp", "*.eml").Select(f => MimeMessage.Load(f))
                .FirstOrDefault(m => m.Subject == "Fw: " + subject)) != null, "mail in the SMTP sink", 30);
            Assert.Equal(email.email, received.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.org", received.To.Mailboxes.Single().Address);
            // Single asserts that exactly one file was attached.
            MimePart file = received.Attachments.OfType<MimePart>().Single();
            Assert.Equal("report.txt", file.FileName);
            Assert.Equal("the report", new StreamReader(file.Content.Open()).ReadToEnd());
        }

        [Fact]
        public void SendRefusesAMalformedAddressAndAMissingFileUnlessTheFileWasRemoved()
        {
            Attachment att = Mail("Refusals");
            FmReplyNote form = Open(att);
            Click(form, "buttonForward");
            TextBox to = Get<TextBox>(form, "autoCompleteTextBoxTO");

            // Without an @ the address check fails first, giving the first recorded box.
            to.Text = "bob at example.org";
            Click(form, "buttonSend");

            // A suggestion's name may hold a comma.
            to.Text = "\"Smith, John\" <john@example.org>, ";
            // With a valid address, the deleted file makes the next send fail at the attachment
            // step, giving the second box.
            File.Delete(att.AbsolutPath());
            Click(form, "buttonSend");
            // Both boxes appear in this order, and the null thread shows that neither send reached
            // the licence check.
            Assert.Equal(new[] { "Invalid e-mail address in the 'To', 'Cc' or 'Bcc' field.", "Failed to attach file " + att.AbsolutPath() + " + because it not exists! Mail will not be sent." }, shown);
            Assert.Null(SendWorker.thread);

            // Once the attachment is removed, the missing file no longer stops the send; the mail
            // has no attachments and keeps the quoted name with its comma.
            Click(form, "buttonRemoveAttachment");
            Click(form, "buttonSend");
            Chilkat.Email sent = SentToTheLicenceCheck();
            Assert.Equal(0, sent.NumAttachments);
            Assert.Equal("\"Smith, John\" <john@example.org>", sent.GetTo(0));
        }

        [Fact]
        public void VersionsListEveryVersionWithTheCurrentOneBold()
        {
            // Built from JSON rather than from a mailbox: version 72 comes first and is not
            // current, version 71 is current and has no "to" recipients.
            Attachment att = new Attachment(JObject.Parse(@"{ id: 7, name: 'plan.txt', emailId: " + email.id + @", path: '\\', versions: [
                { id: 72, attachmentId: 7, name: 'plan.txt', emailDate: 1700003600, emailFolder: 'INBOX', currentVersion: false,
                  recipients: [ { email: 'bob@example.org', name: 'Bob', type: 'from' }, { email: 'ann@example.org', type: 'to' }, { email: 'carl@example.org', type: 'to' } ] },
                { id: 71, attachmentId: 7, name: 'plan.txt', emailDate: 1700000000, emailFolder: 'INBOX', currentVersion: true,
                  recipients: [ { email: 'dan@example.org', type: 'from' } ] } ] }"));

            FmVersions form = new FmVersions(att);
            forms.Add(form);

            ListView list = Get<ListView>(form, "listViewVersions");
            // Rows follow the versions' order; the sender shows its name when it has one, "to"
            // addresses are joined with ", ", the version without "to" shows the account's
            // address, and bold marks the current version.
            Assert.Equal(new[] { "plan.txt|Bob|ann@example.org, carl@example.org|False", "plan.txt|dan@example.org|" + email.email + "|True" },
                list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text + "|" + i.Font.Bold));
            // The date column is formatted by DateUtil from emailDate, here 1700000000 for row 1.
            Assert.Equal(Utils.DateUtil.timeStampToLocaDateTimeToShowForUserOrSetFileProperties(1700000000).ToString(), list.Items[1].SubItems[3].Text);
            // Each row's Tag holds the version object itself, not a copy.
            Assert.Same(att.versions[0], list.Items[0].Tag);
        }
        [Fact]
        public void SetAsCurrentChangesTheCurrentVersionAndTheFileAndAServerErrorIsShown()
        {
            WelveraServer.WelveraServer server = new WelveraServer.WelveraServer();
            TestServer.Start(server);
            // Collects the program's clients so the finally block can wait for them and close
            // them.
            List<WebSocketClient> clients = new List<WebSocketClient>();
            PropertyInfo appIcon = typeof(Program).GetProperty("appIcon");
            try
            {
                // Behind the check: the seeded mails in a fresh mailbox, whose connection the
                // seeded mailbox's downloads get. As the program: a tray icon, every file listed and
                // its current version downloaded.
                EmailAddress seeded = new EmailAddress { id = 1, email = TestServer.User }, fresh = new EmailAddress { email = "v" + Path.GetRandomFileName().Replace(".", "") + "@welvera.test" };
                // 120 seeded mails; numbers divisible by 40 (40, 80, 120) get two versions, the
                // others one, and every fourth mail goes to Work. So seeded-40 has two versions
                // and version 2 is current.
                for (int n = 1; n <= 120; n++)
                {
                    for (int v = 1; v <= (n % 40 == 0 ? 2 : 1); v++)
                    {
                        TestMailbox.Append(fresh, n % 4 == 0 ? "Work" : "INBOX", "Seeded attachment " + n, "seed-" + n + "-" + v + "@localhost", ("seeded-" + n + ".txt", "Welvera seeded attachment " + n + " version " + v + "\n"));
                    }
                }
                Pools.getPool(Pools.PoolType.searchAndDownload).addEmail(seeded, "searchAndDownload");
                // The fresh mailbox's logged-in session is wrapped as a connection for account id
                // 1, so downloads for the server's seeded user read the fresh mailbox.
                Pools.getPool(Pools.PoolType.searchAndDownload).getConnection("1").Release(new IMAPConnection(seeded) { imap = TestMailbox.Connected(fresh).imap });
                // With Mono's few pool threads the downloads starved the socket's pong, and the
                // client's IsAlive check then closed the connection (the client's matter).
                ThreadPool.SetMinThreads(64, 64);
                // A tray icon is created with the property type's parameterless constructor, as
                // the program has one.
                appIcon.SetValue(null, Activator.CreateInstance(appIcon.PropertyType));
                Program.preferences.wsUrl = "ws://127.0.0.1:8080/bt-api-1.0/api";
                // Resetting both sync markers makes the client do a full get-files pass; WaitFor
                // then blocks until that pass sets the flag.
                Program.preferences.firstFullSynchronizationOfGetFilesWasMade = false;
                Program.preferences.unixDateTimeWhenLastGetFilesWasFinishedFully = 0;
                TestServer.ProgramClient(clients);
                TestServer.WaitFor(() => Program.preferences.firstFullSynchronizationOfGetFilesWasMade, "files downloaded");
                Attachment att = DataCache.files.getAll().Single(a => a.name == "seeded-40.txt");
                Func<string> onDisk = () => File.ReadAllText(att.AbsolutPath()).TrimEnd();
                Assert.Equal("Welvera seeded attachment 40 version 2", onDisk());
                FmVersions form = new FmVersions(att);
                forms.Add(form);
                form.Show();
                ListView list = Get<ListView>(form, "listViewVersions");
                Button setCurrent = Get<Button>(form, "buttonSetCurrent");
                // Selecting a row in code raises no mouse click, so the form's private MouseClick
                // handler is invoked directly, with null event args, before the button is clicked.
                Action<int> setAsCurrent = row =>
                {
                    list.SelectedItems.Clear();
                    list.Items[row].Selected = true;
                    typeof(FmVersions).GetMethod("listViewVersions_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { list, null });
                    setCurrent.PerformClick();
                };

                // A version the server doesn't know is refused: the error is shown, nothing changes.
                long olderId = att.versions[1].id;
                // Id 999999 stands in for a version the server doesn't know; the real id is
                // restored afterwards.
                att.versions[1].id = 999999;
                setAsCurrent(1);
                // The refusal is done only when the error was shown, the button is enabled again
                // and the loading picture is hidden.
                TestWindows.Pump(() => shown.Contains("Server error. Please try again later.") && setCurrent.Enabled && !Get<Control>(form, "pictureBoxLoading").Visible, "server error shown", 30);
                Assert.Same(att.versions[0], att.getCurrentVersion());
                Assert.Equal("Welvera seeded attachment 40 version 2", onDisk());

                att.versions[1].id = olderId;
                setAsCurrent(1);
                // Success moves the bold font from row 0 to row 1, and the file on disk now holds
                // version 1.
                TestWindows.Pump(() => setCurrent.Enabled && list.Items[1].Font.Bold && !list.Items[0].Font.Bold, "older version made current", 30);
                Assert.Same(att.versions[1], att.getCurrentVersion());
                Assert.Equal("Welvera seeded attachment 40 version 1", onDisk());

                // With no answer (server gone) it waits: an earlier answer doesn't count for it.
                server.Stop();
                setAsCurrent(0);
                // About 2 seconds of pumping (100 rounds of 20 ms) with no answer; the spinner
                // stays visible, the button stays disabled and nothing changes.
                for (int i = 0; i < 100; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.True(Get<Control>(form, "pictureBoxLoading").Visible && !setCurrent.Enabled);
                Assert.Same(att.versions[1], att.getCurrentVersion());
                Assert.Equal("Welvera seeded attachment 40 version 1", onDisk());
            }
            finally
            {
                ((IDisposable)appIcon.GetValue(null))?.Dispose();
                // Disposes the tray icon and clears the static property, so later tests don't see
                // an icon from this one.
                appIcon.SetValue(null, null);
                foreach (WebSocketClient client in clients)
                {
                    // Each client must finish synchronizing before it is closed; the server is
                    // stopped last.
                    TestServer.WaitFor(() => TestServer.Synchronized(client), "client synchronized");
                    client.close();
                }
                server.Stop();
            }
        }
    }
}
