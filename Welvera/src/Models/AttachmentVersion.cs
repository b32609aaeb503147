/*
 * Holds one mail's copy of an attachment and moves it between three forms: a row of the
 * attachment_version table, a server JSON object, and the dictionary written back to that table.
 * The DataRow constructor leaves recipients empty, while the JSON constructor fills them from
 * "recipients". Both chain to the parent-only constructor, so the list always exists. The sender
 * and recipient getters pick addresses from that list by type. getSQLiteData resolves the
 * attachment id through parent, so a row written after the server numbers the attachment points to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Welvera.Utils;

namespace Welvera.Models
{
    /// <summary>
    /// One mail's copy of an attachment: the message it came in, its folder, date, checksum and
    /// the addresses of that mail. Stored in the attachment_version table.
    /// </summary>
    public class AttachmentVersion
    {
        public long id { get; set; }
        public long attachmentId { get; set; }
        public long emailDate { get; set; }
        public string name { get; set; }
        public long lastModified { get; set; }
        public bool currentVersion { get; set; }
        public string emailFolder { get; set; }
        public long created { get; set; }
        public string fileChecksum { get; set; }
        public string references { get; set; }
        public string messageId { get; set; }
        public string subject { get; set; }
        public long size { get; set; }
        public long messageUid { get; set; }
        public Attachment parent { get; set; }
        public List<AttachmentAddress> recipients { get; private set; }

        public AttachmentVersion(Attachment parent)
        {
            this.parent = parent;
            // Created in every constructor, so the getters and Attachment.search can enumerate it
            // without a null check; the private setter keeps callers adding to this same list.
            recipients = new List<AttachmentAddress>();
        }

        public AttachmentVersion(Attachment parent, DataRow r) : this(parent)
        {
            id = Convert.ToInt64(r["id"]);
            attachmentId = Attachment.ParseLong(r["attachmentId"].ToString());
            // Numeric columns go through ParseLong, so an empty or unparsable value becomes 0
            // instead of throwing; only id uses Convert and needs a real number.
            emailDate = Attachment.ParseLong(r["emailDate"].ToString());
            name = r["name"].ToString();
            lastModified = Attachment.ParseLong(r["lastModified"].ToString());
            // Reads back what getSQLiteData writes: bool.ToString gives "True" or "False", and
            // ParseBool compares ignoring case, so "True" becomes true; anything but true or 1 is
            // false.
            currentVersion = Attachment.ParseBool(r["currentVersion"].ToString());
            emailFolder = r["emailFolder"].ToString();
            created = Attachment.ParseLong(r["created"].ToString());
            fileChecksum = r["fileChecksum"].ToString();
            // The column is emailReferences, not references; a database null stays null here
            // instead of becoming an empty string, unlike the other text columns.
            references = r["emailReferences"] == DBNull.Value ? null : r["emailReferences"].ToString();
            messageId = r["messageId"].ToString();
            subject = r["subject"].ToString();
            size = Attachment.ParseLong(r["size"].ToString());
            messageUid = Attachment.ParseLong(r["messageUid"].ToString());
        }

        /// <summary>
        /// Reads a version object of the server, with its "recipients".
        /// </summary>
        public AttachmentVersion(Attachment parent, JObject o) : this(parent)
        {
            id = JSONUtils.getLong(o, "id");
            attachmentId = JSONUtils.getLong(o, "attachmentId");
            emailDate = JSONUtils.getLong(o, "emailDate");
            name = JSONUtils.getString(o, "name");
            lastModified = JSONUtils.getLong(o, "lastModified");
            currentVersion = JSONUtils.getBool(o, "currentVersion");
            emailFolder = JSONUtils.getString(o, "emailFolder");
            created = JSONUtils.getLong(o, "created");
            fileChecksum = JSONUtils.getString(o, "fileChecksum");
            references = JSONUtils.getString(o, "references");
            messageId = JSONUtils.getString(o, "messageId");
            subject = JSONUtils.getString(o, "subject");
            size = JSONUtils.getLong(o, "size");
            messageUid = JSONUtils.getLong(o, "messageUid");
            JArray addresses = o["recipients"] as JArray;
            if (addresses != null)
            {
                foreach (JObject a in addresses)
                {
                    // Enum.Parse ignores case, so "to" or "From" match; a type other than FROM,
                    // TO, CC or BCC throws and ends the whole constructor.
                    AttachmentAddress address = new AttachmentAddress(this, JSONUtils.getString(a, "name"), JSONUtils.getString(a, "email"),
                        (AttachmentAddress.TypeOfAttachmentAddress)Enum.Parse(typeof(AttachmentAddress.TypeOfAttachmentAddress), JSONUtils.getString(a, "type"), true));
                    // The address constructor takes no id, so it is set afterwards; 0 marks an
                    // address the server hasn't numbered, which the address's getSQLiteData then
                    // leaves out.
                    address.id = JSONUtils.getLong(a, "id");
                    recipients.Add(address);
                }
            }
        }

        private AttachmentAddress from
        {
            // The first FROM address; with none, getEmailSender and getSenderName return null.
            get { return recipients.FirstOrDefault(a => a.type == AttachmentAddress.TypeOfAttachmentAddress.FROM); }
        }

        public string getEmailSender()
        {
            return from == null ? null : from.email;
        }

        public string getSenderName()
        {
            return from == null ? null : from.name;
        }

        /// <summary>
        /// The To addresses, joined by ", ".
        /// </summary>
        public string getRecipients()
        {
            // Only TO addresses count; CC and BCC are left out. Two TO addresses a@x and b@y give
            // "a@x, b@y", none give an empty string.
            return String.Join(", ", recipients.Where(a => a.type == AttachmentAddress.TypeOfAttachmentAddress.TO).Select(a => a.email));
        }

        public JObject getUploadObject()
        {
            // Only id, name, checksum and size are sent; the mail fields and addresses are not
            // part of it.
            JObject o = new JObject();
            o.Add("id", id);
            o.Add("name", name);
            o.Add("fileChecksum", fileChecksum);
            o.Add("size", size);
            return o;
        }

        /// <summary>
        /// The row of the attachment_version table; the attachment's id is taken from the parent
        /// once the server has given it one.
        /// </summary>
        public Dictionary<string, string> getSQLiteData()
        {
            // Example: a version read with attachmentId 0 whose parent now has id 42 writes "42";
            // with no parent, or a parent still at 0, its own attachmentId is kept.
            return new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "attachmentId", (parent != null && parent.id > 0 ? parent.id : attachmentId).ToString() },
                { "emailDate", emailDate.ToString() },
                { "name", name },
                { "lastModified", lastModified.ToString() },
                { "currentVersion", currentVersion.ToString() },
                { "emailFolder", emailFolder },
                { "created", created.ToString() },
                { "fileChecksum", fileChecksum },
                { "emailReferences", references },
                { "messageId", messageId },
                { "subject", subject },
                { "size", size.ToString() },
                { "messageUid", messageUid.ToString() },
            };
        }
    }
}
