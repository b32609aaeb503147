using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welvera.Models;

namespace Welvera.Imap
{
    public class ImapOperations
    {
        public static ImapOperations_DownloadAttachmentsForGetFilesCall downloadAttachmentsForGetFilesCall = new ImapOperations_DownloadAttachmentsForGetFilesCall();
        public static List<Task> scan_synchronous_tasksToWait_useLock = new List<Task>();

        public static void DownloadFile_WhichExistsInDataCache(Attachment att, int versionIndex, bool b) { throw new NotImplementedException(); }
        public void DownloadFile_byIndexFromImapIdleCommand(int uidOrIndex, string folder, EmailAddress email, bool isUid) { throw new NotImplementedException(); }
        public bool DownloadFile_specificAttachmentVersion(AttachmentVersion ver, string destPath) { throw new NotImplementedException(); }
        public static bool IsFolderNameExcluded(string folderName) { throw new NotImplementedException(); }
        public static void StartDeletionOfDownloadCacheIfNoScansCurrently() { throw new NotImplementedException(); }
        public void scan_synchronous(EmailAddress email) { throw new NotImplementedException(); }
        public static bool selectMailBox(string folder, IMAPConnection imap, bool force) { throw new NotImplementedException(); }
        public void startScanAllAndForeverRescanLoop() { throw new NotImplementedException(); }
    }
}
