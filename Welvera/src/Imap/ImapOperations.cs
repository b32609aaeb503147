using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Welvera.NotifyIcon;
using Welvera.Pool;
using Welvera.Utils;

namespace Welvera.Imap
{
    /// <summary>
    /// Brings the attachments of the mailboxes into the local folder: scans every folder for new
    /// mail, downloads single messages the IDLE connection reports, and files the server lists.
    /// </summary>
    public class ImapOperations
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static ImapOperations_DownloadAttachmentsForGetFilesCall downloadAttachmentsForGetFilesCall = new ImapOperations_DownloadAttachmentsForGetFilesCall();

        /// <summary>
        /// The folder scans running now (one task per folder). Lock the list to use it.
        /// </summary>
        public static List<Task> scan_synchronous_tasksToWait_useLock = new List<Task>();

        /// <summary>
        /// Messages fetched (with their attachments) for downloads, by mailbox id and Message-Id, so
        /// the other attachments of a message don't fetch it again. Kept small.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Chilkat.Email> downloadCache = new ConcurrentDictionary<string, Chilkat.Email>();
        private const int downloadCacheMaxMessages = 16;

        private static readonly TimeSpan rescanInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Last folder name parts (any case) of folders whose mail is not synced.
        /// </summary>
        private static readonly HashSet<string> excludedFolderNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Trash", "Deleted", "Deleted Items", "Deleted Messages", "Bin", "Spam", "Junk", "Junk E-mail", "Junk Email",
            "Bulk Mail", "Drafts", "Draft", "All Mail"
        };

        private static readonly object lockForLocalIds = new object();

        public static bool IsFolderNameExcluded(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return false;
            }
            string lastPart = folderName.Split('/', '\\', '.').Last();
            return excludedFolderNames.Contains(lastPart);
        }

        /// <summary>
        /// Selects the folder unless it is selected already (force selects it again, which also
        /// refreshes its counts). The inbox may be named in any case.
        /// </summary>
        public static bool selectMailBox(string folder, IMAPConnection imap, bool force)
        {
            if (imap == null || imap.imap == null)
            {
                return false;
            }
            if (!force && folder.Equals(imap.imap.SelectedMailbox))
            {
                return true;
            }
            if (!imap.imap.SelectMailbox(folder) && !imap.imap.SelectMailbox(IMAPUtils.hackInboxFolder(folder)))
            {
                IMAPUtils.displayImapErrors(imap.imap);
                return false;
            }
            imap.folder = folder;
            return true;
        }

        /// <summary>
        /// Scans every folder of the mailbox that is not excluded, each in its own task, and returns
        /// when all are done.
        /// </summary>
        public void scan_synchronous(EmailAddress email)
        {
            LOGGER.Info("scan_synchronous[" + email.email + "]: started");
            Chilkat.Mailboxes folders = IMAPUtils.getAllFolders(email.id.ToString());
            if (folders == null)
            {
                LOGGER.Info("scan_synchronous[" + email.email + "]: no folders");
                return;
            }
            List<Task> tasks = new List<Task>();
            lock (scan_synchronous_tasksToWait_useLock)
            {
                for (int i = 0; i < folders.Count; i++)
                {
                    string folder = folders.GetName(i);
                    if (IsFolderNameExcluded(folder))
                    {
                        LOGGER.Debug("Folder " + folder + " excluded");
                        continue;
                    }
                    Task task = Task.Factory.StartNew(() => scanFolder(email, folder));
                    tasks.Add(task);
                    scan_synchronous_tasksToWait_useLock.Add(task);
                }
            }
            try
            {
                Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                lock (scan_synchronous_tasksToWait_useLock)
                {
                    scan_synchronous_tasksToWait_useLock.RemoveAll(t => tasks.Contains(t));
                }
            }
            LOGGER.Info("scan_synchronous[" + email.email + "]: finished");
            StartDeletionOfDownloadCacheIfNoScansCurrently();
        }

        /// <summary>
        /// Saves the attachments of the folder's messages after the last one the scanner table
        /// records, and moves that record on after each message.
        /// </summary>
        private void scanFolder(EmailAddress email, string folder)
        {
            ObjectPool conns = Pools.getPool(Pools.PoolType.download).getConnection(email.id.ToString());
            if (conns == null)
            {
                return;
            }
            IMAPConnection imap = null;
            try
            {
                imap = conns.Get();
                if (!selectMailBox(folder, imap, true))
                {
                    return;
                }
                EmailScannerLite scanner = SQLiteUtils.getEmailScanner(email.id.ToString(), folder)
                    ?? new EmailScannerLite { emailId = email.id, folder = folder };
                Chilkat.MessageSet uids = imap.imap.Search("UID " + (scanner.indexStop + 1) + ":*", true);
                if (uids == null)
                {
                    IMAPUtils.displayImapErrors(imap.imap);
                    return;
                }
                imap.imap.AutoDownloadAttachments = true;
                for (int i = 0; i < uids.Count && !Program.pleaseExit; i++)
                {
                    int uid = uids.GetId(i);
                    // "n:*" always holds the highest UID, even when it is below n.
                    if (uid <= scanner.indexStop)
                    {
                        continue;
                    }
                    Chilkat.Email mail = imap.imap.FetchSingle(uid, true);
                    if (mail == null)
                    {
                        // The next scan goes on from here.
                        IMAPUtils.displayImapErrors(imap.imap);
                        return;
                    }
                    long emailDate = IMAPUtils.GetUnixTimeOfEmail(mail);
                    saveAttachments(mail, email, folder, uid);
                    if (scanner.indexStart == 0)
                    {
                        scanner.indexStart = uid;
                        scanner.dateStart = emailDate;
                    }
                    scanner.indexStop = uid;
                    scanner.dateStop = emailDate;
                    SQLiteUtils.insertEmailScanner(scanner);
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                conns.Release(imap);
            }
        }

        /// <summary>
        /// Rescans every mailbox that has connections, again and again, until the program exits.
        /// </summary>
        public void startScanAllAndForeverRescanLoop()
        {
            while (!Program.pleaseExit)
            {
                foreach (EmailAddress email in Pools.getPool().getAllEmail())
                {
                    // Mailboxes removed since they were added are skipped.
                    if (Program.pleaseExit || DataCache.emails.getById(email.id.ToString()) == null)
                    {
                        continue;
                    }
                    scan_synchronous(email);
                }
                for (int s = 0; s < rescanInterval.TotalSeconds && !Program.pleaseExit; s++)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Saves the attachments of one message the IDLE connection (or its UID poll) reported: a
        /// UID, or a message number when isUid is false.
        /// </summary>
        public void DownloadFile_byIndexFromImapIdleCommand(int uidOrIndex, string folder, EmailAddress email, bool isUid)
        {
            ObjectPool conns = Pools.getPool(Pools.PoolType.download).getConnection(email.id.ToString());
            if (conns == null)
            {
                return;
            }
            IMAPConnection imap = null;
            try
            {
                imap = conns.Get();
                if (!selectMailBox(folder, imap, true))
                {
                    return;
                }
                imap.imap.AutoDownloadAttachments = true;
                Chilkat.Email mail = imap.imap.FetchSingle(uidOrIndex, isUid);
                if (mail == null)
                {
                    IMAPUtils.displayImapErrors(imap.imap);
                    return;
                }
                saveAttachments(mail, email, folder, Convert.ToInt32(mail.GetHeaderField("ckx-imap-uid")));
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                conns.Release(imap);
            }
        }

        /// <summary>
        /// Every attachment of the message not known yet becomes an Attachment with one version:
        /// its file is written at the attachment's path (under a special name when another
        /// attachment has that path), it is recorded in DataCache.files and the local database, and
        /// it is reported to the server.
        /// </summary>
        private static void saveAttachments(Chilkat.Email mail, EmailAddress email, string folder, int uid)
        {
            string messageId = mail.GetHeaderField("Message-Id");
            long emailDate = IMAPUtils.GetUnixTimeOfEmail(mail);
            long now = DateUtil.convertToTimestamp(DateTime.UtcNow);
            for (int i = 0; i < mail.NumAttachments; i++)
            {
                string name = Path.GetFileName(mail.GetAttachmentFilename(i) ?? "");
                if (string.IsNullOrEmpty(name) || DataCache.files.get(name, messageId, email.id) != null)
                {
                    continue;
                }
                Attachment att = new Attachment { name = name, emailId = email.id, userId = email.userId, created = now, extension = Path.GetExtension(name).TrimStart('.') };
                AttachmentVersion version = new AttachmentVersion(att)
                {
                    name = name,
                    emailFolder = folder,
                    messageId = messageId,
                    references = mail.GetHeaderField("References"),
                    subject = mail.Subject,
                    emailDate = emailDate,
                    lastModified = emailDate,
                    created = now,
                    messageUid = uid,
                    currentVersion = true
                };
                addAddress(version, mail.From, AttachmentAddress.TypeOfAttachmentAddress.FROM);
                for (int n = 0; n < mail.NumTo; n++) { addAddress(version, mail.GetTo(n), AttachmentAddress.TypeOfAttachmentAddress.TO); }
                for (int n = 0; n < mail.NumCC; n++) { addAddress(version, mail.GetCC(n), AttachmentAddress.TypeOfAttachmentAddress.CC); }
                for (int n = 0; n < mail.NumBcc; n++) { addAddress(version, mail.GetBcc(n), AttachmentAddress.TypeOfAttachmentAddress.BCC); }
                att.addVersion(version);

                string path = att.AbsolutPath();
                if (path == null)
                {
                    LOGGER.Error("saveAttachments: no local folder for mailbox " + email.id);
                    return;
                }
                if (DataCache.files.isSuchLocalPathBelongsToSomeAttachmentExceptThis(path.ToLower(), att))
                {
                    // This attachment's file sits beside the other one, named after its mail.
                    string special = Path.GetFileNameWithoutExtension(name) + " attached on "
                        + DateUtil.timeStampToLocaDateTimeToShowForUserOrSetFileProperties(emailDate).ToString("yyyy-MM-dd") + "_" + uid + Path.GetExtension(name);
                    SQLiteUtils.doublicateFileNames.SpecialFileName_Add_LetLocalDbKnowThatForThisAttachmentIsSpecialFileName(att, special);
                    path = att.AbsolutPath();
                }
                byte[] data = mail.GetAttachmentData(i);
                if (data == null || !writeFile(path, data, emailDate))
                {
                    continue;
                }
                version.size = data.Length;
                version.fileChecksum = MD5Checksum.getMD5Checksum(path);
                att.path = path;

                recordInLocalDb(att);
                DataCache.files.add(att);
                LOGGER.Info("saveAttachments: " + path + " from mail " + messageId);
                Program.wsClient.requestAddFile(version);
            }
        }

        private static void addAddress(AttachmentVersion version, string address, AttachmentAddress.TypeOfAttachmentAddress type)
        {
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            try
            {
                System.Net.Mail.MailAddress parsed = new System.Net.Mail.MailAddress(address);
                version.recipients.Add(new AttachmentAddress(version, parsed.DisplayName, parsed.Address, type) { created = version.created });
            }
            catch (FormatException ex)
            {
                LOGGER.Error("Address " + address + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the rows of an attachment the server has not numbered yet. They get negative ids,
        /// below every id in the tables, so they never meet the server's.
        /// </summary>
        private static void recordInLocalDb(Attachment att)
        {
            lock (lockForLocalIds)
            {
                SQLiteDatabase db = new SQLiteDatabase();
                long attachmentId = Math.Min(0, Attachment.ParseLong(db.ExecuteScalar("SELECT MIN(id) FROM attachment"))) - 1;
                long versionId = Math.Min(0, Attachment.ParseLong(db.ExecuteScalar("SELECT MIN(id) FROM attachment_version"))) - 1;
                att.id = attachmentId;
                foreach (AttachmentVersion version in att.versions)
                {
                    version.id = versionId--;
                    version.attachmentId = attachmentId;
                    foreach (AttachmentAddress address in version.recipients)
                    {
                        address.attachmentVersionId = version.id;
                    }
                }
                // The rows are written under the lock, so no other attachment takes these ids.
                SQLiteUtils.insertAttachment(att);
            }
        }

        /// <summary>
        /// Writes the file, with the mail's date as its dates. A folder that can't be written to
        /// shows as the icon's read-only state.
        /// </summary>
        private static bool writeFile(string path, byte[] data, long emailDate)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
                DateTime date = DateUtil.timeStampToLocaDateTimeToShowForUserOrSetFileProperties(emailDate);
                File.SetCreationTime(path, date);
                File.SetLastWriteTime(path, date);
                return true;
            }
            catch (Exception ex)
            {
                LOGGER.Error("Writing " + path + ": " + ex.Message, ex);
                if (ex is UnauthorizedAccessException && Program.appIcon != null)
                {
                    Program.appIcon.AddStateUntilMouseClicked(AppIconState.Error_ReadOnlyFileSystem, "Cannot save files", "The folder " + Path.GetDirectoryName(path) + " cannot be written to.", 6000);
                }
                return false;
            }
        }

        /// <summary>
        /// The message of the version, with its attachments, from the download cache or the mail
        /// server.
        /// </summary>
        private static Chilkat.Email fetchMessageOf(AttachmentVersion version)
        {
            string key = version.parent.emailId + " " + version.messageId;
            Chilkat.Email mail;
            if (downloadCache.TryGetValue(key, out mail))
            {
                return mail;
            }
            mail = IMAPUtils.search(version);
            if (mail != null)
            {
                if (downloadCache.Count >= downloadCacheMaxMessages)
                {
                    downloadCache.Clear();
                }
                downloadCache[key] = mail;
            }
            return mail;
        }

        /// <summary>
        /// Writes the version's attachment from its mail to destPath; false when the mail or the
        /// attachment is not found or the file can't be written.
        /// </summary>
        private static bool saveAttachmentOfVersion(AttachmentVersion version, string destPath)
        {
            Chilkat.Email mail = fetchMessageOf(version);
            if (mail == null)
            {
                LOGGER.Info("No mail " + version.messageId + " for " + version.name);
                return false;
            }
            for (int i = 0; i < mail.NumAttachments; i++)
            {
                if (version.name.Equals(Path.GetFileName(mail.GetAttachmentFilename(i) ?? "")))
                {
                    byte[] data = mail.GetAttachmentData(i);
                    return data != null && writeFile(destPath, data, version.emailDate);
                }
            }
            LOGGER.Info("Mail " + version.messageId + " has no attachment " + version.name);
            return false;
        }

        /// <summary>
        /// Downloads a version of a known attachment to its local path, unless the file there has
        /// that version's content already; a file with other content is replaced only when
        /// overwriteDifferentFile. Only the current version has a local file.
        /// </summary>
        public static void DownloadFile_WhichExistsInDataCache(Attachment att, int versionIndex, bool overwriteDifferentFile)
        {
            try
            {
                if (versionIndex < 0 || versionIndex != att.getCurrentVersionIndex())
                {
                    return;
                }
                AttachmentVersion version = att.getVersion(versionIndex);
                string path = att.AbsolutPath();
                if (path == null || IsFolderNameExcluded(version.emailFolder))
                {
                    return;
                }
                if (File.Exists(path) && (!overwriteDifferentFile || MD5Checksum.getMD5Checksum(path) == version.fileChecksum))
                {
                    return;
                }
                if (saveAttachmentOfVersion(version, path))
                {
                    LOGGER.Info("DownloadFile_WhichExistsInDataCache: " + path);
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the attachment of any version (an older one, say) to destPath.
        /// </summary>
        public bool DownloadFile_specificAttachmentVersion(AttachmentVersion ver, string destPath)
        {
            try
            {
                return saveAttachmentOfVersion(ver, destPath);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Empties the download cache, in the background, when no folder scan is running.
        /// </summary>
        public static void StartDeletionOfDownloadCacheIfNoScansCurrently()
        {
            lock (scan_synchronous_tasksToWait_useLock)
            {
                if (scan_synchronous_tasksToWait_useLock.Any(t => !t.IsCompleted))
                {
                    return;
                }
            }
            Task.Factory.StartNew(() => downloadCache.Clear());
        }
    }
}
