// Stand-in for the commercial Chilkat mail library (not served by any registry): Chilkat.MailMan,
// sending through MailKit's SmtpClient. Server certificates are not verified. UnlockComponent is a
// licence check and always refuses: nothing here unlocks the component.
using System;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace Chilkat
{
    public class MailMan
    {
        private SmtpClient smtp;
        private string host;
        private int port = -1;
        private bool ssl;
        private bool startTls;
        private string username;
        private string password;

        public MailMan() { }

        public string LastErrorText { get; private set; }

        public bool UnlockComponent(string code) { LastErrorText = "UnlockComponent: this stand-in has no licence to unlock; the component stays locked."; return false; }

        public bool VerboseLogging { set { } }

        public string SmtpHost { set { host = value; } }

        /// <summary>
        /// 25 unless set (465 with SmtpSsl).
        /// </summary>
        public int SmtpPort { set { port = value; } }

        /// <summary>
        /// SSL from the start of the connection.
        /// </summary>
        public bool SmtpSsl { set { ssl = value; } }

        /// <summary>
        /// Without SmtpSsl: switch to TLS with STARTTLS when the server offers it.
        /// </summary>
        public bool StartTLS { set { startTls = value; } }

        /// <summary>
        /// Used to log in when set and the server offers AUTH.
        /// </summary>
        public string SmtpUsername { set { username = value; } }
        public string SmtpPassword { set { password = value; } }

        /// <summary>
        /// Sends over the open connection, connecting (and logging in) first when there is none.
        /// The connection stays open until CloseSmtpConnection.
        /// </summary>
        public bool SendEmail(Email email)
        {
            try
            {
                if (smtp == null || !smtp.IsConnected)
                {
                    CloseSmtpConnection();
                    smtp = new SmtpClient();
                    smtp.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                    SecureSocketOptions options = ssl ? SecureSocketOptions.SslOnConnect
                        : (startTls ? SecureSocketOptions.StartTlsWhenAvailable : SecureSocketOptions.None);
                    smtp.Connect(host, port > 0 ? port : (ssl ? 465 : 25), options);
                    if (!string.IsNullOrEmpty(username) && smtp.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                    {
                        smtp.Authenticate(username, password ?? "");
                    }
                }
                smtp.Send(email.ToMimeMessage());
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = "SendEmail: " + ex.Message;
                CloseSmtpConnection();
                return false;
            }
        }

        public bool CloseSmtpConnection()
        {
            if (smtp != null)
            {
                try
                {
                    if (smtp.IsConnected)
                    {
                        smtp.Disconnect(true);
                    }
                }
                catch (Exception ex)
                {
                    LastErrorText = "CloseSmtpConnection: " + ex.Message;
                }
                smtp.Dispose();
                smtp = null;
            }
            return true;
        }
    }
}
