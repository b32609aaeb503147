/*
 * Wraps one Chilkat IMAP session for a single email account and brings it from nothing to a
 * logged-in state in Connect. Connect sets timeouts, unlocks the component, and picks the server
 * from the account's own settings or, when imapId is positive, from the cached protocol table. It
 * then logs in by password or by an XOAUTH token, and either selects INBOX and enters IDLE or
 * creates the account's storage folder. Most failures after the unlock disconnect and set imap to
 * null, so the next Connect builds a new Chilkat object. close, isConnected and
 * isConnectedAndLoggedIn all read the same imap field, and a static counter shared by all
 * instances appears only in log lines.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using log4net;
using Welvera.Models;
using Welvera.Cache;
using Welvera.Pool;
using Chilkat;

namespace Welvera.Imap
{
    public class IMAPConnection
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Seconds; Connect copies it into both ConnectTimeout and ReadTimeout for ordinary,
        /// non-IDLE sessions.
        /// </summary>
        protected static readonly int TIMEOUT = 60;
        /// <summary>
        /// Replaces TIMEOUT when Connect is asked for an IDLE session, and so also becomes that
        /// session's read timeout.
        /// </summary>
        protected static readonly int TIMEOUT_IDLE = 20;
        /// <summary>
        /// Shared by every instance and changed only through Interlocked, so concurrent Connect and
        /// close calls do not lose updates; it is only written into debug messages here.
        /// </summary>
        private static long activeConnections = 0;

        /// <summary>
        /// Opaque slots that this class never reads or writes.
        /// </summary>
        public object Tag;
        public object Tag2;
        public object Tag3;

        /// <summary>
        /// Account settings that Connect reads: host, port, ssl, credentials, imapId and storage
        /// folder.
        /// </summary>
        public EmailAddress email { get; set; }
        /// <summary>
        /// A fresh GUID per instance, so two connections to the same account still get different
        /// keys.
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// Null until the first Connect and reset to null after most failed attempts; isConnected
        /// treats null as not connected.
        /// </summary>
        public Chilkat.Imap imap { get; set; }
        /// <summary>
        /// Mailbox chosen by the last Connect that got past login: INBOX for IDLE sessions,
        /// otherwise the account's emailStorage.
        /// </summary>
        public string folder { get; set; }

        public IMAPConnection(EmailAddress email){
            key = System.Guid.NewGuid().ToString();
            this.email = email;
        }

        /// <summary>
        /// Returns true only after connecting, authenticating and either entering IDLE or issuing
        /// CREATE for the storage folder. invalidPasswordError turns true only for a password login
        /// failure that is neither a too-many-connections reply nor a missing-socket error, which
        /// lets callers tell bad credentials apart from other trouble. An object kept from an
        /// earlier call is reused, so Connect after close reconnects the same Chilkat instance.
        /// </summary>
        public bool Connect(bool idle, out bool invalidPasswordError)
        {
            invalidPasswordError = false;
            try
            {
                // A failed earlier attempt left this null, which forces a new object here.
                if (imap == null)
                {
                    imap = new Chilkat.Imap();
                }
                // Set a timeout, so we don't
                // hang for too long on a slow server.
                imap.AutoFix = true;
                imap.ConnectTimeout = TIMEOUT;
                if (idle)
                {
                    imap.ConnectTimeout = TIMEOUT_IDLE;
                }

                // Reads wait as long as connects, e.g. 20 seconds for IDLE and 60 otherwise.
                imap.ReadTimeout = imap.ConnectTimeout;

                imap.VerboseLogging = true;
                // Fetches on this session leave the server's \Seen flag unchanged.
                imap.PeekMode = true;
                bool success = imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (success != true)
                {
                    IMAPUtils.displayImapErrors(imap);	
                    return false;
                }
                // The counter rises once for each Connect that gets past the unlock, before any
                // contact with the server.
                System.Threading.Interlocked.Increment(ref activeConnections);

                //There is internal set of debugged IMAP email servers 
                //and we show user valid IMAP ID when he creates a new email.
                //However user may also choose custom IMAP ID as it gets back application errors after creation of new email.
                //We cache IMAP ID => when custom IMAP ID is chosen by user => it is not in cache => app gets error...

                bool connected = false;
                EmailProtocol ep;
                // A non-positive imapId means the account carries its own host, port and SSL
                // settings; a positive one points into the cached protocol table.
                if (email.imapId <= 0)
                {
                    LOGGER.Debug("Connecting to " + email.imapName + " using " + email.email+", connection: "+activeConnections);
                    imap.Ssl = email.ssl;
                    // -1 leaves the Port property as it already is.
                    if (email.imapPort != -1)
                    {
                        imap.Port = email.imapPort;
                    }
                    success = imap.Connect(email.imapName);
                    if (success != true)
                    {
                        IMAPUtils.displayImapErrors(imap);
                        imap.Disconnect();
                        imap = null;
                        return false;
                    }
                    connected = true;
                    LOGGER.Debug("Connected to " + email.imapName + " using " + email.email + ", connection: " + activeConnections);
                }
                else
                {
                    // The cached entry is not read again after the refresh request, so a cache
                    // miss leaves connected false and ends in the failure branch below on this
                    // call.
                    ep = DataCache.protocols.get(email.imapId);
                    if(ep == null){
                        //Request for updated email protocols from server
                        Program.wsClient.requestGetEmailProtocols_notOften();
                    }
                    if (ep != null)
                    {
                        LOGGER.Debug("Connecting to " + ep.imap + " using " + email.email + ", connection: " + activeConnections);
                        // Cached entries always connect over SSL on their stored port; the
                        // account's own ssl and port are not used on this path.
                        imap.Ssl = true;
                        imap.Port = (int)ep.imapPort;
                        success = imap.Connect(ep.imap);
                        if (success != true)
                        {
                            IMAPUtils.displayImapErrors(imap);
                            imap.Disconnect();
                            imap = null;
                            return false;
                        }
                        connected = true;   
                        LOGGER.Debug("Connected to " + ep.imap + " using " + email.email + ", connection: " + activeConnections);
                    }
                }

                if (connected)
                {
                    // A null or empty password selects the access-token path below.
                    if (!string.IsNullOrEmpty(email.password))
                    {
                        LOGGER.Debug("Login using " + email.email + " with password");

                        success = imap.Login(email.email, email.password);
                        if (success != true)
                        {
                            string err = IMAPUtils.displayImapErrors(imap);
                            bool noSocketForSending = false;
                            // The server response text returned by displayImapErrors decides the
                            // flag: a too-many-connections reply and Chilkat's 'No socket exists
                            // for sending' error both leave invalidPasswordError false, and any
                            // other login failure counts as bad credentials.
                            if (!err.Contains("Too many simultaneous connections"))
                            {
                                if (!imap.LastErrorText.Contains("No socket exists for sending"))
                                {
                                    invalidPasswordError = true;
                                }
                                else
                                {
                                    noSocketForSending = true;
                                }
                            }

                            string imapState = "";
                            if (imap == null)
                            {
                                imapState = "null";
                            }
                            else
                            {
                                imapState = "not null";
                            }

                            if (invalidPasswordError)
                            {
                                LOGGER.Info("Login using " + email.email + " failed - invalid credentials. Imap variable is " + imapState);
                            }
                            else if (noSocketForSending)
                            {
                                LOGGER.Info("Login using " + email.email + " failed - no sockeet for sending!!. Imap variable is " + imapState);
                            }
                            else
                            {
                                LOGGER.Info("Login using " + email.email + " failed - too many connections - thats say IMAP server to us!!. Imap variable is " + imapState);
                            }
                            

                            imap.Disconnect();
                            imap = null;
                            return false;
                        }
                    }
                    else
                    {

                        // The access token is UTF-8 encoded and sent in Base64 as the only
                        // argument of a raw AUTHENTICATE XOAUTH command; success is judged only by
                        // isOkReply on the raw reply text.
                        byte[] textAsBytes = System.Text.Encoding.UTF8.GetBytes(email.accessToken);
                        string base64Str = Convert.ToBase64String(textAsBytes);
                        LOGGER.Debug("Login  using " + email.email + " with access token");
                        string response = imap.SendRawCommand("AUTHENTICATE XOAUTH " + base64Str);
                        LOGGER.Debug("Oauth login response: " + response);
                        if (!IMAPUtils.isOkReply(response))
                        {
                            imap.Disconnect();
                            imap = null;
                            return false;
                        }
                    }
                    // Once IdleStart succeeds the session stays in the IMAP IDLE state, in which
                    // the server takes no other command until IDLE is ended.
                    if (idle)
                    {
                        this.folder = "INBOX";
                        success = imap.SelectMailbox(this.folder);
                        if (success)
                        {
                            bool idleStarted = imap.IdleStart();
                            if (idleStarted != true)
                            {
                                LOGGER.Info("IMAPConnection: Error starting IdleStart(), Error string: " + imap.LastErrorText);
                                imap.Disconnect();
                                imap = null;
                                return false;
                            }
                        }
                        else
                        {
                            IMAPUtils.displayImapErrors(imap);
                            imap.Disconnect();
                            imap = null;
                            return false;
                        }
                    }
                    else
                    {
                        // CREATE's result is stored but never tested, so a NO reply for a folder
                        // that already exists does not fail Connect. The folder is created but not
                        // selected.
                        this.folder = email.emailStorage;
                        success = imap.CreateMailbox(this.folder);
                    }
                }
                else
                {
                    LOGGER.Error("Failed to connect to " + email.email + ".");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                imap.Disconnect();
                imap = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnects only a live session but always lowers the shared counter, and keeps the
        /// Chilkat object so a later Connect reuses it.
        /// </summary>
        public bool close()
        {
            try
            {
                if (isConnected())
                {
                    imap.Disconnect();
                }
                System.Threading.Interlocked.Decrement(ref activeConnections);
                return true;
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                return false;
            }
        }

        public bool isConnected()
        {
            return this.imap != null && this.imap.IsConnected();
        }
        /// <summary>
        /// A session that is connected but has no non-empty LoggedInUser, for example one not yet
        /// past login, returns false.
        /// </summary>
        public bool isConnectedAndLoggedIn()
        {
            if (isConnected() && this.imap.LoggedInUser != null && this.imap.LoggedInUser != "")
            {
                return true;
            }
            return false;
        }

        

    }
}
