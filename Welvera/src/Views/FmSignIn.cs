/*
 * Runs the sign-in dialog, which logs an existing user in or signs up a new one through
 * Program.wsClient. On success it saves encrypted preferences, starts the executable again with
 * "StartTour" and exits this process. The constructor arms a 100 ms UI timer. Its first tick shows
 * the form, applies placeholder texts, fills the provider menu and starts a background timer that
 * rebuilds the menu every 5 seconds when the cached protocol count changes. Continue validates on
 * the UI thread, then waits on the network on a separate STA thread and calls
 * activateButtons(true) on each failure path it checks. chosenProtocol is shared state: leaving
 * the email box or using the provider menu sets it, and the signup path and a validator read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.Imap;
using Welvera.Models;
using Welvera.Properties;
using Welvera.Utils;
using WelveraUtils.Validation;
using log4net;
using System.Reflection;
using System.Drawing;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

using CSharpAnalytics;

namespace Welvera.Views {

    public partial class FmSignIn : Form {
		/// <summary>
		/// static readonly logger.
		/// </summary>
		private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Snapshot last copied from DataCache.protocols by loadProviders; menu items are built
        /// from it and CmsProvidersClicked looks clicked names up in it.
        /// </summary>
        private List<EmailProtocol> _protocols = new List<EmailProtocol>();
        /// <summary>
        /// Same text as the designer default of lProviderName; textBox1_Validating treats this
        /// exact text as "no provider chosen".
        /// </summary>
        private const string notSelectedTxt = "<Not Selected>";
        /// <summary>
        /// Thread-pool timer created after the first GUI load; FmSignInFormClosing disposes it so
        /// its callbacks stop with the form.
        /// </summary>
        private System.Threading.Timer timerProtocols;
        /// <summary>
        /// Protocol count seen on the previous timer tick, starting at 0; a different count
        /// triggers a menu rebuild.
        /// </summary>
        private long _protocolsCount;
        /// <summary>
        /// Null until set from the email host in TbEmailLeave or from the provider menu; the signup
        /// branch stops while it is null.
        /// </summary>
        private EmailProtocol chosenProtocol = null;
        /// <summary>
        /// One-shot timer: its handler disables it on the first tick.
        /// </summary>
        private System.Windows.Forms.Timer startTimer;
        private readonly FmChooseFolder _chooseFolder = new FmChooseFolder();
        /// <summary>
        /// Created in LoadData, filled with the typed credentials on Continue and written encrypted
        /// to Preferences.ConfigFullFileName on success.
        /// </summary>
        public Preferences UserPreference { get; private set; }
        /// <summary>
        /// Only positioned over this form and given it as PreviousForm on the signup path before
        /// the process exits.
        /// </summary>
        private readonly FmTour _fmTour = new FmTour(true);
        /// <summary>
        /// When false, CmsProvidersClosing cancels an item-click close; CmsProvidersClicked sets it
        /// false only for the description header, so clicking the header leaves the menu open.
        /// </summary>
        private bool _closeMenuProviders = true;

        /// <summary>
        /// Used with Invoke so loadProviders, which runs on timer threads, can add menu items on
        /// the UI thread.
        /// </summary>
        private delegate void AddMenuItemCallback(ContextMenuStrip menu, ToolStripMenuItem item);


        /// <summary>
        /// Builds controls, records a screen view and arms the start timer; GUI and data loading
        /// wait for the first tick, so they run after the constructor returns.
        /// </summary>
        public FmSignIn() {
            InitializeComponent();

            AutoMeasurement.Client.TrackScreenView(this.GetType().Name);

            startTimer = new System.Windows.Forms.Timer();
            // 100 ms delay before the first and only tick.
            startTimer.Interval = 100;
            startTimer.Tick += new EventHandler(startTimer_Tick);
            startTimer.Start();
        }

        /// <summary>
        /// Disabling the timer first stops any later tick from loading a second time. Errors from
        /// showing the form are swallowed so loading still runs.
        /// </summary>
        private void startTimer_Tick(object sender, EventArgs e)
        {
            startTimer.Enabled = false;
            try
            {
                if (!Visible)
                {
                    Visible = true;
                }
                Show();
            }
            catch { }



            // LoadGui must come first: it wires CmsProvidersClicked and lays out the existing-user
            // view, while LoadData fills the menu and creates UserPreference.
            LoadGui();
            LoadData();

            // The timer is created from a task with zero due time, so the first check runs at once
            // and then every 5 seconds. Its callback uses Invoke and ControlInvoke to reach the
            // menu.
            Task.Factory.StartNew(()=> {
                timerProtocols = new System.Threading.Timer(callbackProviders, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            });

        }

        private void FmSignInLoad(object sender, EventArgs e) {
        }

        /// <summary>
        /// Holds the form's lock while comparing and rebuilding, so overlapping timer ticks run one
        /// at a time.
        /// </summary>
        public void callbackProviders(object state)
        {
            lock (this)
            {
                var count = DataCache.protocols.Count;

                LOGGER.Debug("callbackProviders " + count);
                // _protocolsCount is still 0 after LoadData, so a nonzero cache causes one rebuild
                // on the first tick. With 12 protocols: the first tick sees 12 != 0, rebuilds and
                // stores 12; later ticks with 12 skip.
                if (count != _protocolsCount) {
                    loadProviders();
                }

                _protocolsCount = count;
            }
        }

        /// <summary>
        /// Rebuilds the menu from scratch. Items.Clear also removes the description header and
        /// separator added by the designer, so afterwards the menu holds only provider names and
        /// the custom entry.
        /// </summary>
        private void loadProviders() {

            GUIUtils.ControlInvoke(cmsProviders, () => cmsProviders.Items.Clear());

            _protocols = DataCache.protocols.getAll();
            

            foreach (EmailProtocol protocol in _protocols) {
                // Null or unnamed entries are skipped, so no blank items appear.
                if (protocol != null && !string.IsNullOrEmpty(protocol.name)) {
                    var item = new ToolStripMenuItem { Text = protocol.name };
                    // Invoke waits for the UI thread to add each item, which keeps the menu in
                    // list order.
                    Invoke(new AddMenuItemCallback(AddMenuItem), cmsProviders, item);
                }
            }
            
            // The custom-provider entry is always added last; clicking it opens FmAddProvider in
            // CmsProvidersClicked.
            GUIUtils.ControlInvoke(cmsProviders, () => cmsProviders.Items.Add(Resources.tCustomProviderName));
        }

        /// <summary>
        /// Target of AddMenuItemCallback; it runs on the UI thread.
        /// </summary>
        public void AddMenuItem(ContextMenuStrip menu, ToolStripMenuItem item)
        {
            menu.Items.Add(item);
            
        }

        /// <summary>
        /// Providers load before Preferences is created; any exception is logged and the form stays
        /// open.
        /// </summary>
        private void LoadData() {
            try {                
                loadProviders();
                UserPreference = new Preferences();
            }
            catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The designer checks rbExistingUser, so the first layout is the existing-user view.
        /// </summary>
        private void LoadGui() {
            tbEmail.Text = Resources.tEmailExistingPlaceHolder;
            tbPasswd.Text = Resources.tPasswdExistingPlaceHoder;
            miDescriptionMenu.Text = Resources.tProviderMenuDescription;
            cmsProviders.ItemClicked += CmsProvidersClicked;
            ChangeUserOption(rbExistingUser);
        }

        /// <summary>
        /// Opens the "/terms" page under Program.preferences.restUrl with the system's default
        /// handler.
        /// </summary>
        private void LlTermsClick(object sender, EventArgs e) {

            System.Diagnostics.Process.Start(Program.preferences.restUrl + "/terms");
        }

        /// <summary>
        /// Goes through GUIUtils.ControlInvoke so the worker thread can call it.
        /// </summary>
        public void enablePictureBox(bool state)
        {
            GUIUtils.ControlInvoke(pictureBoxLoading, () => pictureBoxLoading.Visible = state);
        }


        /// <summary>
        /// The loading picture is visible exactly while both buttons are disabled.
        /// </summary>
        public void activateButtons(bool state) {
            GUIUtils.ControlInvoke(pictureBoxLoading, () => pictureBoxLoading.Visible = !state);
            GUIUtils.ControlInvoke(bContinue, () => bContinue.Enabled = state);
            GUIUtils.ControlInvoke(bCancel, () => bCancel.Enabled = state);
        }

        /// <summary>
        /// Validate checks the focused control and ValidateChildren checks child controls; their
        /// Validating handlers below record messages in errorProvider, and any cancel stops here
        /// with the buttons re-enabled.
        /// </summary>
        private void BContinueClick(object sender, EventArgs e)
        {
            
            
            activateButtons(false);
            // Clears earlier messages so only the current failures show.
            errorProvider.Clear();
            if (!Validate() || !ValidateChildren())
            {
                activateButtons(true);
                return;
            }

            // Values are read here on the UI thread; the worker uses these copies instead of the
            // controls.
            UserPreference.username = tbEmail.Text;
            UserPreference.password = tbPasswd.Text;
            bool userExists = rbExistingUser.Checked;
            bool newUser = rbNewUser.Checked;

            // Network waits run off the UI thread so the form stays responsive.
            Thread thread = new Thread(() => {
                if (userExists)
                {
                    // existing user

                    LOGGER.Debug("SignIn Windows requestLogin");
                    // ask login
                    Program.wsClient.requestLogin(UserPreference.username, this.UserPreference.password, true);

                    // Each wait lasts up to 1 s. Because count is checked after the wait, it gives
                    // up on the 31st pass, about 31 s in. A signal after 5 s leaves the loop with
                    // count 5.
                    int count = 0;
                    bool result;
                    do
                    {
                        count++;
                        // timeout connecting to websocket to login timer expired
                        result = Program.wsClient.loginSignal.WaitOne(1000);
                        if (count > 30)
                        {
                            // Clears the shared error and signal so the next attempt starts clean.
                            Program.wsClient.loginSignupError = null;
                            activateButtons(true);
                            Program.wsClient.loginSignal.Reset();

                            Invoke((Action)(() => MessageBox.Show("Timeout connecting to server. Please try again later.")));
                            return;
                        }
                    } while (!result);

                    // A non-null loginSignupError after the signal marks a refused login; it is
                    // shown, then cleared.
                    if (Program.wsClient.loginSignupError != null)
                    {
                        enablePictureBox(false);
                        MessageBox.Show(Program.wsClient.loginSignupError);
                        Program.wsClient.loginSignupError = null;
                        activateButtons(true);
                        Program.wsClient.loginSignal.Reset();
                        return;
                    }

                    // On login success the preferences become Program.preferences and are written
                    // encrypted, SignTour.DirtyClosing is cleared, and a new process starts with
                    // "StartTour" before this one exits.
                    ThreadStart saveAndStartTour = () =>
                    {
                        // The folder is the user directory plus "Welvera". If
                        // GetCurrentUserDirectory returns D:\home, the folder is D:\home\Welvera.
                        UserPreference.folderLocation = Path.Combine(FileUtils.GetCurrentUserDirectory(), "Welvera");

                        Program.preferences = UserPreference;
                        FileUtils.writeToXML(this.UserPreference.getEncryptedData(), Preferences.ConfigFullFileName);
                        SignTour.DirtyClosing = false;
                        System.Diagnostics.Process.Start(Preferences.PathToExecutable(), "StartTour");
                        ContextMenus.TimeoutForExit();
                        Program.Exit();
                    };
                    Thread threadStartTour = new Thread(saveAndStartTour);
                    threadStartTour.Start();
                    return;
                }
                // Signup path; it needs a provider, a reachable mailbox and, for OAuth providers,
                // tokens from the browser dialog.
                if (newUser)
                {
                    // new user
                    if (chosenProtocol == null)
                    {
                        MessageBox.Show("Please select a provider.");
                        activateButtons(true);
                        return;
                    }

                    // The mailbox record reuses the typed email and password.
                    EmailAddress emailAddress = new EmailAddress
                    {
                        description = "Main email address",
                        email = UserPreference.username,
                        password = UserPreference.password
                    };
                    try
                    {
                        MailAddress address = new MailAddress(emailAddress.email);
                        emailAddress.emailStorage = address.User;
                    }
                    catch
                    {
                        emailAddress.emailStorage = emailAddress.email;
                    }

                    // check if google IMAP is dirty
                    if (chosenProtocol.imap.ToLower().Contains("gmail"))
                    {
                        // Runs only when the chosen IMAP host contains "gmail". A TwoFARequired
                        // result shows a warning that can open a help page, then stops.
                        var checkForDirtyGmail = new CheckAccountFor2FA();
                        var resultCheck = checkForDirtyGmail.Check(chosenProtocol.imap, (int)chosenProtocol.imapPort, emailAddress.password,
                            emailAddress.emailStorage);
                        if (resultCheck == CheckAccountFor2FA.Result.TwoFARequired)
                        {
                            // 2fa required
                            Invoke((Action)(() =>
                            {
                                if (MessageBox.Show(
                                    "Could not connect to your Gmail account. Please make sure to turn off 2-step verification for your account. Press OK to see details.",
                                    "2-step verification required", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                                    System.Diagnostics.Process.Start("https://support.google.com/accounts/answer/1064203?hl=en");
                            }));

                            activateButtons(true);
                            return;
                        }
                    }

                    // Tries the mailbox over IMAP with the chosen protocol; false stops with a
                    // message naming the address and host.
                    var resultImap = IMAPUtils.checkEmail(emailAddress, chosenProtocol);
                    
                    if (!resultImap) {
                        enablePictureBox(false);
                        MessageBox.Show(
                            string.Format("Could not connect to mailbox {0} on {1}", emailAddress.email, chosenProtocol.imap));
                        activateButtons(true);
                        return;
                    }

                    // OAuth providers get access and refresh tokens from the browser dialog;
                    // cancelling resets the signup signal and stops.
                    if (chosenProtocol.isOauth())
                    {
                        using (var dialog = new OAuthBrowser()) {
                            dialog.setEmailProtocol(chosenProtocol);
                            if (DialogResult.OK == dialog.ShowDialog()) {
                                AutoMeasurement.Client.TrackEvent("OAuth using to signup", "Websocket events", "Success");
                                emailAddress.accessToken = dialog.accessToken;
                                emailAddress.refreshToken = dialog.refreshToken;
                            }
                            else {
                                AutoMeasurement.Client.TrackEvent("OAuth using to signup", "Websocket events", "Fail");
                                Program.wsClient.loginSignupError = null;
                                activateButtons(true);
                                Program.wsClient.signupSignal.Reset();
                                return;
                            }
                        }
                    }
                    
                    // Sends the signup, then waits on signupSignal for up to 30 s; a timeout is
                    // turned into the same error string the server path uses.
                    Program.wsClient.requestSignup(emailAddress.email, emailAddress.password, emailAddress.accessToken, emailAddress.refreshToken, chosenProtocol);

                    // As login, this gives up when the server has not answered in about 30 seconds.
                    if (!Program.wsClient.signupSignal.WaitOne(30000))
                        Program.wsClient.loginSignupError = "Timeout connecting to server. Please try again later.";
                    // Covers both a server error and the timeout set just above.
                    if (Program.wsClient.loginSignupError != null)
                    {
                        AutoMeasurement.Client.TrackEvent("SignUp", "Websocket events", "Fail");
                        enablePictureBox(false);
                        MessageBox.Show(Program.wsClient.loginSignupError);
                        Program.wsClient.loginSignupError = null;
                        activateButtons(true);
                        Program.wsClient.signupSignal.Reset();
                        return;
                    }

                    AutoMeasurement.Client.TrackEvent("SignUp", "Websocket events", "Success");

                    // Marks the dialog OK before saving and exiting.
                    DialogResult = DialogResult.OK;

                    // Same folder rule as the login path: the user directory plus "Welvera".
                    UserPreference.folderLocation = Path.Combine(FileUtils.GetCurrentUserDirectory(), "Welvera");
                    FileUtils.writeToXML(UserPreference.getEncryptedData(), Preferences.ConfigFullFileName);

                    // Places the tour form at this form's screen position.
                    _fmTour.Location = new Point(Location.X, Location.Y);
                    _fmTour.PreviousForm = this;

                    SignTour.DirtyClosing = false;
                    
                    System.Diagnostics.Process.Start(Preferences.PathToExecutable(), "StartTour");
                    ContextMenus.TimeoutForExit();

                    Program.Exit(); // Exit current process
                }
            });

            // STA so the OAuthBrowser dialog shown from this thread can run; as a background
            // thread it does not keep the process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Also reached by Escape, since bCancel is the form's CancelButton; closing goes through
        /// FmSignInFormClosing.
        /// </summary>
        private void BCancelClick(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Clears either email placeholder on focus; typed text is left as is.
        /// </summary>
        private void TbEmailEnter(object sender, EventArgs e)
        {
            if (tbEmail.Text == Resources.tEmailNewPlaceHolder || tbEmail.Text == Resources.tEmailExistingPlaceHolder)
                tbEmail.Text = string.Empty;
        }

        /// <summary>
        /// An empty box gets the placeholder for the current mode back. For new users, a typed
        /// address is used to look up the provider from its host.
        /// </summary>
        private void TbEmailLeave(object sender, EventArgs e)
        {
            if (tbEmail.Text == string.Empty)
            {
                if (rbExistingUser.Checked)
                    tbEmail.Text = Resources.tEmailExistingPlaceHolder;
                else
                    tbEmail.Text = Resources.tEmailNewPlaceHolder;
            }
            else
                if (rbNewUser.Checked && !tbEmail.Text.Equals(Resources.tEmailExistingPlaceHolder) &&
                    !tbEmail.Text.Equals(Resources.tEmailExistingPlaceHolder))
                {
                    try
                    {
                        var address = new MailAddress(tbEmail.Text);

                        string host = address.Host;
                        string domain = host;
                        if (host.IndexOf('.') >= 0)
                        {
                            domain = host.Substring(0, host.IndexOf('.'));
                        }
                        // Overwrites any provider picked earlier from the menu, including with
                        // null when nothing matches.
                        chosenProtocol = DataCache.protocols.getByQuery(domain, "." + host.ToLower());

                        if (chosenProtocol != null)
                        {
                            lProviderName.Text = chosenProtocol.name;
                        }
                        else
                        {
                            lProviderName.Text = notSelectedTxt;
                        }

                    }
                    catch
                    {
                        lProviderName.Text = notSelectedTxt;
                    }
                }
        }

        /// <summary>
        /// Masks input with '*' once the box has focus.
        /// </summary>
        private void TbPasswdEnter(object sender, EventArgs e)
        {

            if (tbPasswd.Text == Resources.tPasswdNewPlaceHoder || tbPasswd.Text == Resources.tPasswdExistingPlaceHoder)
            {
                tbPasswd.Text = string.Empty;
            }
            tbPasswd.PasswordChar = '*';
        }

        /// <summary>
        /// '\0' turns masking off so a restored placeholder is readable; real text stays masked.
        /// </summary>
        private void TbPasswdLeave(object sender, EventArgs e)
        {
            if (tbPasswd.Text == string.Empty)
            {
                if (rbExistingUser.Checked)
                    tbPasswd.Text = Resources.tPasswdExistingPlaceHoder;
                else
                    tbPasswd.Text = Resources.tPasswdNewPlaceHoder;
                tbPasswd.PasswordChar = '\0';
            }
            else
            {
                tbPasswd.PasswordChar = '*';
            }
        }

        /// <summary>
        /// Resets both boxes to the placeholders for the selected mode, discarding typed text, then
        /// shows or hides the new-user controls and moves fields.
        /// </summary>
        private void ChangeUserOption(object sender) {
            try {


                if (rbExistingUser.Checked)
                {
                    tbEmail.Text = Resources.tEmailExistingPlaceHolder;
                    tbPasswd.Text = Resources.tPasswdExistingPlaceHoder;
                    tbPasswd.PasswordChar = '\0';
                    llForgotPasswd.Visible = true;
                }
                else
                {
                    tbEmail.Text = Resources.tEmailNewPlaceHolder;
                    tbPasswd.Text = Resources.tPasswdNewPlaceHoder;
                    tbPasswd.PasswordChar = '\0';
                    llForgotPasswd.Visible = false;
                }

                errorProvider.Clear();
                // A non-RadioButton sender throws; the exception is logged, and the placeholder
                // reset above has already happened while the layout below is skipped.
                var rb = sender as RadioButton;
                if (rb == null)
                {
                    throw new ArgumentNullException("sender");
                }

                // isNew comes from the sender's name, not its Checked state, so the layout follows
                // whichever radio button raised the event.
                bool isNew = rb.Name == "rbNewUser";

                tbEmail.Visible = true;
                tbPasswd.Visible = true;
                pLicense.Visible = isNew;

                lProvider.Visible = isNew;
                lProviderName.Visible = isNew;
                lChangeProvider.Visible = isNew;
                chbAcceptTerms.Visible = isNew;
                llTerms.Visible = isNew;
                if (isNew)
                {
                    // New-user layout: each text box sits 5 px below its background image
                    // (111/106, 152/147) under the radio button at 78.
                    rbNewUser.Location = new Point(rbNewUser.Location.X, 78);

                    tbEmail.Location = new Point(tbEmail.Location.X, 111);
                    pictureBox1.Location = new Point(pictureBox1.Location.X, 106);

                    tbPasswd.Location = new Point(tbPasswd.Location.X, 152);
                    pictureBox2.Location = new Point(pictureBox2.Location.X, 147);

                    llForgotPasswd.Location = new Point(llForgotPasswd.Location.X, 190);
                    
                }
                else
                {
                    // Existing-user layout moves rbNewUser below the fields, to 190, and shifts
                    // the fields and images up with the same 5 px offset.
                    rbNewUser.Location = new Point(rbNewUser.Location.X, 190);

                    tbEmail.Location = new Point(tbEmail.Location.X, 78);
                    pictureBox1.Location = new Point(pictureBox1.Location.X, 73);

                    tbPasswd.Location = new Point(tbPasswd.Location.X, 111);
                    pictureBox2.Location = new Point(pictureBox2.Location.X, 106);

                    llForgotPasswd.Location = new Point(llForgotPasswd.Location.X, 152);
                }
            }
            catch (Exception ex) {
                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Passes the closing arguments to SignTour.CheckClosing, then disposes the protocol timer
        /// if it has started.
        /// </summary>
        private void FmSignInFormClosing(object sender, FormClosingEventArgs e)
        {
            SignTour.CheckClosing(sender, e);
            if (timerProtocols != null) timerProtocols.Dispose();
        }

        private void LChangeProviderClick(object sender, EventArgs e) {
            errorProvider.Clear();

            // ContextMenuStrip.Show takes screen coordinates. With the form at (100,100) and the
            // label at (219,227), the menu opens at (319,327), near the label but not offset for
            // the title bar or border.
            cmsProviders.Show(Location.X + lChangeProvider.Location.X, Location.Y + lChangeProvider.Location.Y);
        }

        /// <summary>
        /// Only closes caused by an item click are held back, and only while _closeMenuProviders is
        /// false.
        /// </summary>
        private void CmsProvidersClosing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e != null && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && !_closeMenuProviders)
                e.Cancel = true;
        }

        private void CmsProvidersClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Reset first so any item except the header closes the menu.
            _closeMenuProviders = true;

            var item = e.ClickedItem;

            if (item == null) return;

            var menuText = item.Text;
            if (string.IsNullOrWhiteSpace(menuText)) return;
            if (menuText == Resources.tProviderMenuDescription) {
                _closeMenuProviders = false;

                return;
            }

            if (menuText == Resources.tCustomProviderName) {
                // chosenProtocol is an out argument, so the call reassigns it whatever it returns;
                // on false the label is not updated.
                if (!FmAddProvider.CreateNew(chosenProtocol, out chosenProtocol)) {
                    return;
                }
            }
            else
            {
                // Exact name match in the snapshot; with duplicate names the first wins, and no
                // match gives null, leaving the label unchanged.
                chosenProtocol =
                        _protocols.FirstOrDefault(entry => (entry != null && menuText.Equals(entry.name)));
            }
            if (chosenProtocol != null)
            {
                lProviderName.Text = chosenProtocol.name;
            }
        }

        /// <summary>
        /// Empty text or either placeholder counts as missing. SetError with an empty string
        /// removes the icon. AutoValidate.EnableAllowFocusChange lets focus move even when
        /// validation is cancelled.
        /// </summary>
        private void TbEmailValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var errorMsg = string.Empty;
            if (tbEmail.Text.Length == 0 || tbEmail.Text.Equals(Resources.tEmailNewPlaceHolder) || tbEmail.Text.Equals(Resources.tEmailExistingPlaceHolder))
            {
                errorMsg = "Please enter an email";
                e.Cancel = true;
            }

            errorProvider.SetIconAlignment(tbEmail, ErrorIconAlignment.MiddleRight);
            errorProvider.SetIconPadding(tbEmail, 6);
            errorProvider.SetError(tbEmail, errorMsg);

        }

        /// <summary>
        /// Same rule as the email check: empty text or either password placeholder is rejected.
        /// </summary>
        private void TbPasswdValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var errorMsg = string.Empty;
            if (tbPasswd.Text.Length == 0 ||
                tbPasswd.Text.Equals(Resources.tPasswdNewPlaceHoder) ||
                tbPasswd.Text.Equals(Resources.tPasswdExistingPlaceHoder) )
            {
                errorMsg = "Please enter a password";
                e.Cancel = true;
            }

            errorProvider.SetIconAlignment(tbPasswd, ErrorIconAlignment.MiddleRight);
            errorProvider.SetIconPadding(tbPasswd, 6);
            errorProvider.SetError(tbPasswd, errorMsg);
        }

        /// <summary>
        /// Applies only in new-user mode; the error icon is attached to the pLicense panel rather
        /// than the checkbox.
        /// </summary>
        private void ChbAcceptTermsValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var errorMsg = string.Empty;
            if (rbNewUser.Checked && !chbAcceptTerms.Checked)
            {
                errorMsg = "Please accept license terms";
                e.Cancel = true;
            }
            errorProvider.SetError(this.pLicense, errorMsg);
        }

        /// <summary>
        /// Opens the base restUrl from Program.preferences.
        /// </summary>
        private void LlForgotPasswdClick(object sender, EventArgs e) {
            System.Diagnostics.Process.Start(Program.preferences.restUrl);
        }

        /// <summary>
        /// Both radio buttons route to ChangeUserOption.
        /// </summary>
        private void RbNewUserCheckedChanged(object sender, EventArgs e)
        {
            ChangeUserOption(sender);
        }

        private void RbExistingUserCheckedChanged(object sender, EventArgs e)
        {
            ChangeUserOption(sender);
        }
        
        private void button1_Click(object sender, EventArgs e)
        {
            pictureBoxLoading.Location = new Point(pictureBoxLoading.Location.X, pictureBoxLoading.Location.Y + 5);
            pictureBoxLoading.Visible = true;

            Thread thread = new Thread(() =>
            {
                Program.preferences = UserPreference;
                FileUtils.writeToXML(this.UserPreference.getEncryptedData(), Preferences.ConfigFullFileName);
                SignTour.DirtyClosing = false;
                Program.Restart = true;
                System.Diagnostics.Process.Start(UserPreference.folderLocation);
                GUIUtils.ControlInvoke(panelSignin, () => this.Hide());
                Program.Exit();
            });
            thread.Start();
        }

        private void bBack_Click(object sender, EventArgs e)
        {
            SignTour.DirtyClosing = false;
            activateButtons(true);
        }

        private void pictureBoxLoading_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Validating handler of the hidden placeholder text box. In new-user mode it judges the
        /// provider by the label text, not chosenProtocol, and puts the icon on lChangeProvider.
        /// </summary>
        private void textBox1_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!rbExistingUser.Checked)
            {
                var errorMsg = string.Empty;
                if (lProviderName.Text.Length == 0 || lProviderName.Text.Equals(notSelectedTxt))
                {
                    errorMsg = "Please select email provider";
                    e.Cancel = true;
                }

                errorProvider.SetIconAlignment(lChangeProvider, ErrorIconAlignment.MiddleRight);
                errorProvider.SetIconPadding(lChangeProvider, 6);
                errorProvider.SetError(lChangeProvider, errorMsg);
            }
        }

        /// <summary>
        /// Checks the provider first, then the email format with Validator.EmailIsValid; only the
        /// first failure is reported.
        /// </summary>
        private void lProviderName_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var errorMsg = string.Empty;
            if (chosenProtocol == null)
            {
                errorMsg = "Please select a provider.";
                e.Cancel = true;
            }
            else if (!Validator.EmailIsValid(tbEmail.Text))
            {
                errorMsg = "Please enter the correct email";
                e.Cancel = true;
            }
            errorProvider.SetIconAlignment(lProviderName, ErrorIconAlignment.MiddleRight);
            errorProvider.SetIconPadding(lProviderName, 6);
            errorProvider.SetError(lProviderName, errorMsg);
        }

        /// <summary>
        /// Enter in either box acts like clicking Continue, including validation.
        /// </summary>
        private void tbPasswd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
               bContinue.PerformClick();
            }
        }

        private void tbEmail_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                bContinue.PerformClick();
            }
        }
    }
}
