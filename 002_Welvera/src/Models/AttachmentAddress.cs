using System;
using System.Collections.Generic;
using System.Data;

namespace Welvera.Models
{
    public class AttachmentAddress
    {
        public enum TypeOfAttachmentAddress { FROM, TO, CC, BCC }

        public long id { get; set; }
        public long attachmentVersionId { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public TypeOfAttachmentAddress type { get; set; }
        public long created { get; set; }

        public AttachmentAddress(AttachmentVersion parent, DataRow r) { throw new NotImplementedException(); }
        public Dictionary<string, string> getSQLiteData() { throw new NotImplementedException(); }
    }
}
