/*
 * Queues attachment downloads from server file lists and runs them on a small set of worker tasks.
 * NewMetadataRecieved creates missing local folders, splits the files into an INBOX queue and a
 * queue for every other folder, and tops the workers up to maxTasks. Each worker drains the INBOX
 * queue before the other one and updates the tray icon's progress text. GetFilesCallEndedThatsAll
 * waits for the running workers, drops the shared icon state and, unless the program is exiting,
 * records the finished list in the preferences. The icon state, stopwatch and counters are shared
 * between these calls, so one icon state and one count span every batch until the end call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welvera.Models;
using Welvera.Pool;
using Welvera.NotifyIcon;
using System.Windows.Forms;
using System.IO;
using System.Data.SQLite;
using Welvera.Imap;
using System.Xml.XPath;
using System.Web.Handlers;
using System.Reflection;
using log4net;
using log4net.Core;
using System.Diagnostics;


namespace Welvera.Imap
{
    public class ImapOperations_DownloadAttachmentsForGetFilesCall
    {

        /// <summary>
        /// At most this many workers are live at once; NewMetadataRecieved only starts enough to
        /// refill up to it.
        /// </summary>
        const int maxTasks = 8;
        List<Task> listOfTasks_useLock = new List<Task>();
        /// <summary>
        /// List of downloads. Primary inbox. Secondary the rest.
        /// 
        /// And before downloading them we need to order them by email date.
        /// 
        /// We are going to first analyze the last called ImapOperation_GetFiles files to find any missing folders locally.
        /// 
        /// </summary>
        object lockForDownloadLists = new object();
        /// <summary>
        /// Both queues are read and written only while holding lockForDownloadLists.
        /// </summary>
        List<Attachment> primaryListToDownload_useLockForDownloadLists = new List<Attachment>();
        List<Attachment> secondaryListToDownload_useLockForDownloadLists = new List<Attachment>();

        Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// counter is raised by workers through Interlocked, and total is raised by
        /// NewMetadataRecieved; both are reset only when a new icon state is created.
        /// </summary>
        volatile int counter;
        volatile int total;
        Welvera.NotifyIcon.WelveraAppIcon.IconState iconState;

        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public void GetFilesCallEndedThatsAll(long dateStartedGetFiles_unixTime) {
            Task[] tasksCopy;
            lock (listOfTasks_useLock)
            {
                // The snapshot is awaited outside the lock, so a batch can still add workers
                // meanwhile; workers started after the copy are not waited for.
                tasksCopy = listOfTasks_useLock.ToArray();
            }
            Task.WaitAll(tasksCopy); 

            stopwatch.Stop();
            double time = stopwatch.ElapsedMilliseconds;
            LOGGER.Debug("GetFilesCallEndedThatsAll[" + total + " files]: Time : " + time + "ms");
            lock (listOfTasks_useLock)
            {
                Program.appIcon.ReleaseState(iconState);
                // Clearing it lets the next batch create a fresh icon state and restart the
                // stopwatch and counters.
                iconState = null;
            }

            try
            {
                CSharpAnalytics.AutoMeasurement.Client.TrackEvent("Download Attachments via list from Welvera server finished", "Websocket events", "Count", total);
            }
            catch { }
            // A list cut off by an exit has not finished: nothing is recorded or saved, so the
            // preferences file a Change User deleted stays deleted.
            if (Program.pleaseExit)
            {
                return;
            }
            // Stores the time the GetFiles call started, not the time it ended.
            Program.preferences.unixDateTimeWhenLastGetFilesWasFinishedFully = dateStartedGetFiles_unixTime;
            Program.preferences.firstFullSynchronizationOfGetFilesWasMade = true;
            
            Program.preferences.Save();
            ImapOperations.StartDeletionOfDownloadCacheIfNoScansCurrently();
        }

        internal void NewMetadataRecieved(List<Attachment> files)
        {
            LOGGER.Debug("NewMetadataRecieved[" + files.Count + " files]");

            lock (listOfTasks_useLock)
            {
                // Only the first batch after a finish creates the state; later batches reuse it,
                // so total keeps adding up.
                if (iconState == null)
                {
                    iconState = new Welvera.NotifyIcon.WelveraAppIcon.IconState();
                    iconState.iconState = AppIconState.Synchronizing;
                    iconState.additionalText_canBeNull = "Checking for new files and downloading...";
                    Program.appIcon.AddState(iconState);

                    CSharpAnalytics.AutoMeasurement.Client.TrackEvent("Download Attachments via list from Welvera server started", "Websocket events");


                        stopwatch = Stopwatch.StartNew();
                        counter = 0;
                        total = 0;
                }
            }


            //Make folders if needed
            for (int i = 0; i < files.Count; i++)
            {
                String filepath = files[i].AbsolutPath();
                filepath = Path.GetDirectoryName(filepath);
                // Exclusion is checked on the last folder name of the file's directory. The root
                // folderLocation itself is never created here.
                if (ImapOperations.IsFolderNameExcluded(Path.GetFileName(filepath))) {
                    LOGGER.Debug("Folder " + filepath + " excluded");
                    continue;
                }
                if (filepath != Program.preferences.folderLocation && !Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                    try
                    {
                        // Dates the new folder twelve months before today; a failure to set the
                        // times is ignored.
                        Directory.SetCreationTime(filepath, DateTime.Today.AddMonths(-12));
                        Directory.SetLastWriteTime(filepath, DateTime.Today.AddMonths(-12));
                    }
                    catch { }
                }

            }
            lock (lockForDownloadLists)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    // Counts every received file, including those skipped below as excluded.
                    total++;

                    string folder_path = files[i].getCurrentVersion().emailFolder;
                    // Drops one leading backslash, then one leading slash, so "\INBOX" and
                    // "/INBOX" both become "INBOX". ToLower then sends "Inbox" to the primary
                    // queue as well.
                    if (folder_path.StartsWith("\\"))
                        folder_path = folder_path.Substring(1);
                    if (folder_path.StartsWith("/"))
                        folder_path = folder_path.Substring(1);

                    if (ImapOperations.IsFolderNameExcluded(folder_path))
                    {
                        LOGGER.Debug("Folder " + folder_path + " excluded");
                        continue;
                    }
                    else{
                        if (folder_path.ToLower() == "inbox"){
                            primaryListToDownload_useLockForDownloadLists.Add(files[i]);
                        }else{
                            secondaryListToDownload_useLockForDownloadLists.Add(files[i]);
                        }
                    }                    
                }

                //Order by email date, then by name
                this.primaryListToDownload_useLockForDownloadLists = this.primaryListToDownload_useLockForDownloadLists.OrderBy(x => x.getCurrentVersion().emailDate.ToString()).ThenBy(x => x.name).ToList();
                // Each queue is re-sorted as a whole, together with items left over from earlier
                // batches. The key is the date's string form, so the order follows text comparison
                // of that string and then the name.
                this.secondaryListToDownload_useLockForDownloadLists = this.secondaryListToDownload_useLockForDownloadLists.OrderBy(x => x.getCurrentVersion().emailDate.ToString()).ThenBy(x => x.name).ToList();
            }

            lock (listOfTasks_useLock)
            {
                // Finished workers are dropped first, so the count holds only live ones; with 3
                // still running, 5 are started.
                listOfTasks_useLock.RemoveAll(x => x.IsCompleted);
                while (listOfTasks_useLock.Count < maxTasks)
                {
                    listOfTasks_useLock.Add(Task.Factory.StartNew(downloadWorker));
                }
            }
        }

        /// <summary>
        /// Takes the head of the INBOX queue, or else of the other queue, under the lock. It
        /// returns once both are empty or the program is exiting, which ends the worker; a later
        /// batch starts new ones.
        /// </summary>
        private void downloadWorker()
        {
                while (!Program.pleaseExit)
                {
                    Attachment attachment = null;
                    lock(lockForDownloadLists) {
                        if (primaryListToDownload_useLockForDownloadLists.Count > 0) {
                            attachment = primaryListToDownload_useLockForDownloadLists[0];
                            primaryListToDownload_useLockForDownloadLists.RemoveAt(0);
                        }else if (secondaryListToDownload_useLockForDownloadLists.Count>0){
                            attachment = secondaryListToDownload_useLockForDownloadLists[0];
                            secondaryListToDownload_useLockForDownloadLists.RemoveAt(0);
                        }
                    }
                    if (attachment==null) {
                        return;
                    }


                    ImapOperations.DownloadFile_WhichExistsInDataCache(attachment, attachment.getCurrentVersionIndex(), false);
                    attachment.CreateOrRemoveHardLinkInFavoriteFolder();
                    // Shows counter+1 before the increment below, so the first download reads "1
                    // of total".
                    iconState.additionalText_canBeNull = "Checking for new files and downloading (" + (counter+1) + " of "+total+")";
                    Program.appIcon.UpdateState_oneOfStatesUpdatedSoUpdateIcon();

                    System.Threading.Interlocked.Increment(ref counter);

                }
        }

    }
}
