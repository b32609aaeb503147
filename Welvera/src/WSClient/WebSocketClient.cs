/*
 * Keeps one WebSocket connection to the server, builds JSON requests for login, signup, mailbox,
 * folder, file and rule actions, and routes each incoming message to a handler chosen by its
 * action. connect() opens the socket on a background thread. The server's "Connected successful"
 * greeting starts an automatic login. The LOGIN reply leads to an ACCESS_TOKEN request, and that
 * reply starts the sync chain of folders, mailboxes, paged files, rules and recipients. Replies
 * are handled on thread-pool tasks and stored in DataCache, while tray icon states show progress.
 * Each ManualResetEvent is set once the matching reply or error has been handled, and
 * processErrors fills the matching error string before it sets the signal.
 */
using CSharpAnalytics;
using Welvera.Cache;
using Welvera.Imap;
using Welvera.Models;
using Welvera.NotifyIcon;
using static Welvera.NotifyIcon.WelveraAppIcon;
using Welvera.Utils;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using WebSocketSharp;

namespace Welvera.WSClient {

    public class WebSocketClient {
        /// <summary>
        /// Logger named after the declaring type, which is found by reflection on the method that
        /// runs this initializer.
        /// </summary>
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until open() runs, and open() replaces it on each connect. isAlive and close check
        /// for null before use.
        /// </summary>
        private WebSocketSharp.WebSocket webSocketClient;
        private String wsUrl;
        /// <summary>
        /// The thread running open(). connect() aborts a live one before starting a new one, so
        /// only one connect attempt runs at a time.
        /// </summary>
        private System.Threading.Thread thread;

        /// <summary>
        /// Along with the three fields below, this is written by processErrors just before the
        /// matching signal is set, so a thread woken by that signal can read the reason. Nothing in
        /// this class clears them.
        /// </summary>
        public String loginSignupError;
        public String addMailboxError;
        public String setMailboxPasswordError;
        public String updateFieldError;

        public event EventHandler OnConnectedOrError;
        /// <summary>
        /// The "Connecting to server..." state. It is added by open() and released by the first
        /// message, by an error and by the close handler.
        /// </summary>
        IconState connectingToServerState;
        /// <summary>
        /// Stored by requestLogin. When true, a LOGIN reply sets loginSignal at once instead of
        /// asking for an access token. The automatic login after the greeting reuses the last value
        /// stored here.
        /// </summary>
        private bool onlyLogin;
        /// <summary>
        /// Set by the first successful message other than the greeting, so the FakeVirtualItems
        /// list is fed through responseVirtualFileNotification only once per instance.
        /// </summary>
        bool fakeVirtualItemAddedOnce;
        /// <summary>
        /// Each ACCESS_TOKEN reply creates a new one, after releasing any previous one. GET_FILES
        /// replies add it again and rewrite its text with the page number, and the last page
        /// releases it.
        /// </summary>
        IconState iconStateSyncingAfterConnect;
        /// <summary>
        /// Created lazily by the first incoming message and never set back to null here, so the
        /// "Connected. Logging in..." state is added only once per instance. It is released by
        /// ACCESS_TOKEN, error and close.
        /// </summary>
        IconState iconStateLoggingIn;

        /// <summary>
        /// Every authenticated request reads user.accessToken when it is built, so a request made
        /// before the ACCESS_TOKEN reply carries whatever token is held at that moment. LOGIN and
        /// SIGNUP replace this object with a copy, and ACCESS_TOKEN overwrites only its token.
        /// </summary>
        public LoggedUser user = new LoggedUser();

        /// <summary>
        /// All six events start unset and are manual-reset, so once set they stay set until
        /// something calls Reset. This class sets them and never resets them.
        /// </summary>
        public System.Threading.ManualResetEvent startUploadSignal = new System.Threading.ManualResetEvent(false);
        public System.Threading.ManualResetEvent loginSignal = new System.Threading.ManualResetEvent(false);
        public System.Threading.ManualResetEvent signupSignal = new System.Threading.ManualResetEvent(false);
        public System.Threading.ManualResetEvent addMailboxSignal = new System.Threading.ManualResetEvent(false);
        public System.Threading.ManualResetEvent setMailboxPasswordSignal = new System.Threading.ManualResetEvent(false);
        public System.Threading.ManualResetEvent updateFieldSignal = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Holds the trimmed JSON text of every attachment_version notification already handled.
        /// Its own lock guards both the test and the add.
        /// </summary>
        public List<String> ignoredResponse = new List<string>();

        /// <summary>
        /// Static, so it is shared by every instance. The first GET_MAILBOX_PASS reply in the
        /// process sets it, and the full-scan thread is started only then.
        /// </summary>
        static bool fullScanStarted = false;

        /// <summary>
        /// Set when the ACCESS_TOKEN reply starts the file paging. It is passed to
        /// GetFilesCallEndedThatsAll when a GET_FILES reply brings no files.
        /// </summary>
        long dateStartedGetFiles_unixTime;
        /// <summary>
        /// Written on a task thread after the SQLite attachments have been loaded. volatile makes
        /// the write visible to other threads at once.
        /// </summary>
        volatile bool databaseLoaded = false;

        /// <summary>
        /// Only stores the URL. No socket exists until connect() runs open().
        /// </summary>
        public WebSocketClient(String url) {
            this.wsUrl = url;
        }

