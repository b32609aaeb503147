using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;

namespace Welvera.Models
{
    public class Attachment : IBaseModel
    {
        public long id { get; set; }
        public string name { get; set; }
        public long folderId { get; set; }
        public bool deleted { get; set; }
        public bool favorite { get; set; }
        public long emailId { get; set; }
        public long created { get; set; }
        public long userId { get; set; }
        public bool webFile { get; set; }
        public string extension { get; set; }
        public string path { get; set; }
        public List<AttachmentVersion> versions { get; set; }

        public Attachment() { versions = new List<AttachmentVersion>(); }
        public Attachment(DataRow r) { throw new NotImplementedException(); }
        public Attachment(JObject o) { throw new NotImplementedException(); }

        public string AbsolutPath() { throw new NotImplementedException(); }
        public void CreateOrRemoveHardLinkInFavoriteFolder() { throw new NotImplementedException(); }
        public void RemoveHardLinkInFavoritesFolder() { throw new NotImplementedException(); }
        public string GetAttachmentStringDateAsUserString() { throw new NotImplementedException(); }
        public int addVersion(AttachmentVersion v) { throw new NotImplementedException(); }
        public AttachmentVersion getCurrentVersion() { throw new NotImplementedException(); }
        public int getCurrentVersionIndex() { throw new NotImplementedException(); }
        public AttachmentVersion getVersion(int index) { throw new NotImplementedException(); }
        public void resetCurrentVersion() { throw new NotImplementedException(); }
        public bool search(string s) { throw new NotImplementedException(); }
        public Dictionary<string, string> getSQLiteData() { throw new NotImplementedException(); }
    }
}
