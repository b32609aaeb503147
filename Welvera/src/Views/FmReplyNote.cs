/*
 * Shows one stored email, found through an attachment file's local path, and lets the user reply,
 * reply all or forward it with that file attached. The constructor starts loadData on a worker
 * thread. loadData fills the address autocomplete lists, waits until the file's account is in
 * DataCache, and calls loadEmail. loadEmail fetches the message into emailContent, fills the
 * fields, and may click Reply or Forward itself, depending on FormType. Worker-thread UI updates
 * go through GUIUtils.ControlInvoke. The reply, forward and send handlers return early while
 * emailContent or email is still null. Cancel rebuilds the read-only view from emailContent, and
 * Send builds a new message on another worker.
 */
using System;
using System.Windows.Forms;
using Welvera.Models;
using MSDN.Html.Editor;
using log4net;
using System.Reflection;
using System.ComponentModel;
using Welvera.Views.CustomControls;
using Welvera.Cache;
using System.IO;
using Welvera.Utils;
using System.Drawing;
using System.Collections.Generic;
using Welvera.Properties;
using Newtonsoft.Json.Linq;
using Chilkat;
using Welvera.View.Custom;
using System.Threading;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Runtime.InteropServices;
using CSharpAnalytics;
using Attachment = Welvera.Models.Attachment;
using EmailAddress = Welvera.Models.EmailAddress;
namespace Welvera.Views
{

    public partial class FmReplyNote : Form
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Registry of open forms. The attachment-and-type constructor adds each form, and
        /// FormClosing removes it only while removeFromlist is true. Every access locks the list
        /// object itself.
        /// </summary>
        public static List<FmReplyNote> listOfShownFmReplyNotes_useLock = new List<FmReplyNote>();
        /// <summary>
        /// Win32 message and hit-test values. panelHeader_MouseDown sends them so the borderless
        /// form can be dragged by its header, as if by a caption bar.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;

        /// <summary>
        /// Chooses what loadEmail does once the message is shown. REPLY clicks Reply, FORWARD
        /// clicks Forward, and NONE leaves the read-only view.
        /// </summary>
        public enum FormType
        {
            NONE = 0,
            REPLY = 1,
            FORWARD = 2,
        }

        /// <summary>
        /// Used only by panelHeader_MouseDown, together with SendMessage, to start a window drag.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Message fetched by loadEmail on the worker thread. It stays null until the fetch
        /// succeeds, and the reply, forward and send handlers do nothing while it is null.
        /// </summary>
        private Chilkat.Email emailContent = null;
        /// <summary>
        /// Account that owns the attachment file, looked up by local path. Its address becomes the
        /// From of replies and forwards.
        /// </summary>
        private EmailAddress email;
        /// <summary>
        /// The reply, replyAll and forward flags record which edit mode is active. buttonSend_Click
        /// reads them to pick the subject prefix and to decide whether to attach the file, and
        /// buttonCancel_Click clears all three.
        /// </summary>
        private bool reply = false;
        private bool replyAll = false;
        private bool forward = false;
        /// <summary>
        /// Set by the remove-attachment button; while true, Send skips attaching the file. Cancel
        /// resets it.
        /// </summary>
        private bool attachmentRemoved = false;
        /// <summary>
        /// Set by loadEmail when the local file's MD5 differs from the checksum stored for its
        /// current version. A reply attaches the file only when this is true, and only then is the
        /// remove button offered.
        /// </summary>
        private bool attachmentChanged = false;

        private FormType type = FormType.NONE;
        public Attachment attachment = null;

        /// <summary>
        /// Sender text of the fetched message, shown in the From label in the read-only view.
        /// </summary>
        private string originalFrom = null;

        public FmReplyNote(Attachment attachment)
            : this(attachment, FormType.NONE)
        {

        }
        
