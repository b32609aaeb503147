using System;
using System.Reflection;
using log4net;
using Welvera.Imap;

namespace Welvera.Views
{
    /// <summary>
    /// Asks a Gmail-style IMAP server whether it takes the account's password: with 2-step
    /// verification on, it refuses the normal password and asks for an application-specific one.
    /// </summary>
    public class CheckAccountFor2FA
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// TwoFARequired: the server wants an application-specific password. NotRequired: it took
        /// the password, or refused it for another reason. Unknown: the server could not be asked.
        /// </summary>
        public enum Result { TwoFARequired, NotRequired, Unknown }

        public Result Check(string imapHost, int imapPort, string password, string email)
        {
            try
            {
                Chilkat.Imap imap = new Chilkat.Imap();
                imap.ConnectTimeout = 10;
                if (!imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE"))
                {
                    IMAPUtils.displayImapErrors(imap);
                    return Result.Unknown;
                }

                imap.Ssl = true;
                imap.Port = imapPort;
                if (!imap.Connect(imapHost))
                {
                    IMAPUtils.displayImapErrors(imap);
                    return Result.Unknown;
                }

                bool loggedIn = imap.Login(email, password);
                string error = imap.LastErrorText;
                imap.Disconnect();
                if (!loggedIn && error != null && error.IndexOf("Application-specific password", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return Result.TwoFARequired;
                }
                return Result.NotRequired;
            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
                return Result.Unknown;
            }
        }
    }
}
