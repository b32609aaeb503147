/*
 * A window that lists received mail attachments and virtual attachments from the local cache, page
 * by page, with search, sort, favorites, copy, delete and mail actions. The constructor wires the
 * list control's callbacks and events, then starts a background thread that reads the cache into
 * allItems and asks the UI thread to fill the first page. populateListView is the single place
 * that turns allItems into rows: it filters by search text and content-search results and resumes
 * from listPopulatedLastIndex, so scrolling appends and searching or sorting restarts at zero. A
 * one-second timer shows the app icon's status text while the list is empty and reloads the cache
 * once that text clears.
 */
using CSharpAnalytics;
using Welvera.Cache;
using Welvera.Models;
using Welvera.Properties;
using Welvera.Utils;
using Welvera.View.Custom;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Welvera.Views.CustomControls;
using Welvera.NotifyIcon;
using log4net;
using System.Reflection;


namespace Welvera.Views {
    public partial class FmReceivedFiles : Form {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Upper bound on rows added by one populateListView call; items skipped by a filter do not
        /// count toward it, so a page can scan far more than 30 entries.
        /// </summary>
        private const int pageSize = 30;
        /// <summary>
        /// Sort order handed to the cache reads; a sort click that arrives before the first load
        /// finishes only flips this flag, and the load reconciles it.
        /// </summary>
        public bool ascending;
        /// <summary>
        /// Set only in the constructor, when a status text existed at open; the timer tick uses it
        /// to reload the list once that text becomes null.
        /// </summary>
        private bool extraTextToShowForUserIfNoFilesOnListWasNotNull = false;
        /// <summary>
        /// Latest per-word content-search results, kept so that scrolling and sorting rebuild pages
        /// with the same filter as the last search.
        /// </summary>
        private List<CListView.SearchFileContentsResultForOneWord> foundFilePathsWithMatchingContentToUse;
        /// <summary>
        /// Null until the background load assigns it; holds regular attachments first, then virtual
        /// ones, in the order the cache returned.
        /// </summary>
        private List<IBaseModel> allItems;

        //virtual items appears dynamically at right time, when emails are downloaded
        //that's a problem whith this runtime change of the list on datachange, when this list is where selecting Index of CListview
        //to see more, after all pagesize lines are written on the form, it reappends automaticly additional pages
        //this var to met this technical restriction
        private int listPopulatedLastIndex = 0;

        /// <summary>
        /// Not part of components, so Dispose in the designer part disposes it explicitly.
        /// </summary>
        private XButton xButton = new XButton(Resources.exit, Resources.exitHover, new Size(32, 32), "Close");

        /// <summary>
        /// Returns the topmost icon state's additional text only when that state is neither General
        /// nor Synchronized; with no state, or in either of those two states, the result is null.
        /// </summary>
        private string GetUpdatedExtraTextToShowForUserIfNoFilesOnList() {
            string extraTextToShowForUserIfNoFilesOnList = null;

            WelveraAppIcon.IconState iconState = Program.appIcon.GetTopMostIconState();
            if (iconState != null) {
                if (!(iconState.iconState == AppIconState.General || iconState.iconState == AppIconState.Synchronized)) {
                    extraTextToShowForUserIfNoFilesOnList = iconState.additionalText_canBeNull;
                }
            }
            return extraTextToShowForUserIfNoFilesOnList;
        }

