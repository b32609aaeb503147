using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;

namespace Welvera.Models
{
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
        public List<AttachmentAddress> recipients { get; set; }

        public AttachmentVersion(Attachment parent, DataRow r) { throw new NotImplementedException(); }
        public AttachmentVersion(Attachment parent, JObject o) { throw new NotImplementedException(); }

        public string getEmailSender() { throw new NotImplementedException(); }
        public string getSenderName() { throw new NotImplementedException(); }
        public string getRecipients() { throw new NotImplementedException(); }
        public JObject getUploadObject() { throw new NotImplementedException(); }
        public Dictionary<string, string> getSQLiteData() { throw new NotImplementedException(); }
    }
}
