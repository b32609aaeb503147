/*
 * Holds one mail account's settings: login data, IMAP and SMTP server details, scan counters and
 * storage figures, with defaults set in the constructor. Two properties are worked out when read.
 * The local folder comes from the application preferences, and the IMAP server name falls back to
 * a cached protocol entry looked up by imapId.
 */
using System;
using Welvera.Cache;

// ReSharper disable once CheckNamespace

namespace Welvera.Models
{
    public class EmailAddress : IBaseModel
    {
        /// <summary>
        /// New accounts start with SSL on and marked primary. Both ports and both storage figures
        /// start at -1 rather than 0.
        /// </summary>
        public EmailAddress()
        {
            ssl = true;
            smptPort = -1;
            imapPort = -1;
            emailStorage = "Welvera";
            primary = true;
            storageSize = -1;
            storageUsed = -1;
        }

        /* My own functions */

        public bool isActive()
        {
            // Every account reports itself active whatever its fields hold.
            return true;
        }

        /* Standard getters and setters */

        public long id { get; set; }

        public long userId { get; set; }
        public string email { get; set; }
        public long imapId { get; set; }

        private string _localPath;
        public string localPath
        {
            get
            {
                //use app settings.

                string path = Program.preferences.folderLocation+"\\";
                if (primary)
                    return path;
                else
                    return path + email + "\\";
            }
            set
            {
                _localPath = value;
            }
        }

        private string _imapName;
        public string imapName
        {
            get
            {
                // With no name stored, the name of the protocol cached under imapId is returned.
                // If that lookup finds nothing, the empty or null stored value comes back.
                if (string.IsNullOrEmpty(_imapName))
                {
                    EmailProtocol emailProtocol = DataCache.protocols.get(imapId);
                    if (emailProtocol != null)
                        return emailProtocol.name;
                }
                return _imapName;
            }
            set
            {
                _imapName = value;
            }
        }

		public int imapPort { get; set; }
		public string smptName { get; set; }
		public long smptPort { get; set; }
		public string emailStorage { get; set; }
		public bool ssl { get; set; }
		public bool primary { get; set; }
		public string description { get; set; }
		public long scanStart { get; set; }
		public long scanStop { get; set; }
		public long scanIndex { get; set; }
		public long created { get; set; }
		public long deleted { get; set; }

		#region IMAP

		public string password { get; set; }
		public string accessToken { get; set; }
		public string refreshToken { get; set; }

		#endregion

		#region Welvera Memory

		public long storageSize { get; set; }
		public long storageUsed { get; set; }

		#endregion
	}
}
