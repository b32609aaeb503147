/*
 * Shows the stored versions of one attachment in an owner-drawn list and lets the user open any
 * version or make one of them the current version. The constructor fills the list through
 * loadData, which tags each row with its AttachmentVersion and bolds the current version's row.
 * The double-click, button and mouse handlers read those tags back. Opening and setting run on
 * background tasks, and control changes made from those tasks go through ControlInvoke onto the UI
 * thread. Setting a version waits on Program.wsClient.updateFieldSignal, then updates the cached
 * attachment, replaces the local file and rebuilds the list.
 */
using Welvera.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Welvera.Models;
using System.Reflection;
using Welvera.Imap;
using static CSharpAnalytics.AutoMeasurement;
using Welvera.Cache;
using System.Threading.Tasks;

namespace Welvera.Views
{
    public partial class FmVersions : Form
    {
        /// <summary>
        /// The attachment whose versions are listed; it is set once in the constructor and read by
        /// every handler, including the background tasks.
        /// </summary>
        private Attachment attachment;
        /// <summary>
        /// Receives the exceptions thrown while a version is handed to the shell to open.
        /// </summary>
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The list is filled here, so the form shows data as soon as it is constructed; there is
        /// no separate load step.
        /// </summary>
        public FmVersions(Attachment attachment)
        {
            InitializeComponent();
            // The screen is reported under the class name, here "FmVersions".
            Client.TrackScreenView(GetType().Name);
            this.attachment = attachment;
            // Turning TopMost on and straight off raises the form above other windows once without
            // keeping it pinned there.
            TopMost = true;
            Focus();
            TopMost = false;

            ListViewHelper.EnableDoubleBuffer(this.listViewVersions);

            loadData();
        }

        private void loadData()
        {
            // The button starts disabled after each reload; only a click on a non-current row
            // enables it again.
            this.buttonSetCurrent.Enabled = false;
            this.listViewVersions.Items.Clear();
            EmailAddress accountAddress = DataCache.emails.getByLocalPath(this.attachment.AbsolutPath());
            // Without a known account for the file's local path, the list stays empty and the
            // button stays disabled.
            if (accountAddress == null)
            {
                return;
            }

            ImageList imageList = new ImageList();
            imageList.Images.Add("1", Properties.Resources.btnOk);
            this.listViewVersions.SmallImageList = imageList;

            List<AttachmentVersion> versions = this.attachment.versions;
            int i = 0;
            foreach (var version in versions)
            {
                // i counts rows from 1, so it lines up with the zero-based current version index
                // plus one.
                i++;

                // An empty display name falls back to the sender address.
                string sender = version.getSenderName();
                if (string.IsNullOrEmpty(sender))
                {
                    sender = version.getEmailSender();
                }

                // With no recipients recorded, the account's own address is shown instead.
                string recipients = version.getRecipients();
                if (string.IsNullOrEmpty(recipients))
                {
                    recipients = accountAddress.email;
                }

                // The first column always shows the attachment's name, not the version's name, so
                // every row carries the same name.
                ListViewItem item = new ListViewItem(new string[] { this.attachment.name, 
                                  sender, recipients, 
                    DateUtil.timeStampToLocaDateTimeToShowForUserOrSetFileProperties(version.emailDate).ToString()
                });
                // The handlers recover the version from this Tag, not from the row text.
                item.Tag = version;
                MD5Checksum.getMD5Checksum(this.attachment.AbsolutPath());
                // Example: if getCurrentVersionIndex returns 2, the third row (i == 3) is drawn
                // bold. DoubleClick also uses this bold font as a sign that the row is the current
                // version.
                if (i == (this.attachment.getCurrentVersionIndex() + 1))
                {
                    item.Font = new Font(item.Font, FontStyle.Bold);
                }
                this.listViewVersions.Items.Add(item);
            }
        }