        public FmReceivedFiles() {
            InitializeComponent();
            AutoMeasurement.Client.TrackScreenView("Recently Received Files");



            // Remembering whether a status text existed at open is what lets the timer later tell
            // "text cleared" apart from "never had text".
            string extraTextToShowForUserIfNoFilesOnList = GetUpdatedExtraTextToShowForUserIfNoFilesOnList();
            if (extraTextToShowForUserIfNoFilesOnList != null) {
                extraTextToShowForUserIfNoFilesOnListWasNotNull = true;
            }


            // Read again here only for the invalid-credential warning further down.
            WelveraAppIcon.IconState iconState = Program.appIcon.GetTopMostIconState();
            cListView.MyInit(new FontFamily("Arial"), extraTextToShowForUserIfNoFilesOnList);
            // Polls every 1000 ms so the empty-list text follows icon state changes while the
            // window is open.
            timerUpdateExtraTextToShowForUserIfNoFilesOnList.Enabled = true;


            // These callbacks return bool; each returns false when it declines the action, for
            // example a wrong selection count or a cancelled confirmation.
            cListView.addFavoriteCalback(addToFavorite_Click);
            cListView.addCopyCalback(copy_Click);
            cListView.addDeleteCalback(delete_Click);
            cListView.addEmailContentCalback(emailContent_Click);
            cListView.addVersionsCalback(versions_Click);
            cListView.addReplyCalback(Reply_Click);
            cListView.addForwardCalback(Forward_Click);
            cListView.SearchFilesContents += cListView_SearchFilesContents;
            cListView.ItemDoubleClickedEvent += cListView_ItemDoubleClickedEvent;
            cListView.OnScrolledToEndOfList += cListView_OnScrolledToEndOfList;
            cListView.OnTextBoxSearchTextChanged += cListView_OnTextBoxSearchTextChanged;
            // The cache is read on a background thread so the constructor does not wait for it.
            // Rows are added through ControlInvoke, which needs the window handle made first.
            CreateHandle();
            new Thread(() =>  {
                LoadData_callNotInFormsThread();
            }) { IsBackground = true, ApartmentState = ApartmentState.STA }.Start();
            FormClosed += FmReceivedFiles_FormClosed;
            cListView.OnSortingButtonClicked += cListView_OnSortingButtonClicked;
            cListView.AskIfMorePagesExists += cListView_AskIfMorePagesExists;
            // The panel and the button are both 32 by 32, so placing the button at 0,0 fills the
            // panel.
            xButton.Parent = panelForXButton;
            xButton.Location = new Point(0, 0);
            xButton.Visible = true;
            xButton.OnMouseClick += xButton_OnMouseClick;

            // For invalid credentials the warning label gets the state's text and a 500 ms timer
            // toggles it; the label starts hidden, so the first tick shows it. The timer sits in
            // components and is disposed with the form.
            if (iconState != null && iconState.iconState == AppIconState.InvalidCredential) {
                System.Windows.Forms.Timer blinkTimer = new System.Windows.Forms.Timer(components);
                blinkTimer.Interval = 500;
                blinkTimer.Tick += new EventHandler(blinkTimer_Tick);
                blinkTimer.Start();

                labelWarnErrors.Text = iconState.additionalText_canBeNull;
            }
        }

        private void blinkTimer_Tick(object sender, EventArgs e) {
            labelWarnErrors.Visible = !labelWarnErrors.Visible;
        }

