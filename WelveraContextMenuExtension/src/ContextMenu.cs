/*
 * Builds the Windows shell context menu shown for any selected file or folder, with a fixed test
 * entry and, when the ShellClient reports a connection, entries that hand the selection to that
 * client. CreateMenu picks the entries from the number of selected paths, and each entry's click
 * handler calls ShellClient.execute with a command name and a path or JSON-encoded path list.
 * Exceptions are written to the Windows Application event log. createVersions can also build a
 * submenu from a JSON array returned by ShellClient.getAction.
 */
using Welvera.ShellCommunication;
using Welvera.Utils;
using Newtonsoft.Json.Linq;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Welvera.ContextMenuExtension
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    public class ContextMenu : SharpContextMenu
    {
        /// <summary>
        /// Created once per menu instance and shared by menu building and every click handler.
        /// </summary>
        ShellClient client;

        public ContextMenu()
        {
            client = new ShellClient();
        }

        /// <summary>
        /// Always returns true, so the menu is offered for every selection.
        /// </summary>
        protected override bool CanShowMenu()
        {
            try {
                return true;
            }
            catch(Exception ex) {
                logEvent(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Registers the event source in the Application log on first use, then writes the message
        /// as an error entry.
        /// </summary>
        public void logEvent(string message)
        {
            String sSource = "Welvera";
            if (!EventLog.SourceExists(sSource))
                EventLog.CreateEventSource(sSource, "Application");
            EventLog.WriteEntry(sSource, message, EventLogEntryType.Error);
        }
        
        private void showTestMessage()
        {
            MessageBox.Show("Test");
        }

        protected override ContextMenuStrip CreateMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();

            ToolStripMenuItem testItem = new ToolStripMenuItem
            {
                Text = "Just test of Welvera"
            };

            testItem.Click += (sender, args) => showTestMessage();
            menu.Items.Add(testItem);
            
            // The connection is checked only while the menu is built, so a click may still run
            // after the client has disconnected; when it is not connected, only the test entry
            // appears.
            if (client.isConnected())
            {
                try {
                    string path = null;
                    List<string> paths = new List<string>();

                    foreach (var selectedPath in SelectedItemPaths)
                    {
                        paths.Add(selectedPath);
                    }

                    // Only an exactly-single selection sets path; zero or several selected items
                    // leave it null and fall through to the forward entry.
                    if(paths.Count == 1)
                    {
                        path = paths[0];
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        // Enabled only when there is at least one path and every path passes
                        // FileUtils.isFile, so two selected files enable it while a file plus a
                        // folder disables it.
                        ToolStripMenuItem forwardToItem = new ToolStripMenuItem
                        {
                            Text = "Forward to...",
                            Enabled = paths.Count > 0 && paths.TrueForAll(FileUtils.isFile),
                            Image = Resource.Logo16
                        };
                        forwardToItem.Click += (sender, args) => forwardTo(paths);
                        menu.Items.Add(forwardToItem);

                        return menu;
                    }

                    // For a single folder, isFile is false and both entries below are added but
                    // disabled.
                    bool isFile = FileUtils.isFile(path);

                    ToolStripMenuItem fileVersionsItem = new ToolStripMenuItem
                    {
                        Text = "File Versions...",
                        Enabled = isFile,
                        Image = Resource.Logo16
                    };
                    fileVersionsItem.Click += (sender, args) => fileVersions(path);

                    ToolStripMenuItem emailContentItem = new ToolStripMenuItem
                    {
                        Text = "View Email Content...",
                        Enabled = isFile,
                        Image = Resource.Logo16
                    };
                    emailContentItem.Click += (sender, args) => emailContent(path);

                    menu.Items.Add(fileVersionsItem);
                    menu.Items.Add(emailContentItem);

                    return menu;
                }
                catch (Exception ex)
                {
                    // Returning null drops the whole menu, including the test entry already added.
                    logEvent(ex.ToString());
                    return null;
                }
            }
            else
            {
                return menu;
            }
        }

        /// <summary>
        /// The entry is disabled when getAction returns null or the message does not decode to a
        /// JSON array; otherwise each array element becomes one submenu entry labelled with its
        /// string value.
        /// </summary>
        private ToolStripMenuItem createVersions(string path)
        {
            try {
                ToolStripMenuItem versionsItem = new ToolStripMenuItem
                {
                    Text = "Versions",
                    Enabled = FileUtils.isFile(path)
                };

                ShellAction result = client.getAction("versions", path);

                if (result != null)
                {
                    JArray array = JSONUtils.decode<JArray>(result.message);

                    if (array != null)
                    {
                        // Each element is converted to string, so an array such as ["v1","v2"]
                        // yields two submenu entries.
                        foreach (string item in array)
                        {
                            ToolStripMenuItem versionItem = new ToolStripMenuItem
                            {
                                Text = item
                            };
                            versionsItem.DropDownItems.Add(versionItem);
                        }
                    }
                    else
                    {
                        versionsItem.Enabled = false;
                    }
                }
                else
                {
                    versionsItem.Enabled = false;
                }

                return versionsItem;
            }
            catch (Exception ex)
            {
                logEvent(ex.ToString());
                return null;
            }
        }

        private void forwardTo(List<string> paths)
        {
            // The whole selection is sent as a single JSON-encoded list rather than one call per
            // path.
            this.client.execute("forward_to", JSONUtils.encode(paths));
        }

        private void emailContent(string path)
        {
            this.client.execute("email_content", path);
        }

        private void fileVersions(string path)
        {
            this.client.execute("file_versions", path);
        }


    }
}