        private void listViewVersions_DoubleClick(object sender, EventArgs e)
        {
            // Works only with exactly one selected row; MultiSelect is off, so this mainly covers
            // a double-click with no selection.
            if (this.listViewVersions.SelectedItems.Count != 1)
            {
                return;
            }
            this.pictureBoxLoading.Visible = true;
            ListViewItem item = this.listViewVersions.SelectedItems[0];
            AttachmentVersion ver = (AttachmentVersion)item.Tag;

            // The local file's MD5 is compared with the version's stored checksum to tell whether
            // the file on disk already holds this version.
            string md5Checksum = MD5Checksum.getMD5Checksum(this.attachment.AbsolutPath());

            // A matching checksum or a bold row opens the existing local file. Any other version
            // is downloaded to the temp folder first.
            if (ver.fileChecksum.Equals(md5Checksum) || item.Font.Style == FontStyle.Bold)
            {
                Action openFile = () =>
                {
                    try
                    {
                        FileUtils.openWithShell(ver.parent.AbsolutPath());
                    }
                    catch (Exception ex) { LOGGER.Error(ex.Message, ex); }
                    finally
                    {
                        // The finally block hides the spinner whether or not the shell call threw.
                        // This runs on a pool thread, so it must go through ControlInvoke.
                        this.pictureBoxLoading.ControlInvoke(delegate()
                        {
                            this.pictureBoxLoading.Visible = false;
                        });
                    }
                };
                Task.Factory.StartNew(openFile);
            }
            else
            {
                Action downloadThenOpenFile = () =>
                {
                    ImapOperations imap = new ImapOperations();
                    string tempDir = Path.GetFullPath(Path.GetTempPath());
                    // Path.GetFileName keeps only the last segment of the version name, so a name
                    // such as "a\b.pdf" becomes "b.pdf" directly inside the temp folder.
                    string destPath = Path.GetFullPath(Path.Combine(tempDir, Path.GetFileName(ver.name)));
                    // The && skips the download when the destination would fall outside the temp
                    // folder. That case is reported the same way as a failed download.
                    bool downloadVer = IsInsideFolder(destPath, tempDir)
                                       && imap.DownloadFile_specificAttachmentVersion(ver, destPath);
                    if (downloadVer)
                    {
                        try
                        {
                            FileUtils.openWithShell(destPath);
                        }
                        catch (Exception ex) { LOGGER.Error(ex.Message, ex); }
                        finally
                        {
                            this.pictureBoxLoading.ControlInvoke(delegate()
                            {
                                this.pictureBoxLoading.Visible = false;
                            });
                        }
                    }
                    else
                    {
                        // This message box is shown from the background task, not from the UI
                        // thread.
                        MessageBox.Show("File " + ver.name + " could not be downloaded. Please try again later!");
                        this.pictureBoxLoading.ControlInvoke(delegate()
                        {
                            this.pictureBoxLoading.Visible = false;
                        });
                    }
                };
                Task.Factory.StartNew(downloadThenOpenFile);
            }
        }

        /// <summary>
        /// Returns true only when fullPath lies strictly below folder. Example: folder "C:\Temp"
        /// becomes "C:\Temp\", so "C:\Temp\x.pdf" passes, while "C:\TempOther\x.pdf" and "C:\Temp\"
        /// itself fail.
        /// </summary>
        private static bool IsInsideFolder(string fullPath, string folder)
        {
            // The trailing separator stops a sibling folder whose name merely starts with the same
            // text from matching.
            string baseDir = folder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? folder
                : folder + Path.DirectorySeparatorChar;
            return fullPath.Length > baseDir.Length
                && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private void listViewVersions_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            using (StringFormat sf = new StringFormat())
            {
                // Left alignment keeps the StringFormat default, which is near alignment.
                switch (e.Header.TextAlign)
                {
                    case HorizontalAlignment.Center:
                        sf.Alignment = StringAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        sf.Alignment = StringAlignment.Far;
                        break;
                }
                e.DrawBackground();

                using (Font font = new Font("Arial", 9, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(0x43, 0x77, 0xb3)))
                {
                    // Header text is drawn in bold 9pt Arial in a fixed blue, offset 3px right and
                    // 1px down inside the header bounds.
                    e.Graphics.DrawString(e.Header.Text, font, brush, new PointF(e.Bounds.X + 3, e.Bounds.Y + 1), sf);
                }
            }
        }

