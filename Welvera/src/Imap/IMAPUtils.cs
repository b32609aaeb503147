/*
 * Static IMAP and SMTP helpers built around pooled IMAPConnection sessions, each borrowed per
 * account from an ObjectPool and handed back in a finally block. Searches for an attachment's
 * message try, in order, the stored UID, the Message-Id header, the subject, the send date and a
 * full folder scan. Each search accepts a candidate only when its Message-Id header equals the
 * file's exactly, then fetches the whole message by UID. checkEmail tests credentials on a session
 * of its own outside any pool. The sendEmail overloads send through Chilkat's MailMan, and
 * displayImapErrors pulls the server response out of Chilkat's error XML for logging and for
 * callers that inspect it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using Chilkat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Xml;
using Welvera.Pool;
using Welvera.Models;
using Welvera.Utils;
using Welvera.Cache;
using Welvera.NotifyIcon;

namespace Welvera.Imap
{
    public class IMAPUtils
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the earlier of the Date header time and the server's internal arrival time, or
        /// -1 for a null email. Example: a message dated 10:00 that the server recorded at 10:05
        /// yields 10:00, while one whose Date header runs ahead of its arrival yields the arrival
        /// time. When the internal date is absent or cannot be parsed, the header time is returned.
        /// </summary>
        public static long GetUnixTimeOfEmail(Chilkat.Email email)
        {
            if (email == null)
            {
                return -1;
            }
            long emailEmailTs = DateUtil.convertToTimestamp(email.EmailDate);

            long emailIMAPInternalTs = emailEmailTs;
            try
            {
                /*
                 * If this property is present, then the returned IMAP4rev1 ENVELOPE structure will be extended to include the following fields that are not part of IMAP4rev1 .
                 * The following fields can be accessed using the GetHeaderField method.
                 * Because not all IMAP servers return these values, these fields may return NULL when an email is fetched from an IMAP server.
                 * ckx-imap-internaldate:
                 *      The internal date is the date and time that the email arrived at the server (the date and time of delivery).
                 *      This is not the same as the date and time that the email was last modified. See RFC 3501 for details.
                 */
                string internalDateTime = email.GetHeaderField("ckx-imap-internaldate");
                //  30-Sep-2011 13:58:59 +0000
                if (internalDateTime != null)
                {
                    // Parse applies the offset carried in the server text and yields local time,
                    // which ToUniversalTime turns into UTC; a parse exception is swallowed by the
                    // empty catch, keeping the header time.
                    DateTime parsedDateTime = DateTime.Parse(internalDateTime).ToUniversalTime();
                    emailIMAPInternalTs = DateUtil.convertToTimestamp(parsedDateTime);
                }
            }
            catch
            {
            }
            if (emailIMAPInternalTs < emailEmailTs)
            {
                return emailIMAPInternalTs;
            }
                
            return emailEmailTs;
        }


        /// <summary>
        /// A raw command's reply holding an OK status line, tagged or not ("a1 OK ..." or "OK ...").
        /// </summary>
        public static bool isOkReply(string reply)
        {
            // Multiline lets ^ match at the start of any line, so untagged data lines before the
            // final tagged status do not hide an OK. \b rejects words like OKAY, and an untagged
            // '* OK' line also matches because '*' satisfies \S+. A null reply returns false.
            return reply != null && System.Text.RegularExpressions.Regex.IsMatch(reply, @"^(\S+ )?OK\b", System.Text.RegularExpressions.RegexOptions.Multiline);
        }

        /// <summary>
        /// Tests an account against a given server entry on a fresh session: connect, authenticate
        /// by password or XOAUTH token, then disconnect, returning true only if authentication
        /// succeeded. A failed password login also sets the application icon's InvalidCredential
        /// state, with the account attached as additionalData, when the icon exists. No pool is
        /// involved, so a pool connection is never touched here.
        /// </summary>
        public static  bool checkEmail(EmailAddress email, EmailProtocol emailP)
        {
            Chilkat.Imap imap = null;
            try
            {
                imap = new Chilkat.Imap();
                // Set a timeout (approx. 10 seconds), so we don't
                // hang for too long on a slow server.
                imap.AutoFix = true;
                // ReadTimeout is left at its default on this session.
                imap.ConnectTimeout = 10;
                
                Boolean success = imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                if (success != true)
                {
                    IMAPUtils.displayImapErrors(imap);	
                    return false;
                }

                // SSL comes from the account, while host and port come from the protocol entry; -1
                // leaves the Port property unchanged.
                imap.Ssl = email.ssl;
                if (emailP.imapPort != -1)
                {
                    imap.Port = (int)emailP.imapPort;
                }

                success = imap.Connect(emailP.imap);
                if (success != true)
                {
                    displayImapErrors(imap);
                    return false;
                }

                if (!string.IsNullOrEmpty(email.password))
                {
                    LOGGER.Debug("Login using " + email.email + " with password");

                    success = imap.Login(email.email, email.password);
                    if (success != true)
                    {
                        if (Program.appIcon != null)
                        {
                            WelveraAppIcon.IconState state = Program.appIcon.AddStateUntilMouseClicked(AppIconState.InvalidCredential, "Login failed", "Login failed for email " + email.email, 6000);
                            state.additionalData = email;
                        }
                        IMAPUtils.displayImapErrors(imap);	
                        imap.Disconnect();
                        return false;
                    }
                }
                else
                {
                    
                    // Same token encoding and OK test as the XOAUTH path in
                    // IMAPConnection.Connect.
                    byte[] textAsBytes = System.Text.Encoding.UTF8.GetBytes(email.accessToken);
                    string base64Str = Convert.ToBase64String(textAsBytes);
                    LOGGER.Debug("Login  using " + email.email + " with access token");
                    string response = imap.SendRawCommand("AUTHENTICATE XOAUTH " + base64Str);
                    LOGGER.Debug("Oauth login response: "+response);
                    if (!isOkReply(response))
                    {
                        imap.Disconnect();
                        return false;
                    }
                }

                imap.Disconnect();
                return true;
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                if (imap != null)
                {
                    imap.Disconnect();
                }
                return false;   
            }            
        }

        /// <summary>
        /// Borrows an account connection, selects the mailbox and reads NumMessages. Any failure,
        /// including a mailbox that cannot be selected, yields 0, so a return of 0 does not tell an
        /// empty mailbox from an error.
        /// </summary>
        public static int GetMessageCount(string mailbox, string emailId)
        {
            int count = 0;
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(emailId);
            IMAPConnection imap = null;
            try
            {
                // When the pool is null, the exception raised here is caught and the count stays
                // 0.
                imap = conns.Get();
                LOGGER.Debug("GetMessageCount:" + emailId);    
                // NumMessages describes the mailbox that was just selected, so the selection must
                // come first.
                if (imap.imap.SelectMailbox(mailbox))
                {
                    count = imap.imap.NumMessages;
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                count = 0;
            }
            finally
            {
                // Null once the program exits (getConnection gives no pool then).
                if (conns != null) conns.Release(imap);
            }
            return count;
        }
        /// <summary>
        /// CreateMailbox's result is discarded and exceptions are only logged, so the caller gets
        /// no sign of whether the folder now exists.
        /// </summary>
        public static void AddFolder(string name, string emailId)
        {
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(emailId);
            IMAPConnection imap = null;
            try
            {
                imap = conns.Get();
                LOGGER.Debug("AddFolder:" + emailId);
                imap.imap.CreateMailbox(name);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
            }
        }
        /// <summary>
        /// Renames on a pooled connection; the result is discarded and exceptions are only logged.
        /// </summary>
        public static void RenameMailbox(string oldName, string newName, string emailId)
        {
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(emailId);
            IMAPConnection imap = null;
            try
            {
                imap = conns.Get();
                imap.imap.RenameMailbox(oldName, newName);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
            }
        }
        /// <summary>
        /// Selects the mailbox, then deletes it on the same pooled connection; neither result is
        /// checked and exceptions are only logged.
        /// </summary>
        public static void DeleteFolder(string name, string emailId)
        {
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(emailId);
            IMAPConnection imap = null;
            try
            {
                imap = conns.Get();
                LOGGER.Debug("DeleteFolder:" + emailId);
                imap.imap.SelectMailbox(name);
                imap.imap.DeleteMailbox(name);
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
            }
        }

        /// <summary>
        /// Lists every mailbox under the given reference name, using the wildcard *.
        /// </summary>
        public static Mailboxes getFolder(string name, string emailId)
        {
            return getAllFolders(emailId, name, "*");
        }

        /// <summary>
        /// Same listing, rooted at the account's emailStorage from the pool's account record.
        /// </summary>
        public static Mailboxes getFolder(string emailId)
        {
            IMAPPool ipool = Pools.getPool();
            EmailAddress info = ipool.getEmail(emailId);
            return getAllFolders(emailId, info.emailStorage, "*");
        }

        /// <summary>
        /// An empty reference with * lists every mailbox of the account.
        /// </summary>
        public static Mailboxes getAllFolders(string emailId)
        {
            return getAllFolders(emailId, "", "*");
        }

        /// <summary>
        /// Repeats ListMailboxes until it returns a result or Program.pleaseExit is set, waiting 2
        /// seconds between tries. It returns null on exit or on an exception. On a null listing the
        /// connection goes back to the pool before the wait, and the next round takes one from the
        /// pool again.
        /// </summary>
        public static Mailboxes getAllFolders(string emailId, string reference, string wildcard)
        {
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(emailId);
            IMAPConnection imap = null;
            try
            {
                while (!Program.pleaseExit)
                {
                    imap = conns.Get();
                    LOGGER.Debug("getAllFolders[" + emailId + ", " + reference + ", " + wildcard + "]:" + emailId);
                    var mb = imap.imap.ListMailboxes(reference, wildcard);
                    if (mb == null)
                    {
                        conns.Release(imap);
                        displayImapErrors(imap.imap);
                        System.Threading.Thread.Sleep(2000);
                    }
                    else
                    {
                        return mb;
                    }
                } 
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                return null;
            }
            finally
            {
                if (conns != null) conns.Release(imap);
            }
            return null;
        }
        /// <summary>
        /// Selects the file's folder when it is not already selected, or always when
        /// forceChangeFolderToRefreshUids is true, and sets whether fetches download attachments.
        /// It returns false only when the folder cannot be selected under its stored name or under
        /// the INBOX spelling. Forcing makes the server resend the folder's current state before
        /// UIDs are used.
        /// </summary>
        private static bool setResourceSettingsForSearch(AttachmentVersion file, bool attachments, IMAPConnection resource, bool forceChangeFolderToRefreshUids)
        {
            //If the currently selected mailbox has changed (or a refresh is forced), select the file's folder
            if (forceChangeFolderToRefreshUids || !file.emailFolder.Equals(resource.imap.SelectedMailbox))
            {
                string fileEmailFolder = file.emailFolder;
                bool success = resource.imap.SelectMailbox(fileEmailFolder);
                if (!success)
                {
                    // Retry with the spelling from hackInboxFolder, e.g. 'inbox' or '\Inbox'
                    // becomes 'INBOX'; other names come back unchanged and fail again.
                    fileEmailFolder = hackInboxFolder(fileEmailFolder);
                    success = resource.imap.SelectMailbox(fileEmailFolder);
                }
                if (!success)
                {
                    displayImapErrors(resource.imap);
                    return false;
                }
            }
            // Later FetchSingle calls download attachments only when this is true.
            resource.imap.AutoDownloadAttachments = attachments;
            return true;
        }
        /// <summary>
        /// Looks up the file's message by its stored UID in its folder and accepts it only when its
        /// Message-Id equals file.messageId exactly. It then fetches the whole message by UID. It
        /// needs file, file.parent and a non-empty messageId, even though the search itself uses
        /// the UID, and any miss or exception yields null.
        /// </summary>
        private static Chilkat.Email searchByMessageUID(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {
            if (file == null)
            {
                return null;
            }
            if (file.parent == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(file.messageId))
            {
                return null;
            }

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());

            // The download pool is looked up for every pool type because the finally block
            // releases the connection to it as well.
            IMAPPool downloadPool = Pools.getPool(Pools.PoolType.download);
            ObjectPool downloadConns = downloadPool.getConnection(file.parent.emailId.ToString());

            IMAPConnection imap = null;
            try
            {
                if(type != Pools.PoolType.searchAndDownload)
                {
                    imap = conns.Get();
                }
                else //searchAndDownload => try to reuse opened conn from the download pool
                {
                    imap = conns.Get(false, downloadConns, false);
                }

                LOGGER.Debug("searchByMessageID[" + file.parent.AbsolutPath() + "]:" + file.messageId);
                if(!setResourceSettingsForSearch(file, attachments, imap, true))
                {
                    return null;
                }
                //From http://buildbot.chilkatsoft.com/chilkatdocs/html/ch_imap.htm
                //  To search for a message at a specific position in a mailbox use "UID <sequence_num>" Ex: query = "UID 1"
                //  You MUST use UID. Example UID 2913 or UID 1,2,3,4 where 2913 and 1,2,3,4 are (sequence) message numbers
                MessageSet set = imap.imap.Search("UID " + file.messageUid, true);
                // Only headers are fetched for the candidates; the full message is fetched once a
                // candidate passes the Message-Id check.
                Chilkat.EmailBundle messages = imap.imap.FetchHeaders(set);
                if (messages == null)
                {
                    return null;
                }
                for (int i = 0; i < messages.MessageCount; i++)
                {
                    Chilkat.Email email = messages.GetEmail(i);
                    if (email != null)
                    {
                        string id = email.GetHeaderField("Message-Id");
                        // The exact Message-Id check rejects a UID that now belongs to a different
                        // message.
                        if (file.messageId.Equals(id))
                        {
                            //ckx-imap-uid: for the ID of the mesage
                            string uidStr = email.GetHeaderField("ckx-imap-uid");
                            // A missing header converts to 0, while non-numeric text throws and
                            // the catch below turns that into null.
                            int uid = Convert.ToInt32(uidStr);
                            // With true the number is taken as a UID, and attachments follow the
                            // AutoDownloadAttachments value set earlier.
                            Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                            if (fetchedEmail != null)
                            {
                                return fetchedEmail;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
                downloadConns.Release(imap);
            }
            return null;
        }

        /// <summary>
        /// Same flow as searchByMessageUID, but it searches the folder by Message-Id header. When
        /// the server finds nothing, the connection is closed, reconnected and pointed at the
        /// folder again, and the search is repeated, for at most two searches in all.
        /// </summary>
        private static Chilkat.Email searchByMessageID(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {
            if (file == null)
            {
                return null;
            }
            if (file.parent == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(file.messageId))
            {
                return null;
            }

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());
            IMAPConnection imap = null;

            IMAPPool downloadPool = Pools.getPool(Pools.PoolType.download);
            ObjectPool downloadConns = downloadPool.getConnection(file.parent.emailId.ToString());

            try
            {
                if (type != Pools.PoolType.searchAndDownload)
                {
                    imap = conns.Get();
                }
                else //searchAndDownload => try to reuse opened conn from the download pool
                {
                    imap = conns.Get(false, downloadConns, false);
                }

                LOGGER.Debug("searchByMessageID[" + file.parent.AbsolutPath() + "]:" + file.messageId);
                if (!setResourceSettingsForSearch(file, attachments, imap, true))
                {
                    return null;
                }

                //Search by Message-ID didnt use LIKE %% but we need to use == to exactly one message
                //From http://lists.or.id/ImapUserList/0808/3899.shtml
                //  possible solution is that the Message-ID: string is truncated at the end during indexing for saving space
                MessageSet set = null;
                int tryCount = 0;
                // tryCount rises only after an empty result, so two empty searches end the loop.
                while(tryCount < 2)
                {
                    // IMAP HEADER criteria match substrings, so several messages can come back;
                    // the loop below keeps only an exact Message-Id.
                    set = imap.imap.Search("HEADER Message-Id " + file.messageId, true);
                    if (set.Count == 0)
                    {
                        // A full reconnect of this pooled connection: Connect without IDLE also
                        // issues CREATE for the account's storage folder, and a failed Connect
                        // skips the forced reselect before the 100 ms pause.
                        imap.close();
                        bool invalidPasswordError;
                        bool success = imap.Connect(false, out invalidPasswordError);
                        if (success)
                        {
                            if (!setResourceSettingsForSearch(file, attachments, imap, true))
                            {
                                return null;
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        break;
                    }
                    tryCount++;
                }
                // After two empty searches the empty set is still passed on, no candidate passes
                // the check, and the method ends in null.
                Chilkat.EmailBundle messages = imap.imap.FetchHeaders(set);
                if (messages == null)
                {
                    return null;
                }
                for (int i = 0; i < messages.MessageCount; i++)
                {
                    Chilkat.Email email = messages.GetEmail(i);
                    if (email != null)
                    {
                        string id = email.GetHeaderField("Message-Id");
                        if (file.messageId.Equals(id))
                        {
                            //ckx-imap-uid: for the ID of the mesage
                            string uidStr = email.GetHeaderField("ckx-imap-uid");
                            int uid = Convert.ToInt32(uidStr);
                            Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                            if (fetchedEmail != null)
                            {
                                return fetchedEmail;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
                downloadConns.Release(imap);
            }
            return null;
        }

        /// <summary>
        /// Maps 'inbox' in any letter case, bare or prefixed by one or two backslashes, to 'INBOX'
        /// and returns other names unchanged. A null folder throws.
        /// </summary>
        public static string hackInboxFolder(string folder)
        {
            if (folder.ToLower() == @"\\inbox" || folder.ToLower() == @"\inbox" || folder.ToLower() == "inbox")
            {
                folder = "INBOX";
            }
            return folder;
        }

        /// <summary>
        /// Searches the file's folder by subject and applies the same exact Message-Id check and
        /// UID fetch. Unlike the UID and Message-ID lookups, it selects the folder only when
        /// another one is selected and does not retry under the INBOX spelling.
        /// </summary>
        public static Chilkat.Email searchBySubject(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {
            if (file == null)
            {
                return null;
            }
            if (file.subject == null)
            {
                return null;
            }

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());
            IMAPPool downloadPool = Pools.getPool(Pools.PoolType.download);
            ObjectPool downloadConns = downloadPool.getConnection(file.parent.emailId.ToString());
            
            IMAPConnection imap = null;
            try
            {
                if (type != Pools.PoolType.searchAndDownload)
                {
                    imap = conns.Get();
                }
                else //searchAndDownload => try to reuse opened conn from the download pool
                {
                    imap = conns.Get(false, downloadConns, false);
                }

                LOGGER.Debug("searchBySubject[" + file.parent.AbsolutPath() + "]:" + file.subject);

                // SelectedMailbox holds whatever the borrowed connection last selected, so a
                // connection reused from another task may already be on the right folder.
                if (!file.emailFolder.Equals(imap.imap.SelectedMailbox))
                {
                    bool success = imap.imap.SelectMailbox(file.emailFolder);
                    if (!success)
                    {
                        displayImapErrors(imap.imap);
                        return null;
                    }
                }
                imap.imap.AutoDownloadAttachments = attachments;
                // Backslashes are escaped before quotes, so the backslashes added for quotes are
                // not doubled again; e.g. a"b\c is sent as "a\"b\\c". IMAP SUBJECT also matches
                // substrings, so several candidates may come back.
                MessageSet set = imap.imap.Search("SUBJECT \"" + file.subject.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"", true);
                Chilkat.EmailBundle messages = imap.imap.FetchHeaders(set);
                if(messages == null)
                {
                    return null;
                }
                for (int i = 0; i < messages.MessageCount; i++)
                {
                    Chilkat.Email email = messages.GetEmail(i);
                    if (email != null)
                    {
                        string id = email.GetHeaderField("Message-Id");
                        if (file.messageId.Equals(id))
                        {
                            //ckx-imap-uid: for the ID of the mesage
                            string uidStr = email.GetHeaderField("ckx-imap-uid");
                            int uid = Convert.ToInt32(uidStr);
                            Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                            if (fetchedEmail != null)
                            {
                                return fetchedEmail;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
                downloadConns.Release(imap);
            }
            return null;
        }
        
        /// <summary>
        /// Searches for messages sent on the same day as file.emailDate and applies the exact
        /// Message-Id check and UID fetch. A negative emailDate skips the search and returns null.
        /// </summary>
        private static Chilkat.Email searchByDate(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {
            if (file == null)
            {
                return null;
            }
            if (file.emailDate < 0)
            {
                return null;
            }

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());
            IMAPPool downloadPool = Pools.getPool(Pools.PoolType.download);
            ObjectPool downloadConns = downloadPool.getConnection(file.parent.emailId.ToString());

            IMAPConnection imap = null;
            try
            {
                if (type != Pools.PoolType.searchAndDownload)
                {
                    imap = conns.Get();
                }
                else //searchAndDownload => try to reuse opened conn from the download pool
                {
                    imap = conns.Get(false, downloadConns, false);
                }

                LOGGER.Debug("searchByDate[" + file.parent.AbsolutPath() + "]:" + file.emailDate);

                if (!file.emailFolder.Equals(imap.imap.SelectedMailbox))
                {
                    bool success = imap.imap.SelectMailbox(file.emailFolder);
                    if (!success)
                    {
                        displayImapErrors(imap.imap);
                        return null;
                    }
                }
                imap.imap.AutoDownloadAttachments = attachments;
                DateTime dt = DateUtil.timeStampToDateTime(file.emailDate);
                // SENTON compares only the day of each message's Date header and ignores time and
                // zone, so every message sent that day is a candidate.
                MessageSet set = imap.imap.Search("SENTON "+dt.ToString("dd-MMM-yyyy"), true);
                Chilkat.EmailBundle messages = imap.imap.FetchHeaders(set);
                if(messages == null)
                {
                    return null;
                }
                for (int i = 0; i < messages.MessageCount; i++)
                {
                    Chilkat.Email email = messages.GetEmail(i);
                    if (email != null)
                    {
                        string id = email.GetHeaderField("Message-Id");
                        if (file.messageId.Equals(id))
                        {
                            //ckx-imap-uid: for the ID of the mesage
                            string uidStr = email.GetHeaderField("ckx-imap-uid");
                            int uid = Convert.ToInt32(uidStr);
                            Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                            if (fetchedEmail != null)
                            {
                                return fetchedEmail;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
                downloadConns.Release(imap);
            }
            return null;
        }

        /// <summary>
        /// Last resort: fetches the headers of every message in the file's folder and first tries
        /// the message FindByHeader picks for the file's subject. It then walks the whole bundle
        /// for an exact Message-Id match. Cost grows with folder size, because all headers are
        /// downloaded.
        /// </summary>
        private static Chilkat.Email searchByFolder(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {
            if (file == null)
            {
                return null;
            }
            if (file.emailFolder == null)
            {
                return null;
            }

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());
            IMAPPool downloadPool = Pools.getPool(Pools.PoolType.download);
            ObjectPool downloadConns = downloadPool.getConnection(file.parent.emailId.ToString());

            IMAPConnection imap = null;
            try
            {
                if (type != Pools.PoolType.searchAndDownload)
                {
                    imap = conns.Get();
                }
                else //searchAndDownload => try to reuse opened conn from the download pool
                {
                    imap = conns.Get(false, downloadConns, false);
                }

                LOGGER.Debug("searchByFolder["+file.parent.AbsolutPath()+"]:" + file.emailFolder);

                if (!file.emailFolder.Equals(imap.imap.SelectedMailbox))
                {
                    bool success = imap.imap.SelectMailbox(file.emailFolder);
                    if (!success)
                    {
                        displayImapErrors(imap.imap);
                        return null;
                    }
                }
                imap.imap.AutoDownloadAttachments = attachments;
                DateTime dt = DateUtil.timeStampToDateTime(file.emailDate);
                MessageSet set = imap.imap.Search("ALL", true);
                Chilkat.EmailBundle messages = imap.imap.FetchHeaders(set);
                if(messages == null){
                    return null;
                }
                // FindByHeader yields a single candidate; if its Message-Id differs, the loop
                // below still checks every message.
                Chilkat.Email email = messages.FindByHeader("SUBJECT", file.subject);
                if (email != null)
                {
                    string id = email.GetHeaderField("Message-Id");
                    if (file.messageId.Equals(id))
                    {
                        //ckx-imap-uid: for the ID of the mesage
                        string uidStr = email.GetHeaderField("ckx-imap-uid");
                        int uid = Convert.ToInt32(uidStr);
                        Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                        if (fetchedEmail != null)
                        {
                            return fetchedEmail;
                        }
                    }
                }
                for (int i = 0; i < messages.MessageCount; i++)
                {
                    email = messages.GetEmail(i);
                    if (email != null)
                    {
                        string id = email.GetHeaderField("Message-Id");
                        if (file.messageId.Equals(id))
                        {
                            //ckx-imap-uid: for the ID of the mesage
                            string uidStr = email.GetHeaderField("ckx-imap-uid");
                            int uid = Convert.ToInt32(uidStr);
                            Chilkat.Email fetchedEmail = imap.imap.FetchSingle(uid, true);
                            if (fetchedEmail != null)
                            {
                                return fetchedEmail;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
                downloadConns.Release(imap);
            }
            return null;
        }

        /// <summary>
        /// Defaults to downloading attachments through the searchAndDownload pool.
        /// </summary>
        public static Chilkat.Email search(AttachmentVersion file) {
            return search(file, true, Pools.PoolType.searchAndDownload);
        }

        /// <summary>
        /// Returns null at once when the pool has no connection object for the account. Otherwise
        /// it runs each strategy in turn, each borrowing and returning its own connection, and the
        /// first message found wins. Every strategy applies the same exact Message-Id check, so the
        /// order affects only cost: a UID lookup touches one message, while the folder scan fetches
        /// every header.
        /// </summary>
        public static Chilkat.Email search(AttachmentVersion file, bool attachments, Pools.PoolType type)
        {

            IMAPPool pool = Pools.getPool(type);
            ObjectPool conns = pool.getConnection(file.parent.emailId.ToString());
            if (conns == null)
            {
                return null;
            }

            ///// 1) try using Message UID, then Message-ID
            Chilkat.Email email = searchByMessageUID(file, attachments, type);
            if (email != null)
            {
                return email;
            }
            email = searchByMessageID(file, attachments, type);
            if (email != null)
            {
                return email;
            }

            //Server doesnt respond to search messageID => try to search by other parameters

            ///// 2) subject
            email = searchBySubject(file, attachments, type);
            if (email != null)
            {
                return email;
            }
            ///// 2) SENTON -> we always use oldest date mesage (if we dont know it -> get from server) => date doesnt need to maps with each other
            email = searchByDate(file, attachments, type);
            if (email != null)
            {
                return email;
            }
            ///// 3) -> get message by subject and storage
            email = searchByFolder(file, attachments, type);
            if (email != null)
            {
                return email;
            }


            return null;
        }

        /// <summary>
        /// Finds the message through search, then on a separately borrowed default-pool connection
        /// selects the file's folder without forcing and sets the \Deleted flag. Returns false when
        /// the message is not found or the folder cannot be selected. Only the flag is set and no
        /// expunge is sent here, and exceptions are not caught, so they reach the caller.
        /// </summary>
        public static bool deleteEmail(AttachmentVersion file)
        {
            Chilkat.Email msg = search(file);
            if (msg == null)
            {
                return false;
            }
            LOGGER.Debug("deleteEmail:" + file.parent.emailId.ToString());
            IMAPPool ipool = Pools.getPool();
            ObjectPool conns = ipool.getConnection(file.parent.emailId.ToString());
            

            IMAPConnection imap = null;

            try
            {
                imap = conns.Get();
                // The message's UID holds in its own folder, which this connection may not have selected.
                if (!setResourceSettingsForSearch(file, true, imap, false))
                {
                    return false;
                }
                // SetMailFlag identifies the message by the UID carried in the fetched email,
                // which is why the folder must be selected first.
                return imap.imap.SetMailFlag(msg, "Deleted", 1);
            }
            finally
            {
                if (conns != null) conns.Release(imap);
            }
        }

        /// <summary>
        /// Resolves the account record from the default pool and delegates to the overload below.
        /// </summary>
        public static bool sendEmail(List<Recipient> recipients, string path, string emailID)
        {
            //Send all file data
            IMAPPool ipool = Pools.getPool();
            EmailAddress emailA = ipool.getEmail(emailID);
            return sendEmail(recipients, path, emailA);
        }

        /// <summary>
        /// Shares one file over SMTP using the account's own SMTP fields, never the protocol table.
        /// The subject, body and sender name come from the user preferences and the file name, and
        /// the file is the only attachment. Returns false when the component does not unlock, the
        /// file cannot be attached or sending fails.
        /// </summary>
        public static bool sendEmail(List<Recipient> recipients, string path, EmailAddress emailA)
        {
            Chilkat.MailMan mm = new Chilkat.MailMan();

            bool success = mm.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            if (success == false)
            {
                LOGGER.Error("Component unlock failed");
                return false;
            }

            //Set the SMTP server.
            mm.SmtpHost = emailA.smptName;
            // -1 leaves the default SmtpPort of this new MailMan.
            if(emailA.smptPort != -1) {
                mm.SmtpPort = (int)emailA.smptPort;
            }
            mm.VerboseLogging = true;

            //Set the SMTP login/password (if required)
            mm.SmtpUsername = emailA.email;
            mm.SmtpPassword = emailA.password;

            mm.SmtpSsl = emailA.ssl;

            mm.StartTLS = true;

            //Create email object
            string fileName = Path.GetFileName(path);
            Chilkat.Email email = new Chilkat.Email();
            email.Subject = Program.preferences.username + " shared '" + fileName + "' with you using WelveraApp.";
            email.Body = "File shared: " + fileName;
            // Produces a display-name form such as name<address> with no space before the angle
            // bracket.
            email.From = Program.preferences.username + "<" + emailA.email + ">";
            foreach(Recipient recipient in recipients){
                email.AddTo(recipient.name, recipient.email);
            }
            
            // AddFileAttachment returns the content type, or null when the file at path cannot be
            // attached.
            string contentType = email.AddFileAttachment(path);

            if (contentType == null) {
                LOGGER.Error(email.LastErrorText);
                return false;
            }

            // Index 0 is the attachment just added, since the message is new; its disposition
            // becomes inline with the bare file name.
            email.AddAttachmentHeader(0, "content-disposition", "inline; filename=\"" + fileName + "\"");

            //Send the email.
            success = mm.SendEmail(email);
            if (!success)
            {
                LOGGER.Error(mm.LastErrorText);
            }

            return success;

        }

        /// <summary>
        /// Sends a prepared message. SMTP host, port and SSL come from the cached protocol entry
        /// for the account's imapId, or from the account's own fields when the cache has none.
        /// Unlike the file-sharing overload, it closes the SMTP connection afterwards.
        /// </summary>
        public static bool sendEmail(Chilkat.Email email, EmailAddress emailA)
        {
            Chilkat.MailMan mm = new Chilkat.MailMan();

            bool success = mm.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
            if (success == false)
            {
                LOGGER.Error("Component unlock failed");
                return false;
            }

            Models.EmailProtocol ep = DataCache.protocols.get(emailA.imapId);
            //Set the SMTP server.
            string smtpHost = "";
            int smtpPort = -1;
            bool ssl = false;
            if (ep != null)
            {
                smtpHost = ep.smtp;
                smtpPort = (int)ep.smtpPort;
                ssl = ep.ssl;
            }
            else
            {
                //can not retieve from server => do it off-line
                smtpHost = emailA.smptName;
                smtpPort = (int)emailA.smptPort;
                ssl = emailA.ssl;
            }
            mm.SmtpSsl = ssl;
            mm.SmtpHost = smtpHost;
            // -1 leaves the default SmtpPort of this new MailMan.
            if (smtpPort != -1)
            {
                mm.SmtpPort = smtpPort;
            }
            mm.VerboseLogging = true;

            //Set the SMTP login/password (if required)
            mm.SmtpUsername = emailA.email;
            mm.SmtpPassword = emailA.password;

            mm.StartTLS = true;

            //Send the email.
            success = mm.SendEmail(email);
            if (!success)
            {
                LOGGER.Error(mm.LastErrorText);
            }
            mm.CloseSmtpConnection();
            return success;

        }

        /// <summary>
        /// Logs the server's complete response and its isOK status from Chilkat's LastErrorXml and
        /// returns the response text, which IMAPConnection.Connect scans for 'Too many simultaneous
        /// connections'. Returns an empty string when the XML is null, cannot be parsed or lacks a
        /// getCompleteResponse element, because those cases either skip the parse or throw into the
        /// catch.
        /// </summary>
        public static string displayImapErrors(Chilkat.Imap imap)
        {
            try
            {
                //http://www.example-code.com/csharp/imap-get-error-content.asp
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, the parser does not fetch external entities or DTDs named in
                // the XML.
                xDoc.XmlResolver = null;
                if (imap.LastErrorXml == null)
                {
                    LOGGER.Error("getCompleteResponse: LastErrorXml is NULL!!");
                }
                else
                {
                    xDoc.LoadXml(imap.LastErrorXml);

                    // Item(0) is null when the element is absent, so reading InnerText throws and
                    // the method falls through to return an empty string.
                    string content = xDoc.GetElementsByTagName("getCompleteResponse").Item(0).InnerText;
                    XmlNodeList elemListIsOK = xDoc.GetElementsByTagName("isOK");
                    // The status text is the first isOK element's content, or 'No_isOk_line' when
                    // there is none; it is used only for the log line.
                    string status = "null";
                    if (elemListIsOK != null)
                    {
                        if (elemListIsOK.Count > 0)
                        {
                            status = elemListIsOK.Item(0).InnerText;
                        }
                        else
                        {
                            status = "No_isOk_line";
                        }
                    }
                    LOGGER.Error("getCompleteResponse: " + content + ", isOK: " + status);
                    return content;
                }
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            return "";
        }
    }
}
