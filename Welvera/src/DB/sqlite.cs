/*
 * Wraps one SQLite database file in the user's local application data folder and builds SQL text
 * for reads, inserts, updates and deletes from table names, column dictionaries and raw where
 * clauses. EmailLite is a row for the email table, and its getData dictionary is the column map
 * that Insert consumes. Reads go through GetDataTable, which swallows errors. Writes go through
 * ExecuteNonQuery, which opens and closes a connection per statement and records the last inserted
 * rowid. Insert and Update quote every value as text after escape doubles its single quotes; on
 * failure they ask SQLiteCreateTables to refresh the table and return false.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Data.Common;
using Welvera.Cache;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using Welvera.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Welvera.Models;
using log4net;
using log4net.Config;

namespace Welvera.DB
{
    /// <summary>
    /// Row shape for the email table, filled by callers before insertEmail stores it through
    /// Insert.
    /// </summary>
    public class EmailLite
    {
        public long id { get; set; }
        public string emailRef { get; set; }
        public string messageId { get; set; }
        public long messageUid { get; set; }
        public string referenceId { get; set; }
        public string date { get; set; }
        public string sender { get; set; }
        public string recipient { get; set; }
        public string subject { get; set; }
        public string content { get; set; }
        public string folder { get; set; }

        /// <summary>
        /// Each new instance gets its own GUID string as emailRef unless a caller overwrites it.
        /// </summary>
        public EmailLite()
        {
            this.emailRef = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Keys are the email table's column names. id is left out, so SQLite assigns the row id.
        /// messageUid is written as decimal text, so 4521 becomes "4521". Null properties pass
        /// through as null values, which Insert writes as empty strings.
        /// </summary>
        public Dictionary<string, string> getData()
        {
            return new Dictionary<string, string>()
            {
                { "email_ref", this.emailRef },
                { "message_id", this.messageId },
                { "reference_id", this.referenceId },
                { "date", this.date },
                { "sender", this.sender },
                { "recipient", this.recipient },
                { "subject", this.subject },
                { "content", this.content },
                { "folder", this.folder },
                { "messageUid", this.messageUid.ToString() }
            };
        }
    }

    public class SQLiteDatabase
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Rebuilt on every read. The file is "Welvera\data.s3db" under the current user's local
        /// application data folder.
        /// </summary>
        public string connection
        {
            get
            {
                string dbFile = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Welvera", "data.s3db");

                // Version=3 selects the SQLite 3 file format in a System.Data.SQLite connection
                // string.
                return "Data Source="
                    + dbFile + ";Version=3;";
            }
        }

        /// <summary>
        /// Opened lazily by the first GetDataTable call with useSharedConnection true, then kept
        /// open for the life of this instance; nothing in this class closes it.
        /// </summary>
        private SQLiteConnection
            openedConnection;

        /// <summary>
        /// last_insert_rowid() of the last ExecuteNonQuery's connection, read before it closes
        /// (SQLite keeps it per connection); 0 when that statement inserted nothing.
        /// </summary>
        public long lastInsertRowId { get; private set; }

        public SQLiteDatabase()
        {
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, /*useSharedConnection:*/false);
        }

        /// <summary>
        /// Never throws and never returns null. On any error the table is logged and returned empty
        /// or partly filled, so callers' null checks always pass. useSharedConnection = true reuses
        /// openedConnection; false uses a connection for this call only.
        /// </summary>
        public DataTable GetDataTable(string sql, bool useSharedConnection)
        {
            DataTable dt = new DataTable();
            // Holds either the shared connection or a per-call one. The finally block closes it
            // only in the per-call case, so the shared connection stays open for later calls.
            SQLiteConnection connectionToClose = null;

            try
            {
                if (useSharedConnection)
                {
                    // Locking the instance makes the null check and the creation one step, so two
                    // threads cannot both open a shared connection.
                    lock (this)
                    {
                        if (openedConnection == null)
                        {
                            openedConnection = new SQLiteConnection(connection);
                            openedConnection.Open();
                        }

                        connectionToClose = openedConnection;
                    }
                }
                else
                {
                    connectionToClose = new SQLiteConnection(connection);
                    connectionToClose.Open();
                }

                // The shared connection takes one command at a time.
                lock (connectionToClose)
                {
                    SQLiteCommand mycommand = new SQLiteCommand(connectionToClose);
                    mycommand.CommandText = sql;

                    using (SQLiteDataReader reader = mycommand.ExecuteReader())
                    {
                        // Load copies every row into the table before the reader is disposed, so
                        // the caller gets a disconnected copy.
                        dt.Load(reader);
                    }
                }
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
            finally
            {
                if (!useSharedConnection && connectionToClose != null)
                    connectionToClose.Close();
            }

            return dt;
        }

        /// <summary>
        /// Exceptions from Open or from the statement are not caught here. Insert, Update, Delete
        /// and ClearTable catch them, but direct callers see them. Each call disposes its own
        /// connection through the using blocks.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection connection = new SQLiteConnection(this.connection))
            using (SQLiteCommand mycommand = new SQLiteCommand(connection))
            {
                connection.Open();
                mycommand.CommandText = sql;

                int rowsUpdated = mycommand.ExecuteNonQuery();
                // Must be read before the using block disposes the connection, because the value
                // belongs to that connection.
                lastInsertRowId = connection.LastInsertRowId;

                return rowsUpdated;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. Both "no row" (null) and a SQL NULL
        /// give "", so callers cannot tell them apart. For example, "SELECT 1 ..." yields "1" on a
        /// match and "" otherwise.
        /// </summary>
        public string ExecuteScalar(string sql)
        {
            object value;
            using (SQLiteConnection connection = new SQLiteConnection(this.connection))
            using (SQLiteCommand mycommand = new SQLiteCommand(connection))
            {
                connection.Open();
                mycommand.CommandText = sql;

                value = mycommand.ExecuteScalar();
            }

            if (value != null)
            {
                return value.ToString();
            }

            return "";
        }

        /// <summary>
        /// where is spliced in verbatim, so callers must escape any text inside it. Pairs whose key
        /// or value is null are skipped, which leaves those columns unchanged. With data {name:
        /// "O'Neil"} and where "id='5'" the SQL is: update t set `name` = 'O''Neil' where id='5';
        /// </summary>
        public bool Update(String tableName, Dictionary<String, String> data,
            String where)
        {
            String vals = "";
            Boolean returnCode = true;

            try
            {
                if (data.Count >= 1)
                {
                    foreach (KeyValuePair<String, String> val in data)
                    {
                        if (val.Key != null && val.Value != null)
                        {
                            vals += String.Format(" `{0}` = '{1}',",
                                val.Key,
                                escape(val.Value));
                        }
                    }

                    // Drops the trailing comma. If every pair was skipped, vals is empty and
                    // Substring(0, -1) throws, so the method logs and returns false. An empty
                    // dictionary instead reaches SQLite with an empty set clause, which fails the
                    // same way.
                    vals = vals.Substring(0, vals.Length - 1);
                }
                ExecuteNonQuery(String.Format("update {0} set {1} where {2};",
                    tableName, vals, where));
            }
            catch (Exception e)
            {
                // Any failure, whether a SQL error or a thrown Substring, makes SQLiteCreateTables
                // refresh the named table before the error is logged.
                SQLiteCreateTables.getInstance()
                    .refresh(tableName);

                LOGGER.Error(e.Message, e);
                returnCode = false;
            }

            return returnCode;
        }


        /// <summary>
        /// The where clause is used verbatim. The result is true even when no row matched, since
        /// only an exception gives false.
        /// </summary>
        public bool Delete(String tableName, String where)
        {
            Boolean returnCode = true;

            try
            {
                ExecuteNonQuery(String.Format("delete from {0} where {1};", tableName, where));
            }
            catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
                returnCode = false;
            }

            return returnCode;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside '...': it's becomes it''s.
        /// </summary>
        public String escape(string str)
        {
            if (str == null)
            {
                return null;
            }

            return str.Replace("'", "''");
        }

        /// <summary>
        /// Uses "insert or replace", so a row that collides on a primary key or unique constraint
        /// is replaced rather than rejected. Every value is written as a quoted string, and a null
        /// value becomes '' because String.Format prints null as empty. For example, {a: "x", b:
        /// null} gives: insert or replace into t( `a`, `b`) values( 'x', '');
        /// </summary>
        public Boolean Insert(String tableName, Dictionary<String, String> data)
        {
            Boolean returnCode = true;

            try
            {
                String columns = "";
                String values = "";

                String value;
                foreach (KeyValuePair<String, String> val in data)
                {
                    columns += String.Format(" `{0}`,", val.Key);

                    value = escape(val.Value);
                    values += String.Format(" '{0}',", value);
                }

                // An empty dictionary leaves both strings empty. Substring(0, -1) then throws, and
                // the method returns false without touching the database.
                columns = columns.Substring(0, columns.Length - 1);
                values = values.Substring(0, values.Length - 1);


                {
                    String query = String.Format("insert or replace into {0}({1}) values({2});", tableName,
                        columns, values);

                    ExecuteNonQuery(query);
                }
            }
            catch (Exception e)
            {
                SQLiteCreateTables.getInstance()
                    .refresh(tableName);

                LOGGER.Error(e.Message, e);
                returnCode = false;
            }

            return returnCode;
        }

        public bool ClearDB()
        {
            DataTable tables;
            try
            {
                // Lists every table in the schema. GetDataTable returns an empty table on error,
                // so a failed listing clears nothing and still returns true.
                tables = GetDataTable("select NAME from SQLITE_MASTER where type='table' order by NAME;");
                foreach (DataRow table in tables.Rows)
                {
                    // ClearTable's result is not checked, so ClearDB reports true even when some
                    // table could not be emptied.
                    ClearTable(table["NAME"].ToString());
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ClearTable(String table)
        {
            try
            {
                // Removes all rows but keeps the table and its schema.
                ExecuteNonQuery(String.Format("delete from {0};", table));
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
