using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welvera.Models;
using Welvera.Pool;
using log4net;
using Chilkat;
using System.Xml;
using Welvera.NotifyIcon;
namespace Welvera.Imap
{
    /// <summary>
    /// Keeps one IMAPConnection per email id and checks them all on one 3-second timer. It reads
    /// IDLE events while reconnects succeed. After maxretries failed reconnects it switches that
    /// connection to a UID SEARCH on INBOX at most every 30 seconds.
    /// </summary>
    public class IMAPPoolIdle
    {
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Timer timer;
        private ConcurrentDictionary<string, EmailAddress> emails = new ConcurrentDictionary<string, EmailAddress>();
        private ConcurrentDictionary<string, IMAPConnection> connections = new ConcurrentDictionary<string, IMAPConnection>();

        /// <summary>
        /// Once Tag reaches maxretries+1 the polling path always continues before IdleCheck. The
        /// reset to 0 is never reached there, so the switch to polling holds for that entry.
        /// </summary>
        private int maxretries = 2;

        public IMAPPoolIdle() {

        }

        /// <summary>
        /// Connect's result is not checked. A connection that is not logged in goes through the
        /// timer's reconnect path. If Connect throws, the address is not added.
        /// </summary>
        public void addEmail(EmailAddress email)
        {
            try
            {
                IMAPConnection connection = new IMAPConnection(email);
                bool isAuthInvalid;
                connection.Connect(true, out isAuthInvalid);

                // TryAdd keeps the first entry for an id. A second call with the same id leaves
                // the earlier connection in the dictionary and closes the new one.
                emails.TryAdd(email.id.ToString(), email);
                if (!connections.TryAdd(email.id.ToString(), connection))
                {
                    connection.close();
                }
                //Start the IDLE loop Timer in the requested IMAP.
                startImapIdle();
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }

        }

        /// <summary>
        /// Returns the primary address if any, else whichever entry enumeration yields first, or
        /// null when empty.
        /// </summary>
        public EmailAddress getEmail()
        {
            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                EmailAddress email = entry.Value;
                if (email.primary)
                {
                    return email;
                }

            }

            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                EmailAddress email = entry.Value;
                return email;

            }

