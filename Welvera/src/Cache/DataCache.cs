/*
 * Keeps process-wide state in static fields that every caller shares: a set of ignored paths, a
 * map of AttachmentVersion objects keyed by their parent's path, and one shared instance of each
 * of the other cache types. The ignored-path methods strip backslashes from every path before use.
 * That way the same text reaches the dictionary whether a caller adds, reads or tests a path.
 */
using System;
using System.Collections.Concurrent;
using Welvera.Models;

namespace Welvera.Cache {
    /// <summary>
    /// Holds caches
    /// </summary>
    public class DataCache {
        /// <summary>
        /// Key and value are the same normalized path. For example, C:\docs\a.txt is held as
        /// C:docsa.txt, so paths that differ only in backslashes share one entry.
        /// </summary>
        private static ConcurrentDictionary<string, string> ignoredFiles = new ConcurrentDictionary<string, string>();
        private static ConcurrentDictionary<string, AttachmentVersion> filesModified = new ConcurrentDictionary<string, AttachmentVersion>();

        public static AttachmentCache files = new AttachmentCache();
        public static VirtualAttachmentCache virtualFiles = new VirtualAttachmentCache();
        public static EmailProtocolCache protocols = new EmailProtocolCache();
        public static EmailAddressCache emails = new EmailAddressCache();
        public static EmailAddressCache emailsAdded = new EmailAddressCache();
        public static AttachmentRuleCache rules = new AttachmentRuleCache();
        public static FolderCache folders = new FolderCache();
        public static RecipientCache recipients = new RecipientCache();
        public static ThumbnailsCache thumbnails = new ThumbnailsCache();


        public static void addIgnoredFile(String path) {
            path = path.Replace("\\", "");

            // When the path is added again, the stored value equals the new one, so the entry
            // stays as it was.
            ignoredFiles.AddOrUpdate(path, path, (key, existingVal) =>
            {
                if (!path.Equals(existingVal))
                {
                    throw new ArgumentException("Duplicate files are not allowed: {0}.", path);
                }
                else
                {
                    existingVal = path;
                }
                return existingVal;
            });
        }
        public static String getIgnoredFile(String key) {
            key = key.Replace("\\", "");
            if (ignoredFiles.ContainsKey(key))
            {
                return ignoredFiles[key];
            }
            else
            {
                return null;
            }
        }

        public static bool IsFileIgnored(String path) {
            return ignoredFiles.ContainsKey(path.Replace("\\", ""));
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so any change a caller makes acts on the
        /// cache itself.
        /// </summary>
        public static ConcurrentDictionary<string, string> getAllIgnoredFiles()
        {
            return ignoredFiles;
        }
			
			
			
        public static void addFileUpload(AttachmentVersion file)
        {
            // Keys are parent paths as given, without the backslash stripping used for ignored
            // files. When the key already exists, only name is copied onto the stored object, and
            // the new object with its other fields is dropped.
            filesModified.AddOrUpdate(file.parent.path, file, (key, existingVal) =>
            {
                existingVal.name = file.name;
                return existingVal;
            });
        }
        public static AttachmentVersion getFileUpload(string key)
        {
            AttachmentVersion file;
            if (filesModified.TryGetValue(key, out file))
            {
                return file;
            }
            else
            {
                return null;
            }
        }
        public static AttachmentVersion removeFileUpload(string key)
        {
            if (filesModified.ContainsKey(key))
            {
                AttachmentVersion removedFile;
                filesModified.TryRemove(key, out removedFile);
                return removedFile;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// As with the ignored set, callers get the shared dictionary itself.
        /// </summary>
        public static ConcurrentDictionary<string, AttachmentVersion> getAllFilesUpload()
        {
            return filesModified;
        }
    }
}
