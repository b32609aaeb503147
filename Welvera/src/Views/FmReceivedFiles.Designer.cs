namespace Welvera.Views {
    partial class FmReceivedFiles {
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
            xButton.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FmReceivedFiles));
            this.bCancel = new System.Windows.Forms.Button();
            this.cListView = new Welvera.View.Custom.CListView();
            this.panelForXButton = new System.Windows.Forms.Panel();
            this.labelWarnErrors = new System.Windows.Forms.Label();
            this.timerUpdateExtraTextToShowForUserIfNoFilesOnList = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.BackColor = System.Drawing.Color.White;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.FlatAppearance.BorderSize = 0;
            this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bCancel.Image = global::Welvera.Properties.Resources.exit;
            this.bCancel.Location = new System.Drawing.Point(426, 13);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(10, 11);
            this.bCancel.TabIndex = 2;
            this.bCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.bCancel.UseVisualStyleBackColor = false;
            // 
            // cListView
            // 
            this.cListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cListView.BackColor = System.Drawing.Color.White;
            this.cListView.Location = new System.Drawing.Point(2, 2);
            this.cListView.Name = "cListView";
            this.cListView.Size = new System.Drawing.Size(450, 396);
            this.cListView.TabIndex = 5;
            // 
            // panelForXButton
            // 
            this.panelForXButton.BackColor = System.Drawing.Color.White;
            this.panelForXButton.Location = new System.Drawing.Point(416, 5);
            this.panelForXButton.Name = "panelForXButton";
            this.panelForXButton.Size = new System.Drawing.Size(32, 32);
            this.panelForXButton.TabIndex = 6;
            // 
            // labelWarnErrors
            // 
            this.labelWarnErrors.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelWarnErrors.BackColor = System.Drawing.Color.White;
            this.labelWarnErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWarnErrors.ForeColor = System.Drawing.Color.Red;
            this.labelWarnErrors.Location = new System.Drawing.Point(243, 2);
            this.labelWarnErrors.Name = "labelWarnErrors";
            this.labelWarnErrors.Size = new System.Drawing.Size(167, 35);
            this.labelWarnErrors.TabIndex = 7;
            this.labelWarnErrors.Text = "label1";
            this.labelWarnErrors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelWarnErrors.Visible = false;
            // 
            // timerUpdateExtraTextToShowForUserIfNoFilesOnList
            // 
            this.timerUpdateExtraTextToShowForUserIfNoFilesOnList.Interval = 1000;
            this.timerUpdateExtraTextToShowForUserIfNoFilesOnList.Tick += new System.EventHandler(this.timerUpdateExtraTextToShowForUserIfNoFilesOnList_Tick);
            // 
            // FmReceivedFiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(67)))), ((int)(((byte)(119)))), ((int)(((byte)(179)))));
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(454, 400);
            this.Controls.Add(this.labelWarnErrors);
            this.Controls.Add(this.panelForXButton);
            this.Controls.Add(this.cListView);
            this.Controls.Add(this.bCancel);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FmReceivedFiles";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Received Files";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FmReceivedFiles_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bCancel;
        private View.Custom.CListView cListView;
        private System.Windows.Forms.Panel panelForXButton;
        private System.Windows.Forms.Label labelWarnErrors;
        private System.Windows.Forms.Timer timerUpdateExtraTextToShowForUserIfNoFilesOnList;


    }
}