        /// <summary>
        /// Closes with the same Cancel result that the bCancel button, the form's CancelButton,
        /// produces.
        /// </summary>
        private void xButton_OnMouseClick(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        private bool cListView_AskIfMorePagesExists() {
            // More pages are reported only while listPopulatedLastIndex is below allItems.Count,
            // an item being left. Once the loop has run to the end, the index is Count + 1 and
            // this returns false. allItems must already be loaded when this is called.
            if (listPopulatedLastIndex >= allItems.Count) {
                return false;
            } else {
                return true;
            }
        }

        private void cListView_OnSortingButtonClicked(object sender, bool sortAsc) {
            AutoMeasurement.Client.TrackEvent("Sorting Button Clicked", "Usage Monitoring");
            // Reverses allItems in place and rebuilds from the first page with the current search
            // text and content results. Before the first load finishes, the load reverses its
            // list instead.
            if (allItems == null) { ascending = !ascending; return; }
            allItems.Reverse();
            populateListView(true, cListView.TextBoxSearchText, foundFilePathsWithMatchingContentToUse);
        }

        /// <summary>
        /// Stores the results before rebuilding so later scroll and sort calls reuse them.
        /// </summary>
        private void cListView_OnTextBoxSearchTextChanged(object sender, string searchText, List<CListView.SearchFileContentsResultForOneWord> foundFilePathsWithMatchingContent) {
            foundFilePathsWithMatchingContentToUse = foundFilePathsWithMatchingContent;
            populateListView(true, searchText, foundFilePathsWithMatchingContent);
        }

        /// <summary>
        /// Disposes the form on close, after asking for memory to be reduced.
        /// </summary>
        private void FmReceivedFiles_FormClosed(object sender, FormClosedEventArgs e) {
            VisibleMemoryReducer.ReduceMemoryUsage();
            this.Dispose();
        }

        /// <summary>
        /// Appends the next page, starting at listPopulatedLastIndex, with the current search text
        /// and stored content results.
        /// </summary>
        private void cListView_OnScrolledToEndOfList(object sender, EventArgs e) {
            AutoMeasurement.Client.TrackEvent("Scrolling to next page", "Usage Monitoring");
            populateListView(false, cListView.TextBoxSearchText, foundFilePathsWithMatchingContentToUse);
        }

        /// <summary>
        /// A mail attachment opens its own Path when non-empty; a virtual attachment is looked up
        /// by file name directly in the receiving folder, and when it is not there a modal download
        /// dialog is shown instead and nothing is opened on this click.
        /// </summary>
        private void cListView_ItemDoubleClickedEvent(object sender, int rowId, CFileItemCommon fileItem) {
            string filePath = null;
            if (fileItem is CFileItemMailAttachment) {
                if (!string.IsNullOrEmpty(fileItem.Path)) {
                    filePath = fileItem.Path;
                }
            } else if (fileItem is CFileItemVirtualAttachment) {
                filePath = Path.Combine(Program.preferences.folderLocation, fileItem.FileName);
                if (!File.Exists(filePath)) {
                    filePath = null;

                    //open download dialogbox
                    FmOpenOrDownloadVirtualAttachment f = new FmOpenOrDownloadVirtualAttachment(fileItem.id, fileItem.FileName);
                    f.OnItemSuccessfullyDownloadedAndReplaced += f_OnItemSuccessfullyDownloadedAndReplaced;
                    f.ShowDialog();
                    // The dialog is modal, so it is disposed only after the user closes it.
                    f.Dispose();
                }


            }

            if (filePath != null) {
                AutoMeasurement.Client.TrackEvent("Item double click (open file)", "Usage Monitoring");
                // The file opens through its shell association on a background thread, and any
                // exception from starting it is ignored.
                new Thread(() =>  {
                    try {
                        FileUtils.openWithShell(filePath);    
                    } catch (Exception) { }
                }) { IsBackground = true }.Start();
                

            }
        }


        void f_OnItemSuccessfullyDownloadedAndReplaced(object sender, EventArgs e) {
        }

        /// <summary>
        /// Shows the given row text in a message box and always returns true.
        /// </summary>
        private bool FavoriteClick(string row) {

            MessageBox.Show(row);

            return true;
        }

        /// <summary>
        /// Builds the local path from the receiving folder, adding the account's address as a
        /// subfolder for non-primary accounts, the mail folder unless it is inbox (any case), then
        /// the file name if not blank. E.g. folder R, non-primary account acct, mail folder Work,
        /// name x.pdf gives R\acct\Work\x.pdf. Returns an empty string when the account is not in
        /// the cache.
        /// </summary>
        private String getPath(Attachment att, int version) {
            AttachmentVersion attVers = att.getVersion(version);
            EmailAddress emailModel = DataCache.emails.getById(att.emailId.ToString());
            if (emailModel == null) {
                return "";
            }

            //suppose that if its a primary email it's in the receiving files
            String path = Program.preferences.folderLocation;

            //if it's not a primary email add the account folder
            if (!emailModel.primary) {
                path = Path.Combine(path, emailModel.email);
            }

            //add the file's folder
            if (!"inbox".Equals(attVers.emailFolder.ToLower())) {
                path = Path.Combine(path, attVers.emailFolder);
            }

            //add the file path
            String fileName = attVers.name;
            if (!String.IsNullOrWhiteSpace(fileName)) {
                path = Path.Combine(path, fileName);
            }

            return path;
        }

        /// <summary>
        /// Sets each selected attachment's favorite flag, tells the server, then updates the cache
        /// and the favorite-folder hard link.
        /// </summary>
        private bool addToFavorite_Click(object sender, ClickArgs e) {

            if (e.favoriteSet) {
                AutoMeasurement.Client.TrackEvent("Add to favorite click", "Usage Monitoring"); 
            } else {
                AutoMeasurement.Client.TrackEvent("Remove from favorite click", "Usage Monitoring"); 
            }
            foreach (Attachment att in (List<Object>)e.Path) {

                bool oldFavoriteState = att.favorite;
                att.favorite = e.favoriteSet;

                // On a server failure only the current item's flag is restored and the loop stops
                // with false; items handled earlier in the loop keep the new state.
                try {
                    Program.wsClient.requestAddFavorite(att);
                } catch {
                    att.favorite = oldFavoriteState;
                    MessageBox.Show("Failed to set favorite. Please try again later when synchronization with server will be completed.");
                    return false;
                }

                DataCache.files.update(att);
                att.CreateOrRemoveHardLinkInFavoriteFolder();
            }

            return true;
        }

        /// <summary>
        /// Accepts exactly one selected item. The dialog runs on its own STA thread, owned by a
        /// minimized, taskbar-less helper form that is briefly made topmost; this method returns
        /// true without waiting for the dialog.
        /// </summary>
        private bool versions_Click(Object sender, ClickArgs e) {
            //the control allow only one value for this button
            if (((List<Object>)e.Path).Count != 1) { return false; }
            // IsBackground is false here, so this thread keeps the process running while the
            // versions dialog is open.
            new Thread(new ThreadStart(delegate {
                try {
                    Form pseudoForm = new Form() { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, StartPosition = FormStartPosition.CenterScreen, Icon = Resources.Logo };
                    pseudoForm.Show();
                    pseudoForm.TopMost = true;
                    pseudoForm.TopMost = false; // To fix Minimizing Main Window
                    using (FmVersions f = new FmVersions((Attachment)((List<Object>)e.Path)[0])) {
                        f.ShowDialog(pseudoForm);
                    }
                    pseudoForm.Dispose();
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            })) { IsBackground = false, ApartmentState = ApartmentState.STA }.Start();
            return true;
        }

        /// <summary>
        /// Same single-item, own-thread pattern as versions_Click, opening the mail note in its
        /// default mode on a background thread.
        /// </summary>
        private bool emailContent_Click(Object sender, ClickArgs e) {
            AutoMeasurement.Client.TrackEvent("View Email", "Usage Monitoring");
            //the control allow only one value for this button
            if (((List<Object>)e.Path).Count != 1) { return false; }
            new Thread(new ThreadStart(delegate {
                try {
                    Form pseudoForm = new Form() { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, StartPosition = FormStartPosition.CenterScreen, Icon = Resources.Logo };
                    pseudoForm.Show();
                    pseudoForm.TopMost = true;
                    pseudoForm.TopMost = false; // To fix Minimizing Main Window
                    using (var replyNote = new FmReplyNote((Attachment)((List<object>)e.Path)[0])) {
                        replyNote.ShowDialog(pseudoForm);
                    }
                    pseudoForm.Dispose();
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            })) { IsBackground = true, ApartmentState = ApartmentState.STA }.Start();
            return true;
        }

        /// <summary>
        /// Same pattern, opening the note in REPLY mode.
        /// </summary>
        private bool Reply_Click(Object sender, ClickArgs e) {
            //the control allow only one value for this button
            if (((List<Object>)e.Path).Count != 1) { return false; }
            new Thread(new ThreadStart(delegate {
                try {
                    Form pseudoForm = new Form() { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, StartPosition = FormStartPosition.CenterScreen, Icon = Resources.Logo };
                    pseudoForm.Show();
                    pseudoForm.TopMost = true;
                    pseudoForm.TopMost = false; // To fix Minimizing Main Window
                    using (var replyNote = new FmReplyNote((Attachment)((List<Object>)e.Path)[0], FmReplyNote.FormType.REPLY)) {
                        replyNote.ShowDialog(pseudoForm);
                    }
                    pseudoForm.Dispose();
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            })) { IsBackground = false, ApartmentState = ApartmentState.STA }.Start();
            return true;
        }

        /// <summary>
        /// Same pattern, opening the note in FORWARD mode.
        /// </summary>
        private bool Forward_Click(Object sender, ClickArgs e) {
            //the control allow only one value for this button
            if (((List<Object>)e.Path).Count != 1) { return false; }
            new Thread(new ThreadStart(delegate {
                try {
                    Form pseudoForm = new Form() { ShowInTaskbar = false, WindowState = FormWindowState.Minimized, StartPosition = FormStartPosition.CenterScreen, Icon = Resources.Logo };
                    pseudoForm.Show();
                    pseudoForm.TopMost = true;
                    pseudoForm.TopMost = false; // To fix Minimizing Main Window
                    using (var replyNote = new FmReplyNote((Attachment)((List<Object>)e.Path)[0], FmReplyNote.FormType.FORWARD)) {
                        replyNote.ShowDialog(pseudoForm);
                    }
                    pseudoForm.Dispose();
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            })) { IsBackground = false, ApartmentState = ApartmentState.STA }.Start();
            return true;
        }

        /// <summary>
        /// Paths are gathered on the calling thread; the clipboard write runs on a separate STA
        /// thread, which the clipboard API requires.
        /// </summary>
        private bool copy_Click(Object sender, ClickArgs e) {
            AutoMeasurement.Client.TrackEvent("Copy to buffer click", "Usage Monitoring");
            var paths = new StringCollection();
            foreach (Attachment att in (List<Object>)e.Path) {
                paths.Add(att.AbsolutPath());
            }
            new Thread(new ThreadStart(delegate {
                try {
                    Clipboard.SetFileDropList(paths);
                    // Pluralizes the count: 1 gives "1 file copied", 3 gives "3 files copied"; the
                    // notification is shown for 2000 ms.
                    Program.appIcon.JustShowNotification("Copy to clipboard", paths.Count + " file" + (paths.Count != 1 ? "s" : "") + " copied to clipboard.", 2000);
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }
            })) { IsBackground = true, ApartmentState = ApartmentState.STA }.Start();
            return true;
        }

        /// <summary>
        /// Asks Windows Search for files under the receiving folder whose content matches the text;
        /// any exception is logged and null is returned.
        /// </summary>
        private List<string> cListView_SearchFilesContents(string searchText) {
            AutoMeasurement.Client.TrackEvent("Search", "Usage Monitoring");

           
            try {
                return WindowsSearchUtils.getFilesContent(Program.preferences.folderLocation, searchText);
            }
            catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
                return null;
            }

            
        }


        /// <summary>
        /// Asks once for confirmation; the wording switches to singular when exactly one item is
        /// selected.
        /// </summary>
        private bool delete_Click(object sender, ClickArgs e) {
            AutoMeasurement.Client.TrackEvent("Delete file click", "Usage Monitoring");
            
            String selectionText = ((List<Object>)e.Path).Count == 1 ? "the selected file" : "the selected files";
            //can reach here by rightclicking and also from the properties window
            if (MessageBox.Show("Are you sure you want to delete " + selectionText + "?", "Delete Files", MessageBoxButtons.YesNo) != DialogResult.Yes) {
                return false;
            }

            var paths = new StringCollection();
            foreach (Attachment att in (List<Object>)e.Path) {
                // Per item: delete the file if present, drop its favorite hard link, mark it
                // deleted in the cache, request deletion on the server, and close an open mail
                // note for it. A failure shows a message for that file and moves on to the next
                // one.
                try {
                    var filePath = att.AbsolutPath();
                    if (File.Exists(filePath)) { File.Delete(filePath); }
                    att.RemoveHardLinkInFavoritesFolder();

                    if (att != null) {
                        att.deleted = true;
                        DataCache.files.add(att);
                        Program.wsClient.requestDelFiles(att.id);
                    }

                    // The note is removed from the shared list here, under the lock, so
                    // removeFromlist is cleared before closing; the close is marshalled to the
                    // note's own thread. Breaking right after Remove also ends the enumeration of
                    // the list that was just changed.
                    lock (FmReplyNote.listOfShownFmReplyNotes_useLock) {
                        foreach (FmReplyNote fm in FmReplyNote.listOfShownFmReplyNotes_useLock) {
                            if (fm.attachment.Equals(att)) {
                                Action closeNote = delegate () {
                                    fm.removeFromlist = false;
                                    fm.Close();
                                };
                                GUIUtils.ControlInvoke(fm, closeNote);
                                FmReplyNote.listOfShownFmReplyNotes_useLock.Remove(fm);
                                break;
                            }
                        }
                    }

                } catch {
                    MessageBox.Show("File " + (att != null ? att.name : "") + " could not be deleted.");
                }
            }


            
            return true;
        }


        /// <summary>
        /// Scans allItems from listPopulatedLastIndex (reset to 0 and rows cleared when fromBegin),
        /// skips deleted, filtered, missing and modified files, builds one row object per kept
        /// item, stops after pageSize of them, and adds all rows in a single call on the list's
        /// thread.
        /// </summary>
        private void populateListView(bool fromBegin, string searchText, List<CListView.SearchFileContentsResultForOneWord> foundFilePathsWithMatchingContent_nullToNotUse) {
            // Until the first load finishes there is nothing to show; the load then shows the
            // current search text.
            if (allItems == null) { return; }
            if (fromBegin) {
                listPopulatedLastIndex = 0;
                cListView.RemoveAllRows();
            }

            // An empty search box means no filter, the same as null.
            if (searchText == "") { searchText = null; }

            // Counts items that reached the end of the loop body, including ones whose processing
            // threw; items skipped by continue are not counted.
            int pageRowCount = 0;
            List<CFileItemCommon> cFileItemsToDisplay = new List<CFileItemCommon>(); // to mearge clistview writes to avoid create GUI race conditions

            int i;
            for ( i =  listPopulatedLastIndex; i < allItems.Count; i++) {
                IBaseModel model = allItems[i];
                

                try {
                    // A model that is not an Attachment throws here; the exception is logged and
                    // the item still counts toward the page.
                    Attachment att = (Attachment)model;
                    if (att.deleted) { continue; }
                    var path = att.AbsolutPath();

                    string emailFolder = "";
                    // The Email column and the search use the owning account's address when the
                    // path maps to an account, otherwise the current version's mail folder name,
                    // never null.
                    EmailAddress emailBelongTo = DataCache.emails.getByLocalPath(path);
                    if (emailBelongTo != null) {
                        emailFolder = emailBelongTo.email;
                    } else {
                        emailFolder = att.getCurrentVersion().emailFolder;
                    }
                    if (String.IsNullOrEmpty(emailFolder) == true) {
                        emailFolder = "";
                    }
                    if (searchText != null && !searchFilterIsMatch(att, searchText, emailFolder, foundFilePathsWithMatchingContent_nullToNotUse)) { continue; }

                    // A file counts as modified when versions exist and its MD5 differs from the
                    // current version's checksum; such files are hidden.
                    if (File.Exists(path) == false) { continue; }  //not showing deleted files on the list
                    if (att.versions.Count > 0 && MD5Checksum.getMD5Checksum(att.AbsolutPath()) != att.getCurrentVersion().fileChecksum) { continue; } //not showing modified files on the list

                    CFileItemCommon item = null;

                    // Virtual items get placeholder texts and a thumbnail looked up by name; mail
                    // items use the real path for both path and thumbnail.
                    if (model is VirtualAttachment) {  
                        item = new CFileItemVirtualAttachment() {
                            Image = DataCache.thumbnails.get(att.name),
                            Sender = "no sender available in virtual item",
                            Email = "no email available in virtual item",
                            Path = "no path available in virtual item",
                            Subject = "no subject available in virtual item",
                        };
                    } else {
                        var mailItem = new CFileItemMailAttachment();
                        mailItem.Path = path;
                        mailItem.Image = DataCache.thumbnails.get(path);
                        mailItem.Subject = att.getCurrentVersion().subject;
                        // Sender falls back from display name to sender address to an empty
                        // string.
                        string senderAndMail = att.getCurrentVersion().getSenderName();
                        if (String.IsNullOrEmpty(senderAndMail)) {
                            senderAndMail = att.getCurrentVersion().getEmailSender();
                        }
                        if (String.IsNullOrEmpty(senderAndMail)) {
                            senderAndMail = "";
                        }
                        mailItem.Sender = senderAndMail;
                        mailItem.Email = emailFolder;

                        item = mailItem;
                    }



                    //we are sure that the item is used 
                    {
                        string attDate = att.GetAttachmentStringDateAsUserString();
                        if (String.IsNullOrEmpty(attDate)) {
                            attDate = "";
                        }
                        string attExtension = att.extension;
                        if (String.IsNullOrEmpty(attExtension)) {
                            attExtension = "";
                        }
                        // Strips one leading dot, so ".pdf" becomes "pdf" and Details reads like
                        // "date | pdf | size".
                        if (attExtension.StartsWith(".")) {
                            attExtension = attExtension.Substring(1);
                        }

                        item.Details = attDate + " | " + attExtension + " | " + FileUtils.getShortFileSize(att.getCurrentVersion().size);
                        item.Favorite = att.favorite;
                        item.FileName = att.name;
                        item.attachment = att;

                        string sendingMail = att.getCurrentVersion().getEmailSender();
                        EmailAddress senderAccount = DataCache.emails.get(sendingMail);

                        // Marked as sent when the sender address is one of the accounts known to
                        // the cache.
                        item.Sent = (senderAccount != null);
                        item.DateTimeCreated = att.getCurrentVersion().emailDate;
                        item.id = att.id;
                        cFileItemsToDisplay.Add(item);
                    }
                } catch (Exception ex) {
                    LOGGER.Error(ex.Message, ex);
                }

                pageRowCount++;
                if (pageRowCount >= pageSize) {
                    break;
                }

            }
            // After a break at index i the next page starts at i + 1; e.g. with no skips the first
            // page handles 0 to 29 and stores 30.
            listPopulatedLastIndex = i + 1;
            // All rows of the page are added in one marshalled call rather than one call per row.
            GUIUtils.ControlInvoke(cListView, () => {
                foreach (CFileItemCommon cFileItemCommon in cFileItemsToDisplay) {
                    cListView.AddRow(cFileItemCommon);
                }
            });
        }
        /// <summary>
        /// Matches one lowercased word as a substring of name, sender address and name, mail
        /// folder, subject, raw byte size, short size text, full path, date text, account field or
        /// any recipient; the content-search paths match when equal to the full path ignoring case.
        /// A null folder or subject throws, and searchFilterIsMatch turns that into no match.
        /// </summary>
        private bool searchFilterIsMatchForOneWord(Attachment att, string oneWordToSearch, string att_email_field, List<string> foundFilePathsWithMatchingContent_nullToNotUse) {
            if (att.name.ToLower().Contains(oneWordToSearch)) return true;
            if (att.getCurrentVersion().getEmailSender() != null && att.getCurrentVersion().getEmailSender().ToLower().Contains(oneWordToSearch)) return true;
            if (att.getCurrentVersion().getSenderName() != null && att.getCurrentVersion().getSenderName().ToLower().Contains(oneWordToSearch)) return true;
            if (att.getCurrentVersion().emailFolder.ToLower().Contains(oneWordToSearch)) return true;
            if (att.getCurrentVersion().subject.ToLower().Contains(oneWordToSearch)) return true;
            if (att.getCurrentVersion().size.ToString().Contains(oneWordToSearch)) return true;
            if (FileUtils.getShortFileSize(att.getCurrentVersion().size).ToLower().Contains(oneWordToSearch)) return true;
            if (att.AbsolutPath().ToLower().Contains(oneWordToSearch)) return true;
            if (att.GetAttachmentStringDateAsUserString().ToLower().Contains(oneWordToSearch)) return true;
            if (att_email_field.ToLower().Contains(oneWordToSearch)) return true;
            
            if (att.getCurrentVersion().recipients != null) {
                foreach (AttachmentAddress address in att.getCurrentVersion().recipients) {
                    if (address.email != null && address.email.ToLower().Contains(oneWordToSearch)) {
                        return true;
                    }
                    if (address.name != null && address.name.ToLower().Contains(oneWordToSearch)) {
                        return true;
                    }
                }
            }

            if (foundFilePathsWithMatchingContent_nullToNotUse != null) {
                foreach (string searchInExternalFiles_filePath in foundFilePathsWithMatchingContent_nullToNotUse) {
                    if (searchInExternalFiles_filePath.ToLower() == att.AbsolutPath().ToLower()) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Splits on single spaces and requires every non-empty word to match (AND); e.g. "invoice
        /// bob" needs both words somewhere. Each word gets only the content results stored under
        /// exactly that word. Any exception counts as no match.
        /// </summary>
        private bool searchFilterIsMatch(Attachment att, string searchText, string att_email_field, List<CListView.SearchFileContentsResultForOneWord> foundFilePathsWithMatchingContent_nullToNotUse) {
            
            try {                
                searchText = searchText.ToLower();                
                var words = searchText.Split(' ');
                bool allWordsMatch = true;
                foreach (var oneWordToSearch in words) {
                    if (oneWordToSearch != "" && oneWordToSearch != " ") {
                        CListView.SearchFileContentsResultForOneWord searchInExternalFiles_results_forOneWord = null;
                        if(foundFilePathsWithMatchingContent_nullToNotUse != null) {
                            foreach (var wordResults in foundFilePathsWithMatchingContent_nullToNotUse) {
                                if (wordResults.word == oneWordToSearch) {
                                    searchInExternalFiles_results_forOneWord = wordResults;
                                    break;
                                }
                            }
                        }
                        List<string> searchInExternalFiles_results_forCurrentWord = null;
                        if (searchInExternalFiles_results_forOneWord != null) {
                            searchInExternalFiles_results_forCurrentWord = searchInExternalFiles_results_forOneWord.foundPathsList;
                        }
                        
                        if (!searchFilterIsMatchForOneWord(att, oneWordToSearch, att_email_field, searchInExternalFiles_results_forCurrentWord)) {
                            allWordsMatch = false;
                            break;
                        }
                    }
                }
                return allWordsMatch;                
            } catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
                return false;
            }       
        }




        /// <summary>
        /// Runs off the UI thread: snapshots the sort flag, reads both cache lists in that order,
        /// publishes allItems, clears content results, then fills the first page on the UI thread.
        /// </summary>
        private void LoadData_callNotInFormsThread() {            
            try {
                List<Attachment> attachments;
                List<VirtualAttachment> virtualAttachments;

                bool loadedAscending = ascending;
                attachments = DataCache.files.getAll(loadedAscending);
                virtualAttachments = DataCache.virtualFiles.getAll(loadedAscending);

                var loadedItems = new List<IBaseModel>();
                loadedItems.AddRange(attachments);
                loadedItems.AddRange(virtualAttachments);
                this.allItems = loadedItems;

                this.foundFilePathsWithMatchingContentToUse = null;
                // If a sort click flipped the flag during the read, the list is reversed here and
                // the flag restored to the order actually loaded, so the next click reverses
                // correctly.
                GUIUtils.ControlInvoke(this, () => {
                    // A sort clicked while the lists were read reverses them now.
                    if (ascending != loadedAscending) { allItems.Reverse(); ascending = loadedAscending; }
                    populateListView(true, cListView.TextBoxSearchText, this.foundFilePathsWithMatchingContentToUse);
                });
            } catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Places the window at the bottom-right of the primary screen's working area, with the
        /// usable height capped at 768 and rounded down to a multiple of 84 above the header
        /// offset. E.g. with an offset of 40: (768 - 40) / 84 = 8, so the height is 40 + 672 = 712.
        /// </summary>
        private void FmReceivedFiles_Load(object sender, EventArgs e) {
            try {
                var bounds = Screen.PrimaryScreen.Bounds;
                var availableHeight = Screen.PrimaryScreen.WorkingArea.Height;
                if (availableHeight > 768) {
                    availableHeight = 768;
                }
                var offsetHeight = cListView.TopHeaderHeight + 3; //some space used must be removed to not have 3 full rows and a little plus of the third row ( in this case pageRowCount value must be adjusted)
                var dividedHeight = (availableHeight - offsetHeight) / 84;
                var modHeight = dividedHeight * 84;
                this.Height = offsetHeight + modHeight;
                this.Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width;
                this.Top = Screen.PrimaryScreen.WorkingArea.Bottom - this.Height;
            } catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Each tick pushes the current status text into the list. Once that text becomes null
        /// after having been present at open, the timer stops and the cache is reloaded once on a
        /// background thread; if there was no text at open, the timer keeps running and never
        /// reloads.
        /// </summary>
        private void timerUpdateExtraTextToShowForUserIfNoFilesOnList_Tick(object sender, EventArgs e) {
            string extraTextToShowForUserIfNoFilesOnList = GetUpdatedExtraTextToShowForUserIfNoFilesOnList();
            cListView.UpdateExraTextToShowForUserIfNoFilesOnList(extraTextToShowForUserIfNoFilesOnList);

            if (extraTextToShowForUserIfNoFilesOnList == null && extraTextToShowForUserIfNoFilesOnListWasNotNull) { //reload the list oncemore after connexion was established
                timerUpdateExtraTextToShowForUserIfNoFilesOnList.Enabled = false;
                new Thread(() => {
                    LoadData_callNotInFormsThread();
                }) { IsBackground = true, ApartmentState = ApartmentState.STA }.Start();
            }
        }


    }
}