        /// <summary>
        /// Finalizer that closes the socket if one was ever created. Any exception is caught and
        /// logged, because an exception escaping a finalizer would end the process.
        /// </summary>
        ~WebSocketClient() {
            LOGGER.Debug("Clossing the connection.");

            try {
                if (webSocketClient != null) {
                    webSocketClient.Close();
                }
            } catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Records an analytics event, then runs open() on a new background thread, so the caller
        /// is not blocked by the handshake and the thread does not keep the process alive at exit.
        /// Any earlier connect thread still running is aborted first.
        /// </summary>
        public void connect() {
            AutoMeasurement.Client.TrackEvent("Connecting", "Websocket events", "Start of connecting");

            if (thread != null && thread.IsAlive) {
                thread.Abort();
            }

            thread = new System.Threading.Thread(() => {
                open(); 
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Returns false when no socket exists yet, and also when asking the socket throws, so
        /// callers get a plain yes or no.
        /// </summary>
        public bool isAlive() {
            if (webSocketClient == null) {
                return false;
            }

            try {
                return this.webSocketClient.IsAlive;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Page size passed as the items count of every GET_FILES request.
        /// </summary>
        int items = 100;
        /// <summary>
        /// Next page number for GET_FILES. It starts at 1 and is increased before each follow-up
        /// request. The ACCESS_TOKEN and GET_FILES branches share it, and here it only grows.
        /// </summary>
        int page = 1;

        /// <summary>
        /// Runs on the connect thread. When a tray icon exists, it adds the connecting state, then
        /// creates the socket. All four handlers are attached before Connect() so no early event is
        /// missed. Connect() runs the handshake on this thread. Any exception is logged and the
        /// thread ends.
        /// </summary>
        private void open() {
            try {
                if (Program.appIcon != null) {
                    connectingToServerState = new IconState();
                    connectingToServerState.additionalText_canBeNull = "Connecting to server...";
                    connectingToServerState.iconState = AppIconState.Connecting;
                    Program.appIcon.AddState(connectingToServerState);
                }
                webSocketClient = new WebSocketSharp.WebSocket(wsUrl);

                webSocketClient.OnError += webSocketClient_Error;
                webSocketClient.OnOpen += webSocketClient_Opened;
                webSocketClient.OnClose += webSocketClient_Closed;
                webSocketClient.OnMessage += webSocketClient_MessageReceived;

                LOGGER.Debug("Connecting to: " + wsUrl);
                // From here on the work is event driven: the server's greeting arrives in
                // webSocketClient_MessageReceived, and that starts the login.
                webSocketClient.Connect();
            } catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Serializes the request with ToString and passes it to send(String).
        /// </summary>
        public void send(WSRequest message) {
            this.send(message.ToString());
        }

        /// <summary>
        /// Does nothing if open() never ran. Closing raises the socket's close event, and
        /// webSocketClient_Closed then releases the connecting and logging-in states.
        /// </summary>
        public void close() {
            if (webSocketClient != null) {
                webSocketClient.Close();
            }
        }

        /// <summary>
        /// lock(this) makes sends run one at a time. The message handler takes the same lock for
        /// its icon states, so those sections and sends wait on each other.
        /// </summary>
        public void send(String str) {
            lock (this) {
                // Messages for login, access token, signup, setting a mailbox password and adding
                // a mailbox carry passwords or tokens, so they are kept out of the debug log. The
                // test is plain substring matching, so spacing must match exactly: the first three
                // markers have a space after the colon and the last two do not.
                if (!str.Contains("\"action\": \"login\"") &&
                    !str.Contains("\"action\": \"access_token\"") &&
                    !str.Contains("\"action\": \"signup\"") &&
                    !str.Contains("\"action\":\"set_mailbox_pass\"") &&
                    !str.Contains("\"action\":\"add_mailbox\"")
                    ) {
                    LOGGER.Debug("sending: " + str);
                }

                try {
                    try {
                        // Send reports failure by throwing when the connection is not open; only
                        // then is the socket asked whether it is alive, as a ping answered late
                        // under load would read as dead. Only a "not connected" failure closes the
                        // socket.
                        try {
                            webSocketClient.Send(str);
                        } catch (InvalidOperationException) {
                            if (!webSocketClient.IsAlive) {
                                throw new Exception("The socket is not connected");
                            }
                        }
                    } catch (Exception ex) {
                        // Every exception that reaches this point is swallowed. Only a message
                        // containing this text leads to closing the socket, and any other failure
                        // is dropped without a log line.
                        String exStr = "The socket is not connected";
                        String exMessageString = ex.Message;
                        if (exMessageString.Contains(exStr)) {
                            try {
                                // Closing fires webSocketClient_Closed, which only releases icon
                                // states. Nothing in this class reconnects.
                                webSocketClient.Close();
                            } catch (Exception exx) {
                                LOGGER.Error(exx.Message, exx);
                            }
                        }
                    }
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Stores onlyLogin for the LOGIN reply handler, then lets Login build and send the request
        /// with the stored preferences. The reply comes back as a LOGIN message.
        /// </summary>
        public void requestLogin(String email, String password, bool onlyLogin) {
            this.onlyLogin = onlyLogin;

            Login login = new Login(this);

            login.processRequest(email, password, Program.preferences);
        }

        /// <summary>
        /// Lets Signup build and send the request. The SIGNUP reply, or its error, sets
        /// signupSignal.
        /// </summary>
        public void requestSignup(String email, String password, String accessToken, String refreshToken, EmailProtocol imap) {
            Signup signup = new Signup(this);
            signup.processRequest(email, password, accessToken, refreshToken, Program.preferences, imap);
        }
        /// <summary>
        /// The ACCESS_TOKEN reply to this request starts the whole sync chain in the message
        /// handler.
        /// </summary>
        public void requestGetAccessToken(LoggedUser user) {
            AccessToken accessToken = new AccessToken(this);
            accessToken.processRequest(user, Program.preferences);
        }

        /// <summary>
        /// The DEL_MAILBOX reply closes the IMAP pool for the returned id and removes that mailbox
        /// from DataCache.emails.
        /// </summary>
        public void requestDelMailbox(long id) {
            DelMailbox delMailbox = new DelMailbox(this);
            delMailbox.processRequest(this.user.accessToken, id);
        }

        /// <summary>
        /// The GET_RECIPIENT reply adds the decoded recipients to DataCache.recipients when the
        /// list is not null.
        /// </summary>
        public void requestGetRecipient() {
            GetRecipient getRecipient = new GetRecipient(this);
            getRecipient.processRequest(this.user.accessToken);
        }

        /// <summary>
        /// Sends a folder id with the current token. The dispatcher has no DEL_FOLDER branch, so a
        /// successful reply is not acted on.
        /// </summary>
        public void requestDelFolder(String id) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.DEL_FOLDER;
            message.accessToken = this.user.accessToken;
            message.request.Add("id", id);

            send(message.toJson());
        }

        /// <summary>
        /// Overload that sends only an id, unlike the name and parent overload further down. Both
        /// get their reply through the ADD_FOLDER branch.
        /// </summary>
        public void requestAddFolder(String id) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.ADD_FOLDER;
            message.accessToken = this.user.accessToken;
            message.request.Add("id", id);

            send(message.toJson());
        }

        /// <summary>
        /// The message handler asks for type "tree" after login. The GET_FOLDER reply holds a
        /// "folders" object whose keys map to folder lists.
        /// </summary>
        public void requestGetFolder(String type) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.GET_FOLDER;
            message.accessToken = this.user.accessToken;
            message.request.Add("type", type);

            send(message.toJson());
        }

        /// <summary>
        /// Lets AddFavorite build and send the request. The ADD_FAVORITE reply goes back to
        /// AddFavorite.processResponse.
        /// </summary>
        public void requestAddFavorite(Attachment attachment) {
            AddFavorite addFavorite = new AddFavorite(this);
            addFavorite.processRequest(this.user.accessToken, attachment);
        }

        /// <summary>
        /// A non-authenticated request signed with the client id and secret from preferences, so it
        /// works before any login. userId is added only when positive: the greeting path passes 0
        /// and sends none, while the ACCESS_TOKEN path passes the logged user's id.
        /// </summary>
        public void requestGetEmailProtocols(Int64 userId) {
            WSNonAuthRequest message = new WSNonAuthRequest();
            message.action = ActionType.GET_EMAIL_PROTOCOL;
            message.clientId = Program.preferences.clientId;
            message.clientSecret = Program.preferences.clientSecret;

            if (userId > 0)
            {
                message.request.Add("userId", userId.ToString());
            }

            send(message.toJson());
        }

        /// <summary>
        /// Sends a folder name and a parent id. A non-null folder in the reply is cached under its
        /// emailId.
        /// </summary>
        public void requestAddFolder(String name, Int64 parentId) {
            AddFolder addFolder = new AddFolder(this);
            addFolder.processRequest(this.user.accessToken, name, parentId);
        }

        /// <summary>
        /// Sends nothing for a null or empty list. Each file adds its own upload object to the
        /// "files" array. The START_UPLOAD_FILES reply sets startUploadSignal.
        /// </summary>
        public void requestStartUploadFiles(List<AttachmentVersion> files) {
            if (files == null || files.Count == 0) {
                return;
            }

            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.START_UPLOAD_FILES;
            message.accessToken = this.user.accessToken;
            JArray jsArr = new JArray();
            foreach (AttachmentVersion file in files) {
                jsArr.Add(file.getUploadObject());
            }

            if (jsArr.Count == 0)
                return;

            message.request.Add("files", jsArr);

            send(message.toJson());
        }

        /// <summary>
        /// Password, access token and refresh token are sent only when non-empty. A known protocol
        /// (id &gt; 0) is sent by id alone. Otherwise the full server description goes with the
        /// request, with SSL fixed to "1". For example, imap.id 0 and smtpPort 587 send
        /// protocolSmtpPort "587".
        /// </summary>
        public void requestAddMailbox(EmailAddress email, EmailProtocol imap) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.ADD_MAILBOX;
            message.accessToken = this.user.accessToken;
            message.request.Add("emailFolder", email.emailStorage);

            if (!String.IsNullOrEmpty(email.password)) {
                message.request.Add("password", email.password);
            }
            if (!String.IsNullOrEmpty(email.accessToken)) {
                message.request.Add("accessToken", email.accessToken);
            }
            if (!String.IsNullOrEmpty(email.refreshToken)) {
                message.request.Add("refreshToken", email.refreshToken);
            }

            message.request.Add("email", email.email);
            message.request.Add("description", email.description);

            if (imap.id > 0) {
                message.request.Add("imapId", "" + imap.id);
            } else {
                //New email protocol
                message.request.Add("protocolSmtpHost", imap.smtp);
                message.request.Add("protocolSmtpPort", "" + imap.smtpPort);
                message.request.Add("protocolImapPort", "" + imap.imapPort);
                message.request.Add("protocolImapHost", imap.imap);
                message.request.Add("protocolName", imap.name);
                message.request.Add("protocolSsl", "1");
            }
            // The address is recorded in emailsAdded before the request goes out, so the
            // ADD_MAILBOX reply can find it by address and the SET_MAILBOX_PASS reply can find it
            // by id.
            DataCache.emailsAdded.add(email);
            send(message.toJson());
        }

        /// <summary>
        /// Sends the stored password with the mailbox id. The reply handler looks the mailbox up in
        /// emailsAdded by that id and scans it with the password already held here.
        /// </summary>
        public void requestSetMailboxPass(EmailAddress email) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.SET_MAILBOX_PASS;
            message.accessToken = this.user.accessToken;
            message.request.Add("id", "" + email.id);
            message.request.Add("password", email.password);

            send(message.toJson());
        }

        /// <summary>
        /// The ADD_FILE reply yields an AttachmentVersion whose details are merged into
        /// DataCache.files.
        /// </summary>
        public void requestAddFile(AttachmentVersion file) {
            AddFile addFile = new AddFile(this);
            addFile.processRequest(this.user.accessToken, file);
        }

        /// <summary>
        /// Lets MoveFile build and send the request. The MOVE_FILE reply is parsed by
        /// MoveFile.processResponse.
        /// </summary>
        public void requestMoveFile(AttachmentVersion file) {
            MoveFile moveFile = new MoveFile(this);
            moveFile.processRequest(this.user.accessToken, file);
        }

        /// <summary>
        /// Reports an upload, using the mailbox the IMAP pool currently returns. That address is
        /// sent as both emailSender and senderName, the file name goes as the subject, and the
        /// version's messageId is sent as emailToken.
        /// </summary>
        public void requestFileUploaded(AttachmentVersion file) {
            WSAuthRequest wsAuthRequest = new WSAuthRequest();
            wsAuthRequest.action = ActionType.FILE_UPLOADED;
            wsAuthRequest.accessToken = this.user.accessToken;

            IMAPPool pool = Pools.getPool();
            EmailAddress mailbox = pool.getEmail();

            wsAuthRequest.request.Add("emailId", mailbox.id.ToString());
            wsAuthRequest.request.Add("id", file.id.ToString());
            wsAuthRequest.request.Add("emailToken", file.messageId);
            wsAuthRequest.request.Add("fileChecksum", file.fileChecksum);
            wsAuthRequest.request.Add("subject", file.name);
            wsAuthRequest.request.Add("emailSender", mailbox.email);
            wsAuthRequest.request.Add("senderName", mailbox.email);
            wsAuthRequest.request.Add("emailFolder", mailbox.emailStorage);

            send(wsAuthRequest.toJson());
        }

        /// <summary>
        /// The GET_ATTACHMENTRULE reply goes through responseGetAttachmentRules.
        /// </summary>
        public void requestAttachmentRules() {
            WSAuthRequest wsAuthRequest = new WSAuthRequest();
            wsAuthRequest.action = ActionType.GET_ATTACHMENTRULE;
            wsAuthRequest.accessToken = this.user.accessToken;

            send(wsAuthRequest.toJson());
        }

        /// <summary>
        /// Decodes each rule from its own JSON text and then forces its action to move, whatever
        /// the server sent, before caching it. A null array throws, and the dispatcher's catch logs
        /// it.
        /// </summary>
        public void responseGetAttachmentRules(JArray rules) {
            foreach (JObject jsonRule in rules) {
                AttachmentRule rule = JSONUtils.decode<AttachmentRule>("" + jsonRule);
                rule.action = AttachmentRule.Operation.move;
                DataCache.rules.add(rule);
            }
        }

        /// <summary>
        /// Runs only when notificationAction is non-empty. The new version is built from the cached
        /// entry when one exists, but it is attached to the freshly decoded file object, and that
        /// object is what goes into the cache. A shortcut is then made in the sync folder. The
        /// message handler also feeds FakeVirtualItems through here.
        /// </summary>
        public void responseVirtualFileNotification(JObject obj) {
            String notificationAction = JSONUtils.getString(obj, "notificationAction");
            if (!String.IsNullOrEmpty(notificationAction)) {
                VirtualAttachment file = new VirtualAttachment(obj);
                VirtualAttachment cachedFile = DataCache.virtualFiles.getById(file.id);

                AttachmentVersion rightVersion = null;
                if (cachedFile != null) {
                    rightVersion = new AttachmentVersion(cachedFile, obj);
                } else {
                    rightVersion = new AttachmentVersion(file, obj);
                }

                file.addVersion(rightVersion);
                if ("delete".Equals(notificationAction)) {
                    DataCache.virtualFiles.add(file);
                } else {
                    DataCache.virtualFiles.add(file);
                }
                // The cache update above happens before this path test, so a name that resolves
                // outside the sync folder is still cached but gets no shortcut. For example,
                // "..\x.pdf" under "C:\Sync" resolves to "C:\x.pdf" and is refused.
                String localPath = Path.Combine(Program.preferences.folderLocation, file.name);
                if (!isInsideFolder(Program.preferences.folderLocation, localPath)) {
                    LOGGER.Error("Virtual file name points outside of the sync folder: " + file.name);
                    return;
                }
                // Only the bare path is tested, not the ".lnk" path. A shortcut is made whenever
                // no real file of that name exists, even if a shortcut is already there.
                if (!File.Exists(localPath)) {
                    // The shortcut argument reads "openVirtualItem id=<id> fileName=<name>". The
                    // name is URL-encoded so it stays one token: "my file.pdf" becomes
                    // "my+file.pdf".
                    WindowsShortcutCreator.Create("openVirtualItem id=" + file.id + " fileName=" + System.Web.HttpUtility.UrlEncode(file.name), localPath + ".lnk");
                }
            }
        }

        /// <summary>
        /// Merges a notification into the cached attachment, or into the decoded one when none is
        /// cached. It then brings the disk in line: a stale local copy is removed, and then the
        /// file is either deleted or downloaded. Last, the favorite-folder hard link is refreshed.
        /// </summary>
        public void responseFileNotification(JObject obj) {
            String notificationAction = JSONUtils.getString(obj, "notificationAction");
            if (!String.IsNullOrEmpty(notificationAction)) {
                Attachment file = new Attachment(obj);
                Attachment attachment = DataCache.files.getById(file.id);
                if (attachment == null) {
                    attachment = file;
                }

                AttachmentVersion rightVersion = new AttachmentVersion(attachment, obj);
                
                // Taken before addVersion, so it reflects the versions held before this
                // notification. With no versions yet it stays null and the checksum step is
                // skipped.
                String absolutPath = null;

                if (attachment.versions.Count > 0) {
                    absolutPath = attachment.AbsolutPath();
                }
                // The returned value is later passed to the download call, which takes it as the
                // version to fetch.
                int savedVersion = attachment.addVersion(rightVersion);
                
                // The second if is the body of this one. The old local file is checked only when
                // it exists in the record and lies inside the sync folder. If its MD5 differs from
                // the new version's checksum, it is deleted along with its special file-name
                // record and its thumbnail.
                if (absolutPath != null && isInsideFolder(Program.preferences.folderLocation, absolutPath))
                if (MD5Checksum.getMD5Checksum(absolutPath) != rightVersion.fileChecksum) {
                    File.Delete(absolutPath);

                    DB.SQLiteUtils.doublicateFileNames.SpecialFileName_Remove(attachment, System.IO.Path.GetFileName(absolutPath));

                    DataCache.thumbnails.remove(absolutPath);
                }

                // Delete notification: the attachment is re-cached with its new version and the
                // file at its current path is removed. A path outside the sync folder is only
                // logged. File.Delete does not throw when the file is already gone.
                if ("delete".Equals(notificationAction)) {
                    DataCache.files.add(attachment);

                    String deletePath = attachment.AbsolutPath();
                    if (isInsideFolder(Program.preferences.folderLocation, deletePath)) {
                        File.Delete(deletePath);
                    } else {
                        LOGGER.Error("File path points outside of the sync folder: " + deletePath);
                    }
                } else {
                    // Any other action: the attachment is cached, then the version returned by
                    // addVersion is downloaded.
                    DataCache.files.add(attachment);
                    WebSocketClient.LOGGER.Debug("responseFileNotification: added file " + attachment.name + " from mail " + attachment.getCurrentVersion().messageId);

                    ImapOperations.DownloadFile_WhichExistsInDataCache(attachment, savedVersion, true);
                }

                attachment.CreateOrRemoveHardLinkInFavoriteFolder();
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the root gets exactly one trailing separator, so
        /// "C:\Sync" does not accept "C:\SyncOther\a". The match ignores case. An empty base folder
        /// means the current directory. A path equal to the root itself, with no trailing
        /// separator, returns false.
        /// </summary>
        private static bool isInsideFolder(String baseFolder, String path) {
            String root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True whenever the key is present, even when its JSON value is null, because the indexer
        /// returns null only for a missing key.
        /// </summary>
        public bool checkValueExists(JObject obj, String key) {
            JToken val = obj[key];
            if (val != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Note the order: items is passed before page to GetFiles.processRequest. The date is sent
        /// only when useDate is true, which lets the caller choose between a full sync and a sync
        /// since that date.
        /// </summary>
        public void requestGetFiles(Int64 id, Int64 page, Int64 items, Int64 date, bool useDate) {
            GetFiles getFiles = new GetFiles(this);
            if (useDate) {
                getFiles.processRequest(this.user.accessToken, id, items, page, date);
            } else {
                getFiles.processRequest(this.user.accessToken, id, items, page);
            }
        }
        /// <summary>
        /// Lets UpdateField build and send the request. A failed reply sets updateFieldError and
        /// updateFieldSignal through processErrors.
        /// </summary>
        public void requestUpdateField(Int64 id, String type, String field, String value, String makeUnique, String resetValue) {
            UpdateField updateField = new UpdateField(this);

            updateField.processRequest(this.user.accessToken, id, type, field, value, makeUnique, resetValue);
        }
        /// <summary>
        /// Same as the overload above, plus a uniqueField and uniqueValue pair sent with the
        /// request.
        /// </summary>
        public void requestUpdateField(Int64 id, String type, String field, String value, String makeUnique, String resetValue, String uniqueField, String uniqueValue) {
            UpdateField updateField = new UpdateField(this);

            updateField.processRequest(this.user.accessToken, id, type, field, value, makeUnique, resetValue, uniqueField, uniqueValue);
        }

        /// <summary>
        /// The id is added only when positive, so passing 0 sends the action with no id.
        /// </summary>
        public void requestDelFiles(Int64 id) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.DEL_FILES;
            message.accessToken = this.user.accessToken;

            if (id > 0) {
                message.request.Add("id", id.ToString());
            }

            send(message.toJson());
        }

        /// <summary>
        /// The GET_MAILBOX reply creates folders, asks for every mailbox password and then loads
        /// the local attachment database.
        /// </summary>
        public void requestGetMailbox(Int64 id) {
            GetMailbox getMailbox = new GetMailbox(this);
            getMailbox.processRequest(this.user.accessToken, id);
        }

        /// <summary>
        /// The debug logging of received messages skips the replies to this request.
        /// </summary>
        public void requestGetMailboxPass(EmailAddress address) {
            WSAuthRequest message = new WSAuthRequest();
            message.action = ActionType.GET_MAILBOX_PASS;
            message.accessToken = this.user.accessToken;
            message.request.Add("id", "" + address.id);

            send(message.toJson());
        }

        /// <summary>
        /// Logs the error and releases both connecting states, so the icon no longer shows a
        /// connection in progress.
        /// </summary>
        protected void webSocketClient_Error(Object sender, WebSocketSharp.ErrorEventArgs e) {
            LOGGER.Error(e.GetType() + ":" + e.Message + Environment.NewLine + e.ToString());

            if (Program.appIcon != null) {
                Program.appIcon.ReleaseState(connectingToServerState);
                Program.appIcon.ReleaseState(this.iconStateLoggingIn);
            }
        }

        /// <summary>
        /// Non-null while mailbox password requests are pending. One state stands for all of them:
        /// the GET_MAILBOX handler creates it and the first GET_MAILBOX_PASS reply clears it.
        /// </summary>
        IconState iconStateRequestMailboxPass;
        /// <summary>
        /// Runs on the socket's receive thread. It updates icon states and then hands parsing and
        /// dispatch to a thread-pool task, so later messages are not held up. Several messages can
        /// therefore be handled at once, in any order, which is why shared state below is locked.
        /// </summary>
        protected void webSocketClient_MessageReceived(Object sender, MessageEventArgs e) {
            if (Program.appIcon != null) {
                Program.appIcon.ReleaseState(connectingToServerState);
            }

            // The first message of any kind counts as a successful connect: it adds the logging-in
            // state and tracks the analytics event once.
            if (iconStateLoggingIn == null) {
                iconStateLoggingIn = new IconState();
                iconStateLoggingIn.additionalText_canBeNull = "Connected. Logging in...";
                AutoMeasurement.Client.TrackEvent("Connect", "Websocket events", "Success", null, false);
                iconStateLoggingIn.iconState = AppIconState.Connecting;
                if (Program.appIcon != null) {
                    Program.appIcon.AddState(iconStateLoggingIn);
                }
            }

            Action handleMessage = () => {
                try {
                    String dataCopy = String.Copy(e.Data);
                    if (!dataCopy.Contains("\"action\":\"get_mailbox_pass\"")) { //skip this pass request - too many passwords
                        LOGGER.Debug("Message received: " + dataCopy);
                    }
                    if (e == null) {
                        return;
                    }

                    if (String.IsNullOrEmpty(dataCopy))
                    {
                        return;
                    }

                    // Everything up to and including the first '|' is dropped. For "abc|{...}" json
                    // becomes "{...}". With no '|', IndexOf gives -1, so +1 keeps the whole
                    // string.
                    String json = dataCopy.Substring(dataCopy.IndexOf('|') + 1);
                    if (String.IsNullOrEmpty(json)) {
                        return;
                    }
                    if (json.Trim().Length == 0) {
                        return;
                    }

                    json = json.Trim();

                    // A body that does not decode is logged and dropped.
                    WSResponse wsRes = null;
                    try {
                        wsRes = JSONUtils.decode<WSResponse>(json);
                    } catch (Exception ex) {
                        LOGGER.Error(ex.Message, ex);

                        return;
                    }

                    if (wsRes == null) {
                        return;
                    }
                    if (wsRes.status == null) {
                        return;
                    }

                    // Any status other than success is handed to processErrors, which sets the
                    // waiting signal for the login, signup and mailbox actions.
                    if (!wsRes.status.code.Equals(StatusCodes._00_SUCCESS, StringComparison.Ordinal)) {
                        processErrors(wsRes);
                        return;
                    }

                    // The server's greeting. With a stored username and password and no token yet,
                    // the client logs in automatically. With stored credentials and a token
                    // already held, nothing is sent. Without stored credentials, only the email
                    // protocol list is requested.
                    if ((StatusCodes._00_SUCCESS.Equals(wsRes.status.code)) && wsRes.status.message.Equals("Connected successful")) {
                        if (!String.IsNullOrEmpty(Program.preferences.username) && !String.IsNullOrEmpty(Program.preferences.password)) {
                            if (String.IsNullOrEmpty(this.user.accessToken)) {
                                this.requestLogin(Program.preferences.username, Program.preferences.password, this.onlyLogin);
                            }
                        } else {
                            this.requestGetEmailProtocols(0);
                        }

                        return;
                    }
                    // This flag is checked only for successful messages after the greeting.
                    if (!fakeVirtualItemAddedOnce) {
                        fakeVirtualItemAddedOnce = true;
                        List<JObject> fakeVirtualItems = FakeVirtualItems.createFakeItems();
                        foreach (JObject ja in fakeVirtualItems) {
                            this.responseVirtualFileNotification(ja);
                        }
                    }
                    // For an attachment_version notification, each element of the array goes
                    // through responseFileNotification. An email notification ends handling
                    // without further action.
                    if (wsRes.action == ActionType.NOTIFICATION) {
                        if (wsRes.response.ContainsKey("attachment_version")) {
                            // Duplicate notifications are detected by their whole trimmed text, so
                            // the exact same payload is handled only once. Entries are never
                            // removed here. Notifications are handled on several tasks at once, so
                            // the test and the add hold the list's lock.
                            lock (this.ignoredResponse) {
                                if (this.ignoredResponse.Contains(json)) {
                                    return;
                                }

                                this.ignoredResponse.Add(json);
                            }

                            JArray fileArray = (JArray)wsRes.response["attachment_version"];
                            if (fileArray != null) {
                                foreach (JObject obj in fileArray) {
                                    this.responseFileNotification(obj);
                                }
                                return;
                            }
                        }

                        if (wsRes.response.ContainsKey("email")) {
                            JArray emailArray = (JArray)wsRes.response["email"];
                            if (emailArray != null) {
                                return;
                            }
                        }
                    } else if (wsRes.action == ActionType.LOGIN) {
                        Login login = new Login(this);
                        LoggedUser user = (LoggedUser)login.processResponse(wsRes);

                        if (this.user == null) {
                            this.user = user;
                        } else {
                            this.user = new LoggedUser(user);
                        }

                        if (!this.onlyLogin && !String.IsNullOrEmpty(this.user.code)) {
                            this.requestGetAccessToken(this.user);
                        } else {
                            this.loginSignal.Set();
                        }
                    } else if (wsRes.action == ActionType.SIGNUP) {
                        Login signup = new Login(this);
                        LoggedUser user = (LoggedUser)signup.processResponse(wsRes);

                        if (this.user == null) {
                            this.user = user;
                        } else {
                            this.user = new LoggedUser(user);
                        }

                        this.signupSignal.Set();
                    } else if (wsRes.action == ActionType.ACCESS_TOKEN) {
                        if (Program.appIcon != null) {
                            Program.appIcon.ReleaseState(this.iconStateLoggingIn);
                        }

                        lock (this) {
                            if ((iconStateSyncingAfterConnect != null) && Program.appIcon != null) {
                                Program.appIcon.ReleaseState(iconStateSyncingAfterConnect);
                            }
                            iconStateSyncingAfterConnect = new IconState();
                            this.iconStateSyncingAfterConnect.additionalText_canBeNull = "Connected to server. Synchronizing...";
                            this.iconStateSyncingAfterConnect.iconState = AppIconState.Connected;
                            AutoMeasurement.Client.TrackEvent("Login", "Websocket events", "Success", null, false);
                        }
                        if (Program.appIcon != null) {
                            Program.appIcon.AddState(iconStateSyncingAfterConnect);
                        }

                        AccessToken accessToken = new AccessToken(this);
                        LoggedUser user = (LoggedUser)accessToken.processResponse(wsRes);

                        if (this.user == null) {
                            this.user = new LoggedUser();
                        }

                        this.user.accessToken = user.accessToken;

                        // An empty token leaves both signals unset and requests nothing. With a
                        // token, both waiters are released and the sync requests go out: protocols
                        // only if none are cached, then the folder tree, all mailboxes, the first
                        // file page, rules and recipients.
                        if (!String.IsNullOrEmpty(this.user.accessToken)) {
                            this.loginSignal.Set();
                            this.signupSignal.Set();

                            if (DataCache.protocols.Count == 0) {
                                this.requestGetEmailProtocols(this.user.id);
                            }

                            this.requestGetFolder("tree");
                            this.requestGetMailbox(0);

                            // One minute before now, converted to a Unix time. At the end of
                            // paging this value goes to GetFilesCallEndedThatsAll.
                            this.dateStartedGetFiles_unixTime = (DateUtil.convertToTimestamp(DateTime.Now.AddMinutes(-1), false));
                            // Until a first full sync has finished, pages are fetched with no
                            // date. After that, they are filtered from the stored unix time of the
                            // last full run.
                            if (!Program.preferences.firstFullSynchronizationOfGetFilesWasMade) {
                                this.requestGetFiles(0, page, items, 0, false);
                            } else {
                                this.requestGetFiles(0, page, items, Program.preferences.unixDateTimeWhenLastGetFilesWasFinishedFully, true);
                            }
                            this.requestAttachmentRules();
                            this.requestGetRecipient();
                        }
                    } else if (wsRes.action == ActionType.GET_MAILBOX) {
                        GetMailbox getMailbox = new GetMailbox(this);
                        List<EmailAddress> addresses = (List<EmailAddress>)getMailbox.processResponse(wsRes);

                        foreach (EmailAddress address in addresses) {
                            if (!address.primary) {
                                String emailFolder = Path.Combine(Program.preferences.folderLocation, address.email);
                                if (isInsideFolder(Program.preferences.folderLocation, emailFolder)) {
                                    System.IO.Directory.CreateDirectory(emailFolder);
                                } else {
                                    LOGGER.Error("Mailbox folder points outside of the sync folder: " + address.email);
                                }
                            }
                            DataCache.emails.add(address);

                            // One state stands for the pending password requests: the first
                            // GET_MAILBOX_PASS answer releases it, so a second would be left on.
                            // The answers are handled on other tasks, so both sides hold the lock.
                            lock (this) {
                                // Only the first address of a batch creates the pending state.
                                // Later ones just add their password request under the same state.
                                if (iconStateRequestMailboxPass == null) {
                                    iconStateRequestMailboxPass = new IconState();
                                    iconStateRequestMailboxPass.iconState = AppIconState.Synchronizing;
                                    iconStateRequestMailboxPass.additionalText_canBeNull = "Synchronizing settings...";
                                    Program.appIcon.AddState(iconStateRequestMailboxPass);
                                }
                            }

                            requestGetMailboxPass(address);
                        }
                        AutoMeasurement.Client.TrackEvent("GetMailbox", "Websocket events", "Count" + DataCache.emails.Count, DataCache.emails.Count, false);

                        var iconState = new IconState();
                        iconState.iconState = AppIconState.Synchronizing;
                        iconState.additionalText_canBeNull = "Loading database...";
                        Program.appIcon.AddState(iconState);
                        try {
                            DataCache.files.addAll(DB.SQLiteUtils.getAllAttachments(), false);
                            databaseLoaded = true;
                        } catch (Exception ex) {
                            throw ex;
                        } finally {
                            // The loading state is released whether or not the load succeeded.
                            Program.appIcon.ReleaseState(iconState);
                        }
                    } else if (wsRes.action == ActionType.DEL_MAILBOX) {
                        DelMailbox delMailbox = new DelMailbox(this);
                        String result = (String)delMailbox.processResponse(wsRes);
                        if (!String.IsNullOrEmpty(result)) {
                            Pools.close(result);
                            DataCache.emails.removeById(result);
                        }
                    } else if (wsRes.action == ActionType.GET_RECIPIENT) {
                        GetRecipient getRecipient = new GetRecipient(this);
                        List<Recipient> recipients = (List<Recipient>)getRecipient.processResponse(wsRes);

                        if (recipients != null) {
                            DataCache.recipients.addAll(recipients);
                        }
                    } else if (wsRes.action == ActionType.MOVE_FILE) {
                        MoveFile moveFile = new MoveFile(this);
                        AttachmentVersion file = (AttachmentVersion)moveFile.processResponse(wsRes);
                    } else if (wsRes.action == ActionType.ADD_FILE) {
                        AddFile addFile = new AddFile(this);
                        AttachmentVersion file = (AttachmentVersion)addFile.processResponse(wsRes);
                        DataCache.files.addDetails(file);
                    } else if (wsRes.action == ActionType.ADD_FAVORITE) {
                        AddFavorite addFavorite = new AddFavorite(this);
                        addFavorite.processResponse(wsRes);
                    } else if (wsRes.action == ActionType.UPDATE_FIELD) {
                        UpdateField updateField = new UpdateField(this);
                        updateField.processResponse(wsRes);
                    } else if (wsRes.action == ActionType.ADD_FOLDER) {
                        AddFolder addFolder = new AddFolder(this);
                        Folder folder = (Folder)addFolder.processResponse(wsRes);
                        if (folder != null) {
                            DataCache.folders.add("" + folder.emailId, folder);
                        }
                    } else if (wsRes.action == ActionType.ADD_MAILBOX) {
                        if (wsRes.response.ContainsKey("imap")) {
                            JObject imapObj = (JObject)wsRes.response["imap"];

                            String id = (String)imapObj["id"];
                            String name = (String)imapObj["name"];
                            String imap = (String)imapObj["imap"];
                            String smtp = (String)imapObj["smtp"];
                            String imapPort = (String)imapObj["imapPort"];
                            String smtpPort = (String)imapObj["smtpPort"];
                            String iconUrl = (String)imapObj["icon"];

                            EmailProtocol protocol = new EmailProtocol();
                            if (!String.IsNullOrEmpty(id)) {
                                protocol.id = Int64.Parse(id);
                                protocol.imap = imap;
                                protocol.smtp = smtp;
                                protocol.imapPort = Int64.Parse(imapPort);
                                protocol.smtpPort = Int64.Parse(smtpPort);
                                protocol.iconUrl = iconUrl;
                                protocol.name = name;
                                DataCache.protocols.add(protocol);
                            }
                        }

                        // The added mailbox is matched by address against the entry
                        // requestAddMailbox put in emailsAdded, and gets its server id. Only a
                        // mailbox with a password is pooled, cached and scanned. One holding only
                        // tokens stops after the id is stored.
                        if (wsRes.response.ContainsKey("email")) {
                            JObject emailObj = (JObject)wsRes.response["email"];

                            String id = (String)emailObj["id"];
                            String name = (String)emailObj["name"];

                            if (!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(name)) {
                                Action scanAction = null;

                                {
                                    EmailAddress address = DataCache.emailsAdded.get(name);

                                    if (address != null) {
                                        address.email = name;
                                        address.id = int.Parse(id);

                                        if (!address.primary) {
                                            String emailFolder = Path.Combine(Program.preferences.folderLocation, address.email);
                                            System.IO.Directory.CreateDirectory(emailFolder);
                                        }
                                    }

                                    if (address != null) {
                                        if (!String.IsNullOrEmpty(address.email) && !String.IsNullOrEmpty(address.password)) {
                                            Pools.addEmail(address);
                                            DataCache.emails.add(address);

                                            if (scanAction == null) {
                                                scanAction = () => {
                                                    // The scan starts five seconds after the reply, on a
                                                    // pool task.
                                                    System.Threading.Thread.Sleep(5000);
                                                    ImapOperations imapOperations = new ImapOperations();
                                                    imapOperations.scan_synchronous(address);
                                                };
                                            }
                                            System.Threading.Tasks.Task.Factory.StartNew(scanAction);
                                        }
                                    }
                                }
                            }
                        }

                        // Set whenever handling reaches this point, even when the reply holds no
                        // email object.
                        addMailboxSignal.Set();
                    } else if (wsRes.action == ActionType.GET_MAILBOX_PASS) {
                        System.Threading.ThreadStart scanThreadStart = null;
                        {
                            lock (this) {
                                if (iconStateRequestMailboxPass != null) {
                                    Program.appIcon.ReleaseState(iconStateRequestMailboxPass);
                                    iconStateRequestMailboxPass = null;
                                }
                            }

                            Dictionary<String, Object> response = wsRes.response;
                            String id = (String)response["id"];
                            if (String.IsNullOrEmpty(id)) {
                                return;
                            }

                            String password = null;
                            String accessToken = null;
                            String refreshToken = null;

                            if (response.ContainsKey("password")) {
                                password = (String)response["password"];
                            }
                            if (response.ContainsKey("accessToken")) {
                                accessToken = (String)response["accessToken"];
                            }
                            if (response.ContainsKey("refreshToken")) {
                                refreshToken = (String)response["refreshToken"];
                            }

                            // Missing keys leave password and tokens null, so older values on the
                            // cached address are cleared. With both an address and a password, the
                            // mailbox joins the pool and is scanned on its own background thread.
                            EmailAddress address = DataCache.emails.getById(id);
                            if (address != null) {
                                address.password = password;
                                address.accessToken = accessToken;
                                address.refreshToken = refreshToken;

                                if (!String.IsNullOrEmpty(address.email) && !String.IsNullOrEmpty(address.password)) {
                                    Pools.addEmail(address);
                                    DataCache.emails.add(address);

                                    if (scanThreadStart == null) {
                                        scanThreadStart = () => {
                                            ImapOperations imapOperations = new ImapOperations();
                                            imapOperations.scan_synchronous(address);
                                        };
                                    }
                                    new System.Threading.Thread(scanThreadStart) { IsBackground = true }.Start();
                                }
                            }
                        }

                        // The first password reply in the process starts the full-scan thread. It
                        // waits 100 one-second steps, leaving early on exit. It then waits on
                        // snapshots of the pending scan tasks until a snapshot is empty, and waits
                        // for the icon to fall back to General. Last, it starts the endless rescan
                        // loop.
                        lock (this) {
                            if (!fullScanStarted) {
                                fullScanStarted = true;

                                var fullScanThread = new System.Threading.Thread(() =>
                                {
                                    for (int count_secondsWeDidNotReceivedPassResponseAfterPassRequest = 0; count_secondsWeDidNotReceivedPassResponseAfterPassRequest < 100; count_secondsWeDidNotReceivedPassResponseAfterPassRequest++) {
                                        if (Program.pleaseExit) {
                                            return;
                                        }
                                        System.Threading.Thread.Sleep(1000);
                                    }

                                    while (!Program.pleaseExit)
                                    {
                                        List<System.Threading.Tasks.Task> taskArr = new List<System.Threading.Tasks.Task>();

                                        bool thereWasTasks = false;
                                        lock (ImapOperations.scan_synchronous_tasksToWait_useLock) //!!! Tasks cannot be started and then be waited if at least one of them is started after all other are completed, so you must first put all to queue, and then wait.
                                        {
                                            foreach (System.Threading.Tasks.Task task in ImapOperations.scan_synchronous_tasksToWait_useLock)
                                            {
                                                taskArr.Add(task);
                                                thereWasTasks = true;
                                            }
                                        }

                                        // Waiting happens outside the lock, so scans started
                                        // meanwhile can still register and are caught by the next
                                        // snapshot. For example, if A and B are waited on and C is
                                        // added meanwhile, the next pass waits on C.
                                        foreach (System.Threading.Tasks.Task task in taskArr)
                                        {
                                            try
                                            {
                                                task.Wait();
                                            } catch { } //Maybe will be OperationCanceledException when pleaseExit = true. We must start loop anyway.
                                        }

                                        if (!thereWasTasks)
                                        {
                                            break;
                                        }
                                    }

                                    //Wait here other till other states are removed
                                    if (Program.appIcon != null) {
                                        while (!Program.pleaseExit) {
                                            IconState s = Program.appIcon.GetTopMostIconState();
                                            if (s == null || s.iconState == AppIconState.General) {
                                                break;
                                            }
                                            System.Threading.Thread.Sleep(1000);
                                        }
                                    }

                                    ImapOperations imapOperations = new ImapOperations();
                                    imapOperations.startScanAllAndForeverRescanLoop();
                                });
                                fullScanThread.Start();
                            }
                        }
                    } else if (wsRes.action == ActionType.SET_MAILBOX_PASS) {
                        Action scanAction = null;
                        {
                            Dictionary<String, Object> response = wsRes.response;
                            String id = (String)response["id"];
                            if (String.IsNullOrEmpty(id)) {
                                return;
                            }

                            EmailAddress address = DataCache.emailsAdded.getById(id);

                            if (address != null && !String.IsNullOrEmpty(address.email) && !String.IsNullOrEmpty(address.password)) {
                                Pools.addEmail(address);
                                DataCache.emails.add(address);

                                if (scanAction == null) {
                                    scanAction = () => {
                                        ImapOperations imapOperations = new ImapOperations();
                                        imapOperations.scan_synchronous(address);
                                    };
                                }
                                System.Threading.Tasks.Task.Factory.StartNew(scanAction);
                            }
                        }
                        this.setMailboxPasswordSignal.Set();
                    } else if (wsRes.action == ActionType.GET_FOLDER) {
                        JObject folders = (JObject)wsRes.response["folders"];

                        foreach (KeyValuePair<String, JToken> mailboxFolders in folders) {
                            List<Folder> foldersInput = JSONUtils.decode<List<Folder>>("" + mailboxFolders.Value);
                            DataCache.folders.addAll(mailboxFolders.Key, foldersInput);
                        }
                        LOGGER.Debug(folders);
                    } else if (wsRes.action == ActionType.GET_EMAIL_PROTOCOL) {
                        JArray protocols = (JArray)wsRes.response["servers"];

                        foreach (JObject row in protocols) {
                            EmailProtocol protocol = JSONUtils.decode<EmailProtocol>("" + row);
                            DataCache.protocols.add(protocol);
                        }
                    } else if (wsRes.action == ActionType.GET_FILES) {
                        GetFiles getFiles = new GetFiles(this);
                        iconStateSyncingAfterConnect.additionalText_canBeNull = "Synchronizing...(processing page " + this.page + ")";
                        if (Program.appIcon != null) {
                            Program.appIcon.AddState(iconStateSyncingAfterConnect);
                            Program.appIcon.UpdateState_oneOfStatesUpdatedSoUpdateIcon();
                        }

                        List<Attachment> filesInput = (List<Attachment>)getFiles.processResponse(wsRes);
                        
                        if (filesInput != null) {
                            if (!Program.preferences.firstFullSynchronizationOfGetFilesWasMade) {
                                this.requestGetFiles(0, ++this.page, items, 0, false);
                            } else {
                                this.requestGetFiles(0, ++this.page, items, Program.preferences.unixDateTimeWhenLastGetFilesWasFinishedFully, true);
                            }

                            iconStateSyncingAfterConnect.additionalText_canBeNull = "Synchronizing...(requesting page " + this.page + ")";
                            if (Program.appIcon != null) {
                                Program.appIcon.UpdateState_oneOfStatesUpdatedSoUpdateIcon();
                            }

                            ImapOperations.downloadAttachmentsForGetFilesCall.NewMetadataRecieved(filesInput);
                        } else {
                            if ((iconStateSyncingAfterConnect != null) && Program.appIcon != null) {
                                Program.appIcon.ReleaseState(iconStateSyncingAfterConnect);
                            }

                            ImapOperations.downloadAttachmentsForGetFilesCall.GetFilesCallEndedThatsAll(this.dateStartedGetFiles_unixTime);
                        }
                    } else if (wsRes.action == ActionType.START_UPLOAD_FILES) {
                        JArray filesInput = (JArray)wsRes.response["files"];
                        foreach (JObject obj in filesInput) {
                        }
                        this.startUploadSignal.Set();
                    } else if (wsRes.action == ActionType.FILE_UPLOADED) {
                    } else if (wsRes.action == ActionType.GET_ATTACHMENTRULE) {
                        JArray rules = (JArray)wsRes.response["rules"];
                        this.responseGetAttachmentRules(rules);
                    }
                } catch (Exception ex) {
                    if (!Program.pleaseExit) {
                        LOGGER.Error("WebSocketClient.MessageReceived exception. Details: " + ex.Message, ex);
                        AutoMeasurement.Client.TrackException("WebSocketClient.MessageReceived exception", false);
                    }
                }
            };

            System.Threading.Tasks.Task.Factory.StartNew(handleMessage);
        }

        /// <summary>
        /// Maps failed replies to error text and wakes the matching waiter. For LOGIN, status 1007
        /// leaves loginSignupError as it was, 1008 takes the server's message and any other code
        /// gets the generic text. loginSignal is set in every case. Actions not listed here are
        /// ignored.
        /// </summary>
        void processErrors(WSResponse wsRes) {
            if (wsRes.action == ActionType.LOGIN) {
                if (!StatusCodes._1007_LOGIN_FAILD.Equals(wsRes.status.code)) {
                    if (StatusCodes._1008_USERLOGIN_FAILED.Equals(wsRes.status.code)) {
                        this.loginSignupError = wsRes.status.message;
                    } else {
                        this.loginSignupError = "Server error. Please try again later.";
                    }
                }

                this.loginSignal.Set();
            } else if (wsRes.action == ActionType.ACCESS_TOKEN) {
                this.loginSignupError = "Server error. Please try again later.";
                this.loginSignal.Set();
            } else if (wsRes.action == ActionType.SIGNUP) {
                // Missing-field errors get the generic text and the unique-email code gets its own
                // message. Any other code passes the server's message through.
                if (StatusCodes._1005_MISSING_FIELD.Equals(wsRes.status.code)) {
                    this.loginSignupError = "Server error. Please try again later.";
                } else if (StatusCodes._1201_SIGNUP_UNIQUE.Equals(wsRes.status.code)) {
                    this.loginSignupError = "This email is already used.";
                } else {
                    this.loginSignupError = wsRes.status.message;
                }

                this.signupSignal.Set();
            } else if (wsRes.action == ActionType.ADD_MAILBOX) {
                this.addMailboxError = "Server error. Please try again later.";

                this.addMailboxSignal.Set();
            } else if (wsRes.action == ActionType.SET_MAILBOX_PASS) {
                this.setMailboxPasswordError = "Server error. Please try again later.";

                this.setMailboxPasswordSignal.Set();
            } else if (wsRes.action == ActionType.UPDATE_FIELD) {
                this.updateFieldError = "Server error. Please try again later.";

                this.updateFieldSignal.Set();
            }
        }

        /// <summary>
        /// Releases the connecting and logging-in states. There is no reconnect here, so a new
        /// connect() call is needed.
        /// </summary>
        protected void webSocketClient_Closed(Object sender, CloseEventArgs e) {
            LOGGER.Debug("Disconnected from: " + wsUrl);
            if (Program.appIcon != null) {
                Program.appIcon.ReleaseState(this.connectingToServerState);
                Program.appIcon.ReleaseState(iconStateLoggingIn);
            }
        }

        /// <summary>
        /// Only logs. Login starts when the server's greeting message arrives, not here.
        /// </summary>
        protected void webSocketClient_Opened(Object sender, EventArgs e) {
            LOGGER.Debug("Connected to: " + wsUrl);
        }

        /// <summary>
        /// Starts one day in the past so the first call always sends. The stamp is updated after
        /// sending. For example, a call at t sends, a call at t+10 s is skipped and a call at t+31
        /// s sends again.
        /// </summary>
        DateTime lastTimeWhen_requestGetEmailProtocols_called = DateTime.Now.AddDays(-1);
        internal void requestGetEmailProtocols_notOften() {
            if ((DateTime.Now - lastTimeWhen_requestGetEmailProtocols_called).TotalSeconds >= 30) {
                requestGetEmailProtocols(user.id);
                lastTimeWhen_requestGetEmailProtocols_called = DateTime.Now;
            }
        }
    }
}
