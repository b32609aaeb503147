/*
 * Carries one row of the scanner table: an account id, a folder, and start and stop values for a
 * date range and an index range. One constructor reads these from a DataRow, and getData turns
 * them back into a dictionary keyed by the same column names, with every value as a string.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Welvera.DB {
    public class EmailScannerLite {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public long emailId { set; get; }
        public string folder { set; get; }
        public long dateStart { set; get; }
        public long dateStop { set; get; }
        public long indexStart { set; get; }
        public long indexStop { set; get; }

        public EmailScannerLite() {

        }

        public EmailScannerLite(DataRow row) {
            // Fields are read in order, and a failure stops there, is logged, and leaves the rest
            // at their defaults: a bad date_stop leaves dateStop, indexStart and indexStop at 0.
            try {
                folder = (string)row["folder"];
                // Parsing through ToString accepts the value whether the column holds text or an
                // integer; the scanner table declares email_id INTEGER and the others VARCHAR.
                emailId = long.Parse(row["email_id"].ToString());
                dateStart = long.Parse(row["date_start"].ToString());
                dateStop = long.Parse(row["date_stop"].ToString());
                indexStart = long.Parse(row["index_start"].ToString());
                indexStop = long.Parse(row["index_stop"].ToString());
            }
            catch (Exception e) {
                LOGGER.Error(e.Message, e);
            }
        }

        public Dictionary<string, string> getData() {
            return new Dictionary<string, string>
            {
                {"email_id",emailId.ToString() },
                {"folder",folder },
                {"date_start",dateStart.ToString() },
                {"date_stop",dateStop.ToString() },
                {"index_start",indexStart.ToString() },
                {"index_stop",indexStop.ToString() },
            };
        }
    }
}
