using System;

namespace Welvera.Views
{
    public class CheckAccountFor2FA
    {
        public enum Resultz { TwoFARequired }

        public Resultz Mainz(string imapHost, int imapPort, string password, string email) { throw new NotImplementedException(); }
    }
}
