using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using Welvera.Imap;
using Welvera.Models;

namespace Welvera.Pool
{
    /// <summary>
    /// The IMAP connections of one mailbox for one kind of work. At most maxNrConnections are open
    /// at once; up to nrConnections released ones stay open for the next Get, the rest are closed.
    /// A connection belongs to the pool that opened it (or that it was first released to), so
    /// releasing it to another pool does nothing.
    /// </summary>
    public class ObjectPool
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Owner of every pooled connection, by IMAPConnection.key.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ObjectPool> owners = new ConcurrentDictionary<string, ObjectPool>();

        private readonly EmailAddress email;
        private readonly int nrConnections;
        private readonly int maxNrConnections;
        private readonly bool idle;
        private readonly string typeOfPoolAsStringForLogging;

        private readonly Stack<IMAPConnection> free = new Stack<IMAPConnection>();
        private readonly List<IMAPConnection> inUse = new List<IMAPConnection>();
        /// <summary>
        /// Connections owned, open or being opened.
        /// </summary>
        private int count;

        public ObjectPool(EmailAddress email, int nrConnections, int maxNrConnections, bool idle, string typeOfPoolAsStringForLogging)
        {
            this.email = email;
            this.nrConnections = nrConnections;
            this.maxNrConnections = maxNrConnections;
            this.idle = idle;
            this.typeOfPoolAsStringForLogging = typeOfPoolAsStringForLogging;
        }

        /// <summary>
        /// A logged-in connection: a free one, else a new one while fewer than maxNrConnections are
        /// open, else the first one released (also when a new one cannot be made while others are
        /// open). Null when no connection can be made at all, or Program.pleaseExit is set.
        /// </summary>
        public IMAPConnection Get()
        {
            bool openNew = true;
            while (!Program.pleaseExit)
            {
                bool failed;
                IMAPConnection c = TakeFree(openNew, out failed);
                if (c != null)
                {
                    return c;
                }
                lock (this)
                {
                    if (failed)
                    {
                        if (count == 0)
                        {
                            return null;
                        }
                        openNew = false;
                    }
                    Monitor.Wait(this, 2000);
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses an open connection before opening another: a free one of this pool (or a new one
        /// when openNewHere), else a free one of otherPool (or a new one there when
        /// openNewInOther), else waits as Get() does.
        /// </summary>
        public IMAPConnection Get(bool openNewHere, ObjectPool otherPool, bool openNewInOther)
        {
            bool failed;
            IMAPConnection c = TakeFree(openNewHere, out failed);
            if (c == null && otherPool != null)
            {
                c = otherPool.TakeFree(openNewInOther, out failed);
            }
            return c ?? Get();
        }

        private IMAPConnection TakeFree(bool openNew, out bool failed)
        {
            failed = false;
            lock (this)
            {
                while (free.Count > 0)
                {
                    IMAPConnection c = free.Pop();
                    if (c.isConnectedAndLoggedIn())
                    {
                        inUse.Add(c);
                        return c;
                    }
                    Forget(c);
                }
                if (!openNew || count >= maxNrConnections)
                {
                    return null;
                }
                count++;
            }

            IMAPConnection created = new IMAPConnection(email);
            bool invalidPasswordError;
            LOGGER.Debug("ObjectPool[" + typeOfPoolAsStringForLogging + ", " + email.email + "]: opening connection " + count);
            if (created.Connect(idle, out invalidPasswordError) && created.isConnectedAndLoggedIn())
            {
                lock (this)
                {
                    owners[created.key] = this;
                    inUse.Add(created);
                }
                return created;
            }
            LOGGER.Info("ObjectPool[" + typeOfPoolAsStringForLogging + ", " + email.email + "]: no connection" + (invalidPasswordError ? " (invalid credentials)" : ""));
            created.close();
            lock (this)
            {
                count--;
                Monitor.PulseAll(this);
            }
            failed = true;
            return null;
        }

        /// <summary>
        /// Closes the connection and drops it from the pool; the caller holds the lock.
        /// </summary>
        private void Forget(IMAPConnection c)
        {
            c.close();
            ObjectPool removed;
            owners.TryRemove(c.key, out removed);
            count--;
        }

        /// <summary>
        /// Gives back a connection got from this pool. Null and connections of other pools are
        /// ignored; a connection of no pool becomes this pool's.
        /// </summary>
        public void Release(IMAPConnection c)
        {
            if (c == null)
            {
                return;
            }
            lock (this)
            {
                ObjectPool owner = owners.GetOrAdd(c.key, this);
                if (owner != this)
                {
                    return;
                }
                if (!inUse.Remove(c))
                {
                    if (free.Contains(c))
                    {
                        return;
                    }
                    count++;
                }
                if (c.isConnectedAndLoggedIn() && free.Count < nrConnections)
                {
                    free.Push(c);
                }
                else
                {
                    Forget(c);
                }
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Closes every connection of the pool, free or in use.
        /// </summary>
        public void CleanAll()
        {
            lock (this)
            {
                foreach (IMAPConnection c in new List<IMAPConnection>(free))
                {
                    Forget(c);
                }
                foreach (IMAPConnection c in inUse)
                {
                    Forget(c);
                }
                free.Clear();
                inUse.Clear();
                Monitor.PulseAll(this);
            }
        }
    }
}
