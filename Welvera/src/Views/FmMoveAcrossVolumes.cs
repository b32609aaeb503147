using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Welvera.Utils;

namespace Welvera.Views
{
    /// <summary>
    /// Copies the Welvera folder tree to a folder on another volume, file by file with a progress
    /// bar, then closes, with OK once all was copied. The caller deletes the old folder only then.
    /// </summary>
    public class FmMoveAcrossVolumes : Form
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string from;
        private readonly string to;
        private Label labelFile;
        private ProgressBar progressBar;

        public FmMoveAcrossVolumes(string from, string to)
        {
            this.from = from;
            this.to = to;

            Text = "Moving Welvera folder";
            Icon = Properties.Resources.Logo;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 80);

            labelFile = new Label { Location = new Point(12, 12), Size = new Size(396, 20), AutoEllipsis = true };
            progressBar = new ProgressBar { Location = new Point(12, 40), Size = new Size(396, 23) };
            Controls.Add(labelFile);
            Controls.Add(progressBar);

            Shown += (sender, e) => new Thread(copy) { IsBackground = true }.Start();
        }

        private void copy()
        {
            bool copied = false;
            try
            {
                string[] files = Directory.GetFiles(from, "*", SearchOption.AllDirectories);
                this.ControlInvoke(() => progressBar.Maximum = Math.Max(files.Length, 1));

                Directory.CreateDirectory(to);
                foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                {
                    Directory.CreateDirectory(Path.Combine(to, dir.Substring(from.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)));
                }

                for (int i = 0; i < files.Length; i++)
                {
                    string relative = files[i].Substring(from.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    this.ControlInvoke(() => labelFile.Text = relative);
                    File.Copy(files[i], Path.Combine(to, relative), true);
                    int done = i + 1;
                    this.ControlInvoke(() => progressBar.Value = done);
                }
                copied = true;
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                this.ControlInvoke(() => MessageBox.Show("Failed to copy contents of old directory to a new place. Error details: " + ex.Message));
            }
            this.ControlInvoke(() => DialogResult = copied ? DialogResult.OK : DialogResult.Cancel);
        }
    }
}
