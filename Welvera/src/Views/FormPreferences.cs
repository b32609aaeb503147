/*
 * Shows and edits the sync client's preferences: computer name, sync folder, startup shortcut and
 * the list of connected mail accounts. On load, LoadData fills the text boxes from a worker thread
 * while the form is disabled, and a thread-pool timer calls callbackAccounts every two seconds to
 * rebuild the account grid from DataCache. Save validates the fields and can move the old folder's
 * contents to the new folder, either with Directory.Move or, across volumes, through
 * FmMoveAcrossVolumes. It then writes the preferences file, updates the startup shortcut and hides
 * the form. The account buttons and the grid's mouse handlers open the add and edit dialogs, send
 * a delete request, or make another account primary; that last step waits on the ws client's
 * signal and then moves files between the root folder and per-account subfolders. _eMailAccounts
 * is the grid's data source, the timer's lock object and the list the cell painter indexes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.Models;
using Welvera.NotifyIcon;
using Welvera.Utils;
using log4net;
using Library.Forms;
using Size = System.Drawing.Size;

namespace Welvera.Views
{
    public class FormPreferences : Form
    {
        /// <summary>
        /// The logger is named after the declaring type, so this form's entries carry its full
        /// class name.
        /// </summary>
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IContainer components;
        private Button buttonChange;
        private LinkLabel linkLabelAccountType;
        private TextBox textBoxFolderLocation;
        private TextBox textBoxComputerName;
        private Label labelAccountType;
        private Label labelFolderLocation;
        private Label labelComputerName;
        private GroupBox groupBoxLogin;
        private TextBox textBoxEmail;
        private Label labelEmail;
        private Button buttonDeleteEmail;
        private Button buttonAddAccount;
        private GroupBox groupBoxEmailAccounts;
        private Button buttonClose;
        private Button buttonSave;
        private DataGridView dgvAccounts;
        private Button bChangeUser;
        private ErrorProvider errorProvider;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private PictureBox pictureBoxLoading;
        private Panel panelButtons;
        private Panel panelPreferences;
        private Button buttonEdit;
        /// <summary>
        /// LoadGui binds these seven columns by position, so their order in Columns.AddRange must
        /// stay Description, Email, EmailProvider, Status, FilesCount, Id, Primary. Id and Primary
        /// are hidden.
        /// </summary>
        private DataGridViewTextBoxColumn Description;
        private DataGridViewTextBoxColumn Email;
        private DataGridViewTextBoxColumn EmailProvider;
        private DataGridViewTextBoxColumn Status;
        private DataGridViewTextBoxColumn FilesCount;
        private DataGridViewTextBoxColumn Id;
        private DataGridViewTextBoxColumn Primary;
        private CheckBox checkBoxLaunchAtStartup;

        public FormPreferences()
        {
            InitializeComponent();
            // Records a screen view under the form's class name, "FormPreferences".
            CSharpAnalytics.AutoMeasurement.Client.TrackScreenView(GetType().Name);

            // The grid is rebuilt every two seconds, so it is double-buffered to cut redraw
            // flicker.
            SetDoubleBuffered(dgvAccounts, true);
        }

        private void SetDoubleBuffered(DataGridView grid, bool setting)
        {
            Type dgvType = grid.GetType();
            // DoubleBuffered is a protected member of Control, so it is reached through reflection
            // with the NonPublic and Instance flags.
            PropertyInfo pi = dgvType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi.SetValue(grid, setting, null);
        }

        /// <summary>
        /// Created in FormPreferencesLoad and disposed in Dispose. Its callback runs on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private System.Threading.Timer timerAccounts;
        /// <summary>
        /// Account count from the latest refresh. It is reset to 0 on load and written by both
        /// callbackAccounts and LoadEmailAccounts.
        /// </summary>
        private long _accountsCount;

        public void callbackAccounts(Object state)
        {
            // Taking the lock serializes timer ticks. If one refresh runs past two seconds, the
            // next tick waits here instead of rebuilding the list at the same time.
            lock (_eMailAccounts)
            {
                var count = DataCache.emails.Count;
                // The loading picture covers most of the grid area. It shows while the cache holds
                // no accounts and hides once there is at least one. For example, a count of 0
                // makes it visible and a count of 3 hides it.
                if (count > 0)
                    pictureBoxLoading.ControlInvoke(()=> pictureBoxLoading.Visible = false);
                else
                    pictureBoxLoading.ControlInvoke(()=> pictureBoxLoading.Visible = true);
                
                FormPreferences.LOGGER.Debug("callbackAccounts "  + count);

                LoadEmailAccounts();

                _accountsCount = count;
            }
        }

        #region Form events

        /// <summary>
        /// Form Closed event
        /// </summary>
        private void FormPreferencesFormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// button Change's event
        /// </summary>
        private void ButtonChangeClick(object sender, EventArgs e)
        {
            // Only OK writes the chosen path. The folder text box is disabled, so this dialog is
            // the only way to change the location.
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (DialogResult.OK == dialog.ShowDialog())
            {
                textBoxFolderLocation.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// button close's event
        /// </summary>
        private void ButtonCloseClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// button save's event
        /// </summary>
        private void ButtonSaveClick(object sender, EventArgs e)
        {
            try
            {
                errorProvider.Clear();
                // Clearing first removes stale error icons. ValidateChildren runs the two
                // Validating handlers, and a blank computer name or folder makes it return false,
                // which stops the save.
                if (!this.Validate() || !this.ValidateChildren())
                    return;
                // With no loaded preferences, a new Preferences object is filled in. It becomes
                // Program.preferences further down.
                Preferences pref = Program.preferences != null ? Program.preferences : new Preferences();
                pref.computerName = textBoxComputerName.Text;

                // The move branch runs only when the path differs from the stored one. If the user
                // answers No, the contents stay where they are but the new path is still saved
                // below.
                if (pref.folderLocation != textBoxFolderLocation.Text)
                {
                    if (DlgQuestion.Show(
                        "Would you like to move all contents from old Welvera folder to new?",
                        Properties.Resources.tAttention) == DialogResult.Yes)
                    {
                        bool crossvolume = false;
                        // Roots are compared without regard to case, so "c:\" and "C:\" count as
                        // one volume, while "C:\Sync" and "D:\Sync" give "C:\" and "D:\" and go
                        // the cross-volume way. Directory.Move cannot move across volumes, so that
                        // case goes through FmMoveAcrossVolumes and then, once all was copied,
                        // deletes the old folder.
                        if (Path.GetPathRoot(pref.folderLocation).ToLower() != Path.GetPathRoot(textBoxFolderLocation.Text).ToLower())
                        {
                            crossvolume = true;
                            if (DlgQuestion.Show(
                                "The destination directory is located on another volume. Moving contents across volumes can take some time. Continue?",
                                Properties.Resources.tAttention) != DialogResult.Yes)
                                return;
                        }

                        // Set to false only when the destination already holds files or folders
                        // and the user cancels the warning.
                        bool conttinue = true;
                        if (Directory.Exists(textBoxFolderLocation.Text))
                        {
                            if (Directory.GetFiles(textBoxFolderLocation.Text).Length > 0 ||
                                Directory.GetDirectories(textBoxFolderLocation.Text).Length > 0)
                            {
                                if (MessageBox.Show(
                                    "Destination directory " + textBoxFolderLocation.Text + " is not empty and all its contents will be replaced!",
                                    Properties.Resources.tAttention,
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
                                    conttinue = false;
                            }
                        }
                        if (!conttinue)
                            return;

                        // The destination is deleted recursively first, because Directory.Move
                        // throws when the target already exists. A failure here, such as the
                        // folder not existing, is only logged.
                        try
                        {
                            Directory.Delete(textBoxFolderLocation.Text, true);
                        }
                        catch (Exception ex)
                        {
                            FormPreferences.LOGGER.Warn(ex.Message, ex);
                        }

                        try
                        {
                            if (!crossvolume)
                                Directory.Move(pref.folderLocation, textBoxFolderLocation.Text);
                            else
                            {
                                // The old folder is deleted only when the cross-volume dialog
                                // returns OK. Otherwise both copies stay.
                                if (new FmMoveAcrossVolumes(pref.folderLocation, textBoxFolderLocation.Text).ShowDialog() == DialogResult.OK)
                                {
                                    try
                                    {
                                        Directory.Delete(pref.folderLocation, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        FormPreferences.LOGGER.Warn(ex.Message, ex);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed move is reported, but the save goes on and the new path is
                            // still stored.
                            FormPreferences.LOGGER.Warn(ex.Message, ex);
                            MessageBox.Show("Failed to move contents of old directory to a new place. Error details: "+ ex.Message);
                        }
                    }
                }


                // The path and user name are saved after any move attempt. The user name comes
                // from the read-only account box.
                pref.folderLocation = textBoxFolderLocation.Text;
                pref.username = textBoxEmail.Text;
                Program.preferences = pref;
                // The result of getEncryptedData is written as XML to ConfigFullFileName.
                FileUtils.writeToXML(pref.getEncryptedData(), Preferences.ConfigFullFileName);

                // Creates or removes the startup shortcut to match the check box. LoadData set the
                // box from whether the shortcut exists.
                Preferences.CreateOrRemoveAutostartupShortcut(checkBoxLaunchAtStartup.Checked);

                // Load system auth

                new Thread(() => Program.loadSystemAuth()) {IsBackground = true}.Start();

                // loadSystemAuth has already started on a background thread, so the form hides
                // without waiting for it. Hide keeps the instance and its two-second timer alive,
                // whereas ButtonCloseClick closes the form.
                this.Hide();
            }
            catch (Exception ex)
            {
                // Any error during the save is only logged. The form stays open and the
                // preferences may be partly applied.
                FormPreferences.LOGGER.Error(ex.Message, ex);
            }
        }

        
        /// <summary>
        /// load's event
        /// </summary>
        private void FormPreferencesLoad(object sender, EventArgs e)
        {
            // The order matters. LoadGui must map the columns before the first tick sets the
            // grid's DataSource, and the timer's zero due time fires that tick at once.
            _accountsCount = 0;
            /// Load data
            LoadGui();
            LoadData();

            // The first tick comes immediately, then one every two seconds, until Dispose.
            timerAccounts = new System.Threading.Timer(callbackAccounts, null, TimeSpan.Zero, TimeSpan.FromSeconds(2));
            
            
        }


        /// <summary>
        /// Populate Grid with column names
        /// </summary>
        private void LoadGui()
        {
            try
            {
                // Columns are addressed by index and bound by EMailAccount property name. Renaming
                // a property or reordering the columns unbinds the grid.
                dgvAccounts.Columns[0].DataPropertyName = "Description";
                dgvAccounts.Columns[1].DataPropertyName = "Email";
                dgvAccounts.Columns[2].DataPropertyName = "EmailProvider";
                dgvAccounts.Columns[3].DataPropertyName = "Status";
                dgvAccounts.Columns[4].DataPropertyName = "FilesCount";
                dgvAccounts.Columns[5].DataPropertyName = "Id";
                dgvAccounts.Columns[6].DataPropertyName = "Primary";
            }
            catch (Exception ex)
            {
                FormPreferences.LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Load preference data
        /// </summary>
        private void LoadData()
        {
            // The form stays disabled until the worker finishes. The re-enable call sits outside
            // the try, so it runs even after an error.
            this.Enabled = false;
            Thread thrd = new Thread(() =>
            {
                try
                {
                    Preferences pref = Program.preferences != null ? Program.preferences : new Preferences();
          
                    this.ControlInvoke(() =>
                    {
                        // An empty or null stored name falls back to the machine name. For
                        // example, "" shows Environment.MachineName.
                        textBoxComputerName.Text = string.IsNullOrEmpty(pref.computerName)
                            ? Environment.MachineName
                            : pref.computerName;

                        // A null path leaves the box empty, and the folder Validating handler then
                        // blocks Save until a folder is chosen.
                        if (pref.folderLocation != null)
                        {
                            textBoxFolderLocation.Text = pref.folderLocation;
                        }

                        if (pref.username != null)
                        {
                            textBoxEmail.Text = pref.username;
                        }
                    });

                    // The check box shows whether the startup shortcut exists, read fresh each
                    // time, not a stored flag.
                    checkBoxLaunchAtStartup.ControlInvoke(() => checkBoxLaunchAtStartup.Checked = Preferences.CreateOrRemoveAutostartupShortcut_IsExists());
                
                } catch (Exception ex)
                {
                    FormPreferences.LOGGER.Error(ex.Message, ex);
                }
                this.ControlInvoke(() => this.Enabled = true);
            });
            thrd.Start();
        }
        #endregion

        #region Email account events

        /// <summary>
        /// Clear email grid
        /// </summary>
        public void clearEmailAccounts()
        {
            // Called on the UI thread from LoadEmailAccounts, just before the list is refilled.
            if (_eMailAccounts != null)
                _eMailAccounts.Clear();
        }

        /// <summary>
        /// Add accont to email grid
        /// </summary>
        public void emailAddAccounts(EMailAccount email)
        {
            if (_eMailAccounts != null)
                _eMailAccounts.Add(email);
        }

        /// <summary>
        /// One list serves three roles: the grid's DataSource, the lock for timer ticks, and the
        /// list the cell painter indexes by row number. Row order must therefore match list order.
        /// </summary>
        private readonly SortableBindingList<EMailAccount> _eMailAccounts = new SortableBindingList<EMailAccount>();


        /// <summary>
        /// Load email account grid
        /// </summary>
        public void LoadEmailAccounts()
        {
            try
            {
                // Works from a snapshot of the cache, so accounts added after this call appear on
                // the next tick.
                var emails = DataCache.emails.getAll();
                var list = new List<EMailAccount>();

                foreach (var emailAddress in emails)
                {
                    string description = emailAddress.Value.description;
                    // The primary account's description is replaced by the fixed label "Primary
                    // account".
                    if (emailAddress.Value.primary) description = "Primary account";

                    // Shows the cached file count for the account's id, unless the app icon holds
                    // Connecting, Synchronizing or Connected; then the column reads
                    // "Synchronizing...". For example, 12 cached files while connected shows as
                    // "Synchronizing...".
                    string filesCount = DataCache.files.count(emailAddress.Value.id).ToString();
                    if (Program.appIcon.IsAnyOfStatesContains(AppIconState.Connecting)
                        || Program.appIcon.IsAnyOfStatesContains(AppIconState.Synchronizing)
                        || Program.appIcon.IsAnyOfStatesContains(AppIconState.Connected))
                    {
                        filesCount = "Synchronizing...";
                    }
                    else
                    {
                        Program.appIcon.GetTopMostIconState();
                    }

                    EMailAccount emailAcc = new EMailAccount
                    {
                        Id = emailAddress.Value.id,
                        Description = description,
                        EmailProvider = emailAddress.Value.imapName,
                        Email = emailAddress.Value.email,
                        Status = emailAddress.Value.isActive() ? "Active" : "Inactive",
                        FilesCount = filesCount,
                        Primary = emailAddress.Value.primary
                    };
                    // If the form was disposed while this timer thread was still building rows,
                    // the method stops before touching any controls.
                    if (this.IsDisposed)
                        return;
                    list.Add(emailAcc);
                }


                // The rebuild runs through ControlInvoke because the bound list and grid belong to
                // the UI thread. The current row index is saved and restored so the selection
                // survives each refresh. For example, row 2 stays selected, with the visible
                // Status cell as the current cell.
                this.ControlInvoke(() =>
                {
                    var currentCell = dgvAccounts.CurrentCell;
                    int rowIndex = -1;
                    if (currentCell != null)
                        rowIndex = currentCell.RowIndex;

                    clearEmailAccounts();
                    foreach (var acc in list)
                    {
                        emailAddAccounts(acc);
                    }

                    // The DataSource is reassigned on every refresh, after the list has been
                    // refilled.
                    dgvAccounts.DataSource = _eMailAccounts;
                    
                    if (rowIndex >= 0)
                        dgvAccounts.CurrentCell = dgvAccounts.Rows[rowIndex].Cells[3];
                });
                _accountsCount = emails.Count;
            }
            catch (Exception ex)
            {
                FormPreferences.LOGGER.Error(ex.Message, ex);
            }
        }
        #endregion

        #region Button Events

        /// <summary>
        /// button add account's event, open add email dialog, and reload grid
        /// </summary>
        private void ButtonAddAccountClick(object sender, EventArgs e)
        {
            // Adding is blocked only when the top-most icon state is Disconnected or Default. A
            // null state lets it through. The new account reaches the grid on a later timer tick.
            var icon = Program.appIcon.GetTopMostIconState();
            if (icon != null)
            {
                if (icon.iconState == AppIconState.Disconnected || icon.iconState == AppIconState.Default)
                {
                    MessageBox.Show("Currently adding accounts is not available because you are not connected to server. Please try again later when connection will be established.");
                    return;
                }
            }

            AddAccount f = new AddAccount();
            f.ShowDialog();
        }

        /// <summary>
        /// button delete account's event
        /// </summary>
        private void ButtonDeleteEmailClick(object sender, EventArgs e)
        {
            try
            {
                // CurrentRow is null when the grid has no rows, which leads to the "nothing
                // selected" message below.
                if (dgvAccounts.CurrentRow != null && dgvAccounts.CurrentRow.Index != -1)
                {
                    EMailAccount email = dgvAccounts.CurrentRow.DataBoundItem as EMailAccount;
                    if (email != null)
                    {
                        // The cached account is looked up by the row's Id. Deletion is refused if
                        // that account is missing, is the primary, or is the only one left.
                        var acc = DataCache.emails.getById(email.Id.ToString());
                        if (acc == null)
                        {
                            MessageBox.Show("Unable to delete selected account.", "Alert");
                            return;
                        }
                            
                        if (acc.primary)
                        {
                            MessageBox.Show("You can not delete your primary account.", "Alert");
                            return;
                        }
                            
                        if (DataCache.emails.Count == 1)
                        {
                            MessageBox.Show("You can not delete your last account.", "Alert");
                            return;
                        }

                        if (DialogResult.Yes == DlgQuestion.Show(string.Format("Are you sure you want to delete account: {0} ?", email.Email), Properties.Resources.tAttention))
                        {
                            // send request to delete account
                            Program.wsClient.requestDelMailbox(email.Id);
                            // The row leaves the grid right after the request is sent, without
                            // waiting for a reply. The next refresh rebuilds the rows from the
                            // cache.
                            dgvAccounts.Rows.Remove(dgvAccounts.CurrentRow);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.DeleteEmptyEmailAccount, Properties.Resources.tAttention,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                FormPreferences.LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// button chanage user's event, open login form, set current user as not logged in
        /// </summary>
        private void BChangeUserClick(object sender, EventArgs e)
        {
            // After confirmation, the order is: stop the running threads, clear resources, delete
            // the config file, then restart. The restarted app starts without the saved login.
            if(DialogResult.Yes == DlgQuestion.Show(Properties.Resources.tChangeUser, Properties.Resources.tLogOut))
            {
                try
                {
                    // close all threads
                    ContextMenus.TimeoutForExit();

                    try
                    {
                        // Errors while clearing are ignored so the logout still deletes the config
                        // and restarts.
                        Program.ClearResources();
                    }
                    catch
                    {
                        // Not important
                    }

                    // remove current auth file
                    File.Delete(Preferences.ConfigFullFileName);
                    Application.Restart();
                }
                catch (Exception ex)
                {
                    FormPreferences.LOGGER.Error(ex.Message, ex);
                }
            }
        }
        #endregion

        #region Textbox Events

        /// <summary>
        /// textbox computer name's event, verify not empty
        /// </summary>
        private void TextBoxComputerNameValidating(object sender, CancelEventArgs e)
        {
            // A name that is empty or whitespace only counts as missing. The form uses
            // AutoValidate EnableAllowFocusChange, so cancelling does not trap focus; it only
            // makes ValidateChildren in ButtonSaveClick return false.
            if (string.IsNullOrWhiteSpace(textBoxComputerName.Text))
            {
                errorProvider.SetIconAlignment(textBoxComputerName, ErrorIconAlignment.MiddleRight);
                errorProvider.SetIconPadding(textBoxComputerName, 6);
                errorProvider.SetError(textBoxComputerName, "Set valid computer name");
                e.Cancel = true;
            }

        }

        /// <summary>
        /// textbox folder location's event, verify not empty
        /// </summary>
        private void TextBoxFolderLocationValidating(object sender, CancelEventArgs e)
        {

            // Same rule as the computer name, using the ErrorProvider's default icon placement.
            if (string.IsNullOrWhiteSpace(textBoxFolderLocation.Text))
            {
                errorProvider.SetError(textBoxFolderLocation, "Set valid folder location");
                e.Cancel = true;
            }

        }
        #endregion

        /// <summary>
        /// Datagridview custom mark inactive accounts with red
        /// </summary>
        private void dgvAccounts_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Runs for every cell on every paint, so it must stay cheap. The row index is used
            // straight as an index into _eMailAccounts.
            int selectedRowIndex = e.RowIndex;
            if (selectedRowIndex < 0) // Return if header selected
                return;
            EMailAccount selectedEmailAccount = _eMailAccounts[selectedRowIndex];
            if (selectedEmailAccount == null)
            {
                return;
            }
            // Any status other than "Active", which in practice is "Inactive", paints the whole
            // row red.
            if (!selectedEmailAccount.Status.Equals("Active"))
                dgvAccounts.Rows[selectedRowIndex].DefaultCellStyle.BackColor = Color.Red;
        }

        private void linkLabelAccountType_Click(object sender, EventArgs e)
        {
            // Opens restUrl followed by "/plans" with the system's default handler. It reads
            // Program.preferences directly.
            System.Diagnostics.Process.Start(Program.preferences.restUrl + "/plans");
        }


        /// <summary>
        /// Account's emails
        /// </summary>
        public class EMailAccount
        {
            /// <summary>
            /// The row model bound to the grid. Its property names must match the DataPropertyName
            /// strings in LoadGui. FilesCount is a string so it can hold "Synchronizing...", and
            /// Status is compared to "Active" in CellPainting.
            /// </summary>
            public long Id { get; set; }
            public String Description { get; set; }
            public String EmailProvider { get; set; }
            public String Email { get; set; }
            public String Status { get; set; }
            public String FilesCount { get; set; }
            public bool Primary { get; set; }
        }

        private void textBoxComputerName_Leave(object sender, EventArgs e)
        {
        }

        private void FormPreferences_Leave(object sender, EventArgs e)
        {
            // Runs the computer-name check when focus leaves the form.
            TextBoxComputerNameValidating(sender, null);
        }


        private void buttonEdit_Click(object sender, EventArgs e)
        {
            // Edits the current row. Double-clicking a row goes through here too.
            if (dgvAccounts.CurrentRow != null && dgvAccounts.CurrentRow.Index != -1)
            {
                EMailAccount email = dgvAccounts.CurrentRow.DataBoundItem as EMailAccount;
                if (email != null)
                {
                    EditEmailAcc(email);
                }
            }
        }

        private void EditEmailAcc(EMailAccount currentEmail)
        {
            // The checks run in the same order as markPrimaryMenuItem: cache lookup first, then
            // the connection-state rule used by Add. The modal EditAccount dialog receives the
            // cached account object.
            var acc = DataCache.emails.getById(currentEmail.Id.ToString());
            if (acc == null)
            {
                MessageBox.Show("Unable to read selected account.", "Alert");
                return;
            }
            var icon = Program.appIcon.GetTopMostIconState();
            if (icon != null)
            {
                if (icon.iconState == AppIconState.Disconnected || icon.iconState == AppIconState.Default)
                {
                    MessageBox.Show("Currently editing accounts is not available because you are not connected to server. Please try again later when connection will be established.");
                    return;
                }
            }

            EditAccount f = new EditAccount(acc);
            f.ShowDialog();
        }

        private void dgvAccounts_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // HitTest gives -1 for the header or empty space, so a double-click there does
            // nothing. The click has already made the row current.
            var hti = dgvAccounts.HitTest(e.X, e.Y);
            int selectedRowIndex = hti.RowIndex;
            if (selectedRowIndex < 0) // Return if header selected
                return;

            buttonEdit_Click(sender, e);
        }

        /// <summary>
        /// Makes the row under the pointer the only selected row and the current one (a right click
        /// leaves the current row as it was), so the context menu refers to it.
        /// </summary>
        private void selectClickedRow(int currentMouseOverRow)
        {
            // Other rows are cleared only when the clicked row is not already selected. Cells[3]
            // is the visible Status cell; Id and Primary, at indexes 5 and 6, are hidden.
            if (!dgvAccounts.Rows[currentMouseOverRow].Selected)
            {
                foreach (DataGridViewRow selectedRow in dgvAccounts.SelectedRows)
                {
                    selectedRow.Selected = false;
                }
                dgvAccounts.Rows[currentMouseOverRow].Selected = true;
            }
            dgvAccounts.CurrentCell = dgvAccounts.Rows[currentMouseOverRow].Cells[3];
        }




        private void dgvAccounts_MouseClick(object sender, MouseEventArgs e)
        {
            var hti = dgvAccounts.HitTest(e.X, e.Y);
            int row = hti.RowIndex;
            if (row < 0) // Return if header selected
                return;

            // Only a right click on a row opens the menu. A new one-item menu is built each time,
            // and its item is disabled when that row is already the primary.
            if (e.Button == MouseButtons.Right)
            {
                selectClickedRow(row);

                string title = "Select as Primary Account";

                ContextMenu cm = new ContextMenu();
                MenuItem item = new MenuItem(title);
                item.Click += new EventHandler(markPrimaryMenuItem);
                var email = dgvAccounts.CurrentRow.DataBoundItem as EMailAccount;
                if (email != null && email.Primary)
                {
                    item.Enabled = false;
                }
                cm.MenuItems.Add(item);

                cm.Show(dgvAccounts, new Point(e.X, e.Y));

            }
        }

        /// <summary>
        /// Order: check the cache and the connection, find the current primary, swap the primary
        /// flags, ask the server, then move files on disk. WaitOne blocks this thread until the
        /// server reply sets updateFieldSignal, at most 30 seconds (as login waits); no reply counts
        /// as an error. On error the flags are swapped back, the message is shown, and the error is
        /// cleared and the signal reset before returning.
        /// </summary>
        private void markPrimaryMenuItem(object sender, EventArgs e)
        {
            // This runs on the UI thread from the menu click, so the server wait below freezes the
            // form for up to 30 seconds.
            var email = dgvAccounts.CurrentRow.DataBoundItem as EMailAccount;
            if (email != null)
            {
                var acc = DataCache.emails.getById(email.Id.ToString());
                if (acc == null)
                {
                    MessageBox.Show("Unable to read selected account.", "Alert");
                    return;
                }
                var icon = Program.appIcon.GetTopMostIconState();
                if (icon != null)
                {
                    if (icon.iconState == AppIconState.Disconnected || icon.iconState == AppIconState.Default)
                    {
                        MessageBox.Show("Currently editing accounts is not available because you are not connected to server. Please try again later when connection will be established.");
                        return;
                    }
                }
                // Without a current primary, the method aborts before any flag is changed.
                var currentEmail = DataCache.emails.getPrimary();
                if (currentEmail == null)
                {
                    MessageBox.Show("Unable to mark email as primary.", "Alert");
                    return;
                }
                // The flags are swapped before the request so the cache already reflects the
                // change. The error branch below swaps them back.
                currentEmail.primary = false;
                acc.primary = true;

                // send to server to change. An answer to an earlier request (a success leaves the
                // signal set) is not this one's.
                Program.wsClient.updateFieldSignal.Reset();
                Program.wsClient.requestUpdateField(acc.id, "email", "primary", "1", "1", "0");
                if (!Program.wsClient.updateFieldSignal.WaitOne(30000))
                    Program.wsClient.updateFieldError = "Timeout connecting to server. Please try again later.";

                // updateFieldError is set either by the server reply or by the timeout above.
                if (Program.wsClient.updateFieldError != null)
                {
                    currentEmail.primary = true;
                    acc.primary = false;
                    this.ControlInvoke(() =>
                    {
                        MessageBox.Show(Program.wsClient.updateFieldError);
                    });
                    Program.wsClient.updateFieldError = null;

                    Program.wsClient.updateFieldSignal.Reset();

                    return;
                }



                // move old directory into new one
                DataCache.emails.add(acc);
                // The old primary gets a subfolder named after its address under the sync root.
                // For example, root C:\Sync and old primary address A give C:\Sync\A.
                var path = System.IO.Path.Combine(Program.preferences.folderLocation, currentEmail.email);
                Directory.CreateDirectory(path);
                // Holds every cached address, including both the old and the new primary.
                List<string> others = new List<string>();
                var emails = DataCache.emails.getAll();
                foreach (var addr in emails)
                {
                    others.Add(addr.Value.email);
                }

                // A root-level file moves into the old primary's subfolder only when its full path
                // contains none of the addresses. A file whose name already exists in that
                // subfolder stays at the root.
                string[] direct = Directory.GetFiles(Program.preferences.folderLocation);
                for (var i=0; i<direct.Length;++i)
                {
                    if (!checkPath(direct[i], others))
                    {
                        var fi = new FileInfo(direct[i]);
                        if(!new FileInfo(path + @"\" + fi.Name).Exists)
                         fi.MoveTo(path + @"\" + fi.Name);
                    }
                }

                // The new primary's subfolder files come up to the root, and then the subfolder is
                // deleted once empty (a file whose name is taken at the root stays in it).
                var src = System.IO.Path.Combine(Program.preferences.folderLocation, acc.email);
                // A missing subfolder yields an empty list, so nothing moves and nothing is
                // deleted.
                String[] srcFiles = Directory.Exists(src) ? Directory.GetFiles(src) : new String[0];
                foreach (var filePath in srcFiles)
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (!new FileInfo(Program.preferences.folderLocation + @"\" + fi.Name).Exists)
                        fi.MoveTo(Program.preferences.folderLocation + @"\" + fi.Name);
                }
                if (Directory.Exists(src) && Directory.GetFileSystemEntries(src).Length == 0)
                    Directory.Delete(src);


                // Refreshes the grid at once rather than waiting for the next tick.
                LoadEmailAccounts();
            }
        }

        /// <summary>
        /// Returns true as soon as any entry occurs as a substring of the full path, using
        /// case-sensitive String.Contains. An empty list returns false. For example, with root
        /// C:\Sync and a file C:\Sync\B_notes.txt, the list [B] matches.
        /// </summary>
        private bool checkPath(string path, List<string> paths)
        {
            foreach(var p in paths)
            {
                if(path.Contains(p))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The address to open for editing once its row appears in the grid. SetAddressToEdit sets
        /// it.
        /// </summary>
        private Welvera.Models.EmailAddress addressToEdit_orNull;
        private System.Windows.Forms.Timer timerAddressToEdit;


        /// <summary>
        /// A null argument starts nothing. Otherwise a Windows Forms timer polls every second, and
        /// its Tick runs on the UI thread, so it can read the grid and open a dialog directly.
        /// </summary>
        internal void SetAddressToEdit(Welvera.Models.EmailAddress addressToEdit_orNull)
        {
            if (addressToEdit_orNull == null)
                return;

            this.addressToEdit_orNull = addressToEdit_orNull;

            timerAddressToEdit = new System.Windows.Forms.Timer();
            timerAddressToEdit.Interval = 1000;
            timerAddressToEdit.Tick += this.timerAddressToEdit_Tick;
            timerAddressToEdit.Start();

        }

        /// <summary>
        /// Addresses are compared case-insensitively through ToLower. The timer is stopped before
        /// the modal dialog opens, because that dialog's message loop would otherwise keep
        /// delivering ticks and open a second editor. If no row ever matches, polling continues.
        /// </summary>
        void timerAddressToEdit_Tick(object sender, EventArgs e)
        {
            foreach(DataGridViewRow row in dgvAccounts.Rows)
            {
                var email = row.DataBoundItem as EMailAccount;
                if (email != null && email.Email.ToLower() == this.addressToEdit_orNull.email.ToLower())
                {
                    this.timerAddressToEdit.Stop();
                    EditEmailAcc(email);
                    break;
                }
            }
        }

        private void checkBoxLaunchAtStartup_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// components owns the ErrorProvider. timerAccounts is not part of components, so it is
        /// disposed separately, which ends the two-second callbacks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (timerAccounts != null) timerAccounts.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events. The computer name and folder boxes are disabled,
        /// so the folder changes only through Change. The grid has CausesValidation false, so
        /// clicking it does not fire the text boxes' Validating handlers. AcceptButton makes Enter
        /// trigger Save.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormPreferences));
            this.buttonChange = new Button();
            this.linkLabelAccountType = new LinkLabel();
            this.textBoxFolderLocation = new TextBox();
            this.textBoxComputerName = new TextBox();
            this.labelAccountType = new Label();
            this.labelFolderLocation = new Label();
            this.labelComputerName = new Label();
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.buttonDeleteEmail = new Button();
            this.buttonAddAccount = new Button();
            this.groupBoxEmailAccounts = new GroupBox();
            this.buttonEdit = new Button();
            this.pictureBoxLoading = new PictureBox();
            this.dgvAccounts = new DataGridView();
            this.Description = new DataGridViewTextBoxColumn();
            this.Email = new DataGridViewTextBoxColumn();
            this.EmailProvider = new DataGridViewTextBoxColumn();
            this.Status = new DataGridViewTextBoxColumn();
            this.FilesCount = new DataGridViewTextBoxColumn();
            this.Id = new DataGridViewTextBoxColumn();
            this.Primary = new DataGridViewTextBoxColumn();
            this.groupBoxLogin = new GroupBox();
            this.bChangeUser = new Button();
            this.textBoxEmail = new TextBox();
            this.labelEmail = new Label();
            this.pictureBox3 = new PictureBox();
            this.buttonClose = new Button();
            this.buttonSave = new Button();
            this.errorProvider = new ErrorProvider(this.components);
            this.panelPreferences = new Panel();
            this.panelButtons = new Panel();
            this.checkBoxLaunchAtStartup = new CheckBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBoxEmailAccounts.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            ((ISupportInitialize)(this.dgvAccounts)).BeginInit();
            this.groupBoxLogin.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((ISupportInitialize)(this.errorProvider)).BeginInit();
            this.panelPreferences.SuspendLayout();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonChange
            // 
            this.buttonChange.Image = Properties.Resources.btnBrowseDirectory;
            this.buttonChange.Location = new Point(418, 49);
            this.buttonChange.Name = "buttonChange";
            this.buttonChange.Size = new Size(75, 25);
            this.buttonChange.TabIndex = 6;
            this.buttonChange.Text = "Change";
            this.buttonChange.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonChange.UseVisualStyleBackColor = true;
            this.buttonChange.Click += new EventHandler(this.ButtonChangeClick);
            // 
            // linkLabelAccountType
            // 
            this.linkLabelAccountType.AutoSize = true;
            this.linkLabelAccountType.Location = new Point(96, 110);
            this.linkLabelAccountType.Name = "linkLabelAccountType";
            this.linkLabelAccountType.Size = new Size(67, 14);
            this.linkLabelAccountType.TabIndex = 5;
            this.linkLabelAccountType.TabStop = true;
            this.linkLabelAccountType.Text = "Basic (Free)";
            this.linkLabelAccountType.Click += new EventHandler(this.linkLabelAccountType_Click);
            // 
            // textBoxFolderLocation
            // 
            this.textBoxFolderLocation.BackColor = Color.FromArgb(249, 249, 249);
            this.textBoxFolderLocation.BorderStyle = BorderStyle.None;
            this.textBoxFolderLocation.Enabled = false;
            this.textBoxFolderLocation.Location = new Point(100, 56);
            this.textBoxFolderLocation.Name = "textBoxFolderLocation";
            this.textBoxFolderLocation.Size = new Size(302, 13);
            this.textBoxFolderLocation.TabIndex = 4;
            this.textBoxFolderLocation.Validating += new CancelEventHandler(this.TextBoxFolderLocationValidating);
            // 
            // textBoxComputerName
            // 
            this.textBoxComputerName.BackColor = Color.FromArgb(249, 249, 249);
            this.textBoxComputerName.BorderStyle = BorderStyle.None;
            this.textBoxComputerName.Enabled = false;
            this.textBoxComputerName.Location = new Point(105, 14);
            this.textBoxComputerName.Name = "textBoxComputerName";
            this.textBoxComputerName.Size = new Size(300, 13);
            this.textBoxComputerName.TabIndex = 3;
            this.textBoxComputerName.Leave += new EventHandler(this.textBoxComputerName_Leave);
            this.textBoxComputerName.Validating += new CancelEventHandler(this.TextBoxComputerNameValidating);
            // 
            // labelAccountType
            // 
            this.labelAccountType.AutoSize = true;
            this.labelAccountType.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelAccountType.Location = new Point(9, 110);
            this.labelAccountType.Name = "labelAccountType";
            this.labelAccountType.Size = new Size(77, 14);
            this.labelAccountType.TabIndex = 2;
            this.labelAccountType.Text = "Account Type:";
            // 
            // labelFolderLocation
            // 
            this.labelFolderLocation.AutoSize = true;
            this.labelFolderLocation.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelFolderLocation.Location = new Point(8, 56);
            this.labelFolderLocation.Name = "labelFolderLocation";
            this.labelFolderLocation.Size = new Size(84, 14);
            this.labelFolderLocation.TabIndex = 1;
            this.labelFolderLocation.Text = "Folder Location:";
            // 
            // labelComputerName
            // 
            this.labelComputerName.AutoSize = true;
            this.labelComputerName.Location = new Point(10, 15);
            this.labelComputerName.Name = "labelComputerName";
            this.labelComputerName.Size = new Size(86, 14);
            this.labelComputerName.TabIndex = 0;
            this.labelComputerName.Text = "Computer Name:";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Properties.Resources.folderSelection;
            this.pictureBox1.Location = new Point(93, 50);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(322, 27);
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = Properties.Resources.folderSelection;
            this.pictureBox2.Location = new Point(97, 8);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(329, 27);
            this.pictureBox2.TabIndex = 9;
            this.pictureBox2.TabStop = false;
            // 
            // buttonDeleteEmail
            // 
            this.buttonDeleteEmail.Image = Properties.Resources.btnRemoveEmail;
            this.buttonDeleteEmail.Location = new Point(168, 166);
            this.buttonDeleteEmail.Name = "buttonDeleteEmail";
            this.buttonDeleteEmail.Size = new Size(75, 25);
            this.buttonDeleteEmail.TabIndex = 4;
            this.buttonDeleteEmail.Text = "Remove";
            this.buttonDeleteEmail.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonDeleteEmail.UseVisualStyleBackColor = true;
            this.buttonDeleteEmail.Click += new EventHandler(this.ButtonDeleteEmailClick);
            // 
            // buttonAddAccount
            // 
            this.buttonAddAccount.Image = Properties.Resources.btnAddEmail;
            this.buttonAddAccount.Location = new Point(6, 166);
            this.buttonAddAccount.Name = "buttonAddAccount";
            this.buttonAddAccount.Size = new Size(75, 25);
            this.buttonAddAccount.TabIndex = 3;
            this.buttonAddAccount.Text = "Add";
            this.buttonAddAccount.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonAddAccount.UseVisualStyleBackColor = true;
            this.buttonAddAccount.Click += new EventHandler(this.ButtonAddAccountClick);
            // 
            // groupBoxEmailAccounts
            // 
            this.groupBoxEmailAccounts.Controls.Add(this.buttonEdit);
            this.groupBoxEmailAccounts.Controls.Add(this.buttonDeleteEmail);
            this.groupBoxEmailAccounts.Controls.Add(this.buttonAddAccount);
            this.groupBoxEmailAccounts.Controls.Add(this.pictureBoxLoading);
            this.groupBoxEmailAccounts.Controls.Add(this.dgvAccounts);
            this.groupBoxEmailAccounts.Location = new Point(4, 181);
            this.groupBoxEmailAccounts.Name = "groupBoxEmailAccounts";
            this.groupBoxEmailAccounts.Size = new Size(500, 200);
            this.groupBoxEmailAccounts.TabIndex = 2;
            this.groupBoxEmailAccounts.TabStop = false;
            this.groupBoxEmailAccounts.Text = "Connected Accounts";
            // 
            // buttonEdit
            // 
            this.buttonEdit.Image = Properties.Resources.btn_Edit;
            this.buttonEdit.Location = new Point(87, 166);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new Size(75, 25);
            this.buttonEdit.TabIndex = 15;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.BackColor = SystemColors.Window;
            this.pictureBoxLoading.Image = ((Image)(resources.GetObject("pictureBoxLoading.Image")));
            this.pictureBoxLoading.Location = new Point(3, 38);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new Size(494, 121);
            this.pictureBoxLoading.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBoxLoading.TabIndex = 14;
            this.pictureBoxLoading.TabStop = false;
            // 
            // dgvAccounts
            // 
            this.dgvAccounts.AllowUserToAddRows = false;
            this.dgvAccounts.AllowUserToDeleteRows = false;
            this.dgvAccounts.BackgroundColor = SystemColors.ButtonHighlight;
            this.dgvAccounts.BorderStyle = BorderStyle.None;
            this.dgvAccounts.CausesValidation = false;
            this.dgvAccounts.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgvAccounts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAccounts.Columns.AddRange(new DataGridViewColumn[] {
                this.Description,
                this.Email,
                this.EmailProvider,
                this.Status,
                this.FilesCount,
                this.Id,
                this.Primary});
            this.dgvAccounts.GridColor = SystemColors.ButtonHighlight;
            this.dgvAccounts.Location = new Point(3, 17);
            this.dgvAccounts.MultiSelect = false;
            this.dgvAccounts.Name = "dgvAccounts";
            this.dgvAccounts.ReadOnly = true;
            this.dgvAccounts.RowHeadersVisible = false;
            this.dgvAccounts.RowTemplate.DefaultCellStyle.ForeColor = Color.Black;
            this.dgvAccounts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvAccounts.ShowCellToolTips = false;
            this.dgvAccounts.ShowEditingIcon = false;
            this.dgvAccounts.Size = new Size(494, 143);
            this.dgvAccounts.TabIndex = 7;
            this.dgvAccounts.CellPainting += new DataGridViewCellPaintingEventHandler(this.dgvAccounts_CellPainting);
            this.dgvAccounts.MouseClick += new MouseEventHandler(this.dgvAccounts_MouseClick);
            this.dgvAccounts.MouseDoubleClick += new MouseEventHandler(this.dgvAccounts_MouseDoubleClick);
            // 
            // Description
            // 
            this.Description.HeaderText = "Description";
            this.Description.Name = "Description";
            this.Description.ReadOnly = true;
            // 
            // Email
            // 
            this.Email.HeaderText = "Email";
            this.Email.Name = "Email";
            this.Email.ReadOnly = true;
            this.Email.Width = 180;
            // 
            // EmailProvider
            // 
            this.EmailProvider.HeaderText = "Email Provider";
            this.EmailProvider.Name = "EmailProvider";
            this.EmailProvider.ReadOnly = true;
            this.EmailProvider.Width = 115;
            // 
            // Status
            // 
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            // 
            // FilesCount
            // 
            this.FilesCount.HeaderText = "Files Count";
            this.FilesCount.Name = "FilesCount";
            this.FilesCount.ReadOnly = true;
            // 
            // Id
            // 
            this.Id.HeaderText = "Id";
            this.Id.Name = "Id";
            this.Id.ReadOnly = true;
            this.Id.Visible = false;
            // 
            // Primary
            // 
            this.Primary.HeaderText = "Primary";
            this.Primary.Name = "Primary";
            this.Primary.ReadOnly = true;
            this.Primary.Visible = false;
            // 
            // groupBoxLogin
            // 
            this.groupBoxLogin.Controls.Add(this.checkBoxLaunchAtStartup);
            this.groupBoxLogin.Controls.Add(this.bChangeUser);
            this.groupBoxLogin.Controls.Add(this.textBoxEmail);
            this.groupBoxLogin.Controls.Add(this.buttonChange);
            this.groupBoxLogin.Controls.Add(this.labelEmail);
            this.groupBoxLogin.Controls.Add(this.pictureBox3);
            this.groupBoxLogin.Controls.Add(this.linkLabelAccountType);
            this.groupBoxLogin.Controls.Add(this.labelFolderLocation);
            this.groupBoxLogin.Controls.Add(this.textBoxFolderLocation);
            this.groupBoxLogin.Controls.Add(this.labelAccountType);
            this.groupBoxLogin.Controls.Add(this.pictureBox1);
            this.groupBoxLogin.Location = new Point(3, 41);
            this.groupBoxLogin.Name = "groupBoxLogin";
            this.groupBoxLogin.Size = new Size(501, 136);
            this.groupBoxLogin.TabIndex = 1;
            this.groupBoxLogin.TabStop = false;
            this.groupBoxLogin.Text = "Login Information";
            // 
            // bChangeUser
            // 
            this.bChangeUser.Image = Properties.Resources.LogOut;
            this.bChangeUser.Location = new Point(418, 18);
            this.bChangeUser.Name = "bChangeUser";
            this.bChangeUser.Size = new Size(75, 25);
            this.bChangeUser.TabIndex = 15;
            this.bChangeUser.Text = "Log Out";
            this.bChangeUser.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.bChangeUser.UseVisualStyleBackColor = true;
            this.bChangeUser.Click += new EventHandler(this.BChangeUserClick);
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.BackColor = Color.FromArgb(249, 249, 249);
            this.textBoxEmail.BorderStyle = BorderStyle.None;
            this.textBoxEmail.Location = new Point(100, 23);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.ReadOnly = true;
            this.textBoxEmail.Size = new Size(302, 13);
            this.textBoxEmail.TabIndex = 1;
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new Point(8, 23);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new Size(51, 14);
            this.labelEmail.TabIndex = 0;
            this.labelEmail.Text = "Account:";
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = Properties.Resources.folderSelection;
            this.pictureBox3.Location = new Point(93, 17);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(322, 27);
            this.pictureBox3.TabIndex = 16;
            this.pictureBox3.TabStop = false;
            // 
            // buttonClose
            // 
            this.buttonClose.Image = Properties.Resources.btnCancel;
            this.buttonClose.Location = new Point(410, 8);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 25);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.ButtonCloseClick);
            // 
            // buttonSave
            // 
            this.buttonSave.Image = Properties.Resources.btnOk;
            this.buttonSave.Location = new Point(329, 8);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(75, 25);
            this.buttonSave.TabIndex = 6;
            this.buttonSave.Text = "Save";
            this.buttonSave.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.ButtonSaveClick);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // panelPreferences
            // 
            this.panelPreferences.BackColor = Color.White;
            this.panelPreferences.Controls.Add(this.textBoxComputerName);
            this.panelPreferences.Controls.Add(this.pictureBox2);
            this.panelPreferences.Controls.Add(this.labelComputerName);
            this.panelPreferences.Controls.Add(this.groupBoxLogin);
            this.panelPreferences.Controls.Add(this.groupBoxEmailAccounts);
            this.panelPreferences.Location = new Point(0, 0);
            this.panelPreferences.Name = "panelPreferences";
            this.panelPreferences.Size = new Size(507, 386);
            this.panelPreferences.TabIndex = 10;
            // 
            // panelButtons
            // 
            this.panelButtons.BackColor = Color.White;
            this.panelButtons.Controls.Add(this.buttonClose);
            this.panelButtons.Controls.Add(this.buttonSave);
            this.panelButtons.Location = new Point(0, 384);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new Size(507, 42);
            this.panelButtons.TabIndex = 11;
            // 
            // checkBoxLaunchAtStartup
            // 
            this.checkBoxLaunchAtStartup.AutoSize = true;
            this.checkBoxLaunchAtStartup.Location = new Point(10, 83);
            this.checkBoxLaunchAtStartup.Name = "checkBoxLaunchAtStartup";
            this.checkBoxLaunchAtStartup.Size = new Size(263, 18);
            this.checkBoxLaunchAtStartup.TabIndex = 17;
            this.checkBoxLaunchAtStartup.Text = "Launch Welvera automatically when Windows starts";
            this.checkBoxLaunchAtStartup.UseVisualStyleBackColor = true;
            this.checkBoxLaunchAtStartup.Click += new EventHandler(this.checkBoxLaunchAtStartup_Click);
            // 
            // FormPreferences
            // 
            this.AcceptButton = this.buttonSave;
            this.AutoScaleDimensions = new SizeF(6F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoValidate = AutoValidate.EnableAllowFocusChange;
            this.BackColor = Color.FromArgb(249, 249, 249);
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(507, 427);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.panelPreferences);
            this.Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormPreferences";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Preferences";
            this.FormClosed += new FormClosedEventHandler(this.FormPreferencesFormClosed);
            this.Load += new EventHandler(this.FormPreferencesLoad);
            this.Leave += new EventHandler(this.FormPreferences_Leave);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBoxEmailAccounts.ResumeLayout(false);
            ((ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            ((ISupportInitialize)(this.dgvAccounts)).EndInit();
            this.groupBoxLogin.ResumeLayout(false);
            this.groupBoxLogin.PerformLayout();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            ((ISupportInitialize)(this.errorProvider)).EndInit();
            this.panelPreferences.ResumeLayout(false);
            this.panelPreferences.PerformLayout();
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
