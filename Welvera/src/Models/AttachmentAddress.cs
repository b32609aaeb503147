using System;
using System.Collections.Generic;
using System.Data;

namespace Welvera.Models
{
    /// <summary>
    /// An address of the mail a version came in: its sender or one of its recipients. Stored in the
    /// attachment_address table, the type as its name.
    /// </summary>
    public class AttachmentAddress
    {
        public enum TypeOfAttachmentAddress { FROM, TO, CC, BCC }

        public long id { get; set; }
        public long attachmentVersionId { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public TypeOfAttachmentAddress type { get; set; }
        public long created { get; set; }
        public AttachmentVersion parent { get; set; }

        public AttachmentAddress(AttachmentVersion parent, string name, string email, TypeOfAttachmentAddress type)
        {
            this.parent = parent;
            this.name = name;
            this.email = email;
            this.type = type;
        }

        public AttachmentAddress(AttachmentVersion parent, DataRow r)
        {
            this.parent = parent;
            id = Convert.ToInt64(r["id"]);
            attachmentVersionId = Attachment.ParseLong(r["attachmentVersionId"].ToString());
            name = r["name"] == DBNull.Value ? null : r["name"].ToString();
            email = r["email"] == DBNull.Value ? null : r["email"].ToString();
            type = (TypeOfAttachmentAddress)Enum.Parse(typeof(TypeOfAttachmentAddress), r["type"].ToString(), true);
            created = Attachment.ParseLong(r["created"].ToString());
        }

        /// <summary>
        /// An address the server hasn't numbered yet has no id, so the table gives it one.
        /// </summary>
        public Dictionary<string, string> getSQLiteData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                { "attachmentVersionId", (parent != null && parent.id > 0 ? parent.id : attachmentVersionId).ToString() },
                { "name", name },
                { "email", email },
                { "type", type.ToString() },
                { "created", created.ToString() },
            };
            if (id > 0)
            {
                data.Add("id", id.ToString());
            }
            return data;
        }
    }
}
