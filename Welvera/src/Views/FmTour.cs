using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Welvera.Utils;

namespace Welvera.Views
{
    /// <summary>
    /// The short tour after sign-in: where the files arrive (the Welvera folder), then the tray icon
    /// and its menu. Finishing it leaves the program running in the tray as on any start.
    /// </summary>
    public class FmTour : Form
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly bool partOfSignIn;
        private readonly Label labelTitle = new Label();
        private readonly Label labelText = new Label();
        private readonly PictureBox pictureBoxIcon = new PictureBox();
        private readonly LinkLabel linkOpenFolder = new LinkLabel();
        private readonly Button buttonBack = new Button();
        private readonly Button buttonNext = new Button();
        private int page;

        /// <summary>
        /// The form the tour was opened from: Back on the first page returns to it.
        /// </summary>
        public Form PreviousForm { get; set; }

        /// <summary>
        /// partOfSignIn: the tour is a step of signing in, so Back may return to the sign-in window
        /// and closing the tour asks first, as closing the sign-in window does. Otherwise the tour
        /// is shown by the started program, beside the tray.
        /// </summary>
        public FmTour(bool partOfSignIn)
        {
            this.partOfSignIn = partOfSignIn;

            Text = "Welvera - Tour";
            Icon = Properties.Resources.Logo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Color.White;
            Font = new Font("Arial", 8.25F);
            ClientSize = new Size(527, 334);
            StartPosition = FormStartPosition.Manual;
            if (!partOfSignIn)
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            }

            labelTitle.Font = new Font("Arial", 12F, FontStyle.Bold);
            labelTitle.Location = new Point(20, 20);
            labelTitle.Size = new Size(480, 25);
            pictureBoxIcon.Image = Properties.Resources.Logo.ToBitmap();
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxIcon.Location = new Point(20, 60);
            pictureBoxIcon.Size = new Size(40, 40);
            labelText.Location = new Point(75, 60);
            labelText.Size = new Size(430, 170);
            linkOpenFolder.Text = "Open Welvera folder";
            linkOpenFolder.Location = new Point(75, 235);
            linkOpenFolder.AutoSize = true;
            linkOpenFolder.LinkClicked += (sender, e) => OpenFolder();

            Panel panelButtons = new Panel { BackColor = Color.FromArgb(249, 249, 249), Location = new Point(0, 289), Size = new Size(527, 45) };
            buttonBack.Text = "Back";
            buttonBack.Location = new Point(344, 9);
            buttonBack.Click += (sender, e) => ShowPage(page - 1);
            buttonNext.Location = new Point(425, 9);
            buttonNext.Click += (sender, e) => ShowPage(page + 1);
            panelButtons.Controls.Add(buttonBack);
            panelButtons.Controls.Add(buttonNext);

            Controls.Add(labelTitle);
            Controls.Add(pictureBoxIcon);
            Controls.Add(labelText);
            Controls.Add(linkOpenFolder);
            Controls.Add(panelButtons);
            AcceptButton = buttonNext;
            FormClosing += FmTourFormClosing;

            ShowPage(0);
        }

        /// <summary>
        /// Page 0: the Welvera folder; page 1: the tray icon and its menu. Past the last page the tour
        /// ends; before the first it returns to the previous form, when there is one.
        /// </summary>
        private void ShowPage(int newPage)
        {
            if (newPage > 1)
            {
                SignTour.DirtyClosing = false;
                Close();
                return;
            }
            if (newPage < 0)
            {
                if (PreviousForm != null)
                {
                    Hide();
                    PreviousForm.Show();
                }
                return;
            }

            page = newPage;
            if (page == 0)
            {
                labelTitle.Text = "Your files arrive in the Welvera folder";
                labelText.Text = "Welvera saves the attachments of your mail into your Welvera folder:\n\n"
                    + FolderLocation() + "\n\n"
                    + "Attachments of each further mailbox go into a subfolder named after its address, and "
                    + "those of mail folders other than the Inbox into a subfolder named after the mail folder. "
                    + "Files you mark as favorites are also found in the Favorites subfolder.";
            }
            else
            {
                labelTitle.Text = "Welvera works from the notification area";
                labelText.Text = "Welvera keeps running in the notification area (the tray), with this icon. "
                    + "Click it once to see the recently received files, twice to open the Welvera folder.\n\n"
                    + "Right-click it for its menu:\n\n" + MenuItemsOfTheTrayIcon();
            }
            linkOpenFolder.Visible = page == 0;
            buttonBack.Enabled = page > 0 || partOfSignIn;
            buttonNext.Text = page == 1 ? "Finish" : "Next";
        }

        private static string FolderLocation()
        {
            return Program.preferences != null ? Program.preferences.folderLocation : SignTour.DefaultFolderName;
        }

        /// <summary>
        /// The entries of the tray icon's menu, as the tray builds it.
        /// </summary>
        private static string MenuItemsOfTheTrayIcon()
        {
            using (ContextMenuStrip menu = new ContextMenus().Create())
            {
                return string.Join("\n", menu.Items.OfType<ToolStripMenuItem>().Select(item => "    " + item.Text));
            }
        }

        private void OpenFolder()
        {
            try
            {
                FileUtils.openWithShell(FolderLocation());
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
        }

        private void FmTourFormClosing(object sender, FormClosingEventArgs e)
        {
            if (partOfSignIn)
            {
                SignTour.CheckClosing(sender, e);
            }
        }
    }
}
