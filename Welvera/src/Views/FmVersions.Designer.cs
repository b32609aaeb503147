using System.ComponentModel;
using System.Windows.Forms;
namespace Welvera.Views
{
    partial class FmVersions
    {
        private IContainer components;
        private System.Windows.Forms.Panel pButtons;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Panel panelCentral;
        private System.Windows.Forms.ListView listViewVersions;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderSender;
        private System.Windows.Forms.ColumnHeader columnHeaderRecipients;
        private System.Windows.Forms.ColumnHeader columnHeaderDate;
        private System.Windows.Forms.PictureBox pictureBoxLoading;
        private System.Windows.Forms.Button buttonSetCurrent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FmVersions));
            this.pButtons = new System.Windows.Forms.Panel();
            this.buttonSetCurrent = new System.Windows.Forms.Button();
            this.pictureBoxLoading = new System.Windows.Forms.PictureBox();
            this.bCancel = new System.Windows.Forms.Button();
            this.panelCentral = new System.Windows.Forms.Panel();
            this.listViewVersions = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSender = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderRecipients = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDate = new System.Windows.Forms.ColumnHeader();
            this.pButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            this.panelCentral.SuspendLayout();
            this.SuspendLayout();

            this.pButtons.Controls.Add(this.buttonSetCurrent);
            this.pButtons.Controls.Add(this.pictureBoxLoading);
            this.pButtons.Controls.Add(this.bCancel);
            this.pButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pButtons.Location = new System.Drawing.Point(0, 240);
            this.pButtons.Name = "pButtons";
            this.pButtons.Size = new System.Drawing.Size(590, 42);
            this.pButtons.TabIndex = 11;

            this.buttonSetCurrent.Image = global::Welvera.Properties.Resources.btnOk;
            this.buttonSetCurrent.Location = new System.Drawing.Point(395, 9);
            this.buttonSetCurrent.Name = "buttonSetCurrent";
            this.buttonSetCurrent.Size = new System.Drawing.Size(102, 25);
            this.buttonSetCurrent.TabIndex = 13;
            this.buttonSetCurrent.Text = "Set as Current";
            this.buttonSetCurrent.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonSetCurrent.UseVisualStyleBackColor = true;
            this.buttonSetCurrent.Click += new System.EventHandler(this.buttonSetCurrent_Click);

            this.pictureBoxLoading.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLoading.Image")));
            this.pictureBoxLoading.Location = new System.Drawing.Point(276, 3);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new System.Drawing.Size(33, 36);
            this.pictureBoxLoading.TabIndex = 12;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;

            this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Image = global::Welvera.Properties.Resources.btnCancel;
            this.bCancel.Location = new System.Drawing.Point(503, 9);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 25);
            this.bCancel.TabIndex = 9;
            this.bCancel.Text = "Close";
            this.bCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.bCancel.UseVisualStyleBackColor = true;

            this.panelCentral.Controls.Add(this.listViewVersions);
            this.panelCentral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCentral.Location = new System.Drawing.Point(0, 0);
            this.panelCentral.Name = "panelCentral";
            this.panelCentral.Size = new System.Drawing.Size(590, 240);
            this.panelCentral.TabIndex = 12;
            this.listViewVersions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderSender,
            this.columnHeaderRecipients,
            this.columnHeaderDate});
            this.listViewVersions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVersions.FullRowSelect = true;
            this.listViewVersions.GridLines = true;
            this.listViewVersions.Location = new System.Drawing.Point(0, 0);
            this.listViewVersions.MultiSelect = false;
            this.listViewVersions.Name = "listViewVersions";
            this.listViewVersions.OwnerDraw = true;
            this.listViewVersions.Size = new System.Drawing.Size(590, 240);
            this.listViewVersions.TabIndex = 0;
            this.listViewVersions.UseCompatibleStateImageBehavior = false;
            this.listViewVersions.View = System.Windows.Forms.View.Details;
            this.listViewVersions.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.listViewVersions_DrawColumnHeader);
            this.listViewVersions.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.listViewVersions_DrawItem);
            this.listViewVersions.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.listViewVersions_DrawSubItem);
            this.listViewVersions.DoubleClick += new System.EventHandler(this.listViewVersions_DoubleClick);
            this.listViewVersions.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listViewVersions_MouseClick);
            this.listViewVersions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewVersions_MouseDown);
            this.listViewVersions.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewVersions_MouseMove);

            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 160;
            this.columnHeaderSender.Text = "Sender";
            this.columnHeaderSender.Width = 145;
            this.columnHeaderRecipients.Text = "Recipients";
            this.columnHeaderRecipients.Width = 145;
            this.columnHeaderDate.Text = "Date";
            this.columnHeaderDate.Width = 130;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(590, 282);
            this.Controls.Add(this.panelCentral);
            this.Controls.Add(this.pButtons);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FmVersions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Versions";

            this.pButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            this.panelCentral.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
