using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Welvera.Cache;
using Welvera.Models;
using Welvera.Utils;

namespace Welvera.Views
{
    /// <summary>
    /// One mail account: its provider, address and description are shown, its password is edited.
    /// Save sends SET_MAILBOX_PASS and waits for the server's answer off the UI thread, as AddAccount
    /// does with ADD_MAILBOX.
    /// </summary>
    public class EditAccount : Form
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly EmailAddress account;
        private TextBox textBoxPassword;
        private Button buttonSave;
        private Button bCancel;

        public EditAccount(EmailAddress acc)
        {
            account = acc;

            Text = "Edit Account";
            Icon = Properties.Resources.Logo;
            Font = new Font("Arial", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(372, 175);

            AddRow(0, "Email Service Provider:", new TextBox { Text = acc.imapName, ReadOnly = true });
            AddRow(1, "Email:", new TextBox { Text = acc.email, ReadOnly = true });
            AddRow(2, "Description:", new TextBox { Text = acc.description, ReadOnly = true });
            textBoxPassword = new TextBox { PasswordChar = '*' };
            AddRow(3, "Password:", textBoxPassword);

            buttonSave = new Button { Text = "Save", Image = Properties.Resources.btnOk, TextImageRelation = TextImageRelation.ImageBeforeText, Location = new Point(198, 138), Size = new Size(75, 25) };
            buttonSave.Click += new EventHandler(BSaveClick);
            bCancel = new Button { Text = "Cancel", Image = Properties.Resources.btnCancel, TextImageRelation = TextImageRelation.ImageBeforeText, Location = new Point(279, 138), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            Controls.Add(buttonSave);
            Controls.Add(bCancel);
            AcceptButton = buttonSave;
            CancelButton = bCancel;
            ActiveControl = textBoxPassword;
        }

        private void AddRow(int row, string label, TextBox box)
        {
            Controls.Add(new Label { Text = label, AutoSize = true, Location = new Point(12, 16 + row * 29) });
            box.Location = new Point(135, 13 + row * 29);
            box.Size = new Size(220, 20);
            Controls.Add(box);
        }

        /// <summary>
        /// true means idle: buttons on. false means a save is in progress.
        /// </summary>
        private void activateButtons(bool state)
        {
            GUIUtils.ControlInvoke(this, () =>
            {
                buttonSave.Enabled = state;
                bCancel.Enabled = state;
            });
        }

        private void BSaveClick(object sender, EventArgs e)
        {
            string password = textBoxPassword.Text;
            if (password == "")
            {
                MessageBox.Show("Please fill in your email password.");
                return;
            }

            activateButtons(false);
            new Thread(() => bodySave(password)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The account is recorded among the added mailboxes, where the SET_MAILBOX_PASS answer
        /// finds it by id and starts its scan with the new password. A refused change puts the old
        /// password back.
        /// </summary>
        private void bodySave(string password)
        {
            string oldPassword = account.password;
            try
            {
                account.password = password;
                DataCache.emailsAdded.add(account);

                Program.wsClient.setMailboxPasswordSignal.Reset();
                Program.wsClient.requestSetMailboxPass(account);
                Program.wsClient.setMailboxPasswordSignal.WaitOne();

                if (Program.wsClient.setMailboxPasswordError != null)
                {
                    account.password = oldPassword;
                    activateButtons(true);

                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show(Program.wsClient.setMailboxPasswordError);
                    });

                    Program.wsClient.setMailboxPasswordError = null;
                    Program.wsClient.setMailboxPasswordSignal.Reset();
                    return;
                }

                GUIUtils.ControlInvoke(this, () =>
                {
                    DialogResult = DialogResult.OK;
                    Close();
                });
            }
            catch (Exception ex)
            {
                account.password = oldPassword;
                activateButtons(true);
                LOGGER.Error(ex.Message, ex);
            }
        }
    }
}
