/*
 * Collects an email address, password, description and provider choice, then checks and registers
 * the mailbox on a worker thread so the dialog stays responsive. A threading timer polls the
 * cached provider list and refills the combo box whenever its count changes, marshalling every
 * control update through GUIUtils.ControlInvoke. BSaveClick captures the input into the bodySave_
 * fields on the UI thread before starting bodySave, which checks the input and asks
 * Program.wsClient to add the mailbox. Leaving the email box guesses a provider from the address
 * domain, and choosing the custom entry opens a provider editor; both set chosenProtocol, which
 * bodySave reads for the custom case.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static CSharpAnalytics.AutoMeasurement;
using Welvera.Cache;
using Welvera.Imap;
using Welvera.Models;
using Welvera.Properties;
using Welvera.Utils;
using log4net;
using DataCache = Welvera.Cache.DataCache;
using Thread = System.Threading.Thread;
using Timer = System.Threading.Timer;

namespace Welvera.Views
{
    public partial class AddAccount : Form
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Replaced wholesale by each loadProviders call; it is not the source for provider
        /// lookups, which go through DataCache by name.
        /// </summary>
        private List<EmailProtocol> protocols = new List<EmailProtocol>();
        private Timer timerProviders;
        /// <summary>
        /// Starts at -1 so the first timer tick always differs from any real count (zero or more)
        /// and fills the combo box.
        /// </summary>
        private long _protocolsCount = -1;
        private EmailProtocol chosenProtocol;

        public AddAccount()
        {
            InitializeComponent();
            Client.TrackScreenView(GetType().Name);
        }

        private void BCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Due time zero makes the first callback run at once, then every five seconds; callbacks
        /// run on thread-pool threads, which is why loadProviders invokes onto the control.
        /// </summary>
        private void AddAccountLoad(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                timerProviders = new Timer(callbackProviders, 
                    null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            });

            ActiveControl = textBoxEmail;
        }

        /// <summary>
        /// Only the count is compared: if the cache grows from 3 to 4 entries the list is reloaded,
        /// while a tick that still sees 4 does nothing.
        /// </summary>
        public void callbackProviders(object state)
        {
            long count = DataCache.protocols.Count;

            LOGGER.Debug("callbackProviders " + count);

            if (count != _protocolsCount)
            {
                loadProviders();
            }

            _protocolsCount = count;
        }

        private void loadProviders()
        {
            // The custom entry is added right after clearing, so it always sits first, ahead of
            // the cached provider names.
            GUIUtils.ControlInvoke(comboBoxImap, () =>
            {
                comboBoxImap.Items.Clear();
            });

            GUIUtils.ControlInvoke(comboBoxImap, () =>
            {
                comboBoxImap.Items.Add(Resources.tCustomProviderName);
            });

            protocols = DataCache.protocols.getAll();

            foreach (EmailProtocol protocol in protocols)
            {
                // Providers with no name are skipped, so combo indexes need not match the
                // protocols list; bodySave resolves the selection by its text instead.
                if (protocol != null && !string.IsNullOrEmpty(protocol.name))
                    GUIUtils.ControlInvoke(comboBoxImap, () =>
                    {
                        comboBoxImap.Items.Add(protocol.name);
                    });
            }
        }

        /// <summary>
        /// Passing false shows the loading picture and disables Save and Cancel; true reverses
        /// both. Each change is marshalled, so this can be called from bodySave's thread.
        /// </summary>
        public void activateButtons(bool state)
        {
            GUIUtils.ControlInvoke(pictureBoxLoading, () =>
            {
                pictureBoxLoading.Visible = !state;
            });

            GUIUtils.ControlInvoke(buttonSave, () =>
            {
                buttonSave.Enabled = state;
            });

            GUIUtils.ControlInvoke(bCancel, () =>
            {
                bCancel.Enabled = state;
            });
        }

        string bodySave_comboboxText;
        EmailAddress bodySave_email;
        private void BSaveClick(object sender, EventArgs e)
        {
            // Read on the UI thread so the worker never touches the combo box; nothing selected is
            // treated the same as the custom entry.
            bodySave_comboboxText = comboBoxImap.Text;
            if (string.IsNullOrWhiteSpace(bodySave_comboboxText))
                bodySave_comboboxText = Resources.tCustomProviderName;

            // None keeps the dialog open while the worker runs, overriding any result from the
            // button press.
            DialogResult = DialogResult.None;

            activateButtons(false);

            bodySave_email = new EmailAddress
            {
                description = textBoxDescription.Text,
                email = textBoxEmail.Text,
                password = textBoxPassword.Text,
                primary = false
            };

            Thread thread = new Thread(new ThreadStart(bodySave));
            thread.Start();
        }

        /// <summary>
        /// Checks run in a fixed order: empty email, already known email, provider, empty password,
        /// mailbox login, then OAuth. Each failure restores the buttons, shows a message and stops
        /// before anything is sent to the web service.
        /// </summary>
        private void bodySave()
        {

            EmailProtocol imap = null;

            bool emailOk = true;

            try
            {
                try
                {
                    // Only an exactly empty string stops here; an address of only spaces passes on
                    // to the later checks.
                    if (bodySave_email.email == "")
                    {
                        activateButtons(true);

                        GUIUtils.ControlInvoke(this, () =>
                        {
                            MessageBox.Show("Please fill in your email address.");
                        });

                        emailOk = false;
                        return;
                    }
                }
                catch (Exception)
                {
                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show("Wrong email format. Please fill email correctly.");
                    });

                    activateButtons(true);

                    emailOk = false;
                    return;
                }

                // An address already in the email cache is rejected, so the same mailbox cannot be
                // added twice from this dialog.
                EmailAddress item = DataCache.emails.get(bodySave_email.email);
                if (item != null)
                {
                    activateButtons(true);

                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show("This email is already added. Please enter a new one.");
                    });

                    emailOk = false;
                    return;
                }

                bodySave_email.emailStorage = bodySave_email.email;

                // For the custom entry the provider comes from chosenProtocol and imapId is left
                // unset; a listed provider is looked up by name and its id is copied onto the
                // email.
                if (bodySave_comboboxText.Equals(Resources.tCustomProviderName))
                {
                    if (chosenProtocol == null)
                    {
                        activateButtons(true);

                        GUIUtils.ControlInvoke(this, () =>
                        {
                            MessageBox.Show("Please select an email host from list or click 'Other' from list and fill email host settings.");
                        });

                        emailOk = false;
                        return;
                    }

                    imap = chosenProtocol;
                }
                else
                {
                    imap = DataCache.protocols.getByName(bodySave_comboboxText);
                    if (imap == null)
                    {
                        activateButtons(true);

                        GUIUtils.ControlInvoke(this, () =>
                        {
                            MessageBox.Show("Please select an email host from list or click 'Other' from list and fill email host settings.");
                        });

                        emailOk = false;
                        return;
                    }

                    bodySave_email.imapId = imap.id;
                }

                if (bodySave_email.password == "")
                {
                    activateButtons(true);

                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show("Please fill in your email password.");
                    });

                    emailOk = false;
                    return;
                }

                // A false result means the credentials did not work against this provider; the
                // message names the provider's imap host.
                bool checkResult = IMAPUtils.checkEmail(bodySave_email, imap);
                if (!checkResult)
                {
                    activateButtons(true);

                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show(string.Format("Could not connect to mailbox {0} on {1} with filled credentials. Please check filled email address, password and email host settings.", bodySave_email.email, imap.imap));
                    });

                    emailOk = false;
                    return;
                }

                // The OAuth dialog is shown inside ControlInvoke because a form must be shown on
                // the UI thread; on OK its tokens are stored on the email before the add request.
                if (imap.isOauth())
                {
                    GUIUtils.ControlInvoke(this, () =>
                    {
                        using (OAuthBrowser fm = new OAuthBrowser())
                        {
                            fm.setEmailProtocol(imap);

                            if (DialogResult.OK == fm.ShowDialog())
                            {
                                bodySave_email.accessToken = fm.accessToken;
                                bodySave_email.refreshToken = fm.refreshToken;
                            }
                            else
                            {
                                activateButtons(true);
                                emailOk = false;
                                // This return leaves only the lambda, not bodySave; setting
                                // emailOk to false is what stops the add request below.
                                return; // Don't try account side add!!!
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error logs the exception and restores the buttons so the form
                // does not stay locked.
                DialogResult = DialogResult.No;

                activateButtons(true);

                LOGGER.Error(ex.Message, ex);

                // Buttons are restored so the form does not stay locked.
                return;
            }

            try
            {
                // Stops here when the OAuth dialog was cancelled, since that path cannot return
                // from bodySave directly.
                if (!emailOk)
                    return;

                // WaitOne blocks this worker until the web-service client sets addMailboxSignal; a
                // non-null addMailboxError then marks the request as failed.
                Program.wsClient.requestAddMailbox(bodySave_email, imap);
                Program.wsClient.addMailboxSignal.WaitOne();

                if (Program.wsClient.addMailboxError != null)
                {
                    activateButtons(true);

                    GUIUtils.ControlInvoke(this, () =>
                    {
                        MessageBox.Show(Program.wsClient.addMailboxError);
                    });

                    // The error is cleared and the signal reset so a later Save waits for a fresh
                    // reply instead of reading this one.
                    Program.wsClient.addMailboxError = null;
                    Program.wsClient.addMailboxSignal.Reset();
                    return;
                }

                // On success the provider is added to the cache, the email cache is cleared and a
                // mailbox fetch is requested before the form closes on the UI thread.
                DialogResult = DialogResult.OK;

                DataCache.protocols.add(imap);
                DataCache.emails.clear();
                
                Program.wsClient.requestGetMailbox(0);

                GUIUtils.ControlInvoke(this, () =>
                {
                    Close();
                });
            }
            catch (Exception ex)
            {
                DialogResult = DialogResult.No;

                activateButtons(true);

                LOGGER.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only the custom entry opens the editor; the current chosenProtocol is passed in as its
        /// starting value and replaced through the out parameter, and its name is copied into the
        /// description.
        /// </summary>
        private void ComboBoxImapSelectionChangeCommitted(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(comboBoxImap.Text) && comboBoxImap.Text.Equals(Resources.tCustomProviderName))
            {
                if (FmAddProvider.CreateNew(chosenProtocol, out chosenProtocol))
                {
                    if (chosenProtocol != null)
                    {
                        textBoxDescription.Text = chosenProtocol.name;
                    }
                }
            }
        }

        private void AddAccount_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disposing the timer stops further provider callbacks once the dialog closes.
            if (timerProviders != null) timerProviders.Dispose();
        }

        private void textBoxEmail_Leave(object sender, EventArgs e)
        {
            if (comboBoxImap.SelectedIndex != -1)
            {
                return;
            }

            try
            {
                MailAddress mailAddress = new MailAddress(textBoxEmail.Text);

                string domain = mailAddress.Host;
                string sub = domain;
                if (domain.IndexOf('.') >= 0)
                {
                    sub = domain.Substring(0, domain.IndexOf('.'));
                }

                chosenProtocol = DataCache.protocols.getByQuery(sub, "." + domain.ToLower());
                if (chosenProtocol != null)
                {
                    // Setting Text on the drop-down list selects the item whose text matches the
                    // found provider's name.
                    comboBoxImap.Text = chosenProtocol.name;
                }
                else
                {
                    ActiveControl = comboBoxImap;
                    comboBoxImap.DroppedDown = true;
                }
            }
            catch
            {
                // An address that MailAddress cannot parse lands here, and the provider list is
                // opened so the user picks a provider by hand.
                ActiveControl = comboBoxImap;
                comboBoxImap.DroppedDown = true;
            }
        }
    }
}
