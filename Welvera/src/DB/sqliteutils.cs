/*
 * Reads and writes attachment, email, scanner, protocol, recipient and history rows through static
 * helpers. Each helper builds SQL text and runs it on a SQLiteDatabase stored in the static db
 * field. Most write helpers first select by id or key, then call Update when a row exists and
 * Insert otherwise. RenamingClass keeps, per table, an in-memory map from an attachment's email
 * id, message id and case-insensitive name to a local file name; the map is loaded once from its
 * table and updated alongside it on add and remove. The singleton constructor fills
 * DataCache.recipients from the recipient table on the first getInstance call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Data.SQLite;
using System.Data;
using System.Timers;
using System.Windows.Forms;

using Welvera.Models;
using Welvera.Cache;

using Welvera.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using System.Reflection;


using Welvera.DB;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;
using Welvera.HTTPClient;
using log4net;



namespace Welvera.DB
{
    public class SQLiteUtils
    {
        /// <summary>
        /// Shared by every static helper and by both RenamingClass instances. Nearly every helper
        /// assigns a fresh SQLiteDatabase here before use, so a reference read from this field can
        /// be swapped out by any other call. EmailIdSql reads it for escape, which is why its
        /// callers assign it first.
        /// </summary>
        public static SQLiteDatabase db;
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Singleton

        private static object lockingObject = new object();
       
        private static volatile SQLiteUtils instance;

        /// <summary>
        /// Two independent rename maps, each bound to the table named by its constructor argument.
        /// </summary>
        public static RenamingClass doublicateFileNames = new RenamingClass("doublicateFileNames");
        public static RenamingClass doublicateFavoriteFileNames = new RenamingClass("doublicateFavoriteFileNames");


        
        /// <summary>
        /// All cache access is guarded by locking specialFileName_cache itself. Add writes the
        /// database first and the cache second; Get reads only the cache, after making sure it has
        /// been loaded.
        /// </summary>
        public class RenamingClass
        {
            private string
                tableName;


            /// <summary>
            /// Keys compare on emailId, messageId and lower-cased name only. A key built with a
            /// null newFileName therefore still finds the stored entry, whose value is the local
            /// name.
            /// </summary>
            private Dictionary<SpecialFileNameEntry, string>
                specialFileName_cache = new Dictionary<SpecialFileNameEntry, string>();

            /// <summary>
            /// Set once a load attempt reaches the end of its try block. GetDataTable returns an
            /// empty table instead of throwing, so a failed read also sets this flag, and this
            /// instance does not try the load again.
            /// </summary>
            private bool
                specialFileName_wasLoadedFromDbToCache;

            public RenamingClass(string tableName)
            {
                this.tableName = tableName;
            }


            public void SpecialFileName_Add_LetLocalDbKnowThatForThisAttachmentIsSpecialFileName(Attachment attachment, string newFileName)
            {
                // Adds/Updates reference to attachment that the local name for it not the same as prefferred on the server.
                // Reason: Attachment can have 2 or more versions. Doublicates will be 

                if (db == null) db = new SQLiteDatabase();

                // Insert to local db
                try
                {
                    // The same conditions string selects the existing row and later becomes the
                    // Update where clause, so the update targets exactly the row that was found.
                    string conditions = SpecialFileName_ConditionsString(attachment);

                    string getRows = "SELECT * FROM " + tableName + " where " + conditions;

                    DataTable dt = db.GetDataTable(getRows);

                    Dictionary<String, String> data = new Dictionary<string, string>()
                    {
                        { "emailId", attachment.emailId.ToString() }, // Sure it exists in local db in parent table, so no foreign constraint exception should show up.
                        { "messageId", attachment.getCurrentVersion().messageId }, // >>
                        { "name", attachment.name }, // Original name as came from server.
                        { "newFileName", newFileName }, // Local name.   Let it be NEW. For now it is only for ugly "attached on ..._{versionID}". Cause version ID is different for versions. 
                    };

                    // Update leaves columns whose new value is null untouched, whereas Insert
                    // would write them as ''.
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        // Update record
                        db.Update(tableName, data, conditions);
                    }
                    else
                    {
                        // Insert record
                        db.Insert(tableName, data);
                    }

                    // Loading after the database write means the first Add loads the row it just
                    // wrote. The remove-and-add below then replaces that entry with the same
                    // value, keeping cache and table in agreement.
                    SpecialFileName_CheckIfNotLoadedFromDbToCacheYetAndLoad();

                    // Insert to cache
                    {
                        SpecialFileNameEntry specialFileNameKey = SpecialFileName_CreateFromAttachment(attachment, newFileName);

                        lock (specialFileName_cache)
                        {
                            if (specialFileName_cache.ContainsKey(specialFileNameKey))
                            {
                                // Remove wrong info, if existed and saved as wrong before
                                specialFileName_cache.Remove(specialFileNameKey);
                            }

                            specialFileName_cache.Add(specialFileNameKey, newFileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOGGER.Error(ex.Message, ex);
                }
            }

            /// <summary>
            /// emailId is numeric and goes in unquoted; messageId and name are escaped and quoted.
            /// For emailId 608, messageId "m'1" and name "a.txt" the result is: emailId=608 AND
            /// messageId='m''1' AND name='a.txt'. Under SQLite's default collation this = on name
            /// is case-sensitive, unlike the cache key.
            /// </summary>
            private string SpecialFileName_ConditionsString(Attachment attachment)
            {
                return "emailId=" + attachment.emailId
                                    + " AND messageId='" + db.escape(attachment.getCurrentVersion().messageId) + "'"
                                    + " AND name='" + db.escape(attachment.name) + "'";
            }

            private void SpecialFileName_CheckIfNotLoadedFromDbToCacheYetAndLoad()
            {
                lock (specialFileName_cache)
                {
                    // Read from dabase

                    if (specialFileName_wasLoadedFromDbToCache == false)
                    {
                        try
                        {
                            if (db == null) db = new SQLiteDatabase();

                            string sqlGetAllRows = "SELECT * FROM " + tableName;
                            // Uses the shared connection of whichever SQLiteDatabase db holds at
                            // this moment; that connection stays open inside that instance.
                            DataTable dt = db.GetDataTable(sqlGetAllRows, /*useSharedConnection:*/true);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                specialFileName_cache.Clear();
                                foreach (DataRow row in dt.Rows)
                                {
                                    SpecialFileNameEntry specialFileNameKey = SpecialFileNameEntry.CreateFromDb(row);
                                    // When two rows give equal keys, for example names that differ
                                    // only by case, the first row read is kept.
                                    if (!specialFileName_cache.ContainsKey(specialFileNameKey))
                                    {
                                        specialFileName_cache.Add(specialFileNameKey, specialFileNameKey.newFileName);
                                    }
                                }
                            }

                            specialFileName_wasLoadedFromDbToCache = true;
                        }
                        catch (Exception ex)
                        {
                            LOGGER.Error(ex.Message, ex);
                        }
                    }
                }
            }

            /// <summary>
            /// Triggers the one-time load on first use, then answers from memory only.
            /// </summary>
            public string SpecialFileName_Get(Attachment attachment)
            {
                SpecialFileName_CheckIfNotLoadedFromDbToCacheYetAndLoad();

                SpecialFileNameEntry specialFileNameKey = SpecialFileName_CreateFromAttachment(attachment, null/*no new name*/);

                lock (specialFileName_cache)
                {
                    if (specialFileName_cache.ContainsKey(specialFileNameKey))
                    {
                        return specialFileName_cache[specialFileNameKey];
                    }
                    else
                    {
                        return null; // No special name is saved in the local database
                    }
                }
            }

            private SpecialFileNameEntry SpecialFileName_CreateFromAttachment(Attachment attachment, string newFileName)
            {
                return new SpecialFileNameEntry()
                {
                    newFileName = newFileName, // No need in it for Get(see other usage of this private method: Get() and Add().
                    name = attachment.name,
                    messageId = attachment.getCurrentVersion().messageId,
                    emailId = attachment.emailId
                };
            }

            /// <summary>
            /// Acts only when the key is already cached and does not trigger the load, so it should
            /// follow a Get or Add on this instance. fileName only fills newFileName, which keys
            /// ignore. The cache entry is removed before the delete runs, and an exception from
            /// ExecuteNonQuery reaches the caller after the entry is already gone.
            /// </summary>
            internal void SpecialFileName_Remove(Attachment att, string fileName)
            {
                SpecialFileNameEntry specialFileNameKey = SpecialFileName_CreateFromAttachment(att, fileName);

                lock (specialFileName_cache)
                {
                    if (specialFileName_cache.ContainsKey(specialFileNameKey))
                    {
                        specialFileName_cache.Remove(specialFileNameKey); // If it was saved as special, remove from cache.

                        // Remove from database
                        if (db == null) db = new SQLiteDatabase();

                        string conditions = SpecialFileName_ConditionsString(att);

                        string deleteRows = "DELETE FROM " + tableName + " where " + conditions;

                        db.ExecuteNonQuery(deleteRows);
                    }
                }
            }

            /// <summary>
            /// Two entries are equal when emailId and messageId match exactly and the names match
            /// ignoring case. For example, (608, "m1", "Report.PDF") equals (608, "m1",
            /// "report.pdf") whatever their newFileName.
            /// </summary>
            public class SpecialFileNameEntry : IEquatable<SpecialFileNameEntry>
            {
                public long emailId;
                public string messageId;
                public string name;
                public string newFileName;

                public bool Equals(SpecialFileNameEntry x, SpecialFileNameEntry y)
                {
                    if (x.emailId == y.emailId && x.name.ToLower() == y.name.ToLower() && x.messageId == y.messageId)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                /// <summary>
                /// The name is lower-cased before hashing, as in Equals, so equal entries hash
                /// alike. emailId is a long, so the XOR is done in 64 bits and the cast keeps the
                /// low 32. A null name gives the fixed code -1, and a null messageId gives -2.
                /// </summary>
                public int GetHashCode(SpecialFileNameEntry obj)
                {
                    if (obj.name == null) return -1;
                    if (obj.messageId == null) return -2;

                    return (int)(obj.name.ToLower().GetHashCode() ^ obj.emailId ^ obj.messageId.GetHashCode());
                }


                /// <summary>
                /// Column values are read through ToString, and emailId goes through long.Parse,
                /// which throws on non-integer text. The load's catch then logs the error, leaves
                /// the loaded flag unset, and the load runs again on the next call.
                /// </summary>
                public static SpecialFileNameEntry CreateFromDb(DataRow dataRow)
                {
                    return new SpecialFileNameEntry()
                    {
                        newFileName = dataRow["newFileName"].ToString(),
                        emailId = long.Parse(dataRow["emailId"].ToString()),
                        messageId = dataRow["messageId"].ToString(),
                        name = dataRow["name"].ToString()
                    };
                }

                public bool Equals(SpecialFileNameEntry other)
                {
                    // The two-argument overload is symmetric, so calling it on other rather than
                    // on this gives the same answer.
                    return other.Equals(this, other); // Call overloaded method [see explanation on http://stackoverflow.com/questions/1097237/can-iequatable-equals-and-equals-be-the-same-thing ]
                }

                public override int GetHashCode()
                {
                    return GetHashCode(this);
                }
            }
        }


        /// <summary>
        /// Creates instance of SQLiteUtils in the first time and returns it on all other.
        ///
        /// Guarantees only one instance of SQLiteUtils is created in the all over application runtime.
        ///
        /// Please see more on http://msdn.microsoft.com/en-us/library/ff650316.aspx
        ///
        /// Using thread-safe double-check locking. Implemented the most safe way.
        ///
        /// </summary>
        /// <returns> instance of SQLiteUtils </returns>
        public static SQLiteUtils getInstance()
        {
            // if instance wasn't created before
            if (instance == null)
            {
                // locking other threads
                lock (lockingObject)
                {
                    //checking one more time in case an instance was created while
                    // it was waiting for lock.
                    if (instance == null)
                    {
                        instance = new SQLiteUtils();
                    }
                }
            }

            return instance;
        }
        /// <summary>
        /// Runs once, inside getInstance's lock. An exception is logged and rethrown, so instance
        /// stays null and the next getInstance call tries again.
        /// </summary>
        private SQLiteUtils()
        {
            try
            {
                // It's here, 'cause DataCache needs getInstance() also with these objects. And DataCache contains some code, that is not good enough to use in constructor, for example EventObservers() - where are filePropertiesPanel, modeGridPanel and so on. - Can change, but is kind of more work, and this class is heavy; let it be.
                // Cache data from local database into RAM memory
                DataCache.recipients.addAll(getAllRecipients());
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// SQLite keeps last_insert_rowid() per connection, and each insert closes its own, so the
        /// id is the one db read from that connection.
        /// </summary>
        public static Int64 getLastInsertedId(SQLiteDatabase db)
        {
            return db.lastInsertRowId;
        }

        /// <summary>
        /// Returns the attachment_version rows whose name and messageId both match exactly. An
        /// empty table means no match.
        /// </summary>
        public static DataTable checkAttachmentExists(String fileName, String messageId)
        {
            try
            {

                db = new SQLiteDatabase();
                String select = "SELECT * FROM attachment_version";
                select += " WHERE name='" + db.escape(fileName) + "' AND messageId='" + db.escape(messageId) + "'";

                return db.GetDataTable(select);
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return null;
            }
        }

        public static bool isAttachmentExisted(String fileName, String messageId)
        {
            try
            {
                db = new SQLiteDatabase();
                String select = "SELECT 1 FROM attachment_version";
                select += " WHERE name='" + db.escape(fileName) + "' AND messageId='" + db.escape(messageId) + "'";

                // SELECT 1 makes ExecuteScalar return "1" on a match and "" otherwise.
                return !String.IsNullOrEmpty(db.ExecuteScalar(select));
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Walks every email in DataCache.emails and loads its attachments, then each attachment's
        /// versions, then each version's addresses, with one query per parent at each level. Any
        /// exception discards what has been collected and returns an empty list.
        /// </summary>
        public static List<Attachment> getAllAttachments()
        {
            try
            {
                List<Attachment> attachments = new List<Attachment>();

                foreach (KeyValuePair<String, EmailAddress> emailEntry in DataCache.emails.getAll())
                {
                    db = new SQLiteDatabase();

                    String select = "SELECT * FROM attachment"
                            + " WHERE emailId = '" + emailEntry.Value.id + "'";

                    DataTable dt = db.GetDataTable(select);
                    if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            DataRow dr = dt.Rows[i];
                            Attachment attachment = new Attachment(dr);
                            // Versions are built with this Attachment as their parent, so each
                            // AttachmentVersion can refer back to it.
                            attachment.versions.AddRange(getAllVersions(attachment.id, attachment));
                            attachments.Add(attachment);

                        }
                    }
                }
                return attachments;
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return new List<Attachment>();
            }

        }

        public static List<EmailProtocol> getAllEmailProtocols()
        {
            try
            {
                List<EmailProtocol> epList = new List<EmailProtocol>();
                db = new SQLiteDatabase();

                String select = "SELECT * FROM email_protocol";


                DataTable dt = db.GetDataTable(select);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        EmailProtocol emailProtocol = new EmailProtocol(dr);
                        epList.Add(emailProtocol);
                    }
                }

                return epList;
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return new List<EmailProtocol>();
            }
        }

        /// <summary>
        /// There is no try block here; a caller such as getAllAttachments catches what the model
        /// constructors throw.
        /// </summary>
        public static List<AttachmentVersion> getAllVersions(Int64 attId, Attachment parentAttachment_ToFillParentFieldInAttachmentVersionObjects)
        {
            List<AttachmentVersion> versions = new List<AttachmentVersion>();
            db = new SQLiteDatabase();

            String select = "SELECT * FROM attachment_version where attachmentId='" + attId + "'";

            DataTable dt = db.GetDataTable(select);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    AttachmentVersion version = new AttachmentVersion(parentAttachment_ToFillParentFieldInAttachmentVersionObjects, dr);
                    version.recipients.AddRange(getAllAddresses(version.id, version));
                    // The query has no ORDER BY, so the list is simply the reverse of the order
                    // SQLite returns. Rows returned as ids 4, 7, 9 come out as 9, 7, 4.
                    versions.Insert(0, version); // Inserting not in the end. Newst versions come earliest. Version[max_id] comes the first, version[0] comes the last.
                }
            }

            return versions;
        }


        /// <summary>
        /// versionId is the attachment version's id.
        /// </summary>
        public static List<AttachmentAddress> getAllAddresses(Int64 versionId, AttachmentVersion parentAttachmentVersion)
        {
            List<AttachmentAddress> addresses = new List<AttachmentAddress>();
            db = new SQLiteDatabase();

            String select = "SELECT * FROM attachment_address where attachmentVersionId='" + versionId + "'";

            DataTable dt = db.GetDataTable(select);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    AttachmentAddress address = new AttachmentAddress(parentAttachmentVersion, dr);
                    addresses.Add(address);
                }
            }

            return addresses;
        }


        /// <summary>
        /// Called from the singleton constructor. An exception from a Recipient constructor
        /// propagates there and makes getInstance fail.
        /// </summary>
        public static List<Recipient> getAllRecipients()
        {
            List<Recipient> recipients = new List<Recipient>();
            db = new SQLiteDatabase();

            String select = "SELECT * FROM recipient";

            DataTable dt = db.GetDataTable(select);
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    recipients.Add(new Recipient(dr));
                }
            }

            return recipients;
        }

        /// <summary>
        /// Returns every history row without filtering. The result is null only if an exception
        /// escapes, which GetDataTable itself never raises.
        /// </summary>
        public static DataTable GetRecentFiles()
        {
            try
            {
                db = new SQLiteDatabase();

                String select = "SELECT * FROM history";
                return db.GetDataTable(select);
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Insert's bool result is ignored; a failed insert is logged inside Insert and is not
        /// reported to the caller.
        /// </summary>
        public static void insertEmail(EmailLite email)
        {
            db = new SQLiteDatabase();
            try
            {
                db.Insert("email", email.getData());
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Returns the first matching scanner row, or null when none matches. folder is compared
        /// case-insensitively, with UPPER applied on both sides.
        /// </summary>
        public static EmailScannerLite getEmailScanner(string emailId, string folder)
        {
            try
            {
                {
                    db = new SQLiteDatabase();

                    string sql = "SELECT * FROM scanner WHERE email_id=" + EmailIdSql(emailId) + " AND UPPER(folder)=UPPER('" + db.escape(folder) + "')";

                    DataTable dt = db.GetDataTable(sql);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            return new EmailScannerLite(row);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Numeric ids go in unquoted and normalised; any other text goes in as an escaped, quoted
        /// string. "42" and " +42" both give 42, while "abc" gives 'abc'. Reads the static db for
        /// escape, so db must be set before the call.
        /// </summary>
        private static string EmailIdSql(string emailId)
        {
            long value;
            if (long.TryParse(emailId, out value))
            {
                return value.ToString();
            }

            return "'" + db.escape(emailId) + "'";
        }

        /// <summary>
        /// The same email id and folder condition decides between Update, which keeps columns whose
        /// new value is null, and Insert for a new row.
        /// </summary>
        public static void insertEmailScanner(EmailScannerLite scanner)
        {
            db = new SQLiteDatabase();
            try
            {
                {
                    string scannerEmailId = EmailIdSql(Convert.ToString(scanner.emailId));
                    string checkIfRecordAlreadyExistsSQL = "SELECT * FROM scanner WHERE email_id=" + scannerEmailId + " AND UPPER(folder)=UPPER('" + db.escape(scanner.folder) + "')";

                    DataTable dtRecordAlreadyExists = db.GetDataTable(checkIfRecordAlreadyExistsSQL);
                    if (dtRecordAlreadyExists != null && dtRecordAlreadyExists.Rows != null && dtRecordAlreadyExists.Rows.Count > 0)
                    {
                        db.Update("scanner", scanner.getData(), "email_id=" + scannerEmailId + " AND UPPER(folder)=UPPER('" + db.escape(scanner.folder) + "')");
                    }
                    else
                    {
                        db.Insert("scanner", scanner.getData());
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Looks for an existing row by id first, then by name. The first match is updated and the
        /// method returns, so at most one statement writes; a new row is inserted only when neither
        /// matches.
        /// </summary>
        public static void insertEmailProtocol(EmailProtocol ep)
        {
            db = new SQLiteDatabase();
            try
            {
                // Exists already?
                {
                    // By id
                    {
                        string sqlToCheckIfExistsById = "SELECT * FROM email_protocol where id=" + ep.id;
                        DataTable dtToCheckIfExistsById = db.GetDataTable(sqlToCheckIfExistsById);
                        if (dtToCheckIfExistsById != null && dtToCheckIfExistsById.Rows != null && dtToCheckIfExistsById.Rows.Count > 0)
                        {
                            db.Update("email_protocol", ep.getSQLiteData(), "id ='" + ep.id + "'");
                            return;
                        }
                    }

                    // By name
                    {
                        string sqlToCheckIfExistsByName = "SELECT * FROM email_protocol where name='" + db.escape(ep.name) + "'";
                        DataTable dtToCheckIfExistsByName = db.GetDataTable(sqlToCheckIfExistsByName);
                        if (dtToCheckIfExistsByName != null && dtToCheckIfExistsByName.Rows != null && dtToCheckIfExistsByName.Rows.Count > 0)
                        {
                            db.Update("email_protocol", ep.getSQLiteData(), "name ='" + db.escape(ep.name) + "'");
                            return;
                        }
                    }
                }

                db.Insert("email_protocol", ep.getSQLiteData());
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Upserts the attachment row, then each version, then each version's addresses, each
        /// matched by its own id. Existing rows get Update, which leaves columns with null values
        /// unchanged, while Insert would replace the whole row and write nulls as ''. Update and
        /// Insert log their own failures, so one failed row does not stop the later rows.
        /// </summary>
        public static void insertAttachment(Models.Attachment attachment)
        {
            db = new SQLiteDatabase();
            try
            {
                #region Insert Atatchment
                {
                    string sqlToGet = "SELECT * FROM attachment where id=" + attachment.id;
                    DataTable dtToCheckIfExists = db.GetDataTable(sqlToGet);

                    if (dtToCheckIfExists != null
                        && dtToCheckIfExists.Rows != null
                        && dtToCheckIfExists.Rows.Count > 0)
                    {
                        db.Update("attachment", attachment.getSQLiteData(), "id ='" + attachment.id + "'");
                    }
                    else
                    {
                        db.Insert("attachment", attachment.getSQLiteData());
                    }
                }
                #endregion

                #region Insert Versions
                {


                    // A null versions list ends the method after the attachment row. A null
                    // recipients list below only skips that version's addresses.
                    if (attachment.versions == null) return;
                    foreach (AttachmentVersion version in attachment.versions)
                    {
                        string sqlToGet = "SELECT * FROM attachment_version where id=" + version.id;
                        DataTable dtToCheckIfExists = db.GetDataTable(sqlToGet);
                        if (dtToCheckIfExists != null
                            && dtToCheckIfExists.Rows != null
                            && dtToCheckIfExists.Rows.Count > 0)
                        {
                            db.Update("attachment_version", version.getSQLiteData(), "id ='" + version.id + "'");
                        }
                        else
                        {
                            db.Insert("attachment_version", version.getSQLiteData());
                        }

                        if (version.recipients == null) continue;
                        foreach (AttachmentAddress address in version.recipients)
                        {
                            string sqlToGetAttachmentAddress = "SELECT * FROM attachment_address where id=" + address.id;
                            DataTable dtToCheckIfExistsAttachmentAddress = db.GetDataTable(sqlToGetAttachmentAddress);
                            if (dtToCheckIfExistsAttachmentAddress != null
                                && dtToCheckIfExistsAttachmentAddress.Rows != null
                                && dtToCheckIfExistsAttachmentAddress.Rows.Count > 0)
                            {
                                db.Update("attachment_address", address.getSQLiteData(), "id ='" + address.id + "'");
                            }
                            else
                            {
                                db.Insert("attachment_address", address.getSQLiteData());
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Writes with insert or replace and does not check for an existing row, unlike
        /// insertAttachment.
        /// </summary>
        public static void insertAttachmentVersion(Models.AttachmentVersion version)
        {
            db = new SQLiteDatabase();
            try
            {
                db.Insert("attachment_version", version.getSQLiteData());
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Only updates. A missing id changes no row, and Update still returns true; that result is
        /// ignored here anyway.
        /// </summary>
        public static void updateAttachmentVersion(Models.AttachmentVersion version)
        {
            db = new SQLiteDatabase();
            try
            {
                db.Update("attachment_version", version.getSQLiteData(), "id ='" + version.id + "'");
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Stores the link's column map with insert or replace; failures are logged inside Insert.
        /// </summary>
        public static void insertFileLink(FileLinkLite link)
        {
            db = new SQLiteDatabase();
            try
            {
                db.Insert("file_link", link.getData());
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Updates the attachment, its versions and their addresses by id, without inserting any
        /// row that is missing. The versions list must be non-null: iterating null throws, and the
        /// catch logs it after the attachment row has already been updated.
        /// </summary>
        public static void updateAttachment(Attachment attachment)
        {
            db = new SQLiteDatabase();
            try
            {
                db.Update("attachment", attachment.getSQLiteData(), "id ='" + attachment.id + "'");
                foreach (AttachmentVersion version in attachment.versions)
                {
                    db.Update("attachment_version", version.getSQLiteData(), "id ='" + version.id + "'");
                    if (version.recipients != null)
                    {
                        foreach (AttachmentAddress address in version.recipients)
                        {
                            db.Update("attachment_address", address.getSQLiteData(), "id ='" + address.id + "'");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }
    }
}
