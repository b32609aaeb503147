/*
 * Runs WebSocketClient against an in-process WelveraServer through TestServer. It covers login,
 * signup, synchronization, notifications between sessions, field updates, favorites and
 * virtual-file shortcuts. Each test instance starts the server and points Program.preferences at
 * its URL and at a fresh temporary folder with no stored credentials. Every client opened through
 * the helpers is recorded in clients. Dispose waits for clients holding an access token to finish
 * synchronizing, then closes all clients and stops the server, even when a wait fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Welvera.WSClient;
using Xunit;
using static Welvera.Tests.TestServer;

namespace Welvera.Tests
{
    /// <summary>
    /// The WebSocket client against the server stand-in, started in this process on 127.0.0.1:8080
    /// with its seed: user welvera@localhost / welvera-test, mailboxes welvera@localhost (id 1,
    /// primary) and archive@localhost (id 2), 120 files.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly WelveraServer.WelveraServer server = new WelveraServer.WelveraServer();
        /// <summary>
        /// The helpers add each client they open here, so Dispose can close all of them.
        /// </summary>
        private readonly List<WebSocketClient> clients = new List<WebSocketClient>();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "welvera-server-" + Path.GetRandomFileName());

        public ServerTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            Directory.CreateDirectory(folder);
            TestServer.Start(server);
            // The username and password are null, so nothing is stored unless a helper supplies
            // credentials.
            Program.preferences = new Preferences { wsUrl = "ws://127.0.0.1:8080/bt-api-1.0/api", folderLocation = folder, username = null, password = null };
        }

        /// <summary>Logged-in clients finish their sync first, so none writes to the caches after the test.</summary>
        public void Dispose()
        {
            try
            {
                foreach (WebSocketClient client in clients.Where(c => !String.IsNullOrEmpty(c.user.accessToken)))
                {
                    WaitFor(() => Synchronized(client), "client synchronized");
                    client.close();
                }
            }
            finally
            {
                // Runs even when a wait above times out, so every client is closed and the server
                // stops before the next test starts.
                clients.ForEach(c => c.close());
                server.Stop();
            }
        }

        private WebSocketClient Connect(bool storedCredentials)
        {
            return TestServer.Connect(storedCredentials, clients);
        }

        private WebSocketClient ProgramClient()
        {
            return TestServer.ProgramClient(clients);
        }

        [Fact]
        public void LoginRequestAndResponseRoundTrip()
        {
            WebSocketClient client = Connect(false);

            client.requestLogin(User, Password, true);

            Assert.True(client.loginSignal.WaitOne(10000));
            Assert.Null(client.loginSignupError);
            Assert.Equal(User, client.user.email);
            Assert.Equal(1, client.user.id);
            Assert.False(String.IsNullOrEmpty(client.user.code));
            // Login returns a code but no access token; the token comes from the separate
            // requestGetAccessToken request.
            Assert.Null(client.user.accessToken);
        }

        [Fact]
        public void RefusedLoginAndAccessCodeSetTheErrorAndReleaseTheSignal()
        {
            WebSocketClient client = Connect(false);

            client.requestLogin(User, "wrong", true);
            Assert.True(client.loginSignal.WaitOne(10000));
            Assert.Equal("Wrong email or password.", client.loginSignupError);

            // The login and access-code requests share one signal and one error field, so both are
            // cleared first; a signal left set would let the next wait pass before the answer
            // arrives.
            client.loginSignal.Reset();
            client.loginSignupError = null;
            client.requestGetAccessToken(new LoggedUser { code = "no-such-code" });
            Assert.True(client.loginSignal.WaitOne(10000));
            Assert.Equal("Server error. Please try again later.", client.loginSignupError);
        }

        [Fact]
        public void SignupOfNewEmailSucceedsAndOfUsedEmailIsRefused()
        {
            WebSocketClient client = Connect(false);
            EmailProtocol local = new EmailProtocol { id = 1 };

            client.requestSignup("new@localhost", "new-pass", null, null, local);
            Assert.True(client.signupSignal.WaitOne(10000));
            Assert.Null(client.loginSignupError);
            Assert.Equal("new@localhost", client.user.email);
            Assert.False(String.IsNullOrEmpty(client.user.code));

            // Cleared again so that the wait below ends only on the second signup's answer.
            client.signupSignal.Reset();
            client.requestSignup(User, "other", null, null, local);
            Assert.True(client.signupSignal.WaitOne(10000));
            Assert.Equal("This email is already used.", client.loginSignupError);
        }

        [Fact]
        public void LoginSynchronizesProtocolsMailboxesAndEveryPageOfFiles()
        {
            // The caches are emptied so that everything asserted afterwards comes from this
            // login's synchronization.
            DataCache.files.Clear();
            DataCache.emails.clear();
            DataCache.protocols.Clear();

            WebSocketClient client = Connect(true);

            WaitFor(() => Synchronized(client), "every page of files");
            // Synchronized must still hold half a second later, which shows that no page was
            // requested after the empty one.
            Thread.Sleep(500);
            Assert.True(Synchronized(client), "no page asked for after the empty one");
            Assert.Contains(DataCache.files.getAll(), a => a.name == "seeded-120.txt");
            Assert.Equal("127.0.0.1", DataCache.protocols.get(1).imap);
            // The mailbox primary flags arrive on their own, so they are waited for rather than
            // asserted at once.
            WaitFor(() => DataCache.emails.get(User).primary && !DataCache.emails.get("archive@localhost").primary, "mailboxes");
            // The seed gives seeded-40 two versions; the current one is the second message, in
            // folder Work.
            Attachment twoVersions = DataCache.files.getAll().First(a => a.name == "seeded-40.txt");
            Assert.Equal(2, twoVersions.versions.Count);
            Assert.Equal("Work", twoVersions.getCurrentVersion().emailFolder);
            Assert.Equal("<seed-40-2@localhost>", twoVersions.getCurrentVersion().messageId);
        }

        [Fact]
        public void FileAddedInOneSessionReachesTheOtherAsNotification()
        {
            WebSocketClient first = Connect(true);
            WebSocketClient second = Connect(true);
            // The attachment has no id yet; the cache entry counts only once it has an id above
            // zero, taken from the server's notification.
            Attachment att = new Attachment { name = "report.pdf", emailId = 1, extension = "pdf", path = Path.Combine(folder, "report.pdf") };
            AttachmentVersion version = new AttachmentVersion(att) { name = "report.pdf", messageId = "<report@localhost>", emailFolder = "INBOX", fileChecksum = "0123456789abcdef0123456789abcdef", size = 10, emailDate = 1700000000 };
            version.recipients.Add(new AttachmentAddress(version, "Ann", "ann@localhost", AttachmentAddress.TypeOfAttachmentAddress.FROM));
            att.addVersion(version);

            second.requestAddFile(version);

            WaitFor(() => DataCache.files.getAll().Any(a => a.name == "report.pdf" && a.id > 0), "file from the notification");
            // The other session's ignoredResponse records the notification; the session that added
            // the file gets none about it.
            Assert.Contains(first.ignoredResponse, n => n.Contains("report.pdf"));
            Assert.DoesNotContain(second.ignoredResponse, n => n.Contains("report.pdf"));
        }

        [Fact]
        public void UpdateFieldIsConfirmedOrRefused()
        {
            WebSocketClient client = ProgramClient();

            // Asks to change the primary field of mailbox row 2; requesting the mailbox list again
            // refreshes the cache, where archive@localhost must become primary and the user's
            // mailbox lose it.
            client.requestUpdateField(2, "email", "primary", "1", "1", "0");
            Assert.True(client.updateFieldSignal.WaitOne(10000));
            Assert.Null(client.updateFieldError);
            client.requestGetMailbox(0);
            WaitFor(() => DataCache.emails.get("archive@localhost").primary && !DataCache.emails.get(User).primary, "primary moved");

            client.updateFieldSignal.Reset();
            Attachment att = DataCache.files.getAll().First(a => a.name == "seeded-80.txt");
            // An update naming a version id that does not exist is refused with the generic server
            // error.
            client.requestUpdateField(999999, "attachment_version", "current_version", "1", "1", "0", "attachment_id", att.id.ToString());
            Assert.True(client.updateFieldSignal.WaitOne(10000));
            Assert.Equal("Server error. Please try again later.", client.updateFieldError);
        }

        [Fact]
        public void AddFavoriteIsAppliedFromTheServersAnswer()
        {
            WebSocketClient client = ProgramClient();
            Attachment cached = DataCache.files.getAll().First(a => a.name == "seeded-7.txt");
            Assert.False(cached.favorite);

            // Only the id and the favorite flag are sent, on a new Attachment; the cached one
            // changes only when the server's answer is applied.
            client.requestAddFavorite(new Attachment { id = cached.id, favorite = true });

            WaitFor(() => DataCache.files.getById(cached.id).favorite, "favorite set");
        }

        [Fact]
        public void VirtualFileNotificationLeavesShortcutInsideTheFolderOnly()
        {
            // This client is never connected; the notification handler is called directly with a
            // JSON item.
            WebSocketClient client = new WebSocketClient(Program.preferences.wsUrl);
            JObject item = JObject.Parse("{\"notificationAction\": \"create\", \"attachmentId\": 777, \"id\": 777, \"name\": \"remote file.txt\", \"emailId\": 1, \"fileChecksum\": \"d8ec950ef314639b1c449c725e953ecc\", \"size\": 777}");

            client.responseVirtualFileNotification(item);
            // The same item again, now with a name that climbs out of the folder, must leave no
            // shortcut beside it; the first call leaves "remote file.txt.lnk" inside the folder
            // and a cache entry with id 777.
            item["name"] = "../outside.txt";
            client.responseVirtualFileNotification(item);

            Assert.True(File.Exists(Path.Combine(folder, "remote file.txt.lnk")));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(folder), "outside.txt.lnk")));
            Assert.Equal(777, DataCache.virtualFiles.getById(777).id);
        }
    }
}
