/*
 * Keeps one connection pool per email account, keyed by the account id as a string, next to a map
 * of the accounts themselves. addEmail builds an ObjectPool from the sizes given to the
 * constructor and files both the pool and the account under the same id. getConnection polls that
 * map until the pool appears or the program exits. close(emailID) and close() take pools out and
 * clean them, while the account map is only read by the getEmail methods and getAllEmail.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Welvera.Models;
using Welvera.Pool;
using log4net;


namespace Welvera.Imap
{
    public class IMAPPool
    {
        private static readonly log4net.ILog LOGGER = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filled only by addEmail; no method in this class removes entries, so accounts stay
        /// listed after their pool is closed.
        /// </summary>
        private ConcurrentDictionary<string, EmailAddress> emails = new ConcurrentDictionary<string, EmailAddress>();
        private ConcurrentDictionary<string, ObjectPool> pools = new ConcurrentDictionary<string, ObjectPool>();

        public IMAPPool(int nrCon, int maxNrCon)
        {
            nrConnections = nrCon;
            maxNrConnections = maxNrCon;
        }

        /// <summary>
        /// The initializer runs before the constructor body, which always overwrites this value
        /// with nrCon, as it does maxNrConnections with maxNrCon.
        /// </summary>
        private int nrConnections = 1;

        private int maxNrConnections = 2;

        public void addEmail(EmailAddress email, string typeOfPoolAsStringForLogging)
        {
            try {
                // If building the pool throws, neither map is touched and the error is only
                // logged. With a repeated id, TryAdd keeps the entries already stored.
                ObjectPool pool = new ObjectPool(email, nrConnections, maxNrConnections, false, typeOfPoolAsStringForLogging);
                
                emails.TryAdd(email.id.ToString(), email);
                pools.TryAdd(email.id.ToString(), pool);
            } catch (Exception e)
            {
                LOGGER.Error(e.Message, e);
            }
        }

        public bool close(string emailID)
        {
            bool closed = false;
            ObjectPool pool;
            // Removed first, so only one caller cleans the pool and it is no longer handed out.
            if (pools.TryRemove(emailID, out pool))
            {
                pool.CleanAll();
                closed = true;
            }

            return closed;
        }

        public ObjectPool getConnection(string emailID)
        {
            // Polls every two seconds until addEmail has filled in the pool. It returns null only
            // for the id "0" or once Program.pleaseExit is set.
            while (!Program.pleaseExit)
            {
                LOGGER.Debug("getConnection:" + emailID);
                if("0".Equals(emailID))
                {
                    return null;
                }

                ObjectPool pool = null;
                pools.TryGetValue(emailID, out pool);

                if (pool != null)
                {
                    return pool;
                }

                LOGGER.Debug("getConnection[conn=null]: " + emailID + ", " + pools.Count);

                try
                {
                    Thread.Sleep(2000);
                    LOGGER.Debug("getConnection[" + emailID + "]: Waiting 2s for connection");
                }
                catch (Exception e)
                {
                    LOGGER.Error(e.Message, e);
                }
            }
            return null;
        }

        public EmailAddress getEmail()
        {
            // A primary account wins; otherwise the first account the enumeration yields is
            // returned, and null when none were added.
            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                EmailAddress email = entry.Value;
                if (email.primary)
                {
                    return email;
                }
            }

            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                EmailAddress email = entry.Value;
                return email;
            }

            return null;
        }

        public EmailAddress getEmail(string emailID)
        {
            if (emails.ContainsKey(emailID))
            {
                return emails[emailID];
            }

            return null;
        }

        public List<EmailAddress> getAllEmail()
        {
            List<EmailAddress> all = new List<EmailAddress>();
            foreach (KeyValuePair<string, EmailAddress> entry in emails)
            {
                all.Add(entry.Value);
            }

            return all;
        }

        public void close()
        {
            LOGGER.Info("Close all connections.");
            // Each pool is cleaned before the map is cleared.
            foreach (KeyValuePair<string, ObjectPool> entry in pools)
            {
                entry.Value.CleanAll();
            }
            pools.Clear();
        }

    }
}