        /// <summary>
        /// When false, closing leaves this form in the static list, so removing it becomes the job
        /// of whoever set the flag.
        /// </summary>
        public bool removeFromlist = true;
        /// <summary>
        /// Registration and the closing hook run before InitializeComponent. InitializeComponent
        /// must come before any control is touched. The loader thread starts before the close
        /// button is attached, so loadData can run while the rest of this constructor is still
        /// executing.
        /// </summary>
        public FmReplyNote(Attachment attachment_, FormType type)
        {
            this.attachment = attachment_;
            lock (listOfShownFmReplyNotes_useLock)
            { listOfShownFmReplyNotes_useLock.Add(this); }
            this.FormClosing += FmReplyNote_FormClosing;
            this.type = type;
            InitializeComponent();
            AutoMeasurement.Client.TrackScreenView("View Email");
            // Setting TopMost and clearing it again brings the new form to the front without
            // leaving it above other windows.
            this.TopMost = true;  
            this.Focus();         
            this.TopMost = false;
            labelTitle.Text = "Loading Email data...";
            AlignSubject();

            pictureBoxLoading.Visible = true;
            // Loading state: the address boxes and the editor are disabled and the editor is
            // read-only until loadEmail switches to the view state.
            enableTextBoxes(false, false, true);
            // STA apartment, background so it does not keep the process alive on exit. Any
            // exception is logged, so it cannot escape the thread.
            Thread thr = new Thread(delegate() { try { loadData(); } catch (Exception exc) { LOGGER.Error(exc.Message, exc); } }); thr.IsBackground = true; thr.SetApartmentState(ApartmentState.STA);
            thr.Start();

            // The close button goes at the top-left corner of the 32x32 panel reserved for it at
            // the right end of the header.
            xButton.Parent = panelForXButton;
            xButton.Location = new Point(0, 0);
            xButton.Visible = true;
            xButton.OnMouseClick += new EventHandler(xButton_OnMouseClick);

            autoCompleteTextBoxBCC.MySetFormUsedForPopList(this);
            autoCompleteTextBoxTO.MySetFormUsedForPopList(this);
            autoCompleteTextBoxCC.MySetFormUsedForPopList(this);
        }

