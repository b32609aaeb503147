// Stand-in for the commercial Chilkat mail library (not served by any registry): the small result
// classes Welvera uses. Imap, Email and MailMan are in their own files; the work is done by
// MailKit/MimeKit.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Chilkat
{
    /// <summary>
    /// Emails fetched together by Imap.FetchHeaders.
    /// </summary>
    public class EmailBundle
    {
        private readonly List<Email> emails = new List<Email>();

        internal void Add(Email email) { emails.Add(email); }

        public int MessageCount { get { return emails.Count; } }

        /// <summary>
        /// Null for an index out of range.
        /// </summary>
        public Email GetEmail(int index)
        {
            return index >= 0 && index < emails.Count ? emails[index] : null;
        }

        /// <summary>
        /// The first email whose header field has exactly this value, or null.
        /// </summary>
        public Email FindByHeader(string name, string value)
        {
            foreach (Email email in emails)
            {
                if (email.GetHeaderField(name) == value)
                {
                    return email;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The ids a search found: UIDs, or sequence numbers when the search asked for those.
    /// </summary>
    public class MessageSet
    {
        private readonly List<int> ids;

        internal MessageSet(List<int> ids, bool hasUids)
        {
            this.ids = ids;
            HasUids = hasUids;
        }

        internal bool HasUids { get; private set; }

        internal List<int> Ids { get { return ids; } }

        public int Count { get { return ids.Count; } }

        public int GetId(int index) { return ids[index]; }
    }

    /// <summary>
    /// The mailbox names Imap.ListMailboxes found, full names with the server's separator.
    /// </summary>
    public class Mailboxes
    {
        private readonly List<string> names;

        internal Mailboxes(List<string> names) { this.names = names; }

        public int Count { get { return names.Count; } }

        public string GetName(int index) { return names[index]; }
    }

    /// <summary>
    /// LastErrorText and LastErrorXml of the objects: the XML holds the method, the server's (or
    /// the library's) complete response in getCompleteResponse, and isOK.
    /// </summary>
    internal static class ErrorInfo
    {
        internal static string Xml(string method, string response)
        {
            return new XElement("error",
                new XElement("method", method),
                new XElement("getCompleteResponse", response),
                new XElement("isOK", "no")).ToString();
        }
    }
}
