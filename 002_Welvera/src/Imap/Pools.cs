using System;
using Welvera.Models;

namespace Welvera.Imap
{
    public static class Pools
    {
        public enum PoolType { download, operation, searchAndDownload }

        public static void addEmail(EmailAddress e) { throw new NotImplementedException(); }
        public static void close(string emailId) { throw new NotImplementedException(); }
        public static IMAPPool getPool() { throw new NotImplementedException(); }
        public static IMAPPool getPool(PoolType t) { throw new NotImplementedException(); }
    }
}
