/*
 * Builds a context menu whose items open the configured folder, the received-files window,
 * preferences and the about box, plus change-user and exit actions. The received-files and
 * preferences windows each run on their own background STA thread. Static flags stop a second copy
 * from opening while one is open. Both the change-user and exit paths first start a thread that
 * kills the process after about five seconds, so the process ends then whatever the rest of the
 * shutdown does.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Welvera;
using Welvera.Views;
using Welvera.DB;
using Welvera.Utils;
using Welvera.Cache;
using Welvera.Models;

namespace Welvera
{
    public class ContextMenus
    {
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Shared by every ContextMenus instance. Each flag is true while its window is open. The
        /// received-files and preferences flags are also cleared when their thread catches an
        /// exception.
        /// </summary>
        public static bool isPreferencesLoaded = false;
        public static bool isAboutLoaded = false;
        public static bool isRecentFilesLoaded = false;

        /// <summary>
        /// Builds a fresh menu on each call. Two separators split it into three groups: folder and
        /// received files, then preferences, then change user, about and exit.
        /// </summary>
        public ContextMenuStrip Create() 
        {
            ContextMenuStrip menu = new ContextMenuStrip();
			
            ToolStripMenuItem miOpenFolder = new ToolStripMenuItem();
            miOpenFolder.Text = "Open Welvera folder";
            miOpenFolder.Click += new EventHandler(OpenFolder_Click);
            miOpenFolder.Font = new Font(miOpenFolder.Font, FontStyle.Bold);
            menu.Items.Add(miOpenFolder);

            ToolStripMenuItem miFileActivity = new ToolStripMenuItem();
            miFileActivity.Text = "Recently Received Files";
            miFileActivity.Click += new EventHandler(miFileActivityClick);
            menu.Items.Add(miFileActivity);

            ToolStripSeparator hr1 = new ToolStripSeparator();
            menu.Items.Add(hr1);

            ToolStripMenuItem miPreferences = new ToolStripMenuItem();
            miPreferences.Text = "Preferences...";
            miPreferences.Click += new EventHandler(Preferences_Click);
            menu.Items.Add(miPreferences);
            
            hr1 = new ToolStripSeparator();
            menu.Items.Add(hr1);

            ToolStripMenuItem miChangeUser = new ToolStripMenuItem();
            miChangeUser.Text = "Change User";
            miChangeUser.Click += new EventHandler(ChangeUserClick);
            menu.Items.Add(miChangeUser);

            ToolStripMenuItem miAbout = new ToolStripMenuItem();
            miAbout.Text = "About";
            miAbout.Click += new EventHandler(About_Click);
            menu.Items.Add(miAbout);

            ToolStripMenuItem miExit = new ToolStripMenuItem();
            miExit.Text = "Exit";
            miExit.Click += new EventHandler(Exit_Click);
            menu.Items.Add(miExit);

            return menu;
		}

        private void miFileActivityClick(object sender, EventArgs e)
        {
             if (!isRecentFilesLoaded) {
                // Set before the thread starts, so a second quick click finds it set.
                isRecentFilesLoaded = true;
                // The dialog blocks this thread until it closes, and then the flag is cleared. The
                // flag is also cleared in the catch if building or showing the form throws, so the
                // item works again afterwards.
                ThreadStart loadFileActivity = () =>
                {
                    try
                    {
                        using (FmReceivedFiles frm = new FmReceivedFiles())
                        {
                            frm.ShowDialog();
                        }
                        isRecentFilesLoaded = false;
                    }
                    catch (Exception ex)
                    {
                        isRecentFilesLoaded = false;
                        LOGGER.Error(ex.Message, ex);
                    }
                        
                };
                Thread loadFileActivity_thread = new Thread(loadFileActivity);
                // Windows Forms needs a single-threaded apartment. A background thread does not
                // keep the process running once the foreground threads end.
                loadFileActivity_thread.IsBackground = true;
                loadFileActivity_thread.SetApartmentState(ApartmentState.STA);
                loadFileActivity_thread.Start();
             }
        }
			
        private void autoRun_Click(object sender, EventArgs e)
        {
        }

		private void Preferences_Click(object sender, EventArgs e)
		{
            ShowPreferences(null);
		}

        /// <summary>
        /// Public so other code can open preferences on a given address. While the flag is set, the
        /// call does nothing, even if a different address was asked for.
        /// </summary>
        public void ShowPreferences(EmailAddress addressToEdit_orNull)
        {
            if (!isPreferencesLoaded)
            {
                // Set before the thread starts, so a second quick click finds it set.
                isPreferencesLoaded = true;
                ThreadStart preferencesPanel = () =>
                {
                    try
                    {
                        // This owner is invisible: minimized and absent from the taskbar. Showing
                        // it and toggling TopMost on then off raises it to the top of the window
                        // order, so the dialog it owns opens in front of other windows.
                        Form parentFormWhichIsNotVisible = new Form()
                        {
                            ShowInTaskbar = false,
                            WindowState = FormWindowState.Minimized,
                            StartPosition = FormStartPosition.CenterScreen,
                            Icon = Welvera.Properties.Resources.Logo,
                        };
                        parentFormWhichIsNotVisible.Show();
                        parentFormWhichIsNotVisible.TopMost = true;
                        parentFormWhichIsNotVisible.TopMost = false;

                        //now, show the screen.
                        using (FormPreferences formPreferences = new FormPreferences())
                        {
                            formPreferences.SetAddressToEdit(addressToEdit_orNull);
                            // The close handler disposes the form and clears the flag. The flag is
                            // cleared once more after ShowDialog returns.
                            formPreferences.FormClosed += new FormClosedEventHandler(formPreferences_FormClosed);
                            formPreferences.ShowDialog(parentFormWhichIsNotVisible);
                        }
                        isPreferencesLoaded = false;
                        parentFormWhichIsNotVisible.Dispose();
                    }
                    catch (Exception ex)
                    {
                        isPreferencesLoaded = false;
                        LOGGER.Error(ex.Message, ex);
                    }
                };
                Thread loadPreferences = new Thread(preferencesPanel);
                loadPreferences.IsBackground = true;
                loadPreferences.SetApartmentState(ApartmentState.STA);
                loadPreferences.Start();
            }
        }

		/// <summary>
		/// Errors from disposing are swallowed, so the flag is always reset.
		/// </summary>
		private void formPreferences_FormClosed(object sender, FormClosedEventArgs e)
		{
            try
            {
                ((Form)sender).Dispose();
            }
            catch { }
            isPreferencesLoaded = false;
		}
			
		private void OpenFolder_Click(object sender, EventArgs e)
		{
			try
			{
				// Opening a folder path shows it in the file manager. A null folder throws, and
				// the exception is ignored.
				FileUtils.openWithShell(Program.preferences.folderLocation);
			}
			catch (Exception)
			{
			}
		}
			
		/// <summary>
		/// Unlike the other two windows, this runs on the thread that raised the click. ShowDialog
		/// blocks that thread until the box closes, and the flag covers only that span.
		/// </summary>
		private void About_Click(object sender, System.EventArgs e)
		{
            if (!isAboutLoaded) {
                Form parentFormWhichIsNotVisible = new Form()
                {
                    ShowInTaskbar = false,
                    WindowState = FormWindowState.Minimized,
                    StartPosition = FormStartPosition.CenterScreen,
                    Icon = Welvera.Properties.Resources.Logo,
                };
                parentFormWhichIsNotVisible.Show();
                parentFormWhichIsNotVisible.TopMost = true;
                parentFormWhichIsNotVisible.TopMost = false;

                isAboutLoaded = true;
                new FmAbout().ShowDialog(parentFormWhichIsNotVisible);
                parentFormWhichIsNotVisible.Dispose();
                isAboutLoaded = false;
            }
		}
			
		private void ChangeUserClick(object sender, System.EventArgs e)
		{
			if (DialogResult.Yes == DlgQuestion.Show(Welvera.Properties.Resources.tChangeUser, Welvera.Properties.Resources.tLogOut))
			{
				try
				{
                    // The kill timer starts first, so the process still ends within about five
                    // seconds if a later step throws and is only logged.
                    TimeoutForExit();
                    Program.ClearResources();
					// With the settings file gone, the Preferences constructor at the next start
					// keeps its defaults and creates the autostart shortcut.
					File.Delete(Preferences.ConfigFullFileName);
					Application.Restart();
				}
				catch (Exception ex)
				{
					LOGGER.Error(ex.Message, ex);
				}
			}
		}

		private void Exit_Click(object sender, System.EventArgs e)
		{
            // Armed before Program.Exit, so the process ends within about five seconds whatever
            // Exit does.
            TimeoutForExit();
            Program.Exit();
		}
			
        /// <summary>
        /// Starts a foreground thread that waits through five one-second sleeps and then kills the
        /// current process with no further cleanup. An interrupted sleep is caught and the loop
        /// goes on, so there are still five waits, though the total can be shorter.
        /// </summary>
        public static void TimeoutForExit() {
            Thread killerOfProcess = new Thread(new ThreadStart(() =>
            {
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch { /* pass */ }
                }
                Process.GetCurrentProcess().Kill();
            }));
            killerOfProcess.Start();
        }
    }
}