        private void listViewVersions_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // A selected row uses the highlight color only while the list has focus. Otherwise it
            // falls back to the control color. A color is set only when it changes: under Mono
            // each set repaints the row, which drew it again for ever.
            if (e.Item.Selected && e.Item.ListView.Focused)
            {
                if (e.Item.BackColor != SystemColors.Highlight) { e.Item.BackColor = SystemColors.Highlight; }
                if (e.Item.ForeColor != e.Item.ListView.BackColor) { e.Item.ForeColor = e.Item.ListView.BackColor; }
            }
            else if (e.Item.Selected && !e.Item.ListView.Focused)
            {
                if (e.Item.BackColor != SystemColors.Control) { e.Item.BackColor = SystemColors.Control; }
                if (e.Item.ForeColor != e.Item.ListView.ForeColor) { e.Item.ForeColor = e.Item.ListView.ForeColor; }
            }
            else
            {
                if (e.Item.BackColor != e.Item.ListView.BackColor) { e.Item.BackColor = e.Item.ListView.BackColor; }
                if (e.Item.ForeColor != e.Item.ListView.ForeColor) { e.Item.ForeColor = e.Item.ListView.ForeColor; }
            }
            e.DrawBackground();
            // The text box is inset 3px from the top left and shrunk by 4px. For a row bound 160
            // wide, the text gets 156px and is cut with an ellipsis.
            Rectangle r = new Rectangle(e.Bounds.X + 3, e.Bounds.Y + 3, e.Bounds.Width - 4, e.Bounds.Height - 4);
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.ExpandTabs | TextFormatFlags.SingleLine;
            TextRenderer.DrawText(e.Graphics, e.Item.Text, e.Item.Font, r, e.Item.ForeColor, flags);
        }

