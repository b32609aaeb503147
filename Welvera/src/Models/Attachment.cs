using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Newtonsoft.Json.Linq;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Utils;

namespace Welvera.Models
{
    /// <summary>
    /// A file received in a mailbox, with its versions, newest first: each new mail that brings a
    /// file of the same name is a version of it. Stored in the attachment table.
    /// </summary>
    public class Attachment : IBaseModel
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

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
        public List<AttachmentVersion> versions { get; private set; }

        public Attachment()
        {
            versions = new List<AttachmentVersion>();
        }

        public Attachment(DataRow r) : this()
        {
            id = Convert.ToInt64(r["id"]);
            name = r["name"].ToString();
            folderId = ParseLong(r["folderId"].ToString());
            deleted = ParseBool(r["deleted"].ToString());
            favorite = ParseBool(r["favorite"].ToString());
            emailId = ParseLong(r["emailId"].ToString());
            created = ParseLong(r["created"].ToString());
            userId = ParseLong(r["userId"].ToString());
            webFile = ParseBool(r["webFile"].ToString());
            extension = r["extension"].ToString();
            path = r["path"].ToString();
        }

        /// <summary>
        /// Reads an attachment object of the server, with its "versions", or the attachment fields
        /// of a version object (whose "attachmentId" is the attachment's id); the version itself is
        /// then added by the caller.
        /// </summary>
        public Attachment(JObject o) : this()
        {
            id = o["attachmentId"] != null ? JSONUtils.getLong(o, "attachmentId") : JSONUtils.getLong(o, "id");
            name = JSONUtils.getString(o, "name");
            folderId = JSONUtils.getLong(o, "folderId");
            deleted = JSONUtils.getBool(o, "deleted");
            favorite = JSONUtils.getBool(o, "favorite");
            emailId = JSONUtils.getLong(o, "emailId");
            created = JSONUtils.getLong(o, "created");
            userId = JSONUtils.getLong(o, "userId");
            webFile = JSONUtils.getBool(o, "webFile");
            extension = JSONUtils.getString(o, "extension");
            path = JSONUtils.getString(o, "path");
            JArray versionArray = o["versions"] as JArray;
            if (versionArray != null)
            {
                foreach (JObject version in versionArray)
                {
                    versions.Add(new AttachmentVersion(this, version));
                }
            }
        }

        internal static long ParseLong(string s)
        {
            long value;
            long.TryParse(s, out value);
            return value;
        }

        internal static bool ParseBool(string s)
        {
            return s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1";
        }

        /// <summary>
        /// The version flagged current, else the newest; null with no versions.
        /// </summary>
        public AttachmentVersion getCurrentVersion()
        {
            int index = getCurrentVersionIndex();
            return index >= 0 ? versions[index] : null;
        }

        public int getCurrentVersionIndex()
        {
            if (versions.Count == 0)
            {
                return -1;
            }
            int index = versions.FindIndex(v => v.currentVersion);
            return index >= 0 ? index : 0;
        }

        public AttachmentVersion getVersion(int index)
        {
            return versions[index];
        }

        public void resetCurrentVersion()
        {
            foreach (AttachmentVersion version in versions)
            {
                version.currentVersion = false;
            }
        }

        /// <summary>
        /// A version already held (same id, or for versions the server hasn't numbered yet the
        /// same message and name) is replaced in place; a new one goes first, as the newest.
        /// Returns the version's index.
        /// </summary>
        public int addVersion(AttachmentVersion v)
        {
            v.parent = this;
            int index = versions.FindIndex(x => v.id > 0 ? x.id == v.id : (x.id <= 0 && x.messageId == v.messageId && x.name == v.name));
            if (index >= 0)
            {
                versions[index] = v;
                return index;
            }
            versions.Insert(0, v);
            return 0;
        }

        /// <summary>
        /// The local file of the current version: the account's folder, the mail folder unless it
        /// is the inbox, and the file name, or the name the renaming table recorded for it; a full
        /// path in this system's separators. Null when the account is unknown or there is no version.
        /// </summary>
        public string AbsolutPath()
        {
            EmailAddress account = DataCache.emails.getById(emailId.ToString());
            AttachmentVersion version = getCurrentVersion();
            if (account == null || version == null)
            {
                return null;
            }
            string folder = account.localPath;
            if (!String.IsNullOrEmpty(version.emailFolder) && !"inbox".Equals(version.emailFolder.ToLower()))
            {
                folder = Path.Combine(folder, version.emailFolder);
            }
            string fileName = SQLiteUtils.doublicateFileNames.SpecialFileName_Get(this) ?? name;
            return Path.GetFullPath(Path.Combine(folder, fileName));
        }

