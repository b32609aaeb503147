namespace Welvera.Views {
    partial class FmSignIn {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FmSignIn));
            this.panelSignin = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bCancel = new System.Windows.Forms.Button();
            this.bContinue = new System.Windows.Forms.Button();
            this.pictureBoxLoading = new System.Windows.Forms.PictureBox();
            this.pSettings = new System.Windows.Forms.Panel();
            this.pLicense = new System.Windows.Forms.Panel();
            this.chbAcceptTerms = new System.Windows.Forms.CheckBox();
            this.llTerms = new System.Windows.Forms.LinkLabel();
            this.tbPasswd = new System.Windows.Forms.MaskedTextBox();
            this.llForgotPasswd = new System.Windows.Forms.LinkLabel();
            this.lChangeProvider = new System.Windows.Forms.Label();
            this.lProviderName = new System.Windows.Forms.Label();
            this.lProvider = new System.Windows.Forms.Label();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.rbNewUser = new System.Windows.Forms.RadioButton();
            this.rbExistingUser = new System.Windows.Forms.RadioButton();
            this.lWelcome = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.cmsProviders = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDescriptionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.miDescriptionSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.panelSignin.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            this.pSettings.SuspendLayout();
            this.pLicense.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.cmsProviders.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelSignin
            // 
            this.panelSignin.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
            this.panelSignin.Controls.Add(this.panel1);
            this.panelSignin.Controls.Add(this.pSettings);
            this.panelSignin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSignin.Location = new System.Drawing.Point(0, 0);
            this.panelSignin.Name = "panelSignin";
            this.panelSignin.Size = new System.Drawing.Size(527, 334);
            this.panelSignin.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.bCancel);
            this.panel1.Controls.Add(this.bContinue);
            this.panel1.Controls.Add(this.pictureBoxLoading);
            this.panel1.Location = new System.Drawing.Point(0, 289);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(527, 45);
            this.panel1.TabIndex = 16;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Image = global::Welvera.Properties.Resources.btnCancel;
            this.bCancel.Location = new System.Drawing.Point(344, 9);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 25);
            this.bCancel.TabIndex = 10;
            this.bCancel.Text = "Cancel";
            this.bCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.BCancelClick);
            // 
            // bContinue
            // 
            this.bContinue.Image = global::Welvera.Properties.Resources.btnNext;
            this.bContinue.Location = new System.Drawing.Point(425, 9);
            this.bContinue.Name = "bContinue";
            this.bContinue.Size = new System.Drawing.Size(75, 25);
            this.bContinue.TabIndex = 9;
            this.bContinue.Text = "Continue";
            this.bContinue.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.bContinue.UseVisualStyleBackColor = true;
            this.bContinue.Click += new System.EventHandler(this.BContinueClick);
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLoading.Image")));
            this.pictureBoxLoading.Location = new System.Drawing.Point(305, 3);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new System.Drawing.Size(33, 36);
            this.pictureBoxLoading.TabIndex = 11;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;
            this.pictureBoxLoading.Click += new System.EventHandler(this.pictureBoxLoading_Click);
            // 
            // pSettings
            // 
            this.pSettings.BackColor = System.Drawing.Color.White;
            this.pSettings.Controls.Add(this.pLicense);
            this.pSettings.Controls.Add(this.tbPasswd);
            this.pSettings.Controls.Add(this.llForgotPasswd);
            this.pSettings.Controls.Add(this.lChangeProvider);
            this.pSettings.Controls.Add(this.lProviderName);
            this.pSettings.Controls.Add(this.lProvider);
            this.pSettings.Controls.Add(this.tbEmail);
            this.pSettings.Controls.Add(this.rbNewUser);
            this.pSettings.Controls.Add(this.rbExistingUser);
            this.pSettings.Controls.Add(this.lWelcome);
            this.pSettings.Controls.Add(this.pictureBox2);
            this.pSettings.Controls.Add(this.pictureBox1);
            this.pSettings.Controls.Add(this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider);
            this.pSettings.Location = new System.Drawing.Point(0, 0);
            this.pSettings.Name = "pSettings";
            this.pSettings.Size = new System.Drawing.Size(527, 288);
            this.pSettings.TabIndex = 15;
            // 
            // pLicense
            // 
            this.pLicense.Controls.Add(this.chbAcceptTerms);
            this.pLicense.Controls.Add(this.llTerms);
            this.pLicense.Location = new System.Drawing.Point(24, 244);
            this.pLicense.Name = "pLicense";
            this.pLicense.Size = new System.Drawing.Size(193, 38);
            this.pLicense.TabIndex = 25;
            // 
            // chbAcceptTerms
            // 
            this.chbAcceptTerms.AutoSize = true;
            this.chbAcceptTerms.Location = new System.Drawing.Point(3, 10);
            this.chbAcceptTerms.Name = "chbAcceptTerms";
            this.chbAcceptTerms.Size = new System.Drawing.Size(82, 18);
            this.chbAcceptTerms.TabIndex = 7;
            this.chbAcceptTerms.Text = "I accept the";
            this.chbAcceptTerms.UseVisualStyleBackColor = true;
            this.chbAcceptTerms.Validating += new System.ComponentModel.CancelEventHandler(this.ChbAcceptTermsValidating);
            // 
            // llTerms
            // 
            this.llTerms.AutoSize = true;
            this.llTerms.Cursor = System.Windows.Forms.Cursors.Hand;
            this.llTerms.Location = new System.Drawing.Point(84, 11);
            this.llTerms.Name = "llTerms";
            this.llTerms.Size = new System.Drawing.Size(110, 14);
            this.llTerms.TabIndex = 8;
            this.llTerms.TabStop = true;
            this.llTerms.Text = "Terms and Conditions";
            this.llTerms.Click += new System.EventHandler(this.LlTermsClick);
            // 
            // tbPasswd
            // 
            this.tbPasswd.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
            this.tbPasswd.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbPasswd.Location = new System.Drawing.Point(30, 160);
            this.tbPasswd.Name = "tbPasswd";
            this.tbPasswd.Size = new System.Drawing.Size(170, 13);
            this.tbPasswd.TabIndex = 4;
            this.tbPasswd.Text = "Password";
            this.tbPasswd.Enter += new System.EventHandler(this.TbPasswdEnter);
            this.tbPasswd.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbPasswd_KeyDown);
            this.tbPasswd.Leave += new System.EventHandler(this.TbPasswdLeave);
            this.tbPasswd.Validating += new System.ComponentModel.CancelEventHandler(this.TbPasswdValidating);
            // 
            // llForgotPasswd
            // 
            this.llForgotPasswd.AutoSize = true;
            this.llForgotPasswd.Location = new System.Drawing.Point(21, 197);
            this.llForgotPasswd.Name = "llForgotPasswd";
            this.llForgotPasswd.Size = new System.Drawing.Size(97, 14);
            this.llForgotPasswd.TabIndex = 5;
            this.llForgotPasswd.TabStop = true;
            this.llForgotPasswd.Text = "Forgot Password?";
            this.llForgotPasswd.Click += new System.EventHandler(this.LlForgotPasswdClick);
            // 
            // lChangeProvider
            // 
            this.lChangeProvider.AutoSize = true;
            this.lChangeProvider.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lChangeProvider.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lChangeProvider.Location = new System.Drawing.Point(219, 227);
            this.lChangeProvider.Name = "lChangeProvider";
            this.lChangeProvider.Size = new System.Drawing.Size(114, 14);
            this.lChangeProvider.TabIndex = 6;
            this.lChangeProvider.Text = "Change Email Provider";
            this.lChangeProvider.Click += new System.EventHandler(this.LChangeProviderClick);
            // 
            // lProviderName
            // 
            this.lProviderName.AutoSize = true;
            this.lProviderName.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lProviderName.Location = new System.Drawing.Point(104, 227);
            this.lProviderName.Name = "lProviderName";
            this.lProviderName.Size = new System.Drawing.Size(80, 14);
            this.lProviderName.TabIndex = 19;
            this.lProviderName.Text = "<Not Selected>";
            this.lProviderName.Validating += new System.ComponentModel.CancelEventHandler(this.lProviderName_Validating);
            // 
            // lProvider
            // 
            this.lProvider.AutoSize = true;
            this.lProvider.Location = new System.Drawing.Point(21, 227);
            this.lProvider.Name = "lProvider";
            this.lProvider.Size = new System.Drawing.Size(77, 14);
            this.lProvider.TabIndex = 18;
            this.lProvider.Text = "Email Provider:";
            // 
            // tbEmail
            // 
            this.tbEmail.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
            this.tbEmail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbEmail.Location = new System.Drawing.Point(30, 120);
            this.tbEmail.Name = "tbEmail";
            this.tbEmail.Size = new System.Drawing.Size(170, 13);
            this.tbEmail.TabIndex = 3;
            this.tbEmail.Text = "Email Address";
            this.tbEmail.Enter += new System.EventHandler(this.TbEmailEnter);
            this.tbEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbEmail_KeyDown);
            this.tbEmail.Leave += new System.EventHandler(this.TbEmailLeave);
            this.tbEmail.Validating += new System.ComponentModel.CancelEventHandler(this.TbEmailValidating);
            // 
            // rbNewUser
            // 
            this.rbNewUser.AutoSize = true;
            this.rbNewUser.Location = new System.Drawing.Point(14, 81);
            this.rbNewUser.Name = "rbNewUser";
            this.rbNewUser.Size = new System.Drawing.Size(98, 18);
            this.rbNewUser.TabIndex = 2;
            this.rbNewUser.TabStop = true;
            this.rbNewUser.Text = "I`m a new user";
            this.rbNewUser.UseVisualStyleBackColor = true;
            this.rbNewUser.CheckedChanged += new System.EventHandler(this.RbNewUserCheckedChanged);
            // 
            // rbExistingUser
            // 
            this.rbExistingUser.AutoSize = true;
            this.rbExistingUser.Checked = true;
            this.rbExistingUser.Location = new System.Drawing.Point(13, 46);
            this.rbExistingUser.Name = "rbExistingUser";
            this.rbExistingUser.Size = new System.Drawing.Size(119, 18);
            this.rbExistingUser.TabIndex = 1;
            this.rbExistingUser.TabStop = true;
            this.rbExistingUser.Text = "I`m an existing user";
            this.rbExistingUser.UseVisualStyleBackColor = true;
            this.rbExistingUser.CheckedChanged += new System.EventHandler(this.RbExistingUserCheckedChanged);
            // 
            // lWelcome
            // 
            this.lWelcome.AutoSize = true;
            this.lWelcome.Location = new System.Drawing.Point(8, 16);
            this.lWelcome.MaximumSize = new System.Drawing.Size(400, 108);
            this.lWelcome.Name = "lWelcome";
            this.lWelcome.Size = new System.Drawing.Size(359, 14);
            this.lWelcome.TabIndex = 14;
            this.lWelcome.Text = "Welcome to Welvera application. Please choose one of the following options:";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::Welvera.Properties.Resources.signinTextBox;
            this.pictureBox2.Location = new System.Drawing.Point(20, 155);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(186, 27);
            this.pictureBox2.TabIndex = 27;
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Welvera.Properties.Resources.signinTextBox;
            this.pictureBox1.Location = new System.Drawing.Point(20, 114);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(186, 27);
            this.pictureBox1.TabIndex = 26;
            this.pictureBox1.TabStop = false;
            // 
            // textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider
            // 
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.Location = new System.Drawing.Point(222, 224);
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.Name = "textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider";
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.Size = new System.Drawing.Size(100, 20);
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.TabIndex = 28;
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.Visible = false;
            this.textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider.Validating += new System.ComponentModel.CancelEventHandler(this.textBox1_Validating);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // cmsProviders
            // 
            this.cmsProviders.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDescriptionMenu,
            this.miDescriptionSeparator});
            this.cmsProviders.Name = "cmsProviders";
            this.cmsProviders.Size = new System.Drawing.Size(196, 32);
            this.cmsProviders.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.CmsProvidersClosing);
            // 
            // miDescriptionMenu
            // 
            this.miDescriptionMenu.Name = "miDescriptionMenu";
            this.miDescriptionMenu.Size = new System.Drawing.Size(195, 22);
            this.miDescriptionMenu.Text = "Choose an Email Provider";
            // 
            // miDescriptionSeparator
            // 
            this.miDescriptionSeparator.Name = "miDescriptionSeparator";
            this.miDescriptionSeparator.Size = new System.Drawing.Size(192, 6);
            // 
            // FmSignIn
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(527, 334);
            this.Controls.Add(this.panelSignin);
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FmSignIn";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Welvera - Sign In";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FmSignInFormClosing);
            this.Load += new System.EventHandler(this.FmSignInLoad);
            this.panelSignin.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            this.pSettings.ResumeLayout(false);
            this.pSettings.PerformLayout();
            this.pLicense.ResumeLayout(false);
            this.pLicense.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.cmsProviders.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelSignin;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.ContextMenuStrip cmsProviders;
        private System.Windows.Forms.ToolStripSeparator miDescriptionSeparator;
        private System.Windows.Forms.ToolStripMenuItem miDescriptionMenu;
        private System.Windows.Forms.Panel pSettings;
        private System.Windows.Forms.MaskedTextBox tbPasswd;
        private System.Windows.Forms.LinkLabel llForgotPasswd;
        private System.Windows.Forms.Label lProviderName;
        private System.Windows.Forms.Label lProvider;
        private System.Windows.Forms.TextBox tbEmail;
        private System.Windows.Forms.RadioButton rbNewUser;
        private System.Windows.Forms.RadioButton rbExistingUser;
        private System.Windows.Forms.Label lWelcome;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBoxLoading;
        private System.Windows.Forms.Button bContinue;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox textBoxFake_UsedForShowingErrorProviderOf_ChangeEmailProvider;
        private System.Windows.Forms.Panel pLicense;
        private System.Windows.Forms.CheckBox chbAcceptTerms;
        private System.Windows.Forms.LinkLabel llTerms;
        private System.Windows.Forms.Label lChangeProvider;
    }
}
