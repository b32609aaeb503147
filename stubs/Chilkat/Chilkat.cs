// Stand-in for the commercial Chilkat mail library (not served by any registry).
// Placeholder: declarations only.
using System;

namespace Chilkat
{
    public class Email
    {
        public Email() { }
        public void AddAttachmentHeader(int index, string fieldName, string fieldValue) { throw new NotImplementedException(); }
        public bool AddBcc(string friendlyName, string emailAddress) { throw new NotImplementedException(); }
        public bool AddCC(string friendlyName, string emailAddress) { throw new NotImplementedException(); }
        public string AddFileAttachment(string path) { throw new NotImplementedException(); }
        public bool AddTo(string friendlyName, string emailAddress) { throw new NotImplementedException(); }
        public string Body { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public DateTime EmailDate { get { throw new NotImplementedException(); } }
        public string From { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string FromAddress { set { throw new NotImplementedException(); } }
        public string GetAttachmentFilename(int index) { throw new NotImplementedException(); }
        public string GetBcc(int index) { throw new NotImplementedException(); }
        public string GetCC(int index) { throw new NotImplementedException(); }
        public string GetHeaderField(string fieldName) { throw new NotImplementedException(); }
        public string GetHtmlBody() { throw new NotImplementedException(); }
        public string GetTo(int index) { throw new NotImplementedException(); }
        public bool HasHtmlBody() { throw new NotImplementedException(); }
        public string LastErrorText { get { throw new NotImplementedException(); } }
        public int NumAttachments { get { throw new NotImplementedException(); } }
        public int NumBcc { get { throw new NotImplementedException(); } }
        public int NumCC { get { throw new NotImplementedException(); } }
        public int NumTo { get { throw new NotImplementedException(); } }
        public void SetHtmlBody(string html) { throw new NotImplementedException(); }
        public string Subject { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    }

    public class EmailBundle
    {
        public Email FindByHeader(string name, string value) { throw new NotImplementedException(); }
        public Email GetEmail(int index) { throw new NotImplementedException(); }
        public int MessageCount { get { throw new NotImplementedException(); } }
    }

    public class Imap
    {
        public Imap() { }
        public bool AutoDownloadAttachments { set { throw new NotImplementedException(); } }
        public bool AutoFix { set { } }
        public bool Connect(string host) { throw new NotImplementedException(); }
        public int ConnectTimeout { get; set; }
        public bool CreateMailbox(string mailbox) { throw new NotImplementedException(); }
        public bool DeleteMailbox(string mailbox) { throw new NotImplementedException(); }
        public bool Disconnect() { throw new NotImplementedException(); }
        public EmailBundle FetchHeaders(MessageSet set) { throw new NotImplementedException(); }
        public Email FetchSingle(int msgId, bool bUid) { throw new NotImplementedException(); }
        public string IdleCheck(int timeoutMs) { throw new NotImplementedException(); }
        public bool IdleStart() { throw new NotImplementedException(); }
        public bool IsConnected() { throw new NotImplementedException(); }
        public string LastErrorText { get; private set; }
        public string LastErrorXml { get { throw new NotImplementedException(); } }
        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox) { throw new NotImplementedException(); }
        public string LoggedInUser { get { throw new NotImplementedException(); } }
        public bool Login(string login, string password) { throw new NotImplementedException(); }
        public int NumMessages { get { throw new NotImplementedException(); } }
        public bool PeekMode { set { throw new NotImplementedException(); } }
        public int Port { set { throw new NotImplementedException(); } }
        public int ReadTimeout { set { throw new NotImplementedException(); } }
        public bool RenameMailbox(string fromName, string toName) { throw new NotImplementedException(); }
        public MessageSet Search(string criteria, bool bUid) { throw new NotImplementedException(); }
        public bool SelectMailbox(string mailbox) { throw new NotImplementedException(); }
        public string SelectedMailbox { get { throw new NotImplementedException(); } }
        public string SendRawCommand(string cmd) { throw new NotImplementedException(); }
        public bool SetMailFlag(Email email, string flagName, int value) { throw new NotImplementedException(); }
        public bool Ssl { set { throw new NotImplementedException(); } }
        public int UidNext { get { throw new NotImplementedException(); } }
        public bool UnlockComponent(string code) { LastErrorText = "UnlockComponent: this stand-in has no licence to unlock; the component stays locked."; return false; }
        public bool VerboseLogging { set { } }
    }

    public class MailMan
    {
        public MailMan() { }
        public bool CloseSmtpConnection() { throw new NotImplementedException(); }
        public string LastErrorText { get; private set; }
        public bool SendEmail(Email email) { throw new NotImplementedException(); }
        public string SmtpHost { set { throw new NotImplementedException(); } }
        public string SmtpPassword { set { throw new NotImplementedException(); } }
        public int SmtpPort { set { throw new NotImplementedException(); } }
        public bool SmtpSsl { set { throw new NotImplementedException(); } }
        public string SmtpUsername { set { throw new NotImplementedException(); } }
        public bool StartTLS { set { throw new NotImplementedException(); } }
        public bool UnlockComponent(string code) { LastErrorText = "UnlockComponent: this stand-in has no licence to unlock; the component stays locked."; return false; }
        public bool VerboseLogging { set { } }
    }

    public class Mailboxes
    {
    }

    public class MessageSet
    {
        public int Count { get { throw new NotImplementedException(); } }
        public int GetId(int index) { throw new NotImplementedException(); }
    }

}
