/*
 * Holds virtual attachments in a list in memory, locking on that list for each access, and reads
 * or writes no database. add replaces the first entry with the same id or appends one. getAll
 * returns a copy sorted by name, and getById logs and returns null when no entry matches.
 */
using Welvera.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welvera.Cache {
    public class VirtualAttachmentCache {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<VirtualAttachment> virtualFiles = new List<VirtualAttachment>();

        public VirtualAttachmentCache() {

        }

        public void Clear() {
            lock (virtualFiles) {
                virtualFiles.Clear();
            }
        }

        public void add(VirtualAttachment file) {
            lock (virtualFiles) {
                int index = virtualFiles.FindIndex(fm => fm.id == file.id);
                if (index >= 0) {
                    virtualFiles[index] = file;
                } else {
                    virtualFiles.Add(file);
                }
            }
        }

        public List<VirtualAttachment> getAll(bool ascendent) {
            lock (virtualFiles) {
                List<VirtualAttachment> files = new List<VirtualAttachment>(virtualFiles);
                if (ascendent) {
                    // Sorting a copy lets callers use the result without the lock; names are
                    // compared with the default string comparer.
                    return files.OrderBy(x => x.name).ToList();
                } else {
                    return files.OrderByDescending(x => x.name).ToList();
                }
            }
        }

        public VirtualAttachment getById(long id) {
            try {
                lock (virtualFiles) {
                    // First throws InvalidOperationException when nothing matches, and the catch
                    // turns that into a null result after the lock has been released.
                    return virtualFiles.First(at => at.id == id);
                }
            }
            catch (Exception e){
                LOGGER.Error(e.Message);
                return null;
            }
        }
    }
}