        /// <summary>
        /// Runs on every close, including the DialogResult.Cancel close from the X button and the
        /// close after a successful send.
        /// </summary>
        void FmReplyNote_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (removeFromlist)
            {
                lock (listOfShownFmReplyNotes_useLock)
                { listOfShownFmReplyNotes_useLock.Remove(this); }
            }
        }

        /// <summary>
        /// A field initializer runs before any constructor body, so this button exists for every
        /// form. Dispose in the layout code disposes it directly.
        /// </summary>
        XButton xButton = new XButton(global::Welvera.Properties.Resources.exit, global::Welvera.Properties.Resources.exitHover, new Size(32, 32), "Close");

        /// <summary>
        /// Closes the form with DialogResult.Cancel.
        /// </summary>
        void xButton_OnMouseClick(object sender, EventArgs e)
        {
            
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel; 
            this.Close();
        }

        /// <summary>
        /// Uses only the first list element, so an empty list throws. Unlike the other constructor,
        /// this one does not register the form in the static list, hook FormClosing, attach the
        /// close button or set up the autocomplete boxes.
        /// </summary>
        public FmReplyNote(List<Attachment> attachments)
        {
            attachment = attachments[0];
            InitializeComponent();

            labelTitle.Text = "Loading Email data...";
            AlignSubject();

            pictureBoxLoading.Visible = true;
            enableTextBoxes(false, false, true);
            Thread thr = new Thread(delegate() { try { loadData(); } catch (Exception exc) { LOGGER.Error(exc.Message, exc); } }); thr.IsBackground = true; thr.SetApartmentState(ApartmentState.STA);
            thr.Start();
        }

        /// <summary>
        /// Centers the title horizontally with integer division. For example, a 900-pixel client
        /// width and a 49-pixel label give Left = 425. The label auto-sizes, so callers re-run this
        /// after every text change.
        /// </summary>
        private void AlignSubject()
        {
            labelTitle.Left = (this.ClientSize.Width - labelTitle.Width) / 2;
        }

        /// <summary>
        /// Runs on the worker thread started by a constructor. It ends by calling loadEmail, or
        /// emailNotFound when the account, the attachment or the path work fails.
        /// </summary>
        private void loadData()
        {
            #region auto fill addresses
            // Each cached recipient becomes its formatted address text. Entries that MailAddress
            // rejects are dropped silently.
            List<string> fillAdress_ = new List<string>();
            List<Recipient> recip = DataCache.recipients.getAll();
            foreach (Recipient r in recip)
            {
                try
                {
                    MailAddress m = new MailAddress(r.email, r.name);
                    fillAdress_.Add(m.ToString());
                }
                catch (Exception)
                {

                }
            }
            // One array is shared by all three autocomplete boxes.
            var fillAdress = fillAdress_.ToArray();
            GUIUtils.ControlInvoke(autoCompleteTextBoxTO, delegate()
            {
                autoCompleteTextBoxTO.Values = fillAdress;
            });
            GUIUtils.ControlInvoke(autoCompleteTextBoxCC, delegate()
            {
                autoCompleteTextBoxCC.Values = fillAdress;
            });
            GUIUtils.ControlInvoke(autoCompleteTextBoxBCC, delegate()
            {
                autoCompleteTextBoxBCC.Values = fillAdress;
            });
            #endregion

            #region load email proper
            string fileLocation = attachment.AbsolutPath(); 
                        
            // A null or empty path ends loading here, leaving the spinner and the "Loading Email
            // data..." title in place.
            if (string.IsNullOrEmpty(fileLocation)) { return; }

            // Polls the account cache once a second until the file's account appears, showing
            // "Waiting for connection..." meanwhile. Program.pleaseExit breaks out with email
            // still null, which then leads to emailNotFound.
            while (true)
            {
                email = DataCache.emails.getByLocalPath(fileLocation);

                if (email != null) { break; }

                GUIUtils.ControlInvoke(labelTitle, delegate()
                {
                    labelTitle.Text = "Waiting for connection...";
                    AlignSubject();
                });

                if (Program.pleaseExit) { break; }
                Thread.Sleep(1000);
            }
            GUIUtils.ControlInvoke(labelTitle, delegate()
            {
                labelTitle.Text = "Loading Email data...";
                AlignSubject();
            });


            if (email == null)
            {
                emailNotFound();
                return;
            }


            string path = null;
            try
            {
                FileInfo fInfo = new FileInfo(fileLocation);
                DirectoryInfo parentDirectory = Directory.GetParent(fileLocation);
                String folderPath = parentDirectory.FullName;
                string rootPath = null;
                if (email.primary)
                {
                    rootPath = Program.preferences.folderLocation;
                }
                else
                {
                    rootPath = Path.Combine(Program.preferences.folderLocation, email.email);
                }

                path = folderPath.Replace(rootPath, "");

                // A null attachment shows "Email not found"; otherwise the message is fetched and
                // displayed.
                if (attachment == null)
                {
                    #region attachment is gone
                    emailNotFound();
                    return;
                    #endregion
                }
                else
                {
                    #region attachment present
                    loadEmail(attachment);
                    #endregion
                }
            }
            catch (Exception exc)
            {
                // Any exception from the path work is logged and shown as "Email not found".
                // loadEmail catches its own errors.
                LOGGER.Error(exc.Message, exc);
                emailNotFound();
            }
            #endregion
        }

        private void error()
        {
            MessageBox.Show("Your message could not be sent at this time.  Please try again.", "Error");
        }

        private void success()
        {
            MessageBox.Show("Your message has been sent.", "Success");
        }

        /// <summary>
        /// Final state when no message can be shown: the title explains, the spinner hides, the
        /// reply and forward buttons are disabled, and the fields stay locked. It can be called
        /// from the worker thread.
        /// </summary>
        private void emailNotFound()
        {
            GUIUtils.ControlInvoke(labelTitle, delegate()
            {
                labelTitle.Text = "Email not found";
                AlignSubject();
            });
            GUIUtils.ControlInvoke(pictureBoxLoading, delegate()
            {
                pictureBoxLoading.Visible = false;
            });
            enableButtons(false);
            enableTextBoxes(false, false, true);
        }

        /// <summary>
        /// Shows or hides Reply, Reply All and Forward. They are hidden while editing and shown
        /// again by Cancel.
        /// </summary>
        private void visibleButtons(bool state)
        {
            GUIUtils.ControlInvoke(buttonReplayAll, delegate()
            {
                buttonReplayAll.Visible = state;
            });
            GUIUtils.ControlInvoke(buttonReply, delegate()
            {
                buttonReply.Visible = state;
            });
            GUIUtils.ControlInvoke(buttonForward, delegate()
            {
                buttonForward.Visible = state;
            });
        }

        private void enableButtons(bool state)
        {
            GUIUtils.ControlInvoke(buttonReplayAll, delegate()
            {
                buttonReplayAll.Enabled = state;
            });
            GUIUtils.ControlInvoke(buttonReply, delegate()
            {
                buttonReply.Enabled = state;
            });
            GUIUtils.ControlInvoke(buttonForward, delegate()
            {
                buttonForward.Enabled = state;
            });
        }

        /// <summary>
        /// The first flag enables the three address boxes, shows their frame images and tints them
        /// 249,249,249; when false they are white. The second flag enables the editor, and the
        /// third sets its read-only state. Callers use (false,false,true) for loading and sending,
        /// (false,true,true) for viewing and (true,true,false) for editing.
        /// </summary>
        private void enableTextBoxes(bool stateOfMostTextBoxes, bool stateOfHtmlEditorViewer, bool htmlEditorReadOnly)
        {
            GUIUtils.ControlInvoke(autoCompleteTextBoxTO, delegate()
            {
                autoCompleteTextBoxTO.Enabled = stateOfMostTextBoxes;
            });
            GUIUtils.ControlInvoke(autoCompleteTextBoxCC, delegate()
            {
                autoCompleteTextBoxCC.Enabled = stateOfMostTextBoxes;
            });
            GUIUtils.ControlInvoke(autoCompleteTextBoxBCC, delegate()
            {
                autoCompleteTextBoxBCC.Enabled = stateOfMostTextBoxes;
            });
            GUIUtils.ControlInvoke(pictureBoxTo, delegate()
            {
                pictureBoxTo.Visible = stateOfMostTextBoxes;
            });
            GUIUtils.ControlInvoke(pictureBoxCC, delegate()
            {
                pictureBoxCC.Visible = stateOfMostTextBoxes;
            });
            GUIUtils.ControlInvoke(pictureBoxBcc, delegate()
            {
                pictureBoxBcc.Visible = stateOfMostTextBoxes;
            });

            GUIUtils.ControlInvoke(htmlEditorControl, delegate()
            {
                htmlEditorControl.Enabled = stateOfHtmlEditorViewer;
            });
            GUIUtils.ControlInvoke(htmlEditorControl, delegate()
            {
                htmlEditorControl.ReadOnly = htmlEditorReadOnly;
            });

            GUIUtils.ControlInvoke(this, delegate()
            {
                if (stateOfMostTextBoxes)
                {
                    autoCompleteTextBoxTO.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
                    autoCompleteTextBoxCC.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
                    autoCompleteTextBoxBCC.BackColor = System.Drawing.Color.FromArgb(249, 249, 249);
                }
                else
                {
                    autoCompleteTextBoxTO.BackColor = System.Drawing.Color.White;
                    autoCompleteTextBoxCC.BackColor = System.Drawing.Color.White;
                    autoCompleteTextBoxBCC.BackColor = System.Drawing.Color.White;
                }
            });
        }

        /// <summary>
        /// Fills the read-only view from emailContent, which must already be set. loadEmail calls
        /// it on the worker thread and Cancel calls it on the UI thread.
        /// </summary>
        private void populateDefaultValues()
        {
            #region From:
            GUIUtils.ControlInvoke(labelFrom, delegate()
            {
                labelFrom.Text = originalFrom;
            });
            #endregion

            #region attachment present
            GUIUtils.ControlInvoke(pictureBoxAttachment, delegate()
            {
                pictureBoxAttachment.Visible = true;
            });
            GUIUtils.ControlInvoke(pictureBoxAttachment, delegate()
            {
                labelAttachments.Visible = true;
            });
            #endregion

            #region TO:
            // Every address is followed by ", ", so two recipients a and b give "a, b, ", and none
            // gives an empty field.
            string to_ = "";
            for (int i = 0; i < emailContent.NumTo; i++)
            {
                to_ += (emailContent.GetTo(i) + ", ");
            }
            GUIUtils.ControlInvoke(autoCompleteTextBoxTO, delegate()
            {
                autoCompleteTextBoxTO.Text = to_;
            });
            #endregion

            #region CC:
            string cc_ = "";
            for (int i = 0; i < emailContent.NumCC; i++)
            {
                cc_ += (emailContent.GetCC(i) + ", ");
            }
            GUIUtils.ControlInvoke(autoCompleteTextBoxCC, delegate()
            {
                autoCompleteTextBoxCC.Text = cc_;
            });
            #endregion

            #region BCC:
            string bcc_ = "";
            for (int i = 0; i < emailContent.NumBcc; i++)
            {
                bcc_ += (emailContent.GetBcc(i) + ", ");
            }
            GUIUtils.ControlInvoke(autoCompleteTextBoxBCC, delegate()
            {
                autoCompleteTextBoxBCC.Text = bcc_;
            });
            #endregion

            #region Subject:
            GUIUtils.ControlInvoke(labelTitle, delegate()
            {
                labelTitle.Text = "Subject: " + emailContent.Subject;
                AlignSubject();
            });
            #endregion

            #region Date
            // The date comes from the attachment record, not from the fetched message.
            GUIUtils.ControlInvoke(labelDate, delegate()
            {
                labelDate.Text = attachment.GetAttachmentStringDateAsUserString();
            });
            #endregion

            #region Html
            // Prefers the HTML body and falls back to the plain body. If both are empty, the
            // editor keeps its current content.
            GUIUtils.ControlInvoke(htmlEditorControl, delegate()
            {
                string body = emailContent.GetHtmlBody();
                if (string.IsNullOrEmpty(body)) { body = emailContent.Body; }
                if (!string.IsNullOrEmpty(body))
                {
                    htmlEditorControl.BodyHtml = body;
                }
            });
            #endregion
        }

        /// <summary>
        /// Needs a current version with a messageId and fetches the message with IMAPUtils.search.
        /// The early returns leave the form in its loading state. A null result shows "Email not
        /// found", and any exception shows a message box from this worker thread.
        /// </summary>
        private void loadEmail(Attachment att)
        {
            AttachmentVersion currentVersion = att.getCurrentVersion();
            if (currentVersion == null) { return; }

            if (currentVersion.messageId == null)
            {
                LOGGER.Debug("loadEmail[" + currentVersion.name + "]: file.emailToken null");
                return;
            }
            try
            {
                LOGGER.Debug("loadEmail[" + att.AbsolutPath() + "]:" + att.emailId.ToString());

                string emailFolder = currentVersion.emailFolder;
                if (emailFolder.StartsWith("\\"))
                {
                    emailFolder = emailFolder.Substring(1);
                }

                emailContent = Welvera.Imap.IMAPUtils.search(currentVersion, false, Imap.Pools.PoolType.operation);

                
                if (emailContent != null)
                {
                    originalFrom = emailContent.From;

                    populateDefaultValues();

                    GUIUtils.ControlInvoke(pictureBoxLoading, delegate()
                    {
                        pictureBoxLoading.Visible = false;
                    });



                    // Comma-joined names with no trailing separator, for example "a.pdf, b.doc".
                    string attachments = "";
                    for (int i = 0; i < emailContent.NumAttachments; i++)
                    {
                        attachments += emailContent.GetAttachmentFilename(i);
                        if (i < emailContent.NumAttachments - 1) { attachments += ", "; }
                    }
                    // Hex digests are compared ignoring case, so "AB12" and "ab12" match. Any
                    // other difference marks the file as changed since the message was stored,
                    // which decides whether replies carry it.
                    string fileChecksum = MD5Checksum.getMD5Checksum(att.AbsolutPath());
                    if (!fileChecksum.ToLower().Equals(currentVersion.fileChecksum.ToLower()))
                    {
                        attachmentChanged = true;
                    }

                    GUIUtils.ControlInvoke(labelAttachments, delegate()
                    {
                        labelAttachments.Text = att.name;
                    });
                    string html = emailContent.GetHtmlBody();
                    if (string.IsNullOrEmpty(html)) { html = emailContent.Body; }
                    // An empty string, rather than skipping the update as populateDefaultValues
                    // does, makes sure the editor is cleared when the message has no body.
                    if (string.IsNullOrEmpty(html)) { html = ""; }
                    GUIUtils.ControlInvoke(htmlEditorControl, delegate()
                    {
                        htmlEditorControl.BodyHtml = html;
                    });

                    // View state: the address boxes are locked and the editor is enabled but
                    // read-only.
                    enableTextBoxes(false, true, true);

                    // By this point emailContent and email are both set, so the clicked handler's
                    // guards pass and it runs on the UI thread.
                    if (type == FormType.REPLY)
                    {
                        GUIUtils.ControlInvoke(buttonReply, delegate()
                        {
                            buttonReply.PerformClick();
                        });
                    }
                    else if (type == FormType.FORWARD)
                    {
                        GUIUtils.ControlInvoke(buttonForward, delegate()
                        {
                            buttonForward.PerformClick();
                        });
                    }
                }
                else
                {
                    emailNotFound();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error loading email!");
                LOGGER.Error(exc.Message, exc);
            }
        }

        /// <summary>
        /// The form has no border style, so each paint draws a 2-pixel solid border on all four
        /// sides in the same blue as the title.
        /// </summary>
        private void FmReplyNote_Paint(object sender, PaintEventArgs e)
        {
            Form f = (Form)sender;

            ControlPaint.DrawBorder(e.Graphics,
               f.ClientRectangle,
                Color.FromArgb(67, 119, 179), 2, ButtonBorderStyle.Solid, //left
               Color.FromArgb(67, 119, 179), 2, ButtonBorderStyle.Solid, //top
              Color.FromArgb(67, 119, 179), 2, ButtonBorderStyle.Solid, //right
              Color.FromArgb(67, 119, 179), 2, ButtonBorderStyle.Solid);//bottom
        }

        /// <summary>
        /// Releasing mouse capture and sending a caption-area button-down makes Windows start a
        /// normal window move.
        /// </summary>
        private void panelHeader_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        /// <summary>
        /// Both guards must pass before the flag is set, so a click while loading changes nothing.
        /// </summary>
        private void buttonReply_Click(object sender, EventArgs e)
        {
            if (emailContent == null) { return; }
            if (email == null) { return; }

            reply = true;
            ReplyOrReplyAllClicked();
        }

        private void buttonReplayAll_Click(object sender, EventArgs e)
        {
            if (emailContent == null) { return; }
            if (email == null) { return; }

            replyAll = true;
            ReplyOrReplyAllClicked();
        }
        /// <summary>
        /// Reply addresses only the original sender and clears Cc and Bcc. Reply All rebuilds all
        /// three fields from the stored recipient list of the current version and drops the user's
        /// own address, compared ignoring case, from To, Cc and Bcc, but never from the FROM
        /// entries. With FROM x@y, TO me@z and q@r, CC s@t and the user me@z, the result is To
        /// "&lt;x@y&gt;, &lt;q@r&gt;" and Cc "&lt;s@t&gt;".
        /// </summary>
        private void ReplyOrReplyAllClicked()
        {
            labelTitle.Text = "Subject: Re: " + emailContent.Subject;
            if (!replyAll)
            {
                autoCompleteTextBoxCC.Text = "";
                autoCompleteTextBoxBCC.Text = "";
                autoCompleteTextBoxTO.Text = emailContent.From;
            }
            else
            {
                Attachment att = attachment;
                if (att != null)
                {
                    #region populate To: Cc: Bcc:
                    // The user's own address is the account found by local path, or else the
                    // version's email folder. A null result is turned into an empty string so the
                    // comparisons below always have a string.
                    EmailAddress account = DataCache.emails.getByLocalPath(att.AbsolutPath());
                    string userEmail = "";
                    if (account != null)
                    {
                        userEmail = account.email;
                    }
                    else
                    {
                        userEmail = att.getCurrentVersion().emailFolder;
                    }
                    if (String.IsNullOrEmpty(userEmail)) { userEmail = ""; }
                    List<AttachmentAddress> recipients = att.getCurrentVersion().recipients;
                    autoCompleteTextBoxCC.Text = "";
                    autoCompleteTextBoxBCC.Text = "";
                    autoCompleteTextBoxTO.Text = "";
                    foreach (AttachmentAddress a in recipients)
                    {
                        if (a.type == AttachmentAddress.TypeOfAttachmentAddress.FROM)
                        {
                            // Each entry is appended as ", <address>", so the field starts with ",
                            // " until the trimming below removes it.
                            autoCompleteTextBoxTO.Text = autoCompleteTextBoxTO.Text + ", <" + a.email + ">";
                        }
                        if (a.type == AttachmentAddress.TypeOfAttachmentAddress.TO && a.email.ToLower() != userEmail.ToLower())
                        {
                            autoCompleteTextBoxTO.Text = autoCompleteTextBoxTO.Text + ", <" + a.email + ">";
                        }
                        if (a.type == AttachmentAddress.TypeOfAttachmentAddress.CC && a.email.ToLower() != userEmail.ToLower())
                        {
                            autoCompleteTextBoxCC.Text = autoCompleteTextBoxCC.Text + ", <" + a.email + ">";
                        }
                        if (a.type == AttachmentAddress.TypeOfAttachmentAddress.BCC && a.email.ToLower() != userEmail.ToLower())
                        {
                            autoCompleteTextBoxBCC.Text = autoCompleteTextBoxBCC.Text + ", <" + a.email + ">";
                        }
                    }
                    if (autoCompleteTextBoxTO.Text.StartsWith(", "))
                    {
                        autoCompleteTextBoxTO.Text = autoCompleteTextBoxTO.Text.Substring(2);
                    }
                    if (autoCompleteTextBoxCC.Text.StartsWith(", "))
                    {
                        autoCompleteTextBoxCC.Text = autoCompleteTextBoxCC.Text.Substring(2);
                    }
                    if (autoCompleteTextBoxBCC.Text.StartsWith(", "))
                    {
                        autoCompleteTextBoxBCC.Text = autoCompleteTextBoxBCC.Text.Substring(2);
                    }
                    #endregion
                }
                else
                {
                    autoCompleteTextBoxCC.Text = "";
                    autoCompleteTextBoxBCC.Text = "";
                    autoCompleteTextBoxTO.Text = emailContent.From;
                }
            }
            // Replies are sent from the owning account, so the From label now shows its address
            // instead of the original sender.
            labelFrom.Text = email.email;


            enableTextBoxes(true, true, false);
            visibleEditButtons(true);
            visibleButtons(false);


            // Replaces the shown message with the quoted original, which has blank lines in front
            // for the new text.
            htmlEditorControl.BodyHtml = GetTextForReplyOrForward();
            
            htmlEditorControl.Focus();
            // The remove button sits 2 pixels right of the file name; a label at X 32 with width
            // 60 puts it at X 94. When the file is unchanged, Send does not attach it to a reply,
            // so the whole attachment row is hidden.
            if (attachmentChanged)
            {

                GUIUtils.ControlInvoke(buttonRemoveAttachment, delegate()
                {
                    buttonRemoveAttachment.Location = new Point(labelAttachments.Location.X + labelAttachments.Size.Width + 2, buttonRemoveAttachment.Location.Y);
                    buttonRemoveAttachment.Visible = true;
                });
            }
            else
            {
                pictureBoxAttachment.Visible = false;
                labelAttachments.Visible = false;
                buttonRemoveAttachment.Visible = false;
            }
        }

        /// <summary>
        /// For HTML, three line breaks go right after the first "&lt;body&gt;" found ignoring case,
        /// so "&lt;html&gt;&lt;BODY&gt;Hi" becomes
        /// "&lt;html&gt;&lt;BODY&gt;&lt;br&gt;&lt;br&gt;&lt;br&gt;Hi". A body tag with attributes
        /// does not match, and the HTML is then returned unchanged. Plain text gets three CRLFs in
        /// front.
        /// </summary>
        private string GetTextForReplyOrForward()
        {
            if (emailContent.HasHtmlBody())
            {
                string html = emailContent.GetHtmlBody();
                int indexOfBodyTag = html.ToLower().IndexOf("<body>");
                if (indexOfBodyTag != -1)
                {
                    html = html.Insert(indexOfBodyTag + "<body>".Length, "<br><br><br>");
                }
                return html;
            }
            else
            {
                return "\r\n\r\n\r\n"+ emailContent.Body;
            }
        }

        /// <summary>
        /// Forwarding clears all recipients and keeps the body already shown in the editor. The
        /// remove button is always offered, because a forward attaches the file unless it is
        /// removed.
        /// </summary>
        private void buttonForward_Click(object sender, EventArgs e)
        {
            if (emailContent == null) { return; }
            if (email == null) { return; }

            forward = true;
            labelTitle.Text = "Subject: Fw: " + emailContent.Subject;

            autoCompleteTextBoxTO.Text = "";
            autoCompleteTextBoxCC.Text = "";
            autoCompleteTextBoxBCC.Text = "";

            labelFrom.Text = email.email;
            enableTextBoxes(true, true, false);
            visibleEditButtons(true);
            visibleButtons(false);
            autoCompleteTextBoxTO.Focus();
            GUIUtils.ControlInvoke(buttonRemoveAttachment, delegate()
            {
                buttonRemoveAttachment.Location = new Point(labelAttachments.Location.X + labelAttachments.Size.Width + 2, buttonRemoveAttachment.Location.Y);
                buttonRemoveAttachment.Visible = true;
            });
        }

        private void visibleEditButtons(bool state)
        {
            this.buttonCancel.Visible = state;
            this.buttonSend.Visible = state;
        }

        /// <summary>
        /// Leaves edit mode: flags reset, back to the view state, and addresses, subject and body
        /// are restored from emailContent. attachmentChanged keeps its value, and
        /// populateDefaultValues shows the attachment row again.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            forward = false;
            reply = false;
            replyAll = false;
            attachmentRemoved = false;
            visibleEditButtons(false);
            visibleButtons(true);
            enableTextBoxes(false, true, true);
            populateDefaultValues();

            GUIUtils.ControlInvoke(pictureBoxLoading, delegate()
            {
                pictureBoxLoading.Visible = false;
            });

            GUIUtils.ControlInvoke(buttonRemoveAttachment, delegate()
            {
                buttonRemoveAttachment.Visible = false;
            });
        }

        /// <summary>
        /// A ';' or ',' followed by an even number of double quotes, so not inside a quoted name.
        /// </summary>
        private const string addressSeparator = "[;,](?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)";

        /// <summary>
        /// Builds a new message: a subject prefixed by mode, the account as sender, the editor HTML
        /// as body, the file when required, and To, Cc and Bcc parsed from the boxes. Every check
        /// that fails shows a message and returns before anything is sent.
        /// </summary>
        private void buttonSend_Click(object sender, EventArgs e)
        {
            Chilkat.Email emailR = new Chilkat.Email();

            if (emailContent == null) { return; }
            if (email == null) { return; }

            String subject = "";
            if (reply || replyAll) { subject = "Re: " + emailContent.Subject; }
            // Checked after the reply test, so if forward were set along with a reply flag, "Fw: "
            // would win.
            if (forward) { subject = "Fw: " + emailContent.Subject; }
            emailR.Subject = subject;
            emailR.FromAddress = email.email;

            String toAddressString = autoCompleteTextBoxTO.Text;
            String ccAddressString = autoCompleteTextBoxCC.Text;
            String bccAddressString = autoCompleteTextBoxBCC.Text;

            // Addresses are split at a ';' or ',' outside double quotes, as a display name may
            // hold a comma ("Smith, John" <john@example.org>).
            String[] toAddressMultiple = Regex.Split(toAddressString, addressSeparator);


            emailR.SetHtmlBody(htmlEditorControl.BodyHtml);

            

            // A forward always attaches the file, and a reply attaches it only if it changed since
            // it was stored. The remove button skips either case. A missing file or a failed
            // AddFileAttachment stops the send.
            if (((reply || replyAll) && attachmentChanged) || forward)
            {
                if (!attachmentRemoved)
                {
                    string attPath = attachment.AbsolutPath();
                    if (File.Exists(attPath))
                    {
                        string s = emailR.AddFileAttachment(attPath);
                        if (s == null)
                        {
                            MessageBox.Show("Failed to attach file to mail. Mail will not be sent. Error details: " + emailR.LastErrorText);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Failed to attach file " + attPath + " + because it not exists! Mail will not be sent.");
                        return;
                    }
                }
            }


            if (toAddressMultiple == null || Array.TrueForAll(toAddressMultiple, a => a.Trim().Length == 0))
            {
                MessageBox.Show("Missing 'To' field.", "Error");
                return;
            }

            // A malformed address stops the send with a message, leaving the form as it is.
            try
            {
                // Blank pieces, such as the trailing one after "a, b, ", are skipped. Each
                // remaining piece is parsed by MailAddress, and its display name and address are
                // added separately.
                for (int n = 0; n < toAddressMultiple.Length; n++)
                {
                    if (toAddressMultiple[n].Trim().Length != 0)
                    {

                        MailAddress m = new MailAddress(toAddressMultiple[n]);
                        emailR.AddTo(m.DisplayName, m.Address);
                    }
                }

                String[] ccAddressMultiple = Regex.Split(ccAddressString, addressSeparator);
                for (int n = 0; n < ccAddressMultiple.Length; n++)
                {
                    if (ccAddressMultiple[n].Trim().Length != 0)
                    {
                        MailAddress m = new MailAddress(ccAddressMultiple[n]);
                        emailR.AddCC(m.DisplayName, m.Address);
                    }
                }

                String[] bccAddressMultiple = Regex.Split(bccAddressString, addressSeparator);
                for (int n = 0; n < bccAddressMultiple.Length; n++)
                {
                    if (bccAddressMultiple[n].Trim().Length != 0)
                    {
                        MailAddress m = new MailAddress(bccAddressMultiple[n]);
                        emailR.AddBcc(m.DisplayName, m.Address);
                    }
                }
            }
            catch (FormatException)
            {
                MessageBox.Show("Invalid e-mail address in the 'To', 'Cc' or 'Bcc' field.", "Error");
                return;
            }

            bool result = false;
            // The current title is kept so it can be restored after the send returns.
            string savedTitle = labelTitle.Text;
            labelTitle.Text = "Sending...";
            pictureBoxLoading.Visible = true;
            // Locks the fields and editor while the send is in progress.
            enableTextBoxes(false, false, true);
            // Sending runs on a worker so the form stays responsive, and the sending account is
            // looked up again by the file's local path. The result is written on the worker and
            // read inside the ControlInvoke callback. That callback closes the form on success; on
            // failure it restores the editable state and the saved title so the user can retry,
            // with the reply or forward flags still set. Only the first set flag is cleared on
            // success, checked in the order reply, replyAll, forward.
            Thread thr = new Thread(delegate()
            {
                result = Welvera.Imap.IMAPUtils.sendEmail(emailR, DataCache.emails.getByLocalPath(attachment.AbsolutPath()));
                GUIUtils.ControlInvoke(this, delegate()
                    {
                        pictureBoxLoading.Visible = false;                   
                        enableTextBoxes(true, true, false);
                        labelTitle.Text = savedTitle;
                        if (!result)
                        {
                            error();
                        }
                        else
                        {
                            if(reply) { reply = false; }
                            else if(replyAll) { replyAll = false; }
                            else if(forward) { forward = false; }
                            success();
                            this.Close();
                        }
                    });
            });
            // Background thread, so a send still running does not keep the process alive on exit.
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Each hover creates a new ToolTip and registers the button's text on it. The other hover
        /// handlers do the same for their buttons.
        /// </summary>
        private void buttonForward_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonForward, "Forward");
        }

        private void buttonSend_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonSend, "Send");
        }

        private void buttonCancel_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonCancel, "Cancel");
        }

        private void buttonReply_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonReply, "Reply");
        }

        private void buttonReplayAll_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonReplayAll, "Reply All");
        }

        /// <summary>
        /// Hooked to Load by the layout code; it has no body.
        /// </summary>
        private void FmReplyNote_Load(object sender, EventArgs e)
        {

        }

        private void buttonRemoveAttachment_MouseHover(object sender, EventArgs e)
        {
            ToolTip toolTip = new ToolTip();
            toolTip.SetToolTip(buttonRemoveAttachment, "Remove attachment.");
        }

        /// <summary>
        /// Hides the attachment row and sets the flag that makes Send skip the file. Cancel clears
        /// the flag and populateDefaultValues shows the row again.
        /// </summary>
        private void buttonRemoveAttachment_Click(object sender, EventArgs e)
        {
            labelAttachments.Visible = false;
            buttonRemoveAttachment.Visible = false;
            pictureBoxAttachment.Visible = false;
            attachmentRemoved = true;
        }
    }
}