            return null;
        }

        public EmailAddress getEmail(string emailID)
        {
            if (emails.ContainsKey(emailID))
            {
                return emails[emailID];
            }

            return null;
        }

        public List<EmailAddress> getAllEmail()
        {
            List<EmailAddress> all = new List<EmailAddress>();
            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                all.Add(entry.Value);
            }

            return all;
        }

        /// <summary>
        /// To close from extern the email connection. The entry leaves the pool, so the timer
        /// does not reconnect it.
        /// </summary>
        /// <param name="emailID"></param>
        /// <returns></returns>
        public bool close(string emailID)
        {
            bool closed = false;
            // Not under the ticks' lock, which a tick holds for seconds while exit waits here. A
            // tick puts its reconnected entry back only while the old one is still in the pool.
            IMAPConnection connection;
            EmailAddress email;
            emails.TryRemove(emailID, out email);
            if (connections.TryRemove(emailID, out connection))
            {
                closed = connection.close();
            }

            return closed;
        }

        public void closeAll()
        {
            LOGGER.Info("ImapPoolIdle: Close all connections.");
            foreach (KeyValuePair<string, IMAPConnection> entry in connections)
            {
                entry.Value.close();
            }
            // Only connections are cleared. emails keeps its addresses, so getEmail still returns
            // them.
            connections.Clear();
        }

        private void startImapIdle()
        {
            if (timer == null)
            {
                // Created once, on the first addEmail. The first tick runs immediately.
                timer = new Timer(timer_Tick, null, TimeSpan.Zero, TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Keep the timer for the loop idle, 
        /// reconnect and call fetch command it the 
        /// connection is broken.
        /// </summary>
        /// <param name="sender"></param>
        private void timer_Tick(Object sender)
        {
            // Timer ticks can overlap. The lock serialises them, so a slow tick with its sleeps
            // and downloads delays later ones.
            lock (this) {
                foreach (KeyValuePair<string, IMAPConnection> entry in connections)
                {
                    IMAPConnection imap = null;
                    try
                    {
                        if (Program.appIcon != null)
                        {
                            // While the top icon state is one of these, every connection is
                            // skipped untouched until the state changes.
                            Welvera.NotifyIcon.WelveraAppIcon.IconState iconState = Program.appIcon.GetTopMostIconState();
                            if (iconState != null)
                            {
                                //IdleTimer will stop in the following states!
                                if (iconState.iconState == AppIconState.Error_ReadOnlyFileSystem ||
                                    iconState.iconState == AppIconState.Disconnected ||
                                    iconState.iconState == AppIconState.InvalidCredential)
                                {
                                    continue;//Idle again for this item
                                }
                            }
                        }

                        imap = entry.Value;

                        /*TAGS -- to solve IMAP connection problems*/
                        if (entry.Value.Tag == null)
                        {
                            // Tag is the failed-reconnect count, Tag2 the last UID handled by
                            // polling (-1 before the first poll), and Tag3 the last poll time. All
                            // three are copied onto a replacement connection, so they survive
                            // reconnects.
                            entry.Value.Tag = 0;
                        }

                        int counter = (int)entry.Value.Tag; //security counter


                        if (entry.Value.Tag2 == null)
                        {
                            entry.Value.Tag2 = -1;
                        }
                        int lastknownUid = (int)entry.Value.Tag2;//get the last uid downloaded that comes from request ImapCommand.SEARCH


                        //last time fetch query was made [datetime]
                        if (entry.Value.Tag3 == null)
                        {
                            // One day in the past, so the first poll is due at once.
                            entry.Value.Tag3 = DateTime.Now.AddDays(-1);
                        }
                        DateTime lastFetch = (DateTime)entry.Value.Tag3;


                        if (!imap.isConnectedAndLoggedIn())
                        {
                            //closes connection and tries to reconnect
                            
                            imap.close();  //Close connection

                            string key = entry.Key;
                            imap = new IMAPConnection(imap.email);
                            imap.Tag = counter;
                            imap.Tag2 = lastknownUid;
                            imap.Tag3 = lastFetch;
                            // Enumerating a ConcurrentDictionary tolerates this replace under the
                            // same key. An entry that close() took out meanwhile stays out.
                            if (!connections.TryUpdate(key, imap, entry.Value))
                            {
                                continue;
                            }
                            // With maxretries 2, the first and second failures use Connect(true)
                            // and raise the count to 1 and 2. The third sets it to 3 once, logs
                            // once, and switches to polling. Later reconnects use Connect(false).
                            if (counter >= maxretries)
                            {

                                //only once per email loop
                                if (counter == maxretries)
                                {
                                    counter = maxretries + 1;
                                    imap.Tag = counter;
                                    LOGGER.Info("ImapPoolIdle: Idle Timer[" + imap.email.email + "]: no connection with imap during 5 times. Switching from IDLE to another method.");
                                }

                                //if the connection is broken and there is a lot of emails, lost connection
                                Thread.Sleep(1000);

                                LOGGER.Info("ImapPoolIdle: Idle Timer[" + imap.email.email + "]: no connection with imap. Reconnecting...");

                                bool isAuthInvalid;
                                bool success = imap.Connect(false, out isAuthInvalid);
                                if (!success)
                                {
                                    // The count is already stored, so the next tick retries with a
                                    // fresh connection.
                                    continue;//Idle again for this item
                                }

                            }
                            else
                            {
                                counter++;
                                imap.Tag = counter;

                                Thread.Sleep(1000);

                                LOGGER.Info("ImapPoolIdle: Idle Timer[" + imap.email.email + "]: no connection with imap. Reconnecting...");

                                //tries to connect again
                                bool success = false;
                                bool isAuthInvalid;
                                success = imap.Connect(true, out isAuthInvalid);
                                if (!success)
                                {
                                    continue;//Idle again for this item
                                }

                            }
                        }


                        //After maxretries failed reconnections no longer use IDLE
                        if (counter == maxretries + 1)
                        {
                            //INBOX

                            //query for new messages
                            //https://tools.ietf.org/html/rfc3501#section-6.4.4
                            //ex.: a282 SEARCH UID 49:*

                            TimeSpan difTime = DateTime.Now - lastFetch;
                            // The effective interval is rounded up to the next 3-second tick.
                            if (difTime.TotalSeconds > 30)
                            {
                                //force command every 30 seconds
                                lastFetch = DateTime.Now;
                                imap.Tag3 = lastFetch;
                                if (ImapOperations.selectMailBox("INBOX", imap, true))
                                {
                                    if (lastknownUid == -1)
                                    {
                                        // The first poll starts at the newest existing UID, so
                                        // mail already in INBOX is not downloaded. Example:
                                        // UidNext 50 gives the search "UID 49:*".
                                        lastknownUid = imap.imap.UidNext-1;
                                        imap.Tag2 = lastknownUid;
                                    }
                                    string command = "UID " + lastknownUid.ToString() + ":*";
                                    MessageSet uids =  imap.imap.Search(command, true);

                                    if (uids != null)
                                    {
                                        for (int i = 0; i < uids.Count; i++)
                                        {
                                            int uid = uids.GetId(i);
                                            // In IMAP, "n:*" always includes the highest UID, so
                                            // the result holds lastknownUid itself when nothing is
                                            // new. That UID is skipped.
                                            if (uid != lastknownUid)
                                            {
                                                //we don't have a receieved message, in this case download it via code!!
                                                ImapOperations op = new ImapOperations();
                                                LOGGER.Info("ImapPoolIdle: Idle Timer[" + imap.email.email + "]: download uid " + uid + " via CheckForNewEmail call");
                                                op.DownloadFile_byIndexFromImapIdleCommand(uid, "INBOX", imap.email, true);
                                                lastknownUid = uid;
                                                // Advanced after each download, so if a later
                                                // download throws, the next poll resumes after the
                                                // last one done.
                                                imap.Tag2 = lastknownUid;// we must always save this pointer to know where we are imap
                                            }
                                        }
                                    }
                                }
                            }
                            continue;
                        }

                        // non-blocking check for any async events.
                        string idleResponse = imap.imap.IdleCheck(1000);

                        if (string.IsNullOrEmpty(idleResponse))
                        {
                            continue;
                        }
                        else
                        {
                            // Any IDLE response resets the failure count.
                            imap.Tag = 0;//reset the counter
                        }


                        LOGGER.Debug("Idle Timer[" + imap.email.email + "]: " + idleResponse);
                        //gets the resultant xml and parses
                        if (idleResponse.Length > 15)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(idleResponse);
                            XmlNodeList existsNodes = doc.GetElementsByTagName("exists");
                            foreach (XmlNode exists in existsNodes)
                            {
                                // Each "exists" value is passed as a number in INBOX with false,
                                // whereas the polling path passes a UID with true.
                                int index = Int32.Parse(exists.InnerText);
                                ImapOperations op = new ImapOperations();
                                LOGGER.Info("ImapPoolIdle: Idle Timer[" + imap.email.email + "]: download index " + index + " via IDLE command call");
                                op.DownloadFile_byIndexFromImapIdleCommand(index, "INBOX", imap.email, false);
                            }
                        }


                    }
                    catch (Exception e)
                    {
                        // Only this connection's failure is logged. The rest of the tick
                        // continues.
                        LOGGER.Error(e.Message, e);
                    }
                }
            }
        }
    }
}
