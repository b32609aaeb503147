/*
 * Runs the IMAP scan, download, delete and idle paths against a loopback mailbox, each test
 * starting from a fresh temporary folder and an account with a random id and address. The
 * constructor points Program.preferences at that folder and swaps in a web-socket client that only
 * builds and logs its requests. It also clears the static caches and gives both download pools a
 * logged-in connection for the account. A log4net MemoryAppender shared by the class captures the
 * logged "sending: " lines, and AddFileRequests picks out the add_file ones to see which
 * attachments would have been reported. Reflection reaches private members of IMAPPoolIdle so that
 * idle rounds run on the test's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Appender;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Imap;
using Welvera.Models;
using Welvera.WSClient;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// Needs the loopback dovecot of tests/start-hosts.sh (any user, password "welvera-test"). Work
    /// behind the licence check starts from Chilkat.Imap objects the test connects and logs in itself.
    /// </summary>
    public class ImapTests
    {
        /// <summary>
        /// Taken from TestMailbox so that the account set up here and the mail appended by
        /// TestMailbox use the same server.
        /// </summary>
        private const string Host = TestMailbox.Host;
        /// <summary>
        /// Static, so StartLog runs once for the class and every test reads and clears the same
        /// appender.
        /// </summary>
        private static readonly MemoryAppender log = StartLog();
        private readonly string folder;
        private readonly EmailAddress email;

        private static MemoryAppender StartLog()
        {
            // BasicConfigurator attaches the appender to log4net's root logger, so any logger's
            // messages reach it.
            MemoryAppender appender = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(appender);
            return appender;
        }

        /// <summary>
        /// xUnit builds a new instance for each fact, so every test gets its own folder, account
        /// and pool connections.
        /// </summary>
        public ImapTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            // A random name keeps each test's files apart from those of other tests and earlier
            // runs.
            folder = Path.Combine(Path.GetTempPath(), "welvera-imap-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Program.preferences = new Preferences { folderLocation = folder };
            // Not connected: requests are built and logged ("sending: ..."), then dropped.
            typeof(Program).GetProperty("wsClient").SetValue(null, new WebSocketClient("ws://127.0.0.1:9/none"));
            // DataCache is static and outlives one test, so entries from an earlier test are
            // removed first.
            DataCache.files.Clear();
            DataCache.emails.clear();
            // The random id keeps rows that earlier runs left in the shared SQLite tables out of
            // filters on emailId. The random address makes the server open a new, empty mailbox
            // for this user.
            email = new EmailAddress { id = new Random().Next(1000, 1000000), email = "t" + Path.GetRandomFileName().Replace(".", "") + "@welvera.test", password = "welvera-test", imapName = Host, imapPort = 993 };
            DataCache.emails.add(email);
            // For each of the two pool types, the account is registered under the type's name,
            // then one logged-in connection is released into it under the account id string, so
            // code that takes a connection from the pool finds one ready.
            foreach (Pools.PoolType type in new[] { Pools.PoolType.download, Pools.PoolType.searchAndDownload })
            {
                Pools.getPool(type).addEmail(email, type.ToString());
                Pools.getPool(type).getConnection(email.id.ToString()).Release(Connected());
            }
            // Setup's own log lines are dropped so that counts of add_file requests cover only the
            // test body.
            log.Clear();
        }

        private IMAPConnection Connected()
        {
            // Each call opens and logs in a new connection, separate from the ones held by the
            // pools.
            return TestMailbox.Connected(email);
        }

        private void Append(string mailbox, string subject, params (string name, string text)[] files)
        {
            // Puts one mail with this subject into the mailbox, with one attachment per (name,
            // text) pair.
            TestMailbox.Append(email, mailbox, subject, null, files);
        }

        private static List<string> AddFileRequests()
        {
            // Reads every captured event on each call, so the result covers everything logged
            // since the last log.Clear().
            return log.GetEvents().Select(e => e.RenderedMessage).Where(m => m.StartsWith("sending: ") && m.Contains("add_file")).ToList();
        }

        private string Text(params string[] parts)
        {
            // Joins the parts under folder, so Text("Work", "d.doc") reads folder/Work/d.doc.
            return File.ReadAllText(Path.Combine(new[] { folder }.Concat(parts).ToArray()));
        }

        [Fact]
        public void ScanSavesEveryAttachmentOnceAndGoesOnFromTheScannerRow()
        {
            Append("INBOX", "first", ("a.pdf", "A one"), ("b.txt", "B"));
            Append("INBOX", "second", ("a.pdf", "A two"));
            Append("Work", "work", ("d.doc", "D"));
            Append("Trash", "thrown away", ("t.txt", "T"));

            // scan_synchronous completes the scan on the test thread, so the checks below see its
            // results directly.
            new ImapOperations().scan_synchronous(email);

            Assert.Equal("A one", Text("a.pdf"));
            Assert.Equal("B", Text("b.txt"));
            Assert.Equal("D", Text("Work", "d.doc"));
            Assert.False(Directory.Exists(Path.Combine(folder, "Trash")));
            // The second a.pdf has another attachment's path: it is saved under a special name.
            string renamed = Directory.GetFiles(folder).Select(Path.GetFileName).Single(n => n.StartsWith("a attached on "));
            Assert.EndsWith("_2.pdf", renamed);
            Assert.Equal("A two", Text(renamed));

            // Four attachments: a.pdf, b.txt, the renamed a.pdf and d.doc; t.txt from Trash is not
            // counted.
            Assert.Equal(4, DataCache.files.count(email.id));
            List<Attachment> rows = SQLiteUtils.getAllAttachments().Where(a => a.emailId == email.id).ToList();
            Assert.Equal(4, rows.Count);
            AttachmentVersion work = rows.Single(a => a.name == "d.doc").versions.Single();
            Assert.Equal("Work", work.emailFolder);
            // The stored checksum must match the file written into the Work subfolder.
            Assert.Equal(Utils.MD5Checksum.getMD5Checksum(Path.Combine(folder, "Work", "d.doc")), work.fileChecksum);
            // The addresses come from the mail that TestMailbox.Append builds, kept in the order
            // FROM, TO, CC.
            Assert.Equal(new[] { "FROM ann@example.org", "TO " + email.email, "CC carl@example.org" },
                work.recipients.Select(r => r.type + " " + r.email));
            Assert.Equal(4, AddFileRequests().Count);
            Assert.Contains(AddFileRequests(), r => r.Contains("d.doc") && r.Contains("Work"));

            // Rescans, even with nothing in memory, start after the last scanned mail.
            log.Clear();
            // With the in-memory cache empty, the rescan's starting point must come from what the
            // first scan stored.
            DataCache.files.Clear();
            new ImapOperations().scan_synchronous(email);
            // Nothing new was appended, so no attachment is reported again.
            Assert.Empty(AddFileRequests());
            Append("INBOX", "third", ("e.txt", "E"));
            new ImapOperations().scan_synchronous(email);
            Assert.Equal("E", Text("e.txt"));
            // Only the attachment of the mail appended after the last scan is reported.
            Assert.Single(AddFileRequests());
        }

        [Fact]
        public void VersionsAreFoundByUidOrMessageIdAndDownloaded()
        {
            Append("INBOX", "old", ("r.pdf", "version one"));
            Append("INBOX", "new", ("r.pdf", "version two"));
            new ImapOperations().scan_synchronous(email);
            // The first mail appended to the fresh INBOX gets UID 1, which tells the two
            // same-named attachments apart.
            Attachment older = DataCache.files.getAll().Single(a => a.getCurrentVersion().messageUid == 1);
            Attachment newer = DataCache.files.getAll().Single(a => a != older);
            AttachmentVersion first = older.getCurrentVersion();

            Assert.Equal(first.messageId, IMAPUtils.search(first).GetHeaderField("Message-Id"));
            // With only two mails in INBOX, UID 99 matches none, so search has to find the mail by
            // its Message-Id.
            first.messageUid = 99;
            Assert.Equal(first.messageId, IMAPUtils.search(first).GetHeaderField("Message-Id"));

            // An older version goes where it is asked to go.
            string temp = Path.Combine(folder, "older.pdf");
            Assert.True(new ImapOperations().DownloadFile_specificAttachmentVersion(first, temp));
            Assert.Equal("version one", File.ReadAllText(temp));

            // Downloading a known file writes it when missing, and replaces other content only when asked.
            string path = newer.AbsolutPath();
            File.Delete(path);
            // With the third argument false, a missing file is written back but existing content
            // is left alone, as the next two checks show.
            ImapOperations.DownloadFile_WhichExistsInDataCache(newer, 0, false);
            Assert.Equal("version two", File.ReadAllText(path));
            File.WriteAllText(path, "edited");
            ImapOperations.DownloadFile_WhichExistsInDataCache(newer, 0, false);
            Assert.Equal("edited", File.ReadAllText(path));
            // With true, the edited content is replaced by the downloaded version.
            ImapOperations.DownloadFile_WhichExistsInDataCache(newer, 0, true);
            Assert.Equal("version two", File.ReadAllText(path));
        }

        [Fact]
        public void DeletingAnEmailFlagsItInItsOwnFolder()
        {
            Append("INBOX", "inbox mail", ("i.txt", "I"));
            Append("Work", "work mail", ("w.txt", "W"));
            new ImapOperations().scan_synchronous(email);
            AttachmentVersion work = DataCache.files.getAll().Single(a => a.name == "w.txt").getCurrentVersion();
            // The pool's connection is left on INBOX, where UID 1 is another mail.
            IMAPUtils.GetMessageCount("INBOX", email.id.ToString());

            Assert.True(IMAPUtils.deleteEmail(work));
            // A separate connection checks the flags, so the pool connection's selected mailbox
            // does not affect the result.
            Chilkat.Imap check = Connected().imap;
            Assert.True(check.SelectMailbox("Work"));
            // The second argument asks Chilkat for UIDs; only the count is compared.
            Assert.Equal(1, check.Search("DELETED", true).Count);
            Assert.True(check.SelectMailbox("INBOX"));
            Assert.Equal(0, check.Search("DELETED", true).Count);
        }

        [Fact]
        public void NewMailSeenByIdleIsDownloaded()
        {
            // The connection is put into IDLE on INBOX before the mail arrives, as the idle pool
            // expects of the connections it watches.
            IMAPConnection watching = Connected();
            watching.folder = "INBOX";
            Assert.True(watching.imap.SelectMailbox("INBOX") && watching.imap.IdleStart());
            IMAPPoolIdle idle = Idle(watching);

            Append("INBOX", "arrived", ("new.pdf", "fresh"));
            string path = Path.Combine(folder, "new.pdf");
            // Each tick is one round of the pool's timer; the loop stops once the file exists, or
            // after 30 rounds.
            for (int i = 0; i < 30 && !File.Exists(path); i++)
            {
                Tick(idle);
            }
            Assert.Equal("fresh", File.ReadAllText(path));
            // The idle download reports the new attachment once.
            Assert.Single(AddFileRequests());
        }

        [Fact]
        public void AnIdleConnectionClosedFromOutsideIsNotReconnected()
        {
            IMAPConnection watching = Connected();
            IMAPPoolIdle idle = Idle(watching);
            // close removes the connection under the same key that Idle used, the account id
            // string.
            Assert.True(idle.close(email.id.ToString()));
            Tick(idle);
            Assert.False(watching.isConnected());
            // After the tick, the closed connection must not be treated as dropped and reopened.
            Assert.DoesNotContain(log.GetEvents(), e => e.RenderedMessage.Contains("Reconnecting"));
        }

        private IMAPPoolIdle Idle(IMAPConnection watching)
        {
            IMAPPoolIdle idle = new IMAPPoolIdle();
            Field<System.Collections.Concurrent.ConcurrentDictionary<string, EmailAddress>>(idle, "emails")[email.id.ToString()] = email;
            Field<System.Collections.Concurrent.ConcurrentDictionary<string, IMAPConnection>>(idle, "connections")[email.id.ToString()] = watching;
            return idle;
        }

        private static void Tick(IMAPPoolIdle idle)
        {
            // Invokes the private timer handler with a null argument, running one round on the
            // test's thread instead of waiting for the timer.
            typeof(IMAPPoolIdle).GetMethod("timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(idle, new object[] { null });
        }

        private static T Field<T>(object o, string name)
        {
            // GetField returns null when no such private instance field exists, so a renamed field
            // fails here with a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void TheLicenceCheckStopsConnectCheckAndSend()
        {
            Chilkat.Imap imap = new Chilkat.Imap();
            Assert.False(imap.UnlockComponent("any code"));
            Assert.Contains("licence", imap.LastErrorText);
            Assert.False(new Chilkat.MailMan().UnlockComponent("any code"));

            bool invalidPassword;
            Assert.False(new IMAPConnection(email).Connect(false, out invalidPassword));
            // The failed connection is not reported as a wrong password.
            Assert.False(invalidPassword);
            Assert.False(IMAPUtils.checkEmail(email, new EmailProtocol { imap = Host, imapPort = 993 }));
            string file = Path.Combine(folder, "share.txt");
            File.WriteAllText(file, "shared");
            Assert.False(IMAPUtils.sendEmail(new List<Recipient>(), file, email));
        }

        [Fact]
        public void AFileListWithNothingNewStillRecordsTheFinishedSync()
        {
            // GetFilesCallEndedThatsAll uses Program.appIcon, so the property gets a new instance
            // of its declared type. The finally block disposes it and resets it to null even when
            // an assert fails.
            PropertyInfo appIcon = typeof(Program).GetProperty("appIcon");
            appIcon.SetValue(null, Activator.CreateInstance(appIcon.PropertyType));
            try
            {
                // The server's first page is empty, so no metadata came before the end.
                new ImapOperations_DownloadAttachmentsForGetFilesCall().GetFilesCallEndedThatsAll(1700000000);
                // The time passed in is stored as given, and the first full sync is recorded as
                // made.
                Assert.Equal(1700000000, Program.preferences.unixDateTimeWhenLastGetFilesWasFinishedFully);
                Assert.True(Program.preferences.firstFullSynchronizationOfGetFilesWasMade);
            }
            finally
            {
                ((IDisposable)appIcon.GetValue(null)).Dispose();
                appIcon.SetValue(null, null);
            }
        }

        /// <summary>
        /// Exit or Change User while a mailbox's scan starts: the pools give no connection any
        /// more, and the scan's thread ends without an error that would end the program.
        /// </summary>
        [Fact]
        public void AScanStartedAtExitEndsQuietly()
        {
            // The test passes if scan_synchronous returns without throwing. The finally block
            // resets the flag so later tests in the same process can scan.
            Program.pleaseExit = true;
            try
            {
                new ImapOperations().scan_synchronous(email);
            }
            finally
            {
                Program.pleaseExit = false;
            }
        }
    }
}
