/*
 * Keeps an in-memory list of email attachments and answers lookups by server id, by name, email id
 * and message id, by path, by checksum and by search text. An attachment is identified either by
 * its server id or by its name, email id and the message ids of its versions. Every method that
 * reads or writes the list locks on the list itself. add and update also write attachments that
 * already have a server id to the local SQLite store. Lookups built on First turn a missing match
 * into a caught exception, log it and return null, while the other lookups return null or false
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Welvera.Models;
using System.Linq;
using Welvera.Utils;
using System.IO;


namespace Welvera.Cache
{
    public class AttachmentCache
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every method and also used as the lock object; entries keep insertion order,
        /// which getPage relies on, while the getAll overloads sort a copy.
        /// </summary>
        private List<Attachment> files = new List<Attachment>();

        public void add(Attachment file)
        {
            // Defaults to writing attachments that are already synced to the local database.
            add(file, true);
        }

        public void add(Attachment file, bool insertLocal)
        {

            int index;
            lock (files)
            {
                index = -1;
                // The match key uses only the newest version's messageId, but GetIndex accepts an
                // entry holding that messageId in any of its versions; an attachment with no
                // versions is never matched and is always appended.
                if (file.versions.Count > 0)
                {
                    index = GetIndex(file.name, file.versions[file.versions.Count - 1].messageId, file.emailId);
                }
                // allready synced with server
                if (file.id > 0)
                {
                    // Only attachments with a positive server id are persisted, and only when
                    // insertLocal is set; the in-memory list is updated either way.
                    if (insertLocal)
                    {
                        DB.SQLiteUtils.insertAttachment(file);
                    }

                }
                // An existing entry is replaced by the new object rather than merged, so fields
                // only the old object had leave the cache.
                if (index >= 0)
                {
                    files[index] = file;
                }
                else
                {
                    files.Add(file);
                }
            }
        }

        public void update(Attachment file)
        {
            lock (files)
            {
                // Attachments without a server id are never written to the database here; they are
                // appended only if the list does not already contain them under Attachment's
                // equality, and nothing is replaced.
                if (file.id <= 0)
                {
                    if (!files.Contains(file))
                    {
                        files.Add(file);
                    }
                    return;
                }
                // Synced attachments are matched by id alone; the database update runs before the
                // list change, and an id not yet in the list is appended.
                int index = files.FindIndex(fm => fm.id == file.id);

                DB.SQLiteUtils.updateAttachment(file);
                if (index >= 0)
                {
                    files[index] = file;
                }
                else
                {
                    files.Add(file);
                }
            }
        }

        public void addAll(List<Attachment> f)
        {
            addAll(f, true);
        }

        public void addAll(List<Attachment> f, bool insertLocal)
        {
            // Holding the lock across the loop makes the whole batch appear at once to other
            // threads; the nested lock taken inside add is allowed because C# locks are reentrant
            // on the same thread.
            lock (files)
            {
                foreach (Attachment file in f)
                {
                    this.add(file, insertLocal);
                }
            }
        }

        public void addDetails(AttachmentVersion version)
        {
            try
            {
                lock (files)
                {
                    // Because a match already requires equal messageId and name, only id
                    // effectively changes, and the version objects are changed in place inside the
                    // cached attachments; any exception, such as from a null name, is swallowed
                    // and can leave the update partly applied.
                    List<Attachment> attachments = files.FindAll(fm => fm.name.Equals(version.name));
                    foreach (Attachment attachment in attachments)
                    {
                        AttachmentVersion match = attachment.versions.FirstOrDefault(atv => (atv.messageId.Equals(version.messageId) && atv.name.Equals(version.name)));
                        if (match != null)
                        {
                            match.id = version.id;
                            match.name = version.name;
                            match.messageId = version.messageId;
                        }
                    }
                }
            }
            catch (Exception) { }

        }

        public void Clear()
        {
            lock (files)
            {
                files.Clear();
            }
        }

        public long count()
        {
            lock (files)
            {
                return files.Count;
            }
        }

        public long count(long emailId)
        {
            lock (files)
            {
                // Linear count over the whole list; returns 0 when no attachment belongs to the
                // email.
                long c = 0;
                foreach (Attachment f in files)
                {
                    if (f.emailId == emailId)
                    {
                        c++;
                    }
                }
                return c;
            }

        }
        
        public AttachmentVersion getByNameAndEmailToken(string name, string token)
        {
            try
            {
                lock (files)
                {
                    // Returns the first version, in list order, whose messageId equals token among
                    // attachments with exactly this name; the email id plays no part, and any
                    // exception yields null.
                    List<Attachment> attachments = files.FindAll(fm => fm.name.Equals(name));
                    foreach (Attachment attachment in attachments)
                    {
                        AttachmentVersion match = attachment.versions.FirstOrDefault(atv => (atv.messageId.Equals(token)));
                        if (match != null)
                        {
                            return match;
                        }
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            } 
        }

        public List<Attachment> getAll()
        {
            return getAll(true);
        }

        public List<Attachment> getAll(bool ascendent)
        {
            List<Attachment> cloned;
            lock (files)
            {
                cloned = new List<Attachment>(files);
                // Removes only from the copy; attachments without versions stay cached but never
                // appear in sorted results, since getCurrentVersion supplies the sort key.
                cloned.RemoveAll(x => x.versions.Count == 0);
                if (ascendent)
                {
                    // Ordered by the email date; ties are ordered by name.
                    return cloned.OrderBy(x => x.getCurrentVersion().emailDate).ThenBy(x => x.name).ToList();
                }
                else
                {
                    // Only the date order flips; ties are still broken by ascending name.
                    return cloned.OrderByDescending(x => x.getCurrentVersion().emailDate).ThenBy(x => x.name).ToList();
                }
            }
            
        }
      
        public List<Attachment> getPage(int page, int items)
        {
            if (page < 1)
            {
                page = 1;
            }
            // Example: page 3 with 10 items gives start 20 and returns indices 20 to 29, fewer if
            // the list is shorter; a start past the end returns an empty list. Pages follow
            // insertion order and, unlike getAll, include attachments without versions.
            int start = (page - 1) * items;

            lock (files)
            {

                List<Attachment> ret = new List<Attachment>();
                for (int j = start; j < start + items && j < files.Count; j++)
                {
                    ret.Add(files[j]);
                }
                return ret;
            }

        }

        public List<Attachment> getAll(string search)
        {
            return getAll(search, true);
        }

        public List<Attachment> getAll(string search, bool ascendent)
        {
            List<Attachment> result;
            lock (files)
            {

                List<Attachment> cloned = new List<Attachment>();
                foreach (Attachment f in files)
                {
                    // As in getAll(bool), attachments without versions are left out so
                    // getCurrentVersion can be used in the sort.
                    if (f.versions.Count > 0 && f.search(search))
                    {
                        cloned.Add(f);
                    }
                }

                if (ascendent)
                {
                    result = cloned.OrderBy(x => x.getCurrentVersion().emailDate).ThenBy(x => x.name).ToList();
                }
                else
                {
                    result = cloned.OrderByDescending(x => x.getCurrentVersion().emailDate).ThenBy(x => x.name).ToList();
                }

            }
            return result;
        }

        public bool checkByMessageID(String msgID)
        {
            lock (files)
            {
                foreach (Attachment file in files)
                {
                    
                    // Returns true as soon as any version of any attachment carries this message
                    // id.
                    AttachmentVersion version = file.versions.FirstOrDefault(atv => (atv.messageId.Equals(msgID)));
                    if (version != null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public AttachmentVersion getByChecksum(String checksum)
        {
            lock (files)
            {
                foreach (Attachment file in files)
                {
                    // Returns the first version with an equal checksum in list order; the owning
                    // attachment is not returned.
                    AttachmentVersion version = file.versions.FirstOrDefault(atv => (atv.fileChecksum.Equals(checksum)));
                    if (version != null)
                    {
                        return version;
                    }
                }
            }
            return null;
        }

        public Attachment getById(long id)
        {
            try
            {
                lock (files)
                {

                    // Exists guards First so a missing id returns null without an exception, at
                    // the cost of two scans of the list.
                    if (files.Exists(at => at.id == id))
                    {
                        return files.First(at => at.id == id);
                    }
                    return null;
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("getById error: " + e.Message, e);
                return null;
            }
        }

        public Attachment getByNameAndPath(string name, string path, long emailId)
        {
            try
            {
                lock (files)
                {
                    // Without a path, the first attachment of this email with the exact name is
                    // returned; with a path, the path comparison ignores case while the name
                    // comparison does not.
                    if (string.IsNullOrEmpty(path))
                    {
                        return files.First(at => (at.name.Equals(name)) && at.emailId == emailId); 
                    }
                    return files.First(at => (at.name.Equals(name)) && (at.emailId == emailId) && at.path.ToLower().Equals(path.ToLower())); 
                }
            }
            catch (Exception e)
            {
                // First throws when nothing matches, so a plain miss also lands here and is logged
                // as an error before null is returned.
                LOGGER.Error("Error 2014-06-10-04-01a path=" + path + ", details: " + e.Message, e);
                return null;
            }
        }

        public Attachment getByAbsolutePath(string name, string fullPathToFile, long emailId)
        {
            try
            {
                lock (files)
                {
                    if (string.IsNullOrEmpty(fullPathToFile))
                    {
                        // Unlike getByNameAndPath, the name is compared case-insensitively when no
                        // path is given.
                        return files.First(at => (at.name.ToLower().Equals(name.ToLower())) && at.emailId == emailId); 
                    }
                    foreach (Attachment at in files)
                    {
                        if (at.emailId == emailId)
                        {
                            // AbsolutPath may yield null, which never equals the lowered argument,
                            // so such attachments are skipped.
                            string path = at.AbsolutPath()?.ToLower();
                            if (fullPathToFile.ToLower() == path)
                            {
                                return at;                            
                            }

                        }
                    }
                    return null;

                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Error 2014-06-10-04-01b path=" + fullPathToFile + ", details: " + e.Message, e);
                return null;
            }
        }

        public Attachment getByPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            // Paths under the favorites folder inside the configured folder location are resolved
            // by file name and content checksum instead of by stored path.
            if (filePath.ToLower().StartsWith(Path.Combine(Program.preferences.folderLocation, "favorites").ToLower()))
            {
                return getByFavoritePath(filePath);
            }

            Attachment found;
            try
            {
                lock (files)
                {
                    // No match makes First throw, which the catch turns into a logged error and
                    // null.
                    found = files.First(at => filePath.ToLower().Equals(at.AbsolutPath()?.ToLower()));
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Error 2014-06-10-04-01c path=" + filePath + ", details: " + e.Message, e);
                return null;
            }
            return found;
        }

        public Attachment getByFavoritePath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            try
            {
                FileInfo fInfo = new FileInfo(filePath);
                // The checksum is computed from the file on disk before the lock is taken, so file
                // reading does not block other cache users; an unreadable file ends in the catch
                // and returns null.
                String md5 = MD5Checksum.getMD5Checksum(filePath);


                lock (files)
                {

                    // Matches the exact file name of the path plus a version with the same MD5
                    // checksum; the first such attachment in list order wins.
                    List<Attachment> attachments = files.FindAll(fm => fm.name.Equals(fInfo.Name));
                    foreach (Attachment attachment in attachments)
                    {
                        AttachmentVersion match = attachment.versions.FirstOrDefault(atv => (atv.fileChecksum.Equals(md5)));
                        if (match != null)
                        {
                            return attachment;
                        }
                    }
                    return null;

                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Error 2014-06-10-04-01c path=" + filePath + ", details: " + e.Message, e);
                return null;
            }
        }

        public List<Attachment> getByPathAll(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            try
            {
                lock (files)
                {
                    List<Attachment> ret = new List<Attachment>();
                    string absolutePath;
                    foreach (Attachment at in files)
                    {
                        absolutePath = at.AbsolutPath();
                        // Only the stored path is lowercased, so filePath must already be
                        // lowercase for a mixed-case path to match; an empty argument returns null
                        // rather than an empty list.
                        if (absolutePath != null && absolutePath.ToLower() == filePath)
                        {
                            ret.Add(at);
                        }
                    }
                    return ret;
                }
            }
            catch (Exception e)
            {
                LOGGER.Error("Error 2014-06-10-04-01d path=" + filePath + ", details: " + e.Message, e);
                return null;
            }
        }

        internal bool isSuchLocalPathBelongsToSomeAttachmentExceptThis(string filePath, Attachment a)
        {
            List<Attachment> ats = getByPathAll(filePath);
            foreach (Attachment att in ats)
            {
                // An attachment at the same path counts as a different one if it differs in email,
                // current message id or name, or has no versions; the version count test comes
                // before getCurrentVersion, so that call is never reached for an att without
                // versions.
                if (att.emailId != a.emailId ||
                    att.versions.Count <= 0 ||
                    att.getCurrentVersion().messageId != a.getCurrentVersion().messageId ||
                    att.name != a.name)
                {
                    return true;
                }
            }

            return false;
        }

        internal Attachment get(String name, String messageId, long emailId)
        {
            lock (files)
            {
                // GetIndex reads the list without locking, so the lock must be held around it, as
                // here and in add.
                int index = GetIndex(name, messageId, emailId);
                if (index >= 0)
                {
                    return files[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the last matching index, not the first, because the outer loop keeps running
        /// after a hit and the break ends only the version scan; returns -1 when no attachment of
        /// that email and name has a version with this messageId. Callers must already hold the
        /// lock on files.
        /// </summary>
        private int GetIndex(String name, String messageId, long emailId)
        {
            int index = -1;

            for (int i = 0; i < files.Count; i++)
            {
                Attachment file = files[i];
                if (file.emailId == emailId && file.versions.Count > 0 && file.name == name)
                {
                    foreach (AttachmentVersion version in file.versions)
                    {
                        if (version.messageId == messageId)
                        {
                            index = i;
                            break;
                        }
                    }
                }
            }
            return index;
        }
    }
}
