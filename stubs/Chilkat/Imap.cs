// Stand-in for the commercial Chilkat mail library (not served by any registry): Chilkat.Imap over
// MailKit's ImapClient. Server certificates are not verified. UnlockComponent is a licence check
// and always refuses: nothing here unlocks the component.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace Chilkat
{
    public class Imap
    {
        private ImapClient client;
        private IMailFolder selected;
        private string loggedInUser;
        private int port = -1;
        private bool ssl;
        private bool autoDownloadAttachments = true;
        private bool peekMode;
        private int readTimeout = 30;

        private CancellationTokenSource idleDone;
        private Task idleTask;
        private readonly ConcurrentQueue<int> idleExists = new ConcurrentQueue<int>();
        private readonly AutoResetEvent idleSignal = new AutoResetEvent(false);

        public Imap()
        {
            ConnectTimeout = 30;
        }

        public string LastErrorText { get; private set; }
        public string LastErrorXml { get; private set; }

        /// <summary>
        /// Connect and read timeouts, in seconds.
        /// </summary>
        public int ConnectTimeout { get; set; }
        public int ReadTimeout { set { readTimeout = value; } }

        public int Port { set { port = value; } }
        public bool Ssl { set { ssl = value; } }

        /// <summary>
        /// When set, port 993 always connects with SSL and port 143 without.
        /// </summary>
        public bool AutoFix { private get; set; }

        /// <summary>
        /// When false, FetchHeaders/FetchSingle bring the bodies but not the attachments.
        /// </summary>
        public bool AutoDownloadAttachments { set { autoDownloadAttachments = value; } }

        /// <summary>
        /// When set, fetching a message leaves its \Seen flag as it was.
        /// </summary>
        public bool PeekMode { set { peekMode = value; } }

        /// <summary>
        /// The value is ignored in this stub, unlike Chilkat, where turning verbose logging on adds
        /// more detail to LastErrorText.
        /// </summary>
        public bool VerboseLogging { set { } }

        public bool UnlockComponent(string code)
        {
            SetError("UnlockComponent", "UnlockComponent: this stand-in has no licence to unlock; the component stays locked.");
            return false;
        }

        private void SetError(string method, string response)
        {
            LastErrorText = method + ": " + response;
            LastErrorXml = ErrorInfo.Xml(method, response);
        }

        private void SetError(string method, Exception ex)
        {
            ImapCommandException command = ex as ImapCommandException;
            SetError(method, command != null ? command.Response + " " + command.ResponseText : ex.Message);
        }

        private bool RequireConnection(string method)
        {
            StopIdle();
            if (client == null || !client.IsConnected)
            {
                SetError(method, "No socket exists for sending.");
                return false;
            }
            return true;
        }

        private bool RequireSelected(string method)
        {
            if (!RequireConnection(method))
            {
                return false;
            }
            if (selected == null)
            {
                SetError(method, "No mailbox is selected.");
                return false;
            }
            return true;
        }

        public bool Connect(string host)
        {
            Disconnect();
            int connectPort = port > 0 ? port : (ssl ? 993 : 143);
            bool useSsl = ssl;
            if (AutoFix && connectPort == 993) { useSsl = true; }
            if (AutoFix && connectPort == 143) { useSsl = false; }
            try
            {
                client = new ImapClient();
                client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                client.Timeout = ConnectTimeout * 1000;
                client.Connect(host, connectPort, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                client.Timeout = readTimeout * 1000;
                return true;
            }
            catch (Exception ex)
            {
                SetError("Connect", ex);
                client = null;
                return false;
            }
        }

        public bool Login(string login, string password)
        {
            if (!RequireConnection("Login"))
            {
                return false;
            }
            try
            {
                client.Authenticate(login, password);
                loggedInUser = login;
                return true;
            }
            catch (Exception ex)
            {
                SetError("Login", ex);
                return false;
            }
        }

        /// <summary>
        /// Only AUTHENTICATE is supported: "AUTHENTICATE MECHANISM base64-initial-response".
        /// Returns the server's answer, or null (see LastErrorText).
        /// </summary>
        public string SendRawCommand(string cmd)
        {
            if (!RequireConnection("SendRawCommand"))
            {
                return null;
            }
            string[] parts = cmd.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3 || !parts[0].Equals("AUTHENTICATE", StringComparison.OrdinalIgnoreCase))
            {
                SetError("SendRawCommand", "This stand-in sends only AUTHENTICATE commands.");
                return null;
            }
            try
            {
                client.Authenticate(new InitialResponseMechanism(parts[1], Convert.FromBase64String(parts[2])));
                // This stub returns this fixed text whatever the server answered, unlike Chilkat,
                // which returns the server's actual response to the raw command.
                return "OK AUTHENTICATE completed";
            }
            catch (Exception ex)
            {
                SetError("SendRawCommand", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// A SASL mechanism that sends a given initial response.
        /// </summary>
        private class InitialResponseMechanism : SaslMechanism
        {
            private readonly string name;
            private readonly byte[] initialResponse;

            public InitialResponseMechanism(string name, byte[] initialResponse) : base(string.Empty, string.Empty)
            {
                this.name = name;
                this.initialResponse = initialResponse;
            }

            public override string MechanismName { get { return name; } }

            public override bool SupportsInitialResponse { get { return true; } }

            protected override byte[] Challenge(byte[] token, int startIndex, int length, CancellationToken cancellationToken)
            {
                IsAuthenticated = true;
                return length == 0 ? initialResponse : new byte[0];
            }
        }

        /// <summary>
        /// The login name once Login succeeded; null otherwise.
        /// </summary>
        public string LoggedInUser
        {
            get { return client != null && client.IsAuthenticated ? loggedInUser : null; }
        }

        public bool IsConnected()
        {
            return client != null && client.IsConnected;
        }

        public bool Disconnect()
        {
            StopIdle();
            if (client != null)
            {
                try
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect(true);
                    }
                }
                catch (Exception ex)
                {
                    SetError("Disconnect", ex);
                }
                client.Dispose();
                client = null;
            }
            selected = null;
            loggedInUser = null;
            return true;
        }

        private IMailFolder GetFolder(string mailbox)
        {
            return mailbox.Equals("INBOX", StringComparison.OrdinalIgnoreCase) ? client.Inbox : client.GetFolder(mailbox);
        }

        /// <summary>
        /// Selects the mailbox read-write, every time it is called, so its counts are fresh.
        /// </summary>
        public bool SelectMailbox(string mailbox)
        {
            if (!RequireConnection("SelectMailbox"))
            {
                return false;
            }
            try
            {
                IMailFolder folder = GetFolder(mailbox);
                if (folder != selected)
                {
                    selected = null;
                    folder.CountChanged -= FolderCountChanged;
                    folder.CountChanged += FolderCountChanged;
                }
                folder.Open(FolderAccess.ReadWrite);
                selected = folder;
                return true;
            }
            catch (Exception ex)
            {
                SetError("SelectMailbox", ex);
                selected = null;
                return false;
            }
        }

        public string SelectedMailbox
        {
            get { return selected != null ? selected.FullName : null; }
        }

        public int NumMessages
        {
            get { return selected != null ? selected.Count : 0; }
        }

        public int UidNext
        {
            get { return selected != null && selected.UidNext.HasValue ? (int)selected.UidNext.Value.Id : 0; }
        }

        public bool CreateMailbox(string mailbox)
        {
            if (!RequireConnection("CreateMailbox"))
            {
                return false;
            }
            try
            {
                client.GetFolder(client.PersonalNamespaces[0]).Create(mailbox, true);
                return true;
            }
            catch (Exception ex)
            {
                SetError("CreateMailbox", ex);
                return false;
            }
        }

        public bool DeleteMailbox(string mailbox)
        {
            if (!RequireConnection("DeleteMailbox"))
            {
                return false;
            }
            try
            {
                IMailFolder folder = GetFolder(mailbox);
                if (folder == selected)
                {
                    folder.Close();
                    selected = null;
                }
                folder.Delete();
                return true;
            }
            catch (Exception ex)
            {
                SetError("DeleteMailbox", ex);
                return false;
            }
        }

        /// <summary>
        /// toName is a full name; its parent folder must exist.
        /// </summary>
        public bool RenameMailbox(string fromName, string toName)
        {
            if (!RequireConnection("RenameMailbox"))
            {
                return false;
            }
            try
            {
                IMailFolder folder = GetFolder(fromName);
                int cut = toName.LastIndexOf(folder.DirectorySeparator);
                IMailFolder parent = cut < 0 ? client.GetFolder(client.PersonalNamespaces[0]) : client.GetFolder(toName.Substring(0, cut));
                folder.Rename(parent, toName.Substring(cut + 1));
                return true;
            }
            catch (Exception ex)
            {
                SetError("RenameMailbox", ex);
                return false;
            }
        }

        /// <summary>
        /// Mailboxes under reference whose full name matches the wildcard ("*" any text, "%" any
        /// text within one level); null on failure.
        /// </summary>
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            if (!RequireConnection("ListMailboxes"))
            {
                return null;
            }
            try
            {
                FolderNamespace ns = client.PersonalNamespaces[0];
                string prefix = string.IsNullOrEmpty(reference) ? "" : reference.TrimEnd(ns.DirectorySeparator) + ns.DirectorySeparator;
                string pattern = "^" + Regex.Escape(prefix + wildcardedMailbox).Replace("\\*", ".*").Replace("%", "[^" + Regex.Escape(ns.DirectorySeparator.ToString()) + "]*") + "$";
                List<string> names = new List<string>();
                foreach (IMailFolder folder in client.GetFolders(ns, StatusItems.None, false))
                {
                    if (Regex.IsMatch(folder.FullName, pattern, RegexOptions.IgnoreCase))
                    {
                        names.Add(folder.FullName);
                    }
                }
                return new Mailboxes(names);
            }
            catch (Exception ex)
            {
                SetError("ListMailboxes", ex);
                return null;
            }
        }

        /// <summary>
        /// Runs criteria as given ("UID 5", "UID 5:*", "HEADER Message-Id &lt;id&gt;", "SUBJECT
        /// \"text\"", "SENTON 01-Jan-2020", "ALL") as a UID SEARCH in the selected mailbox. Gives UIDs
        /// when bUid is set, otherwise sequence numbers; null on failure.
        /// </summary>
        public MessageSet Search(string criteria, bool bUid)
        {
            if (!RequireSelected("Search"))
            {
                return null;
            }
            try
            {
                IList<UniqueId> uids = ((ImapFolder)selected).Search(criteria).UniqueIds;
                if (bUid)
                {
                    return new MessageSet(uids.Select(u => (int)u.Id).ToList(), true);
                }
                List<int> numbers = uids.Count == 0 ? new List<int>()
                    : selected.Fetch(uids, new FetchRequest(MessageSummaryItems.UniqueId)).Select(s => s.Index + 1).ToList();
                return new MessageSet(numbers, false);
            }
            catch (Exception ex)
            {
                SetError("Search", ex);
                return null;
            }
        }

        private IList<IMessageSummary> FetchSummaries(List<int> ids, bool uids, MessageSummaryItems items)
        {
            FetchRequest request = new FetchRequest(items | MessageSummaryItems.UniqueId | MessageSummaryItems.InternalDate);
            if (uids)
            {
                return selected.Fetch(ids.Select(id => new UniqueId((uint)id)).ToList(), request);
            }
            return selected.Fetch(ids.Select(id => id - 1).ToList(), request);
        }

        /// <summary>
        /// The header fields of the messages (no bodies); null on failure.
        /// </summary>
        public EmailBundle FetchHeaders(MessageSet set)
        {
            if (set == null)
            {
                SetError("FetchHeaders", "No message set.");
                return null;
            }
            if (!RequireSelected("FetchHeaders"))
            {
                return null;
            }
            try
            {
                EmailBundle bundle = new EmailBundle();
                if (set.Count > 0)
                {
                    foreach (IMessageSummary summary in FetchSummaries(set.Ids, set.HasUids, MessageSummaryItems.Headers))
                    {
                        MimeMessage message = new MimeMessage();
                        message.Headers.Clear();
                        foreach (Header header in summary.Headers)
                        {
                            message.Headers.Add(header);
                        }
                        bundle.Add(Fetched(message, summary));
                    }
                }
                return bundle;
            }
            catch (Exception ex)
            {
                SetError("FetchHeaders", ex);
                return null;
            }
        }

        /// <summary>
        /// One message by UID (bUid) or sequence number; without attachments unless
        /// AutoDownloadAttachments. Null on failure.
        /// </summary>
        public Email FetchSingle(int msgId, bool bUid)
        {
            if (!RequireSelected("FetchSingle"))
            {
                return null;
            }
            try
            {
                IMessageSummary summary = FetchSummaries(new List<int> { msgId }, bUid, MessageSummaryItems.Headers | MessageSummaryItems.BodyStructure).FirstOrDefault();
                if (summary == null)
                {
                    SetError("FetchSingle", "No message " + (bUid ? "with UID " : "number ") + msgId + " in " + selected.FullName + ".");
                    return null;
                }
                MimeMessage message;
                if (autoDownloadAttachments)
                {
                    message = selected.GetMessage(summary.UniqueId);
                }
                else
                {
                    message = new MimeMessage();
                    message.Headers.Clear();
                    foreach (Header header in summary.Headers.Where(h => !h.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)))
                    {
                        message.Headers.Add(header);
                    }
                    MimeEntity text = summary.TextBody != null ? selected.GetBodyPart(summary.UniqueId, summary.TextBody) : null;
                    MimeEntity html = summary.HtmlBody != null ? selected.GetBodyPart(summary.UniqueId, summary.HtmlBody) : null;
                    if (text != null && html != null)
                    {
                        MultipartAlternative alternative = new MultipartAlternative();
                        alternative.Add(text);
                        alternative.Add(html);
                        message.Body = alternative;
                    }
                    else
                    {
                        message.Body = text ?? html;
                    }
                }
                if (!peekMode)
                {
                    selected.AddFlags(summary.UniqueId, MessageFlags.Seen, true);
                }
                return Fetched(message, summary);
            }
            catch (Exception ex)
            {
                SetError("FetchSingle", ex);
                return null;
            }
        }

        private static Email Fetched(MimeMessage message, IMessageSummary summary)
        {
            Email email = new Email(message);
            email.SetHeaderField("ckx-imap-uid", summary.UniqueId.Id.ToString(CultureInfo.InvariantCulture));
            if (summary.InternalDate.HasValue)
            {
                email.SetHeaderField("ckx-imap-internaldate", summary.InternalDate.Value.ToString("dd-MMM-yyyy HH:mm:ss ", CultureInfo.InvariantCulture)
                    + summary.InternalDate.Value.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", ""));
            }
            return email;
        }

        /// <summary>
        /// Sets (value 1) or clears (0) a flag ("Seen", "Deleted", "Flagged", "Answered", "Draft", or a
        /// keyword) on the message of the email's ckx-imap-uid in the selected mailbox.
        /// </summary>
        public bool SetMailFlag(Email email, string flagName, int value)
        {
            if (!RequireSelected("SetMailFlag"))
            {
                return false;
            }
            uint uid;
            if (email == null || !uint.TryParse(email.GetHeaderField("ckx-imap-uid"), out uid))
            {
                SetError("SetMailFlag", "The email has no ckx-imap-uid header field.");
                return false;
            }
            try
            {
                MessageFlags flag;
                HashSet<string> keywords = new HashSet<string>();
                if (!Enum.TryParse(flagName.TrimStart('\\'), true, out flag) || flag == MessageFlags.None || flag == MessageFlags.UserDefined)
                {
                    flag = MessageFlags.None;
                    keywords.Add(flagName);
                }
                if (value != 0) { selected.AddFlags(new UniqueId(uid), flag, keywords, true); }
                else { selected.RemoveFlags(new UniqueId(uid), flag, keywords, true); }
                return true;
            }
            catch (Exception ex)
            {
                SetError("SetMailFlag", ex);
                return false;
            }
        }

        /// <summary>
        /// Starts IDLE on the selected mailbox; any other call ends it first.
        /// </summary>
        public bool IdleStart()
        {
            if (!RequireSelected("IdleStart"))
            {
                return false;
            }
            int ignored;
            while (idleExists.TryDequeue(out ignored)) { }
            idleDone = new CancellationTokenSource();
            CancellationToken done = idleDone.Token;
            ImapClient idleClient = client;
            idleTask = Task.Run(() =>
            {
                try
                {
                    idleClient.Idle(done);
                }
                catch (Exception ex)
                {
                    SetError("Idle", ex);
                }
                idleSignal.Set();
            });
            return true;
        }

        private void FolderCountChanged(object sender, EventArgs e)
        {
            if (idleTask != null)
            {
                idleExists.Enqueue(((IMailFolder)sender).Count);
                idleSignal.Set();
            }
        }

        /// <summary>
        /// Waits up to timeoutMs for what the server sent during IDLE: "" when nothing, else
        /// &lt;idle&gt;&lt;exists&gt;N&lt;/exists&gt;...&lt;/idle&gt; with the message count of each
        /// EXISTS. Null when IDLE is not running.
        /// </summary>
        public string IdleCheck(int timeoutMs)
        {
            if (idleTask == null || idleTask.IsCompleted)
            {
                SetError("IdleCheck", "IDLE is not running.");
                return null;
            }
            if (idleExists.IsEmpty)
            {
                idleSignal.WaitOne(timeoutMs);
            }
            StringBuilder xml = new StringBuilder();
            int exists;
            while (idleExists.TryDequeue(out exists))
            {
                xml.Append("<exists>").Append(exists).Append("</exists>");
            }
            return xml.Length == 0 ? "" : "<idle>" + xml + "</idle>";
        }

        private void StopIdle()
        {
            if (idleTask != null)
            {
                idleDone.Cancel();
                idleTask.Wait(readTimeout * 1000);
                idleTask = null;
            }
        }
    }
}