        private void listViewVersions_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // The same three colour cases and change-only sets as in listViewVersions_DrawItem
            // apply here to each sub-item.
            if (e.Item.Selected && e.Item.ListView.Focused)
            {
                if (e.SubItem.BackColor != SystemColors.Highlight) { e.SubItem.BackColor = SystemColors.Highlight; }
                if (e.SubItem.ForeColor != e.Item.ListView.BackColor) { e.SubItem.ForeColor = e.Item.ListView.BackColor; }
            }
            else if (e.Item.Selected && !e.Item.ListView.Focused)
            {
                if (e.SubItem.BackColor != SystemColors.Control) { e.SubItem.BackColor = SystemColors.Control; }
                if (e.SubItem.ForeColor != e.Item.ListView.ForeColor) { e.SubItem.ForeColor = e.Item.ListView.ForeColor; }
            }
            else
            {
                if (e.SubItem.BackColor != e.Item.ListView.BackColor) { e.SubItem.BackColor = e.Item.ListView.BackColor; }
                if (e.SubItem.ForeColor != e.Item.ListView.ForeColor) { e.SubItem.ForeColor = e.Item.ListView.ForeColor; }
            }
            e.DrawBackground();
            Rectangle r = new Rectangle(e.Bounds.X + 3, e.Bounds.Y + 3, e.Bounds.Width - 4, e.Bounds.Height - 4);
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.ExpandTabs | TextFormatFlags.SingleLine;
            // Text uses the row's font and fore colour, so the bold current-version row is bold in
            // every column.
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.Item.Font, r, e.Item.ForeColor, flags);
        }

        private void listViewVersions_MouseMove(object sender, MouseEventArgs e)
        {
            // Every mouse move repaints the whole list so the owner-drawn rows pick up selection
            // and focus changes. The double buffering set in the constructor and on the form
            // limits the flicker.
            this.listViewVersions.Invalidate();
        }

        private void buttonSetCurrent_Click(object sender, EventArgs e)
        {
            // The button acts only on a single selected row.
            if (this.listViewVersions.SelectedItems.Count != 1)
            {
                return;
            }
            this.pictureBoxLoading.Visible = true;
            ListViewItem item = this.listViewVersions.SelectedItems[0];

            if (this.listViewVersions.SelectedItems.Count <= 0)
            {
                MessageBox.Show("Please select a version first.", "Alert");
                this.pictureBoxLoading.Visible = false;
                return;
            }
            AttachmentVersion ver = (AttachmentVersion)item.Tag;
            // A row whose Tag is null is refused with a message instead of being sent to the
            // server.
            if (ver == null)
            {
                MessageBox.Show("Unable to read selected version.", "Alert");
                this.pictureBoxLoading.Visible = false;
                return;
            }

            // A null icon state lets the request go ahead; Disconnected and Normal both block it.
            Welvera.NotifyIcon.WelveraAppIcon.IconState state = Program.appIcon.GetTopMostIconState();
            if (state != null)
            {
                if (state.iconState == Welvera.NotifyIcon.AppIconState.Disconnected || state.iconState == Welvera.NotifyIcon.AppIconState.Normal)
                {
                    MessageBox.Show("Currently editing versions is not available because you are not connected to server. Please try again later when connection will be established.");
                    this.pictureBoxLoading.Visible = false;
                    return;
                }
            }

            // The button is disabled so the request cannot be started twice while the background
            // task runs.
            this.buttonSetCurrent.Enabled = false;
            Action setVersionAsCurrent = () =>
            {
                // An answer to an earlier request (a success leaves the signal set) is not this one's.
                Program.wsClient.updateFieldSignal.Reset();
                Program.wsClient.requestUpdateField(ver.id, "attachment_version", "current_version", "1", "1", "0",
                                                "attachment_id", ver.attachmentId.ToString());
                // The task blocks here with no timeout until the server answer sets the signal.
                Program.wsClient.updateFieldSignal.WaitOne();

                if (Program.wsClient.updateFieldError != null)
                {
                    this.ControlInvoke(delegate()
                    {
                        MessageBox.Show(Program.wsClient.updateFieldError);
                    });
                    // The error is cleared and the signal reset so the next request does not read
                    // this result.
                    Program.wsClient.updateFieldError = null;
                    Program.wsClient.updateFieldSignal.Reset();
                    this.pictureBoxLoading.ControlInvoke(delegate()
                    {
                        this.pictureBoxLoading.Visible = false;
                        this.buttonSetCurrent.Enabled = true;
                    });
                    return;
                }

                // Clearing every version's current flag before marking ver keeps a single version
                // marked as current.
                this.attachment.resetCurrentVersion();
                ver.currentVersion = true;
                this.attachment.addVersion(ver);
                DataCache.files.add(this.attachment);
                try
                {
                    // The old local file is removed, and any failure is ignored, before the
                    // current version is downloaded again to the same path.
                    File.Delete(this.attachment.AbsolutPath());
                }
                catch { }
                ImapOperations.DownloadFile_WhichExistsInDataCache(this.attachment, this.attachment.getCurrentVersionIndex(), false);
                // The cached thumbnail for this path is dropped, since the file there now holds
                // another version's content.
                DataCache.thumbnails.remove(this.attachment.AbsolutPath());
                this.attachment.CreateOrRemoveHardLinkInFavoriteFolder();
                // The list is rebuilt on the UI thread, so the bold row moves to the new current
                // version.
                this.pictureBoxLoading.ControlInvoke(delegate()
                {
                    loadData();
                });
                this.pictureBoxLoading.ControlInvoke(delegate()
                {
                    this.pictureBoxLoading.Visible = false;
                    this.buttonSetCurrent.Enabled = true;
                });
            };
            Task.Factory.StartNew(setVersionAsCurrent);
        }

        private void listViewVersions_MouseClick(object sender, MouseEventArgs e)
        {
            // Any selection other than exactly one row disables the button.
            if (this.listViewVersions.SelectedItems.Count != 1)
            {
                this.buttonSetCurrent.Enabled = false;
                return;
            }
            ListViewItem item = this.listViewVersions.SelectedItems[0];
            AttachmentVersion ver = (AttachmentVersion)item.Tag;
            // The current version cannot be set again, so selecting it keeps the button disabled.
            // A row with a null Tag still enables the button, and the click handler then rejects
            // it.
            if (ver != null && this.attachment.getCurrentVersion().id == ver.id)
            {
                this.buttonSetCurrent.Enabled = false;
                return;
            }
            this.buttonSetCurrent.Enabled = true;
        }

        private void listViewVersions_MouseDown(object sender, MouseEventArgs e)
        {
            // A press on empty space in the list finds no item and disables the button.
            ListViewItem item = this.listViewVersions.HitTest(e.X, e.Y).Item;
            if (item == null)
            {
                this.buttonSetCurrent.Enabled = false;
            }
        }

    }
}
