/*
 * Runs the system tray icon for the application. A list of IconState entries decides which icon
 * and tooltip show: the highest priority wins, and the most recently added entry wins within a
 * priority. AddState and ReleaseState change that list under a lock on the list itself, and each
 * change recomputes the icon. Icon, tooltip and balloon updates made from other threads are passed
 * to the thread that built uiThread. Nothing reacts to clicks until Display runs. A left click
 * first lets the states act on it, then either toggles the received-files window after a short
 * delay or, when a second click follows quickly, opens the storage folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvera.Models;
using Welvera.Properties;
using Welvera.Views;
using Microsoft.Win32;
using log4net;

namespace Welvera.NotifyIcon
{
    class WelveraAppIcon : IDisposable
    {
        /// <summary>
        /// Double-click window in milliseconds. It serves both as the timer interval and as the
        /// largest gap that still counts as a second click.
        /// </summary>
        private const int timeIntervalToShowWelveraRecentFiles = 500;
        private IContainer components;
        /// <summary>
        /// Made on the thread that runs the tray. Mono's tray icon repaints there, so icon, text and
        /// balloon changes from other threads are passed to it.
        /// </summary>
        private readonly Control uiThread = new Control();

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        private readonly System.Windows.Forms.NotifyIcon _notification;

        /// <summary>
        /// Set a day back so the very first click can never count as the second half of a double
        /// click.
        /// </summary>
        private DateTime lastTimeMouseClicked = DateTime.Now.AddDays(-1);
        private System.Windows.Forms.Timer timerForClick = new System.Windows.Forms.Timer();
        private AppIconState _appState = AppIconState.General;


        /// <summary>
        /// One reason to show a given icon. Entries are matched by reference, so releasing a state
        /// needs the same instance that was added.
        /// </summary>
        public class IconState
        {
            public enum Priority { High, Mid, Low }; 
            public AppIconState iconState;
            /// <summary>
            /// Becomes the tooltip while this state is on top; null puts the application name back.
            /// </summary>
            public String additionalText_canBeNull = null;
            public Priority prio = Priority.Mid;
            /// <summary>
            /// Such states are cleared by the next left click on the icon or click on the balloon,
            /// through HandleClickOnStates.
            /// </summary>
            public Boolean autoRemoveThisStateWhenMouseClicked = false;
            public EmailAddress additionalData = null;
        }

        /// <summary>
        /// Every member here locks on this list object before reading or changing it.
        /// </summary>
        public List<IconState> iconStatesList_useLock = new List<IconState>();

        /// <summary>
        /// Non-null only while the received-files window is open; its FormClosed handler resets it.
        /// </summary>
        private FmReceivedFiles showedFormReceivedFiles;

        public WelveraAppIcon()
        {
            _notification = new System.Windows.Forms.NotifyIcon();

            _notification.BalloonTipClicked += _notification_BalloonTipClicked;

            components = new Container();
            // Reading Handle creates the control's window on this thread, which InvokeRequired and
            // BeginInvoke need before they work from other threads.
            IntPtr uiThreadHandle = uiThread.Handle;
            _notification.BalloonTipIcon = ToolTipIcon.Info;
            _notification.BalloonTipTitle = "Welvera notification";
            _notification.ContextMenu = null;
            _notification.ContextMenuStrip = null;
            _notification.Icon = Resources.Logo;
            _notification.Tag = null;
            _notification.Text = Resources.ApplicationName;
            _notification.Visible = false;
        }

        /// <summary>
        /// A balloon click is treated like a left click on the icon whenever any state exists;
        /// whether the click was consumed is ignored here.
        /// </summary>
        private void _notification_BalloonTipClicked(object sender, EventArgs e)
        {
            IconState topIconState = GetTopMostIconState();

            if (topIconState != null)
            {
                HandleClickOnStates();
             
            }
        }

        public void Display()
        {
            try
            {
                // Handlers are attached here rather than in the constructor, so clicks and timer
                // ticks have no effect before Display.
                _notification.MouseDown += _notification_MouseDown;
                _notification.Icon = Resources.Logo;
                _notification.Text = Resources.ApplicationName;
                _notification.Visible = true;
                _notification.ContextMenuStrip = new ContextMenus().Create();

                timerForClick.Interval = timeIntervalToShowWelveraRecentFiles;
                timerForClick.Tick += timerForClick_Tick;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }

        private void _notification_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // When a state consumed the click, the double-click logic is skipped and the click
                // time is not recorded.
                Boolean isFeatureLogicUsingLeftButtonClick = HandleClickOnStates();

                if (isFeatureLogicUsingLeftButtonClick) return;


                DateTime timeAtClick = DateTime.Now;
                TimeSpan ts = timeAtClick - lastTimeMouseClicked;
                int diffInMilliseconds = (int) ts.TotalMilliseconds;

                // Example: clicks at 0 ms and 300 ms. The first starts the timer; the second comes
                // within 500 ms, stops the timer before it ticks and opens the folder. Clicks 600
                // ms apart each end up toggling the window instead.
                if (diffInMilliseconds < timeIntervalToShowWelveraRecentFiles)
                {
                    timerForClick.Stop();
                    try
                    {
                        Utils.FileUtils.openWithShell(Program.preferences.folderLocation);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                    // Pushed back a day so that a third quick click starts a new single-click
                    // cycle rather than opening the folder again.
                    timeAtClick = DateTime.Now.AddDays(-1);
                }
                else
                {
                    timerForClick.Start();
                }
                lastTimeMouseClicked = timeAtClick;
            }
        }

        /**
         * Prio between mouseDown handlers:
         * 1. HandleClickOnStates
         */
        private Boolean HandleClickOnStates()
        {
            Boolean consumedClick = false;  // If a state has been cleared, we release state and trigger action.
            
            
            IconState topIconState = GetTopMostIconState();

            if (topIconState != null)
            {
                // Only an invalid-credential state consumes the click. The message box and
                // preferences run on a new thread so the mouse handler returns at once, and the
                // state's account is handed to the preferences view.
                if (topIconState.iconState == AppIconState.InvalidCredential)
                {
                    consumedClick = true;
                    ThreadStart ts = delegate
                    {
                        MessageBox.Show("Welvera could not login to your email account. Press OK and re-enter your email password.");
                        new ContextMenus().ShowPreferences(topIconState.additionalData);
                    };
                    Thread t = new Thread(ts);
                    t.Start();
                }
            }


            
            // Auto-remove states are cleared even when the click was consumed, including the one
            // that just acted. ReleaseState takes this same lock again, which Monitor allows, and
            // refreshes the icon after each removal.
            lock (iconStatesList_useLock)
            {
                //Lets get rid of all states where we are supposed to auto-clear them when user clicks on the notification icon.
                //Create new list to do that without having modify an array that loops (collection was modified, enumeration operation may not execute)
                List<IconState> statesToRemove = new List<IconState>();

                foreach (IconState currentState in iconStatesList_useLock)
                {
                    if (currentState.autoRemoveThisStateWhenMouseClicked)
                    {
                        statesToRemove.Add(currentState);
                    }
                }

                //Release the marked states.
                foreach (IconState currentState in statesToRemove)
                {
                    ReleaseState(currentState);
                }                
            }


            return consumedClick;
        }


        /// <summary>
        /// Counts the window as visible when this class holds it or when ContextMenus reports
        /// recent files as loaded.
        /// </summary>
        public Boolean IsRecentFilesVisible()
        {
            if (showedFormReceivedFiles != null)
                return true;
            if(ContextMenus.isRecentFilesLoaded)
                return true;
            return false;
        }


        /// <summary>
        /// Ticks only when no second click arrived within the interval. Stopping first makes each
        /// single click act at most once.
        /// </summary>
        private void timerForClick_Tick(object sender, EventArgs e)
        {
            timerForClick.Stop();
            lastTimeMouseClicked = DateTime.Now.AddDays(-1);



            if (showedFormReceivedFiles == null)
            {
                // The flag is set before the window opens so ContextMenus already sees it as
                // loaded.
                ContextMenus.isRecentFilesLoaded = true;

                showedFormReceivedFiles = new FmReceivedFiles();
                showedFormReceivedFiles.FormClosed += showedFormReceivedFiles_FormClosed;
                // ShowDialog blocks until the window closes; FormClosed then clears both the flag
                // and the reference.
                showedFormReceivedFiles.ShowDialog();
            }
            else
            {
                // A single click while the window is open closes it.
                showedFormReceivedFiles.Close();    
            }
        }

        private void showedFormReceivedFiles_FormClosed(object sender, FormClosedEventArgs e)
        {
            ContextMenus.isRecentFilesLoaded = false;
            showedFormReceivedFiles = null;
        }

        /// <summary>
        /// Adding an instance already in the list does nothing; the icon is refreshed only when
        /// something was added.
        /// </summary>
        public void AddState(IconState state)
        {
            lock (iconStatesList_useLock)
            {
                if (!iconStatesList_useLock.Contains(state))
                {
                    iconStatesList_useLock.Add(state);
                    UpdateIconBasedOnListOfStates();
                }
            }
        }
    
        /// <summary>
        /// Null is ignored. Removing an instance that is not in the list still refreshes the icon.
        /// </summary>
        public void ReleaseState(IconState state)
        {
            if (state == null)
                return;
            lock (iconStatesList_useLock)
            {
                iconStatesList_useLock.Remove(state);
                UpdateIconBasedOnListOfStates();
            }
        }

        /// <summary>
        /// For callers that changed fields of a state already in the list, such as its text, which
        /// the list cannot notice by itself.
        /// </summary>
        public void UpdateState_oneOfStatesUpdatedSoUpdateIcon()
        {
            UpdateIconBasedOnListOfStates();
        }


        /// <summary>
        /// An empty list falls back to the General icon with the application name as tooltip.
        /// </summary>
        private void UpdateIconBasedOnListOfStates()
        {
            IconState topIconState = GetTopMostIconState();

            if (topIconState == null)
                ChangeState(AppIconState.General, null);
            else
                ChangeState(topIconState.iconState, topIconState.additionalText_canBeNull);
        }

		/// <summary>
		/// Start of by looking for the most critical icon to show.
		/// </summary>
        public WelveraAppIcon.IconState GetTopMostIconState()
        {
            // Walks a reversed copy so the latest entry wins within a priority. Example: [A Mid, B
            // High, C Mid] gives B; without B it gives C. Null comes back only for an empty list.
            lock (iconStatesList_useLock)
            {
                //Prio high states shall go on top of prio mid states.
                List<IconState> reversedList = new List<IconState>();
                foreach (IconState curItem in iconStatesList_useLock)
                {
                    reversedList.Add(curItem);
                }
                reversedList.Reverse();

				//Priority for error icon states. They should be shown on top of all other states.
				foreach (IconState curItem in reversedList)
				{
					if (curItem.prio == IconState.Priority.High)
						return curItem;
				}
				//Priority for synchronize icon states, second highest.
				foreach (IconState curItem in reversedList)
				{
					if (curItem.prio == IconState.Priority.Mid)
						return curItem;
				}
				//Priority for synchronized icons
				foreach (IconState curItem in reversedList)
				{
					if (curItem.prio == IconState.Priority.Low)
						return curItem;
				}
            }
            //No valid states, so return null.
            return null;
        }

        #region State

        /// <summary>
        /// Each known state maps to its own icon resource, and any other value gets the plain logo.
        /// Exceptions are swallowed, so _appState keeps the new value even when the icon could not
        /// be set.
        /// </summary>
        private AppIconState State
        {
            get { return _appState; }
            set
            {
                try
                {
                    _appState = value;
                    if (_notification != null)
                    {
                        switch (State)
                        {
                            case AppIconState.General:
                                _notification.Icon = Resources.Logo;
                                break;
                            case AppIconState.Connecting:
                                _notification.Icon = Resources.LogoNetworkConnecting32;
                                break;
                            case AppIconState.Connected:
                                _notification.Icon = Resources.LogoNetworkConnected32;
                                break;
                            case AppIconState.Disconnected:
                                _notification.Icon = Resources.LogoNetworkInaccessible32;
                                break;
                            case AppIconState.InvalidCredential:
                                _notification.Icon = Resources.LogoInvalidUser32;
                                break;
                            case AppIconState.Synchronizing:
                                _notification.Icon = Resources.LogoSyncronization32;
                                break;
                            case AppIconState.Synchronized:
                                _notification.Icon = Resources.LogoSynchronized32;
                                break;
                            default:
                                _notification.Icon = Resources.Logo;
                                break;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }


        /// <summary>
        /// The notification text also becomes the tooltip before the balloon shows.
        /// </summary>
        private void ChangeState(AppIconState iconState, string title, string notification, int time)
        {
            ChangeState(iconState, notification);
            DisplayNotification(title, notification, time);
        }
        /// <summary>
        /// A call from another thread is re-posted and returns at once, before the icon has
        /// changed.
        /// </summary>
        private void ChangeState(AppIconState iconState, string text)
        {
            if (uiThread.InvokeRequired)
            {
                uiThread.BeginInvoke((Action)(() => ChangeState(iconState, text)));
                return;
            }
            State = iconState;
            if (text != null)
            {
                // Keeps the tooltip within NotifyIcon's length limit. A 70-character text becomes
                // its first 59 characters plus "...", 62 in all.
                int maxStringLength = 62;
                if (text.Length > maxStringLength)
                {
                    String concatString = "...";
                    text = text.Substring(0, maxStringLength - concatString.Length);
                    text += concatString;
                }
                _notification.Text = text;
            }
            else
            {
                _notification.Text = Resources.ApplicationName;
            }
        }
        /// <summary>
        /// Uses the blocking Invoke, so disposal has finished on the UI thread when this returns.
        /// </summary>
        public void Dispose()
        {
            if (uiThread.InvokeRequired)
            {
                uiThread.Invoke((Action)Dispose);
                return;
            }
            _notification.Dispose();
            timerForClick.Dispose();
        }

        #endregion


        #region Balloon (Display Notification, [x] notify icon)

        /// <summary>
        /// The time is passed to ShowBalloonTip in milliseconds, and every balloon is also logged
        /// at debug level.
        /// </summary>
        private void DisplayNotification(string title, string notification, int time)
        {
            if (uiThread.InvokeRequired)
            {
                uiThread.BeginInvoke((Action)(() => DisplayNotification(title, notification, time)));
                return;
            }
            _notification.BalloonTipIcon = ToolTipIcon.Info;
            _notification.BalloonTipTitle = title;
            _notification.BalloonTipText = notification;
            _notification.ShowBalloonTip(time);
            Logger.Debug(title + ": " + notification);
        }

        #endregion

        #region Events

        private void NotificationBalloonInitialTipClicked(object sender, EventArgs e)
        {
            // show explorer
            try
            {
                // Opens the storage folder through the shell; a failure is only logged.
                Process.Start(Program.preferences.folderLocation);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        #endregion



        /// <summary>
        /// The state gets High priority so it goes to the top of the icon at once, and it clears on
        /// the next click. It is returned so the caller can release it earlier; no account data is
        /// attached.
        /// </summary>
        internal IconState AddStateUntilMouseClicked(AppIconState appIconState, string title, string notification, int time)
        {
            WelveraAppIcon.IconState topMostState = new WelveraAppIcon.IconState();
            topMostState.prio = WelveraAppIcon.IconState.Priority.High;
            topMostState.iconState = appIconState;
            topMostState.additionalText_canBeNull = notification;
            topMostState.autoRemoveThisStateWhenMouseClicked = true;
            AddState(topMostState);

            DisplayNotification(title, notification, time);

            return topMostState;
        }


        internal void ChangeState_OLD_UNUSEDYET(AppIconState appIconState, string p)
        {
        }

        internal void DisplayNotification_OLD_UNUSED_YET(AppIconState appIconState,  string p1, string p2, int p3)
        {
        }

        /// <summary>
        /// Shows a balloon only; the state list and the icon are left as they are.
        /// </summary>
        internal void JustShowNotification(string title, string notification, int time)
        {
            DisplayNotification(title, notification, time);
        }

        /// <summary>
        /// Matches by icon kind over all entries, while ContainsState matches one instance by
        /// reference.
        /// </summary>
        internal Boolean IsAnyOfStatesContains(AppIconState appIconState)
        {
            lock (iconStatesList_useLock)
            {
                foreach (IconState curState in iconStatesList_useLock)
                {
                    if (curState.iconState == appIconState)
                        return true;
                }
            }
            return false;
        }

        internal Boolean ContainsState(IconState state)
        {
            lock (iconStatesList_useLock)
            {
                foreach (IconState curState in iconStatesList_useLock)
                {
                    if (curState == state)
                        return true;
                }
            }
            return false;
        }
    }

}
