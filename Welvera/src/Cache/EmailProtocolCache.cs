/*
 * Keeps email protocol records in an in-memory list, loaded from SQLite by
 * SQLiteUtils.getAllEmailProtocols when the cache is constructed. Every access locks on that list.
 * add replaces the entry with the same id, or appends one, and then writes the record through
 * SQLiteUtils.insertEmailProtocol while still holding the lock. Lookups return the first match by
 * id, by exact name, or by substring queries that try name, then imap host, then smtp host. getAll
 * returns a copy, so callers can iterate without the lock, and Clear empties only the in-memory
 * list.
 */
using Welvera.DB;
using Welvera.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welvera.Cache {
    public class EmailProtocolCache {

        List<EmailProtocol> protocols = new List<EmailProtocol>();

        public EmailProtocolCache() {
            lock (protocols) {
                protocols.AddRange(SQLiteUtils.getAllEmailProtocols());
            }
        }

        public int Count {
            get {
                lock (protocols) {
                    return protocols.Count;
                }
            }
        }

        public void Clear() {
            lock (protocols) {
                protocols.Clear();
            }
        }

        public void add(EmailProtocol protocol) {
            lock (protocols) {
                // FindIndex returns -1 when no entry has this id, so the bounds check sends that
                // case to the append; with duplicate ids only the first match is replaced.
                int index = protocols.FindIndex(x => x.id == protocol.id);
                if (index >= 0 && index < protocols.Count) {
                    protocols[index] = protocol;
                } else {
                    protocols.Add(protocol);
                }
                // The database write runs on both the replace and the append path, inside the
                // lock.
                SQLiteUtils.insertEmailProtocol(protocol);
            }
        }

        public EmailProtocol get(long key) {
            lock (protocols) {
                return protocols.Find(x => x.id == key);
            }
        }

        public List<EmailProtocol> getAll() {
            lock (protocols) {
                return new List<EmailProtocol>(protocols);
            }
        }

        public EmailProtocol getByName(string name) {
            lock (protocols) {
                // The match is exact and case-sensitive; null comes back when no name matches.
                return protocols.Find(x => x.name.Equals(name));
            }
        }

        public EmailProtocol getByQuery(string query) {
            lock (protocols) {
                EmailProtocol emailP = protocols.Find(x => x.name.Contains(query));
                if (emailP != null) {
                    return emailP;
                }
                emailP = protocols.Find(x => x.imap.Contains(query));
                if (emailP != null) {
                    return emailP;
                }
                return protocols.Find(x => x.smtp.Contains(query));
            }
        }

        public EmailProtocol getByQuery(string name, string protocol) {
            lock (protocols) {
                // Both sides are lowered, so the match ignores case, and a name hit wins over any
                // host hit: name "mail" finds an entry named "Webmail" even when the protocol text
                // matches another entry's imap host.
                EmailProtocol emailProt = protocols.Find(x => x.name.ToLower().Contains(name.ToLower()));
                if (emailProt != null) {
                    return emailProt;
                }
                emailProt = protocols.Find(x => 
                    x.imap.ToLower().Contains(protocol.ToLower())
                );
                if (emailProt != null) {
                    return emailProt;
                }
                return protocols.Find(x => 
                    x.smtp.ToLower().Contains(protocol.ToLower())
                );
            }
        }
    }
}
