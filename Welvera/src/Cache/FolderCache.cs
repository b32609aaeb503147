/*
 * Holds the server's folders as one list per mailbox id, made on the first add; a folder whose id
 * is already listed is replaced in place, so each id appears once per mailbox.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welvera.Models;

namespace Welvera.Cache
{
    /// <summary>
    /// The server's folders, grouped by the mailbox id they belong to (as text).
    /// </summary>
    public class FolderCache
    {
        private ConcurrentDictionary<string, List<Folder>> folders = new ConcurrentDictionary<string, List<Folder>>();

        public void add(string emailId, Folder f)
        {
            List<Folder> list = folders.GetOrAdd(emailId, key => new List<Folder>());
            // The dictionary guards only the lookup, so the list is locked while its
            // find-and-replace runs, keeping concurrent adds for one mailbox from both appending
            // the same folder.
            lock (list)
            {
                int index = list.FindIndex(x => x.id == f.id);
                if (index >= 0)
                {
                    list[index] = f;
                }
                else
                {
                    list.Add(f);
                }
            }
        }

        public void addAll(string emailId, List<Folder> f)
        {
            foreach (Folder folder in f)
            {
                add(emailId, folder);
            }
        }
    }
}
