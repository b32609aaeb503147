namespace Welvera.Views
{
    partial class FmReplyNote
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            xButton.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FmReplyNote));
            this.panelHeader = new System.Windows.Forms.Panel();
            this.pictureBoxLoading = new System.Windows.Forms.PictureBox();
            this.panelForXButton = new System.Windows.Forms.Panel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSend = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonForward = new System.Windows.Forms.Button();
            this.buttonReplayAll = new System.Windows.Forms.Button();
            this.buttonReply = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelFrom = new System.Windows.Forms.Label();
            this.autoCompleteTextBoxTO = new Welvera.View.Custom.AutoCompleteTextBox();
            this.autoCompleteTextBoxCC = new Welvera.View.Custom.AutoCompleteTextBox();
            this.autoCompleteTextBoxBCC = new Welvera.View.Custom.AutoCompleteTextBox();
            this.labelDate = new System.Windows.Forms.Label();
            this.labelBCC = new System.Windows.Forms.Label();
            this.labelCC = new System.Windows.Forms.Label();
            this.labelTo = new System.Windows.Forms.Label();
            this.labelSender = new System.Windows.Forms.Label();
            this.pictureBoxTo = new System.Windows.Forms.PictureBox();
            this.pictureBoxCC = new System.Windows.Forms.PictureBox();
            this.pictureBoxBcc = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.buttonRemoveAttachment = new System.Windows.Forms.Button();
            this.pictureBoxAttachment = new System.Windows.Forms.PictureBox();
            this.labelAttachments = new System.Windows.Forms.Label();
            this.htmlEditorControl = new MSDN.Html.Editor.HtmlEditorControl();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBcc)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAttachment)).BeginInit();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.pictureBoxLoading);
            this.panelHeader.Controls.Add(this.panelForXButton);
            this.panelHeader.Controls.Add(this.buttonCancel);
            this.panelHeader.Controls.Add(this.buttonSend);
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Controls.Add(this.buttonForward);
            this.panelHeader.Controls.Add(this.buttonReplayAll);
            this.panelHeader.Controls.Add(this.buttonReply);
            this.panelHeader.Location = new System.Drawing.Point(2, 2);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(896, 42);
            this.panelHeader.TabIndex = 0;
            this.panelHeader.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseDown);
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLoading.Image")));
            this.pictureBoxLoading.Location = new System.Drawing.Point(129, 6);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new System.Drawing.Size(33, 33);
            this.pictureBoxLoading.TabIndex = 13;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;
            // 
            // panelForXButton
            // 
            this.panelForXButton.Location = new System.Drawing.Point(860, 4);
            this.panelForXButton.Name = "panelForXButton";
            this.panelForXButton.Size = new System.Drawing.Size(32, 32);
            this.panelForXButton.TabIndex = 7;
            // 
            // buttonCancel
            // 
            this.buttonCancel.FlatAppearance.BorderSize = 0;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCancel.Image = ((System.Drawing.Image)(resources.GetObject("buttonCancel.Image")));
            this.buttonCancel.Location = new System.Drawing.Point(49, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(32, 32);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            this.buttonCancel.MouseHover += new System.EventHandler(this.buttonCancel_MouseHover);
            // 
            // buttonSend
            // 
            this.buttonSend.FlatAppearance.BorderSize = 0;
            this.buttonSend.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSend.Image = ((System.Drawing.Image)(resources.GetObject("buttonSend.Image")));
            this.buttonSend.Location = new System.Drawing.Point(12, 6);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(32, 32);
            this.buttonSend.TabIndex = 5;
            this.buttonSend.UseVisualStyleBackColor = true;
            this.buttonSend.Visible = false;
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
            this.buttonSend.MouseHover += new System.EventHandler(this.buttonSend_MouseHover);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(67, 119, 179);
            this.labelTitle.Location = new System.Drawing.Point(215, 16);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(49, 14);
            this.labelTitle.TabIndex = 4;
            this.labelTitle.Text = "Subject: ";
            // 
            // buttonForward
            // 
            this.buttonForward.FlatAppearance.BorderSize = 0;
            this.buttonForward.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonForward.Image = ((System.Drawing.Image)(resources.GetObject("buttonForward.Image")));
            this.buttonForward.Location = new System.Drawing.Point(91, 6);
            this.buttonForward.Name = "buttonForward";
            this.buttonForward.Size = new System.Drawing.Size(32, 32);
            this.buttonForward.TabIndex = 3;
            this.buttonForward.UseVisualStyleBackColor = true;
            this.buttonForward.Click += new System.EventHandler(this.buttonForward_Click);
            this.buttonForward.MouseHover += new System.EventHandler(this.buttonForward_MouseHover);
            // 
            // buttonReplayAll
            // 
            this.buttonReplayAll.FlatAppearance.BorderSize = 0;
            this.buttonReplayAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonReplayAll.Image = ((System.Drawing.Image)(resources.GetObject("buttonReplayAll.Image")));
            this.buttonReplayAll.Location = new System.Drawing.Point(49, 6);
            this.buttonReplayAll.Name = "buttonReplayAll";
            this.buttonReplayAll.Size = new System.Drawing.Size(32, 32);
            this.buttonReplayAll.TabIndex = 2;
            this.buttonReplayAll.UseVisualStyleBackColor = true;
            this.buttonReplayAll.Click += new System.EventHandler(this.buttonReplayAll_Click);
            this.buttonReplayAll.MouseHover += new System.EventHandler(this.buttonReplayAll_MouseHover);
            // 
            // buttonReply
            // 
            this.buttonReply.FlatAppearance.BorderSize = 0;
            this.buttonReply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonReply.Image = ((System.Drawing.Image)(resources.GetObject("buttonReply.Image")));
            this.buttonReply.Location = new System.Drawing.Point(12, 6);
            this.buttonReply.Name = "buttonReply";
            this.buttonReply.Size = new System.Drawing.Size(32, 32);
            this.buttonReply.TabIndex = 1;
            this.buttonReply.UseVisualStyleBackColor = true;
            this.buttonReply.Click += new System.EventHandler(this.buttonReply_Click);
            this.buttonReply.MouseHover += new System.EventHandler(this.buttonReply_MouseHover);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.labelFrom);
            this.panel1.Controls.Add(this.autoCompleteTextBoxTO);
            this.panel1.Controls.Add(this.autoCompleteTextBoxCC);
            this.panel1.Controls.Add(this.autoCompleteTextBoxBCC);
            this.panel1.Controls.Add(this.labelDate);
            this.panel1.Controls.Add(this.labelBCC);
            this.panel1.Controls.Add(this.labelCC);
            this.panel1.Controls.Add(this.labelTo);
            this.panel1.Controls.Add(this.labelSender);
            this.panel1.Controls.Add(this.pictureBoxTo);
            this.panel1.Controls.Add(this.pictureBoxCC);
            this.panel1.Controls.Add(this.pictureBoxBcc);
            this.panel1.Location = new System.Drawing.Point(2, 45);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(896, 137);
            this.panel1.TabIndex = 2;
            // 
            // labelFrom
            // 
            this.labelFrom.AutoSize = true;
            this.labelFrom.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFrom.ForeColor = System.Drawing.Color.FromArgb(67, 119, 179);
            this.labelFrom.Location = new System.Drawing.Point(56, 13);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(0, 14);
            this.labelFrom.TabIndex = 17;
            // 
            // autoCompleteTextBoxTO
            // 
            this.autoCompleteTextBoxTO.BackColor = System.Drawing.Color.White;
            this.autoCompleteTextBoxTO.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.autoCompleteTextBoxTO.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.autoCompleteTextBoxTO.Location = new System.Drawing.Point(59, 42);
            this.autoCompleteTextBoxTO.Name = "autoCompleteTextBoxTO";
            this.autoCompleteTextBoxTO.Size = new System.Drawing.Size(632, 13);
            this.autoCompleteTextBoxTO.TabIndex = 10;
            this.autoCompleteTextBoxTO.Values = null;
            // 
            // autoCompleteTextBoxCC
            // 
            this.autoCompleteTextBoxCC.BackColor = System.Drawing.Color.White;
            this.autoCompleteTextBoxCC.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.autoCompleteTextBoxCC.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.autoCompleteTextBoxCC.Location = new System.Drawing.Point(59, 73);
            this.autoCompleteTextBoxCC.Name = "autoCompleteTextBoxCC";
            this.autoCompleteTextBoxCC.Size = new System.Drawing.Size(632, 13);
            this.autoCompleteTextBoxCC.TabIndex = 11;
            this.autoCompleteTextBoxCC.Values = null;
            // 
            // autoCompleteTextBoxBCC
            // 
            this.autoCompleteTextBoxBCC.BackColor = System.Drawing.Color.White;
            this.autoCompleteTextBoxBCC.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.autoCompleteTextBoxBCC.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.autoCompleteTextBoxBCC.Location = new System.Drawing.Point(59, 104);
            this.autoCompleteTextBoxBCC.Name = "autoCompleteTextBoxBCC";
            this.autoCompleteTextBoxBCC.Size = new System.Drawing.Size(632, 13);
            this.autoCompleteTextBoxBCC.TabIndex = 12;
            this.autoCompleteTextBoxBCC.Values = null;
            // 
            // labelDate
            // 
            this.labelDate.AutoSize = true;
            this.labelDate.Location = new System.Drawing.Point(759, 14);
            this.labelDate.Name = "labelDate";
            this.labelDate.Size = new System.Drawing.Size(0, 13);
            this.labelDate.TabIndex = 8;
            // 
            // labelBCC
            // 
            this.labelBCC.AutoSize = true;
            this.labelBCC.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelBCC.Location = new System.Drawing.Point(11, 104);
            this.labelBCC.Name = "labelBCC";
            this.labelBCC.Size = new System.Drawing.Size(29, 14);
            this.labelBCC.TabIndex = 3;
            this.labelBCC.Text = "Bcc:";
            // 
            // labelCC
            // 
            this.labelCC.AutoSize = true;
            this.labelCC.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelCC.Location = new System.Drawing.Point(11, 73);
            this.labelCC.Name = "labelCC";
            this.labelCC.Size = new System.Drawing.Size(23, 14);
            this.labelCC.TabIndex = 2;
            this.labelCC.Text = "Cc:";
            // 
            // labelTo
            // 
            this.labelTo.AutoSize = true;
            this.labelTo.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTo.Location = new System.Drawing.Point(11, 42);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(21, 14);
            this.labelTo.TabIndex = 1;
            this.labelTo.Text = "To:";
            // 
            // labelSender
            // 
            this.labelSender.AutoSize = true;
            this.labelSender.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSender.Location = new System.Drawing.Point(11, 11);
            this.labelSender.Name = "labelSender";
            this.labelSender.Size = new System.Drawing.Size(34, 14);
            this.labelSender.TabIndex = 0;
            this.labelSender.Text = "From:";
            // 
            // pictureBoxTo
            // 
            this.pictureBoxTo.Image = global::Welvera.Properties.Resources.emailContentTextbox;
            this.pictureBoxTo.Location = new System.Drawing.Point(50, 36);
            this.pictureBoxTo.Name = "pictureBoxTo";
            this.pictureBoxTo.Size = new System.Drawing.Size(658, 27);
            this.pictureBoxTo.TabIndex = 14;
            this.pictureBoxTo.TabStop = false;
            this.pictureBoxTo.Visible = false;
            // 
            // pictureBoxCC
            // 
            this.pictureBoxCC.Image = global::Welvera.Properties.Resources.emailContentTextbox;
            this.pictureBoxCC.Location = new System.Drawing.Point(50, 67);
            this.pictureBoxCC.Name = "pictureBoxCC";
            this.pictureBoxCC.Size = new System.Drawing.Size(658, 27);
            this.pictureBoxCC.TabIndex = 15;
            this.pictureBoxCC.TabStop = false;
            this.pictureBoxCC.Visible = false;
            // 
            // pictureBoxBcc
            // 
            this.pictureBoxBcc.Image = global::Welvera.Properties.Resources.emailContentTextbox;
            this.pictureBoxBcc.Location = new System.Drawing.Point(50, 98);
            this.pictureBoxBcc.Name = "pictureBoxBcc";
            this.pictureBoxBcc.Size = new System.Drawing.Size(658, 27);
            this.pictureBoxBcc.TabIndex = 16;
            this.pictureBoxBcc.TabStop = false;
            this.pictureBoxBcc.Visible = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.buttonRemoveAttachment);
            this.panel2.Controls.Add(this.pictureBoxAttachment);
            this.panel2.Controls.Add(this.labelAttachments);
            this.panel2.Location = new System.Drawing.Point(2, 575);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(896, 31);
            this.panel2.TabIndex = 3;
            // 
            // buttonRemoveAttachment
            // 
            this.buttonRemoveAttachment.FlatAppearance.BorderSize = 0;
            this.buttonRemoveAttachment.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRemoveAttachment.Image = global::Welvera.Properties.Resources.btnRemoveEmail;
            this.buttonRemoveAttachment.Location = new System.Drawing.Point(118, 6);
            this.buttonRemoveAttachment.Name = "buttonRemoveAttachment";
            this.buttonRemoveAttachment.Size = new System.Drawing.Size(23, 23);
            this.buttonRemoveAttachment.TabIndex = 2;
            this.buttonRemoveAttachment.UseVisualStyleBackColor = true;
            this.buttonRemoveAttachment.Visible = false;
            this.buttonRemoveAttachment.Click += new System.EventHandler(this.buttonRemoveAttachment_Click);
            this.buttonRemoveAttachment.MouseHover += new System.EventHandler(this.buttonRemoveAttachment_MouseHover);
            // 
            // pictureBoxAttachment
            // 
            this.pictureBoxAttachment.Image = global::Welvera.Properties.Resources.attachment;
            this.pictureBoxAttachment.Location = new System.Drawing.Point(12, 8);
            this.pictureBoxAttachment.Name = "pictureBoxAttachment";
            this.pictureBoxAttachment.Size = new System.Drawing.Size(20, 20);
            this.pictureBoxAttachment.TabIndex = 1;
            this.pictureBoxAttachment.TabStop = false;
            this.pictureBoxAttachment.Visible = false;
            // 
            // labelAttachments
            // 
            this.labelAttachments.AutoSize = true;
            this.labelAttachments.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelAttachments.Location = new System.Drawing.Point(32, 11);
            this.labelAttachments.Name = "labelAttachments";
            this.labelAttachments.Size = new System.Drawing.Size(0, 14);
            this.labelAttachments.TabIndex = 0;
            // 
            // htmlEditorControl
            // 
            this.htmlEditorControl.Enabled = false;
            this.htmlEditorControl.InnerText = null;
            this.htmlEditorControl.Location = new System.Drawing.Point(2, 181);
            this.htmlEditorControl.Name = "htmlEditorControl";
            this.htmlEditorControl.ScrollBars = MSDN.Html.Editor.DisplayScrollBarOption.Yes;
            this.htmlEditorControl.Size = new System.Drawing.Size(896, 390);
            this.htmlEditorControl.TabIndex = 4;
            this.htmlEditorControl.ToolbarVisible = false;
            // 
            // FmReplyNote
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 612);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.htmlEditorControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FmReplyNote";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reply";
            this.Load += new System.EventHandler(this.FmReplyNote_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FmReplyNote_Paint);
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxTo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxCC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBcc)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAttachment)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panelHeader;
        private System.Windows.Forms.Button buttonForward;
        private System.Windows.Forms.Button buttonReplayAll;
        private System.Windows.Forms.Button buttonReply;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelSender;
        private System.Windows.Forms.Label labelBCC;
        private System.Windows.Forms.Label labelCC;
        private System.Windows.Forms.Label labelTo;
        private System.Windows.Forms.Label labelDate;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label labelAttachments;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSend;
        private Welvera.View.Custom.AutoCompleteTextBox autoCompleteTextBoxBCC;
        private Welvera.View.Custom.AutoCompleteTextBox autoCompleteTextBoxCC;
        private Welvera.View.Custom.AutoCompleteTextBox autoCompleteTextBoxTO;
        private System.Windows.Forms.PictureBox pictureBoxAttachment;
        private MSDN.Html.Editor.HtmlEditorControl htmlEditorControl;
        private System.Windows.Forms.PictureBox pictureBoxTo;
        private System.Windows.Forms.PictureBox pictureBoxCC;
        private System.Windows.Forms.PictureBox pictureBoxBcc;
        private System.Windows.Forms.Panel panelForXButton;
        private System.Windows.Forms.PictureBox pictureBoxLoading;
        private System.Windows.Forms.Button buttonRemoveAttachment;
        private System.Windows.Forms.Label labelFrom;
    }
}
