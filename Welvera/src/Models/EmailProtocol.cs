/*
 * Describes a mail provider's IMAP and SMTP endpoints and optional OAuth settings. It is read from
 * an email_protocol row and written back as a dictionary of strings under the same column names.
 * Numbers are read leniently through ParseLong, while ssl must parse as a boolean. isOauth decides
 * the sign-in mode from the authorization end point alone.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Welvera.Models
{
    /// <summary>
    /// A mail provider: its IMAP and SMTP servers and, for providers that sign in with OAuth, the
    /// authorization settings. Stored in the email_protocol table and listed by GET_EMAIL_PROTOCOL.
    /// </summary>
    public class EmailProtocol
    {
        public long id { get; set; }
        public long userId { get; set; }
        public string name { get; set; }
        public string imap { get; set; }
        public string smtp { get; set; }
        public long smtpPort { get; set; }
        public long imapPort { get; set; }
        public long maxSize { get; set; }
        public string iconUrl { get; set; }
        public long order { get; set; }
        public string oauthScope { get; set; }
        public string oauthTokenEndPoint { get; set; }
        public string oauthVersion { get; set; }
        public string oauthEndPoint { get; set; }
        public string oauthClientSecret { get; set; }
        public string oauthClientId { get; set; }
        public string oauthRedirectUri { get; set; }
        public bool ssl { get; set; }

        public EmailProtocol()
        {
            // A new provider defaults to SSL; the DataRow constructor instead takes ssl from its
            // column.
            ssl = true;
        }

        public EmailProtocol(DataRow r)
        {
            id = Convert.ToInt64(r["id"]);
            // ParseLong turns an empty, null or non-numeric column into 0; only id goes through
            // Convert and requires a number.
            userId = ParseLong(r["userId"]);
            name = r["name"].ToString();
            imap = r["imap"].ToString();
            smtp = r["smtp"].ToString();
            smtpPort = ParseLong(r["smtpPort"]);
            imapPort = ParseLong(r["imapPort"]);
            maxSize = ParseLong(r["maxSize"]);
            iconUrl = r["iconUrl"].ToString();
            order = ParseLong(r["order"]);
            oauthScope = r["oauthScope"].ToString();
            oauthTokenEndPoint = r["oauthTokenEndPoint"].ToString();
            oauthVersion = r["oauthVersion"].ToString();
            oauthEndPoint = r["oauthEndPoint"].ToString();
            oauthClientSecret = r["oauthClientSecret"].ToString();
            oauthClientId = r["oauthClientId"].ToString();
            oauthRedirectUri = r["oauthRedirectUri"].ToString();
            // bool.Parse accepts only true or false, ignoring case and surrounding spaces, so the
            // column must hold what getSQLiteData writes ("True" or "False"); an empty or other
            // value throws.
            ssl = bool.Parse(r["ssl"].ToString());
        }

        private static long ParseLong(object value)
        {
            long result;
            // DBNull.ToString gives an empty string, which TryParse rejects, leaving result at its
            // default 0.
            long.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// A provider signs in with OAuth when it names an authorization end point.
        /// </summary>
        public bool isOauth()
        {
            // A null or empty end point means no OAuth; the token end point and client settings
            // are not checked here.
            return !String.IsNullOrEmpty(oauthEndPoint);
        }

        public Dictionary<string, string> getSQLiteData()
        {
            // Every value is a string: numbers as decimal text and ssl as "True" or "False", which
            // the DataRow constructor parses back; null text fields stay null.
            return new Dictionary<string, string>
            {
                { "id", id.ToString() },
                { "userId", userId.ToString() },
                { "name", name },
                { "imap", imap },
                { "smtp", smtp },
                { "smtpPort", smtpPort.ToString() },
                { "imapPort", imapPort.ToString() },
                { "maxSize", maxSize.ToString() },
                { "iconUrl", iconUrl },
                { "order", order.ToString() },
                { "oauthScope", oauthScope },
                { "oauthTokenEndPoint", oauthTokenEndPoint },
                { "oauthVersion", oauthVersion },
                { "oauthEndPoint", oauthEndPoint },
                { "oauthClientSecret", oauthClientSecret },
                { "oauthClientId", oauthClientId },
                { "oauthRedirectUri", oauthRedirectUri },
                { "ssl", ssl.ToString() },
            };
        }
    }
}