        /// <summary>
        /// The current version's mail date, in local time, as shown to the user.
        /// </summary>
        public string GetAttachmentStringDateAsUserString()
        {
            AttachmentVersion version = getCurrentVersion();
            if (version == null)
            {
                return "";
            }
            return DateUtil.timeStampToLocaDateTimeToShowForUserOrSetFileProperties(version.emailDate).ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// True when the text (ignoring case) is in the name, or in the subject, folder or an
        /// address of any version.
        /// </summary>
        public bool search(string s)
        {
            string text = s.ToLower();
            if (name != null && name.ToLower().Contains(text))
            {
                return true;
            }
            foreach (AttachmentVersion version in versions)
            {
                if ((version.subject != null && version.subject.ToLower().Contains(text))
                    || (version.emailFolder != null && version.emailFolder.ToLower().Contains(text))
                    || version.recipients.Any(a => (a.email != null && a.email.ToLower().Contains(text)) || (a.name != null && a.name.ToLower().Contains(text))))
                {
                    return true;
                }
            }
            return false;
        }

        #region Favorites

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        [DllImport("libc", EntryPoint = "link", SetLastError = true)]
        private static extern int UnixLink(string oldpath, string newpath);

        private static bool IsUnix
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }

        /// <summary>
        /// The link's path in the Favorites folder: the file's own name, or the name the favorites
        /// renaming table recorded when another file already had it there.
        /// </summary>
        private string FavoriteLinkPath(string favoritesFolder, string filePath)
        {
            string linkName = SQLiteUtils.doublicateFavoriteFileNames.SpecialFileName_Get(this);
            if (linkName != null)
            {
                return Path.Combine(favoritesFolder, linkName);
            }
            linkName = Path.GetFileName(filePath);
            if (File.Exists(Path.Combine(favoritesFolder, linkName)) && !IsLinkOfThis(Path.Combine(favoritesFolder, linkName)))
            {
                // Another file has this name: this one is kept as "name (n).ext".
                int n = 1;
                string baseName = Path.GetFileNameWithoutExtension(linkName);
                string ext = Path.GetExtension(linkName);
                do
                {
                    linkName = baseName + " (" + n++ + ")" + ext;
                } while (File.Exists(Path.Combine(favoritesFolder, linkName)));
                SQLiteUtils.doublicateFavoriteFileNames.SpecialFileName_Add_LetLocalDbKnowThatForThisAttachmentIsSpecialFileName(this, linkName);
            }
            return Path.Combine(favoritesFolder, linkName);
        }

        /// <summary>
        /// A link is this attachment's when its content is the file's (a hard link changes with
        /// it) or one of its versions (the file was replaced by a newer one).
        /// </summary>
        private bool IsLinkOfThis(string linkPath)
        {
            string md5 = MD5Checksum.getMD5Checksum(linkPath);
            return md5 == MD5Checksum.getMD5Checksum(AbsolutPath()) || versions.Any(v => v.fileChecksum == md5);
        }

        /// <summary>
        /// A favourite gets a hard link of its file in the Favorites folder, made again so it shows
        /// the current content; a file that is no favourite (or deleted) loses its link.
        /// </summary>
        public void CreateOrRemoveHardLinkInFavoriteFolder()
        {
            if (!favorite || deleted)
            {
                RemoveHardLinkInFavoritesFolder();
                return;
            }
            try
            {
                string filePath = AbsolutPath();
                string favoritesFolder = Preferences.CreateFavoritesFolder(Program.preferences);
                if (filePath == null || favoritesFolder == null || !File.Exists(filePath))
                {
                    return;
                }
                string linkPath = FavoriteLinkPath(favoritesFolder, filePath);
                if (File.Exists(linkPath))
                {
                    File.Delete(linkPath);
                }
                bool made = IsUnix
                    ? UnixLink(filePath.Replace('\\', '/'), linkPath.Replace('\\', '/')) == 0
                    : CreateHardLink(linkPath, filePath, IntPtr.Zero);
                if (!made)
                {
                    LOGGER.Error("Could not link " + filePath + " to " + linkPath + ", error " + Marshal.GetLastWin32Error());
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
        }

        public void RemoveHardLinkInFavoritesFolder()
        {
            try
            {
                string filePath = AbsolutPath();
                string favoritesFolder = Preferences.CreateFavoritesFolder(Program.preferences);
                if (filePath == null || favoritesFolder == null)
                {
                    return;
                }
                string linkName = SQLiteUtils.doublicateFavoriteFileNames.SpecialFileName_Get(this) ?? Path.GetFileName(filePath);
                string linkPath = Path.Combine(favoritesFolder, linkName);
                if (File.Exists(linkPath) && IsLinkOfThis(linkPath))
                {
                    File.Delete(linkPath);
                }
                SQLiteUtils.doublicateFavoriteFileNames.SpecialFileName_Remove(this, linkName);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
        }

        #endregion

        public Dictionary<string, string> getSQLiteData()
        {
            return new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "name", name },
                { "folderId", folderId.ToString() },
                { "deleted", deleted.ToString() },
                { "favorite", favorite.ToString() },
                { "emailId", emailId.ToString() },
                { "created", created.ToString() },
                { "userId", userId.ToString() },
                { "webFile", webFile.ToString() },
                { "extension", extension },
                { "path", path },
            };
        }
    }
}
