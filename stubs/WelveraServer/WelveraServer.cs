// Stand-in for the Welvera server, the product's own backend, which cannot be had. It is a small
// WebSocket server on 127.0.0.1:8080, path /bt-api-1.0/api, written from what the client sends
// (WSAuthRequest / WSNonAuthRequest: action, clientId/clientSecret or accessToken, "request" as a
// JSON string) and what it reads back ("prefix|" + {action, status {code, message}, response}).
// Its state (users, codes, tokens, mailboxes, folders, files) lives in the process and is seeded
// from WelveraServer.seed.json beside it. Run it with `mono WelveraServer.exe [port]`, or in-process
// through Start(port) / Stop().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace WelveraServer
{
    public class WelveraServer
    {
        public const string ServicePath = "/bt-api-1.0/api";

        // Actions a client may call with its client id and secret; every other one needs an access token.
        private static readonly string[] OpenActions = { "login", "signup", "access_token", "get_email_protocol" };

        private readonly object sync = new object();
        private readonly string seedFile;
        private WebSocketServer server;

        private JObject seed;
        private List<JObject> users, mailboxes, providers, folders, rules;
        private List<FileRecord> files;
        private readonly Dictionary<string, long> codes = new Dictionary<string, long>();
        private readonly Dictionary<string, long> tokens = new Dictionary<string, long>();
        private readonly Dictionary<string, long> sessionUsers = new Dictionary<string, long>();
        private long nextId;

        /// <summary>An attachment of a user with its versions, newest first.</summary>
        private class FileRecord
        {
            public JObject attachment;
            public List<JObject> versions = new List<JObject>();
            public long updated;
        }

        private class ServerError : Exception
        {
            public readonly string code;
            public ServerError(string code, string message) : base(message) { this.code = code; }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            WelveraServer welveraServer = new WelveraServer();
            welveraServer.Start(port);
            Console.WriteLine("Welvera server stand-in listening on ws://127.0.0.1:" + port + ServicePath);
            Thread.Sleep(Timeout.Infinite);
        }

        public WelveraServer() : this(Path.Combine(Path.GetDirectoryName(typeof(WelveraServer).Assembly.Location), "WelveraServer.seed.json"))
        {
        }

        public WelveraServer(string seedFile)
        {
            this.seedFile = seedFile;
        }

        /// <summary>Loads the seed afresh and listens on 127.0.0.1:port.</summary>
        public void Start(int port)
        {
            LoadSeed();
            server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<Session>(ServicePath, session => session.owner = this);
            server.Start();
        }

        public void Stop()
        {
            if (server != null)
            {
                server.Stop();
                server = null;
            }
        }

        private void LoadSeed()
        {
            seed = JObject.Parse(File.ReadAllText(seedFile));
            users = Objects("users");
            mailboxes = Objects("mailboxes");
            providers = Objects("providers");
            folders = Objects("folders");
            rules = Objects("rules");
            files = new List<FileRecord>();
            codes.Clear();
            tokens.Clear();
            sessionUsers.Clear();
            nextId = 1;
            foreach (JObject o in users.Concat(mailboxes).Concat(providers).Concat(folders).Concat(rules))
            {
                nextId = Math.Max(nextId, (long)o["id"] + 1);
            }
            SeedFiles((JObject)seed["seedFiles"]);
        }

        private List<JObject> Objects(string key)
        {
            return ((JArray)seed[key]).Select(o => (JObject)o.DeepClone()).ToList();
        }

        /// <summary>
        /// Generates the seeded files from the template: file n is named and filled after n, lies
        /// in one of the template's folders in turn, and every secondVersionEvery-th file has a
        /// second, newer version (the current one). Checksums are the MD5 of the content.
        /// </summary>
        private void SeedFiles(JObject t)
        {
            JArray folderNames = (JArray)t["folders"];
            for (int n = 1; n <= (int)t["count"]; n++)
            {
                string folder = (string)folderNames[(n - 1) % folderNames.Count];
                long date = (long)t["firstEmailDate"] + n * (long)t["step"];
                FileRecord rec = NewFile((long)t["userId"], (long)t["emailId"], Fill(t, "name", n, 1), folder == "INBOX" ? "\\" : "\\" + folder + "\\", date);
                int count = n % (int)t["secondVersionEvery"] == 0 ? 2 : 1;
                for (int v = 1; v <= count; v++)
                {
                    string content = Fill(t, "content", n, v);
                    JArray recipients = new JArray();
                    foreach (string type in new[] { "from", "to" })
                    {
                        recipients.Add(new JObject { { "id", nextId++ }, { "email", t[type]["email"] }, { "name", t[type]["name"] }, { "type", type } });
                    }
                    AddVersion(rec, new JObject {
                        { "name", rec.attachment["name"] }, { "size", Encoding.UTF8.GetByteCount(content) }, { "fileChecksum", Md5(content) },
                        { "emailDate", date + (v - 1) * 60 }, { "lastModified", date + (v - 1) * 60 }, { "created", date + (v - 1) * 60 },
                        { "emailFolder", folder }, { "messageId", Fill(t, "messageId", n, v) }, { "references", "" },
                        { "subject", Fill(t, "subject", n, v) }, { "messageUid", (n - 1) * 2 + v }, { "recipients", recipients } });
                }
                rec.updated = date;
            }
        }

        private static string Fill(JObject t, string key, int n, int v)
        {
            return ((string)t[key]).Replace("{n}", n.ToString()).Replace("{v}", v.ToString());
        }

        private static string Md5(string content)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(content))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static string Secret()
        {
            byte[] bytes = new byte[20];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>The connection of one client: greets it and answers each message.</summary>
        private class Session : WebSocketBehavior
        {
            public WelveraServer owner;

            protected override void OnOpen()
            {
                Send(Message(null, "00", "Connected successful", null));
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                List<KeyValuePair<string, string>> pushes = new List<KeyValuePair<string, string>>();
                Send(owner.Handle(ID, e.Data, pushes));
                foreach (KeyValuePair<string, string> push in pushes)
                {
                    try
                    {
                        Sessions.SendTo(push.Value, push.Key);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("notification to " + push.Key + " failed: " + ex.Message);
                    }
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                lock (owner.sync)
                {
                    owner.sessionUsers.Remove(ID);
                }
            }
        }

        /// <summary>
        /// Every message goes out as "action|{json}": the client drops what precedes the first '|',
        /// so the prefix keeps a '|' inside the JSON (a file name, a subject) from being cut. The
        /// greeting answers no action and has none.
        /// </summary>
        private static string Message(string action, string code, string message, JObject response)
        {
            JObject json = new JObject {
                { "status", new JObject { { "code", code }, { "message", message } } },
                { "response", response ?? new JObject() } };
            if (!String.IsNullOrEmpty(action))
            {
                json.AddFirst(new JProperty("action", action.ToUpperInvariant()));
            }
            return (action ?? "connect") + "|" + json.ToString(Formatting.None);
        }

        private string Handle(string sessionId, string data, List<KeyValuePair<string, string>> pushes)
        {
            string action = "";
            try
            {
                JObject message = JObject.Parse(data);
                action = ((string)message["action"] ?? "").ToLowerInvariant();
                JToken requestToken = message["request"];
                JObject request = requestToken == null || requestToken.Type == JTokenType.Null ? new JObject()
                    : requestToken.Type == JTokenType.String ? JObject.Parse((string)requestToken) : (JObject)requestToken;
                JObject response;
                lock (sync)
                {
                    if (OpenActions.Contains(action))
                    {
                        if (!seed["clients"].Any(c => (string)c["clientId"] == (string)message["clientId"] && (string)c["clientSecret"] == (string)message["clientSecret"]))
                        {
                            throw new ServerError("1000", "Unknown client.");
                        }
                        response = Dispatch(action, request, 0, sessionId, pushes);
                    }
                    else
                    {
                        long userId;
                        string token = (string)message["accessToken"];
                        if (token == null || !tokens.TryGetValue(token, out userId))
                        {
                            throw new ServerError("1004", "Invalid access token.");
                        }
                        sessionUsers[sessionId] = userId;
                        response = Dispatch(action, request, userId, sessionId, pushes);
                    }
                }
                Console.WriteLine(action + ": 00");
                return Message(action, "00", "Success", response);
            }
            catch (ServerError ex)
            {
                Console.WriteLine(action + ": " + ex.code + " " + ex.Message);
                return Message(action, ex.code, ex.Message, null);
            }
            catch (JsonException ex)
            {
                Console.WriteLine(action + ": 1002 " + ex.Message);
                return Message(action, "1002", "Invalid JSON: " + ex.Message, null);
            }
            catch (FormatException ex)
            {
                Console.WriteLine(action + ": 1001 " + ex.Message);
                return Message(action, "1001", "Invalid field format: " + ex.Message, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(action + ": 06 " + ex);
                return Message(action, "06", "Server error.", null);
            }
        }

        private JObject Dispatch(string action, JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            switch (action)
            {
                case "login": return Login(req);
                case "signup": return Signup(req);
                case "access_token": return AccessToken(req, sessionId);
                case "get_email_protocol": return new JObject { { "servers", new JArray(providers.Where(p => (long)p["userId"] == 0 || (long)p["userId"] == Long(req, "userId")).OrderBy(p => (long)p["order"])) } };
                case "get_mailbox": return new JObject { { "emails", new JArray(UserMailboxes(userId).Where(m => Long(req, "id") <= 0 || (long)m["id"] == Long(req, "id")).Select(MailboxJson)) } };
                case "get_mailbox_pass": return MailboxPass(Mailbox(userId, Need(req, "id")));
                case "set_mailbox_pass": return SetMailboxPass(Mailbox(userId, Need(req, "id")), Need(req, "password"));
                case "add_mailbox": return AddMailbox(req, userId);
                case "del_mailbox": return DelMailbox(Mailbox(userId, Need(req, "id")));
                case "get_folder": return GetFolder(userId);
                case "add_folder": return AddFolder(req, userId);
                case "add_file": return AddFile(req, userId, sessionId, pushes);
                case "get_files": return GetFiles(req, userId);
                case "move_file": return MoveFile(req, userId, sessionId, pushes);
                case "add_favorite": return AddFavorite(req, userId, sessionId, pushes);
                case "update_field": return UpdateField(req, userId, sessionId, pushes);
                case "del_files": return DelFiles(req, userId, sessionId, pushes);
                case "get_attachmentrule": return new JObject { { "rules", new JArray(rules.Where(r => (long)r["userId"] == userId)) } };
                case "get_recipient": return GetRecipient(req, userId);
                case "file_uploaded": return FileUploaded(req, userId);
                case "start_upload_files": return StartUploadFiles(req, userId);
                default: throw new ServerError("04", "Unimplemented method: " + action);
            }
        }

        private static string Need(JObject req, string key)
        {
            string value = (string)req[key];
            if (String.IsNullOrEmpty(value))
            {
                throw new ServerError("1005", "Missing field: " + key);
            }
            return value;
        }

        private static long Long(JObject req, string key)
        {
            long value;
            return long.TryParse((string)req[key], out value) ? value : 0;
        }

        private static bool Flag(string value)
        {
            return value != null && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
        }

        private static ServerError NotFound(string what)
        {
            return new ServerError("1105", what + " not found.");
        }

        #region Users, codes and tokens

        private static JObject UserJson(JObject user)
        {
            return new JObject {
                { "id", user["id"].ToString() }, { "email", user["email"] }, { "username", user["username"] },
                { "status", user["status"] }, { "accountType", user["accountType"] }, { "resetLocalDb", "0" } };
        }

        /// <summary>A one-time code the client exchanges for an access token.</summary>
        private JObject CodeFor(JObject user)
        {
            string code = Secret();
            codes[code] = (long)user["id"];
            return new JObject { { "code", code }, { "albumPlaceholder", "" }, { "user", UserJson(user) } };
        }

        private JObject Login(JObject req)
        {
            string email = Need(req, "email");
            string password = Need(req, "password");
            JObject user = users.FirstOrDefault(u => ((string)u["email"]).Equals(email, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["password"] != password)
            {
                throw new ServerError("1008", "Wrong email or password.");
            }
            return CodeFor(user);
        }

        /// <summary>
        /// A new user with the email as primary mailbox, on a known provider (protocolId) or on a
        /// provider the request describes.
        /// </summary>
        private JObject Signup(JObject req)
        {
            string email = Need(req, "email");
            string password = Need(req, "password");
            Need(req, "termsAgreement");
            if (users.Any(u => ((string)u["email"]).Equals(email, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServerError("1201", "This email is already used.");
            }
            long userId = nextId++;
            JObject provider = Provider(req, "protocolId", userId);
            JObject user = new JObject {
                { "id", userId }, { "email", email }, { "password", password }, { "username", (string)req["username"] ?? email },
                { "status", "active" }, { "accountType", "free" }, { "created", Now() } };
            users.Add(user);
            NewMailbox(userId, req, provider, true);
            return CodeFor(user);
        }

        private JObject AccessToken(JObject req, string sessionId)
        {
            string code = Need(req, "code");
            long userId;
            if (!codes.TryGetValue(code, out userId))
            {
                throw new ServerError("1009", "Invalid or used access code.");
            }
            codes.Remove(code);
            string token = Secret();
            tokens[token] = userId;
            sessionUsers[sessionId] = userId;
            return new JObject { { "accessToken", token } };
        }

        #endregion

        #region Providers, mailboxes and folders

        /// <summary>The provider named by idKey, else a new one of the user from the protocol* fields.</summary>
        private JObject Provider(JObject req, string idKey, long userId)
        {
            long id = Long(req, idKey);
            if (id > 0)
            {
                JObject known = providers.FirstOrDefault(p => (long)p["id"] == id && ((long)p["userId"] == 0 || (long)p["userId"] == userId));
                if (known == null)
                {
                    throw NotFound("Email protocol");
                }
                return known;
            }
            JObject provider = new JObject {
                { "id", nextId++ }, { "userId", userId }, { "name", Need(req, "protocolName") },
                { "imap", Need(req, "protocolImapHost") }, { "imapPort", long.Parse(Need(req, "protocolImapPort")) },
                { "smtp", Need(req, "protocolSmtpHost") }, { "smtpPort", long.Parse(Need(req, "protocolSmtpPort")) },
                { "ssl", Flag((string)req["protocolSsl"]) }, { "order", 100 }, { "maxSize", 0 }, { "iconUrl", "" } };
            providers.Add(provider);
            return provider;
        }

        private JObject NewMailbox(long userId, JObject req, JObject provider, bool primary)
        {
            JObject mailbox = new JObject {
                { "id", nextId++ }, { "userId", userId }, { "email", (string)req["email"] }, { "imapId", provider["id"] },
                { "emailStorage", (string)req["emailFolder"] ?? "Welvera" }, { "primary", primary }, { "ssl", (bool)provider["ssl"] },
                { "description", (string)req["description"] ?? "" }, { "created", Now() } };
            foreach (string secret in new[] { "password", "accessToken", "refreshToken" })
            {
                if (!String.IsNullOrEmpty((string)req[secret]))
                {
                    mailbox[secret] = (string)req[secret];
                }
            }
            mailboxes.Add(mailbox);
            folders.Add(new JObject { { "id", nextId++ }, { "name", "INBOX" }, { "parentId", 0 }, { "emailId", mailbox["id"] } });
            return mailbox;
        }

        private IEnumerable<JObject> UserMailboxes(long userId)
        {
            return mailboxes.Where(m => (long)m["userId"] == userId);
        }

        private JObject Mailbox(long userId, string id)
        {
            JObject mailbox = UserMailboxes(userId).FirstOrDefault(m => m["id"].ToString() == id);
            if (mailbox == null)
            {
                throw NotFound("Mailbox");
            }
            return mailbox;
        }

        /// <summary>A mailbox as GET_MAILBOX lists it: without its password and tokens.</summary>
        private static JObject MailboxJson(JObject mailbox)
        {
            JObject json = (JObject)mailbox.DeepClone();
            json.Remove("password");
            json.Remove("accessToken");
            json.Remove("refreshToken");
            return json;
        }

        private static JObject MailboxPass(JObject mailbox)
        {
            JObject json = new JObject { { "id", mailbox["id"].ToString() } };
            foreach (string secret in new[] { "password", "accessToken", "refreshToken" })
            {
                if (mailbox[secret] != null)
                {
                    json[secret] = mailbox[secret];
                }
            }
            return json;
        }

        private static JObject SetMailboxPass(JObject mailbox, string password)
        {
            mailbox["password"] = password;
            return new JObject { { "id", mailbox["id"].ToString() } };
        }

        private JObject AddMailbox(JObject req, long userId)
        {
            string email = Need(req, "email");
            if (UserMailboxes(userId).Any(m => ((string)m["email"]).Equals(email, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ServerError("1104", "This mailbox is already added.");
            }
            JObject provider = Provider(req, "imapId", userId);
            JObject mailbox = NewMailbox(userId, req, provider, false);
            JObject imap = new JObject();
            foreach (string key in new[] { "id", "name", "imap", "smtp", "imapPort", "smtpPort" })
            {
                imap[key] = provider[key].ToString();
            }
            imap["icon"] = provider["iconUrl"];
            return new JObject { { "imap", imap }, { "email", new JObject { { "id", mailbox["id"].ToString() }, { "name", email } } } };
        }

        private JObject DelMailbox(JObject mailbox)
        {
            mailboxes.Remove(mailbox);
            folders.RemoveAll(f => (long)f["emailId"] == (long)mailbox["id"]);
            return new JObject { { "email", new JObject { { "id", mailbox["id"].ToString() } } } };
        }

        /// <summary>The user's folders grouped by mailbox id.</summary>
        private JObject GetFolder(long userId)
        {
            JObject grouped = new JObject();
            foreach (JObject mailbox in UserMailboxes(userId))
            {
                grouped[mailbox["id"].ToString()] = new JArray(folders.Where(f => (long)f["emailId"] == (long)mailbox["id"]));
            }
            return new JObject { { "folders", grouped } };
        }

        /// <summary>A folder under parentId, in the parent's mailbox; a top folder goes to the primary mailbox.</summary>
        private JObject AddFolder(JObject req, long userId)
        {
            string name = Need(req, "name");
            long parentId = Long(req, "parentId");
            long emailId;
            if (parentId > 0)
            {
                JObject parent = folders.FirstOrDefault(f => (long)f["id"] == parentId && UserMailboxes(userId).Any(m => (long)m["id"] == (long)f["emailId"]));
                if (parent == null)
                {
                    throw NotFound("Parent folder");
                }
                emailId = (long)parent["emailId"];
            }
            else
            {
                JObject primary = UserMailboxes(userId).FirstOrDefault(m => (bool)m["primary"]);
                if (primary == null)
                {
                    throw NotFound("Primary mailbox");
                }
                emailId = (long)primary["id"];
            }
            JObject folder = new JObject { { "id", nextId++ }, { "name", name }, { "parentId", parentId }, { "emailId", emailId } };
            folders.Add(folder);
            return new JObject { { "folder", folder.ToString(Formatting.None) } };
        }

        #endregion

        #region Files

        private FileRecord NewFile(long userId, long emailId, string name, string path, long created)
        {
            FileRecord rec = new FileRecord();
            rec.attachment = new JObject {
                { "id", nextId++ }, { "name", name }, { "extension", Path.GetExtension(name).TrimStart('.') }, { "folderId", 0 },
                { "deleted", false }, { "favorite", false }, { "emailId", emailId }, { "created", created },
                { "userId", userId }, { "webFile", false }, { "path", path } };
            files.Add(rec);
            return rec;
        }

        /// <summary>Puts the version first and makes it the current one.</summary>
        private JObject AddVersion(FileRecord rec, JObject version)
        {
            version["id"] = nextId++;
            version["attachmentId"] = rec.attachment["id"];
            foreach (JObject other in rec.versions)
            {
                other["currentVersion"] = false;
            }
            version["currentVersion"] = true;
            rec.versions.Insert(0, version);
            return version;
        }

        private static JObject FileJson(FileRecord rec)
        {
            JObject json = (JObject)rec.attachment.DeepClone();
            json["versions"] = new JArray(rec.versions);
            return json;
        }

        private IEnumerable<FileRecord> UserFiles(long userId)
        {
            return files.Where(f => (long)f.attachment["userId"] == userId);
        }

        private FileRecord FileOf(long userId, long attachmentId)
        {
            FileRecord rec = UserFiles(userId).FirstOrDefault(f => (long)f.attachment["id"] == attachmentId);
            if (rec == null)
            {
                throw NotFound("File");
            }
            return rec;
        }

        private FileRecord FileOfVersion(long userId, long versionId, out JObject version)
        {
            foreach (FileRecord rec in UserFiles(userId))
            {
                version = rec.versions.FirstOrDefault(v => (long)v["id"] == versionId);
                if (version != null)
                {
                    return rec;
                }
            }
            throw NotFound("File version");
        }

        /// <summary>
        /// Marks the file changed and tells the user's other open sessions: a notification whose
        /// attachment_version entry is the version with the attachment's fields.
        /// </summary>
        private void Changed(FileRecord rec, JObject version, string notificationAction, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            rec.updated = Now();
            JObject entry = (JObject)version.DeepClone();
            foreach (string key in new[] { "extension", "folderId", "deleted", "favorite", "emailId", "webFile", "path" })
            {
                entry[key] = rec.attachment[key];
            }
            entry["notificationAction"] = notificationAction;
            entry["notificationDate"] = rec.updated;
            string message = Message("notification", "00", "Success", new JObject { { "attachment_version", new JArray(entry) } });
            foreach (KeyValuePair<string, long> session in sessionUsers)
            {
                if (session.Value == userId && session.Key != sessionId)
                {
                    pushes.Add(new KeyValuePair<string, string>(session.Key, message));
                }
            }
        }

        /// <summary>
        /// A file of the same name in the same mailbox and folder gets a new version, unless that
        /// message's version is already stored; otherwise a new file is made.
        /// </summary>
        private JObject AddFile(JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            string name = Need(req, "fileName");
            string checksum = Need(req, "fileChecksum");
            long emailId = (long)Mailbox(userId, Need(req, "emailId"))["id"];
            string path = (string)req["filePath"] ?? (string)req["folderName"] ?? "";
            string messageId = (string)req["emailToken"] ?? "";

            FileRecord rec = UserFiles(userId).FirstOrDefault(f => (long)f.attachment["emailId"] == emailId
                && (string)f.attachment["name"] == name && (string)f.attachment["path"] == path && !(bool)f.attachment["deleted"]);
            JObject existing = rec == null ? null : rec.versions.FirstOrDefault(v => (string)v["messageId"] == messageId && (string)v["fileChecksum"] == checksum);
            if (existing != null)
            {
                return new JObject { { "file", existing } };
            }
            string notificationAction = rec == null ? "create" : "update";
            if (rec == null)
            {
                rec = NewFile(userId, emailId, name, path, Now());
                if (!String.IsNullOrEmpty((string)req["fileType"]) && (string)req["fileType"] != "empty")
                {
                    rec.attachment["extension"] = (string)req["fileType"];
                }
            }
            JArray recipients = new JArray();
            foreach (JObject r in (JArray)req["recipients"] ?? new JArray())
            {
                recipients.Add(new JObject { { "id", nextId++ }, { "email", r["email"] }, { "name", r["name"] }, { "type", r["type"] } });
            }
            JObject version = AddVersion(rec, new JObject {
                { "name", name }, { "size", Long(req, "fileSize") }, { "fileChecksum", checksum },
                { "emailDate", Long(req, "emailDate") }, { "lastModified", Long(req, "lastModified") }, { "created", Now() },
                { "emailFolder", (string)req["emailFolder"] ?? "" }, { "messageId", messageId },
                { "references", (string)req["emailThread"] ?? "" }, { "subject", (string)req["subject"] ?? "" },
                { "messageUid", Long(req, "messageUid") }, { "recipients", recipients } });
            Changed(rec, version, notificationAction, userId, sessionId, pushes);
            return new JObject { { "file", version } };
        }

        /// <summary>
        /// The user's files by id, items per page (page counts from 1); with "date", only files
        /// changed since then; with "id", that file only. A page past the end is empty.
        /// </summary>
        private JObject GetFiles(JObject req, long userId)
        {
            long page = Math.Max(1, Long(req, "page"));
            long items = Long(req, "items") > 0 ? Long(req, "items") : 100;
            IEnumerable<FileRecord> selected = UserFiles(userId).OrderBy(f => (long)f.attachment["id"]);
            if (Long(req, "id") > 0)
            {
                selected = selected.Where(f => (long)f.attachment["id"] == Long(req, "id"));
            }
            if (req["date"] != null)
            {
                selected = selected.Where(f => f.updated >= Long(req, "date"));
            }
            return new JObject { { "files", new JArray(selected.Skip((int)((page - 1) * items)).Take((int)items).Select(FileJson)) } };
        }

        private JObject MoveFile(JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            JObject version;
            FileRecord rec = FileOfVersion(userId, long.Parse(Need(req, "id")), out version);
            if (!String.IsNullOrEmpty((string)req["name"]))
            {
                rec.attachment["name"] = (string)req["name"];
                version["name"] = (string)req["name"];
            }
            rec.attachment["path"] = Need(req, "path");
            Changed(rec, version, "update", userId, sessionId, pushes);
            return new JObject { { "file", version } };
        }

        private JObject AddFavorite(JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            FileRecord rec = FileOf(userId, long.Parse(Need(req, "attachmentId")));
            rec.attachment["favorite"] = Flag(Need(req, "favorite"));
            Changed(rec, rec.versions.First(v => (bool)v["currentVersion"]), "update", userId, sessionId, pushes);
            return new JObject { { "file", FileJson(rec) } };
        }

        /// <summary>
        /// Sets one field of a mailbox ("email": primary, description) or of a file version
        /// ("attachment_version": current_version). With makeUnique, the record's siblings (the
        /// user's other mailboxes, the file's other versions) get resetValue.
        /// </summary>
        private JObject UpdateField(JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            string type = Need(req, "type");
            string field = Need(req, "field");
            string value = (string)req["value"] ?? "";
            bool unique = Flag((string)req["makeUnique"]);
            string resetValue = (string)req["resetValue"] ?? "";
            if (type == "email" && (field == "primary" || field == "description"))
            {
                JObject mailbox = Mailbox(userId, Need(req, "id"));
                foreach (JObject other in unique ? UserMailboxes(userId).Where(m => m != mailbox) : new JObject[0])
                {
                    other[field] = field == "primary" ? (JToken)Flag(resetValue) : resetValue;
                }
                mailbox[field] = field == "primary" ? (JToken)Flag(value) : value;
                return new JObject { { "email", MailboxJson(mailbox) } };
            }
            if (type == "attachment_version" && field == "current_version")
            {
                JObject version;
                FileRecord rec = FileOfVersion(userId, long.Parse(Need(req, "id")), out version);
                foreach (JObject other in unique ? rec.versions.Where(v => v != version) : new JObject[0])
                {
                    other["currentVersion"] = Flag(resetValue);
                }
                version["currentVersion"] = Flag(value);
                Changed(rec, version, "update", userId, sessionId, pushes);
                return new JObject { { "attachment_version", version } };
            }
            throw new ServerError("1002", "Invalid field: " + type + "." + field);
        }

        /// <summary>Marks the file with "id" deleted; a request without a positive id deletes nothing.</summary>
        private JObject DelFiles(JObject req, long userId, string sessionId, List<KeyValuePair<string, string>> pushes)
        {
            if (Long(req, "id") <= 0)
            {
                throw new ServerError("1005", "Missing field: id");
            }
            FileRecord rec = FileOf(userId, Long(req, "id"));
            rec.attachment["deleted"] = true;
            Changed(rec, rec.versions.First(v => (bool)v["currentVersion"]), "delete", userId, sessionId, pushes);
            return new JObject { { "files", new JArray(rec.attachment["id"].ToString()) } };
        }

        /// <summary>
        /// The addresses seen in the user's files, once each (as first seen), filtered by id, name
        /// or email when given.
        /// </summary>
        private JObject GetRecipient(JObject req, long userId)
        {
            string name = (string)req["name"], email = (string)req["email"];
            long id = Long(req, "id");
            IEnumerable<JObject> seen = UserFiles(userId).SelectMany(f => f.versions).OrderBy(v => (long)v["created"])
                .SelectMany(v => ((JArray)v["recipients"]).Select(r => new JObject { { "id", r["id"] }, { "email", r["email"] }, { "name", r["name"] }, { "created", v["created"].ToString() } }))
                .Where(r => !String.IsNullOrEmpty((string)r["email"]))
                .GroupBy(r => ((string)r["email"]).ToLowerInvariant()).Select(g => g.First())
                .Where(r => (id <= 0 || (long)r["id"] == id)
                    && (String.IsNullOrEmpty(name) || ((string)r["name"] ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    && (String.IsNullOrEmpty(email) || ((string)r["email"]).IndexOf(email, StringComparison.OrdinalIgnoreCase) >= 0));
            return new JObject { { "recipients", new JArray(seen) } };
        }

        /// <summary>The version's file now has a copy on the web.</summary>
        private JObject FileUploaded(JObject req, long userId)
        {
            JObject version;
            FileRecord rec = FileOfVersion(userId, long.Parse(Need(req, "id")), out version);
            rec.attachment["webFile"] = true;
            return new JObject { { "file", version } };
        }

        /// <summary>Of the files offered, those the server has no web copy of yet.</summary>
        private JObject StartUploadFiles(JObject req, long userId)
        {
            JArray wanted = new JArray();
            foreach (JObject offered in (JArray)req["files"] ?? new JArray())
            {
                FileRecord rec = UserFiles(userId).FirstOrDefault(f => f.versions.Any(v => v["id"].ToString() == offered["id"].ToString()));
                if (rec == null || !(bool)rec.attachment["webFile"])
                {
                    wanted.Add(offered);
                }
            }
            return new JObject { { "files", wanted } };
        }

        #endregion
    }
}
