using System;
using Welvera.Models;

namespace Welvera.Imap
{
    /// <summary>
    /// The mailboxes' IMAP connections: one IMAPPool per kind of work, and the IDLE connections
    /// that watch each INBOX. The counts keep a mailbox within 10 connections, the usual limit per
    /// user of IMAP servers.
    /// </summary>
    public static class Pools
    {
        public enum PoolType { download, operation, searchAndDownload }

        private static readonly IMAPPool downloadPool = new IMAPPool(1, 3);
        private static readonly IMAPPool operationPool = new IMAPPool(1, 2);
        private static readonly IMAPPool searchAndDownloadPool = new IMAPPool(1, 3);
        private static readonly IMAPPoolIdle idlePool = new IMAPPoolIdle();

        /// <summary>
        /// Called again for a mailbox already added, it keeps the connections there are.
        /// </summary>
        public static void addEmail(EmailAddress e)
        {
            downloadPool.addEmail(e, PoolType.download.ToString());
            operationPool.addEmail(e, PoolType.operation.ToString());
            searchAndDownloadPool.addEmail(e, PoolType.searchAndDownload.ToString());
            if (idlePool.getEmail(e.id.ToString()) == null)
            {
                idlePool.addEmail(e);
            }
        }

        public static void close(string emailId)
        {
            downloadPool.close(emailId);
            operationPool.close(emailId);
            searchAndDownloadPool.close(emailId);
            idlePool.close(emailId);
        }

        /// <summary>
        /// The pool for scanning and downloading.
        /// </summary>
        public static IMAPPool getPool()
        {
            return downloadPool;
        }

        public static IMAPPool getPool(PoolType t)
        {
            switch (t)
            {
                case PoolType.operation:
                    return operationPool;
                case PoolType.searchAndDownload:
                    return searchAndDownloadPool;
                default:
                    return downloadPool;
            }
        }
    }
}
