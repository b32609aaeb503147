/*
 * Creates the SQLite tables once per process through a lazily built singleton, and can drop and
 * recreate a named table. The private constructor fills two static dictionaries keyed by table
 * name, one of refresh flags and one of CREATE TABLE IF NOT EXISTS statements, and then runs every
 * statement through execute. getInstance uses double-checked locking with a volatile field, so
 * only one thread runs the constructor. execute opens a new connection for each statement and
 * sends failures to the logger and the Windows event log instead of throwing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net.Config;
using System.Data.SQLite;

namespace Welvera.DB {
    public class SQLiteCreateTables {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards only the first creation of the singleton in getInstance.
        /// </summary>
        private static object lockingObject = new object();

        /// <summary>
        /// A flag per table, set once refresh has dropped that table; its keys match those of
        /// createTableStr.
        /// </summary>
        private static Dictionary<string, bool> refreshedTables = new Dictionary<string, bool>();
        /// <summary>
        /// Maps each table name to its CREATE statement; the constructor runs every entry and
        /// getCreateString reads it.
        /// </summary>
        private static Dictionary<string, string> createTableStr = new Dictionary<string, string>();

        /// <summary>
        /// Overwritten by every execute call, so it holds the database object of the most recent
        /// statement.
        /// </summary>
        public static SQLiteDatabase db;
        /// <summary>
        /// volatile lets the unlocked null check in getInstance see an instance fully published by
        /// another thread.
        /// </summary>
        private static volatile SQLiteCreateTables instance = null;

        private SQLiteCreateTables() {
            try {
                // Add throws on a duplicate key and these dictionaries are static, so the single
                // construction in getInstance is what keeps these Adds from running twice.
                refreshedTables.Add("email", false);
                refreshedTables.Add("attachment", false);
                refreshedTables.Add("attachment_version", false);
                refreshedTables.Add("attachment_address", false);
                refreshedTables.Add("file_link", false);
                refreshedTables.Add("history", false);
                refreshedTables.Add("scanner", false);
                refreshedTables.Add("recipient", false);
                refreshedTables.Add("email_protocol", false);
                refreshedTables.Add("doublicateFileNames", false);
                refreshedTables.Add("doublicateFavoriteFileNames", false);

                // The two duplicate-name tables share one schema and differ only in the table name
                // passed in.
                createTableStr.Add("email", emailTableStr());
                createTableStr.Add("attachment", attachmentTableStr());
                createTableStr.Add("attachment_version", attachmentVersionTableStr());
                createTableStr.Add("attachment_address", attachmentAddressTableStr());
                createTableStr.Add("file_link", fileLinkTableStr());
                createTableStr.Add("history", historyTableStr());
                createTableStr.Add("scanner", scannerTableStr());
                createTableStr.Add("recipient", recipientTableStr());
                createTableStr.Add("email_protocol", emailProtocolTableStr());
                createTableStr.Add("doublicateFileNames", doublicateFileNamesTableStr("doublicateFileNames"));
                createTableStr.Add("doublicateFavoriteFileNames", doublicateFileNamesTableStr("doublicateFavoriteFileNames"));

                // Each statement uses IF NOT EXISTS, so running them against an existing database
                // leaves the tables and their rows as they are.
                foreach (KeyValuePair<string, string> queryKeyPair in createTableStr) {
                   execute(queryKeyPair.Value);
                }
            }
            catch (Exception e) {
                LOGGER.Error(e.Message, e);
                // throw e restarts the stack trace here, and the exception leaves getInstance
                // before instance is assigned, so instance stays null.
                throw e;
            }
        }

        public static SQLiteCreateTables getInstance() {
            // The first check skips the lock once the instance exists; the second, inside the
            // lock, stops two threads that both saw null from each building one.
            if (instance == null) {
                lock (lockingObject) {
                    if (instance == null) {
                        instance = new SQLiteCreateTables();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Writes to the Windows Application event log under the source "Welvera" and registers the
        /// source if it does not exist yet. Registering a source requires administrative rights;
        /// without them the failure is only logged.
        /// </summary>
        public void logEvent(string message) {
            try {
                string sSource = "Welvera";
                if (!System.Diagnostics.EventLog.SourceExists(sSource)) {
                    System.Diagnostics.EventLog.CreateEventSource(sSource, "Application");
                }
                System.Diagnostics.EventLog.WriteEntry(sSource, message, System.Diagnostics.EventLogEntryType.Error);
            }
            catch (Exception e) {
                LOGGER.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Each call replaces the static db with a new SQLiteDatabase and opens a new connection
        /// from its connection string, closed again when the query is done. Errors go to the event
        /// log and the logger and are not rethrown, so callers cannot tell that a query failed.
        /// </summary>
        public void execute(string query) {
            try {
                db = new SQLiteDatabase();
                // The using blocks dispose the command and the connection even when
                // ExecuteNonQuery throws.
                using (SQLiteConnection dbCon = new SQLiteConnection(db.connection))
                using (SQLiteCommand command = new SQLiteCommand(dbCon)) {
                    dbCon.Open();
                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e) {
                // The event log is written first; logEvent catches its own failures, so the logger
                // line still runs.
                logEvent(e.Message);
                LOGGER.Error(e.Message + " for query " + query, e);
            }
        }

        /// <summary>
        /// Drops and recreates a table at most once per process, and later calls for the same table
        /// do nothing. The name must be a key of refreshedTables, or the lookup throws
        /// KeyNotFoundException. The flag is set before the create runs, so a failed create is not
        /// retried.
        /// </summary>
        public void refresh(string table) {
            if (!refreshedTables[table]) {
                // When the table does not exist the DROP fails inside execute, which only logs it,
                // so the create below still runs.
                string dropTableQuery = "DROP TABLE " + table;
                execute(dropTableQuery);
                refreshedTables[table] = true;
                // refreshedTables and createTableStr have the same eleven keys, so every name
                // accepted above has a create statement.
                execute(getCreateString(table));
            }
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown table name.
        /// </summary>
        public string getCreateString(string table) {
            if (createTableStr.ContainsKey(table)) {
                return createTableStr[table];
            }
            return null;
        }

        /// <summary>
        /// Dates are stored as VARCHAR text, while id is an INTEGER PRIMARY KEY, which SQLite uses
        /// as the rowid and fills in when an insert leaves it out.
        /// </summary>
        private static string emailTableStr() {
            return "CREATE TABLE IF NOT EXISTS [email] (" +
                "[id] INTEGER PRIMARY KEY, " +
                "[email_ref] VARCHAR(255) NOT NULL, " +
                "[message_id] VARCHAR(255) NOT NULL, " +
                "[reference_id] VARCHAR(255) NOT NULL, " +
                "[date] VARCHAR(255) NOT NULL, " +
                "[folder] VARCHAR(40) NOT NULL, " +
                "[sender] VARCHAR(255) NOT NULL, " +
                "[recipient] VARCHAR(255) NOT NULL, " +
                "[subject] TEXT NOT NULL, " +
                "[content] TEXT NOT NULL, " +
                "[messageUid] INTEGER NOT NULL);";
        }

        /// <summary>
        /// Every column except id is NOT NULL, so each insert must give all of them a value;
        /// [order] needs its brackets because ORDER is an SQL keyword.
        /// </summary>
        private static string emailProtocolTableStr() {
            return "CREATE TABLE IF NOT EXISTS [email_protocol] (" +
                "[id] INTEGER PRIMARY KEY, " +
                "[userId] VARCHAR(10) NOT NULL, " +
                "[name] VARCHAR(255) NOT NULL, " +
                "[imap] VARCHAR(255) NOT NULL, " +
                "[smtp] VARCHAR(255) NOT NULL, " +
                "[smtpPort] VARCHAR(10) NOT NULL, " +
                "[imapPort] VARCHAR(10) NOT NULL, " +
                "[maxSize] VARCHAR(20) NOT NULL, " +
                "[iconUrl] VARCHAR(255) NOT NULL, " +
                "[order] VARCHAR(20) NOT NULL, " +
                "[oauthScope] TEXT NOT NULL, " +
                "[oauthTokenEndPoint] TEXT NOT NULL, " +
                "[oauthVersion] TEXT NOT NULL, " +
                "[oauthEndPoint] TEXT NOT NULL, " +
                "[oauthClientSecret] TEXT NOT NULL, " +
                "[oauthClientId] TEXT NOT NULL, " +
                "[oauthRedirectUri] TEXT NOT NULL, " +
                "[ssl] VARCHAR(5) NOT NULL );";
        }

        /// <summary>
        /// The table name goes inside the brackets; with no primary key or unique constraint,
        /// identical rows can be inserted more than once.
        /// </summary>
        private static string doublicateFileNamesTableStr(string tableName) {
            return "CREATE TABLE IF NOT EXISTS [" + tableName + "] (" +
                "[emailId] VARCHAR(20) NOT NULL, " +
                "[messageId] VARCHAR(255) NOT NULL, " +
                "[name] VARCHAR(255) NOT NULL, " +
                "[newFileName] VARCHAR(255) NOT NULL );";
        }

        /// <summary>
        /// created is TEXT with no declared format, and id is filled in by SQLite when omitted.
        /// </summary>
        public static string recipientTableStr() {
            return "CREATE TABLE IF NOT EXISTS [recipient] (" +
                "[id] INTEGER PRIMARY KEY, " +
                "[email] VARCHAR(255) NOT NULL, " +
                "[name] VARCHAR(255) NOT NULL, " +
                "[created] TEXT NOT NULL );";
        }

        /// <summary>
        /// email_id has no key or unique constraint, so several rows may share one account and
        /// folder, and SQLite does not enforce the VARCHAR lengths given here.
        /// </summary>
        public static string scannerTableStr() {
            return "CREATE TABLE IF NOT EXISTS [scanner] (" +
            "[email_id] INTEGER, [folder] VARCHAR(100) NOT NULL, " +
            "[date_start] VARCHAR(13) NOT NULL, " +
            "[date_stop] VARCHAR(13) NOT NULL, " +
            "[index_start] VARCHAR(10) NOT NULL, " +
            "[index_stop] VARCHAR(10) NOT NULL );";
        }

        /// <summary>
        /// history rows get an id from SQLite, and their date and status are stored as text.
        /// </summary>
        public static string historyTableStr() {
            return "CREATE TABLE IF NOT EXISTS [history] (" +
            "[id] INTEGER PRIMARY KEY, [name] VARCHAR(255) NOT NULL, " +
            "[date] VARCHAR(255) NOT NULL, " +
            "[status] VARCHAR(255) NOT NULL );";
        }

        /// <summary>
        /// folderId, emailId and userId are plain VARCHAR columns with no foreign key constraint,
        /// so nothing in the schema ties them to other rows.
        /// </summary>
        public static string attachmentTableStr() {
            return "CREATE TABLE IF NOT EXISTS [attachment] (" +
            "[id] INTEGER PRIMARY KEY NOT NULL, " +
            "[name] VARCHAR(255) NOT NULL, " +
            "[folderId] VARCHAR(20) NOT NULL, " +
            "[deleted] VARCHAR(5) NOT NULL, " +
            "[favorite] VARCHAR(5) NOT NULL, " +
            "[emailId] VARCHAR(20) NOT NULL, " +
            "[created] VARCHAR(20) NOT NULL, " +
            "[userId] VARCHAR(20) NOT NULL, " +
            "[webFile] VARCHAR(5) NOT NULL, " +
            "[extension] VARCHAR(255) NOT NULL, " +
            "[path] TEXT NOT NULL);";
        }

        /// <summary>
        /// name and email are the only nullable columns in this table.
        /// </summary>
        public static string attachmentAddressTableStr() {
            return "CREATE TABLE IF NOT EXISTS [attachment_address] (" +
            "[id] INTEGER PRIMARY KEY NOT NULL, " +
            "[attachmentVersionId] VARCHAR(20) NOT NULL, " +
            "[name] VARCHAR(255) NULL, " +
            "[email] VARCHAR(255) NULL, " +
            "[type] VARCHAR(5) NOT NULL, " +
            "[created] VARCHAR(20) NOT NULL );";
        }

        /// <summary>
        /// emailReferences is the only nullable column and the only one sized 1000, and messageUid
        /// is the only INTEGER column besides id.
        /// </summary>
        public static string attachmentVersionTableStr() {
            return "CREATE TABLE IF NOT EXISTS [attachment_version] (" +
                "[id] INTEGER PRIMARY KEY NOT NULL, " +
                "[attachmentId] VARCHAR(20) NOT NULL, " +
                "[emailDate] VARCHAR(20) NOT NULL, " +
                "[name] VARCHAR(255) NOT NULL, " +
                "[lastModified] VARCHAR(13) NOT NULL, " +
                "[currentVersion] VARCHAR(5) NOT NULL, " +
                "[emailFolder] VARCHAR(255) NOT NULL, " +
                "[created] VARCHAR(13) NOT NULL," +
                "[fileChecksum] VARCHAR(255) NOT NULL," +
                "[emailReferences] VARCHAR(1000) NULL," +
                "[messageId] VARCHAR(255) NOT NULL," +
                "[subject] VARCHAR(255) NOT NULL," +
                "[size] VARCHAR(255) NOT NULL," +
                "[messageUid] INTEGER NOT NULL );";
        }

        /// <summary>
        /// The column names email_ref and link are the keys FileLinkLite.getData produces; id is
        /// filled in by SQLite when omitted.
        /// </summary>
        public static string fileLinkTableStr() {
            return "CREATE TABLE IF NOT EXISTS [file_link] (" +
                "[id] INTEGER PRIMARY KEY, " +
                "[email_ref] VARCHAR(255) NOT NULL, " +
                "[link] VARCHAR(255) NOT NULL );";
        }
    }
}
