using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Welvera.Models;

namespace Welvera.Cache
{
    /// <summary>
    /// Mail accounts keyed by address. Adding an address that is already held replaces its entry.
    /// </summary>
    public class EmailAddressCache
    {
        private ConcurrentDictionary<string, EmailAddress> emails = new ConcurrentDictionary<string, EmailAddress>();

        public int Count
        {
            get { return emails.Count; }
        }

        public void add(EmailAddress e)
        {
            emails[e.email] = e;
        }

        public void clear()
        {
            emails.Clear();
        }

        public EmailAddress get(string email)
        {
            if (email == null)
            {
                return null;
            }
            EmailAddress e;
            return emails.TryGetValue(email, out e) ? e : null;
        }

        /// <summary>
        /// The live dictionary; enumerating it is safe while others change it.
        /// </summary>
        public ConcurrentDictionary<string, EmailAddress> getAll()
        {
            return emails;
        }

        public EmailAddress getById(string id)
        {
            foreach (KeyValuePair<string, EmailAddress> pair in emails)
            {
                if (pair.Value.id.ToString() == id)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public EmailAddress getPrimary()
        {
            foreach (KeyValuePair<string, EmailAddress> pair in emails)
            {
                if (pair.Value.primary)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// The account a file of the Welvera folder belongs to: the non-primary account whose
        /// subfolder holds the path, else the primary account when the path is inside the folder.
        /// Both are compared as full paths in this system's separators (localPath is written with
        /// backslashes, AbsolutPath gives the system's).
        /// </summary>
        public EmailAddress getByLocalPath(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return null;
            }
            string lowerPath = Path.GetFullPath(path).ToLower();
            EmailAddress primary = null;
            foreach (KeyValuePair<string, EmailAddress> pair in emails)
            {
                if (!lowerPath.StartsWith(Path.GetFullPath(pair.Value.localPath).ToLower()))
                {
                    continue;
                }
                if (!pair.Value.primary)
                {
                    return pair.Value;
                }
                primary = pair.Value;
            }
            return primary;
        }

        public void removeById(string id)
        {
            EmailAddress e = getById(id);
            if (e != null)
            {
                EmailAddress removed;
                emails.TryRemove(e.email, out removed);
            }
        }
    }
}
