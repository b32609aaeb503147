/*
 * Checks the model and cache layer without a mail server. It covers attachments with versions and
 * addresses stored in SQLite and read back, and paths built from the account, the mail folder and
 * the renaming table. It also covers the cache's duplicate rule, lookups and sorting, the choice
 * of current version and favourite hard links. The constructor gives each test its own temporary
 * folderLocation and two cached accounts, id 41 primary and id 42 not, which the expected paths
 * depend on. NewAttachment builds attachments in memory only; the database is touched only where a
 * test calls SQLiteUtils.
 */
using System.IO;
using System.Linq;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Xunit;

namespace Welvera.Tests
{
    public class ModelTests
    {
        private readonly string folder;

        /// <summary>
        /// xUnit runs this before every fact, so each test starts with an empty file cache and the
        /// same two accounts.
        /// </summary>
        public ModelTests()
        {
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            folder = Path.Combine(Path.GetTempPath(), "welvera-models-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Program.preferences = new Preferences { folderLocation = folder };
            DataCache.files.Clear();
            DataCache.emails.clear();
            // The primary account's attachments go in the folder's root; those of others go under
            // a subfolder named by their address (see PathsFollowAccountFolderAndRenamingTable).
            DataCache.emails.add(new EmailAddress { id = 41, email = "me@example.org", primary = true });
            DataCache.emails.add(new EmailAddress { id = 42, email = "other@example.org", primary = false });
        }

        /// <summary>
        /// Each tuple becomes one version with a FROM address (Ann) and a TO address (Me). For
        /// version 901, the checksum is "c901", the emailDate is 1700000901, and the address ids
        /// are 9010 and 9011. With no tuples, the attachment has no versions, as the "draft" tests
        /// use.
        /// </summary>
        private static Attachment NewAttachment(long id, long emailId, string name, params (long id, string messageId, string folder)[] versions)
        {
            Attachment att = new Attachment { id = id, emailId = emailId, name = name, extension = "pdf", path = "" };
            foreach (var v in versions)
            {
                AttachmentVersion version = new AttachmentVersion(att) { id = v.id, name = name, messageId = v.messageId, emailFolder = v.folder, fileChecksum = "c" + v.id, emailDate = 1700000000 + v.id, subject = "subject " + v.id };
                version.recipients.Add(new AttachmentAddress(version, "Ann", "ann@example.org", AttachmentAddress.TypeOfAttachmentAddress.FROM) { id = v.id * 10 });
                version.recipients.Add(new AttachmentAddress(version, "Me", "me@example.org", AttachmentAddress.TypeOfAttachmentAddress.TO) { id = v.id * 10 + 1 });
                att.addVersion(version);
            }
            return att;
        }

        [Fact]
        public void AttachmentWithVersionsAndAddressesRoundTripsThroughSQLite()
        {
            // Two versions in different folders, so that the version fields read back can be told
            // apart.
            Attachment att = NewAttachment(9001, 41, "report.pdf", (901, "<a@x>", "INBOX"), (902, "<b@x>", "Work"));
            att.favorite = true;
            SQLiteUtils.insertAttachment(att);

            Attachment read = SQLiteUtils.getAllAttachments().Single(a => a.id == 9001);
            Assert.Equal("report.pdf", read.name);
            Assert.True(read.favorite);
            // Sorted before comparing, so the test does not depend on the order in which versions
            // are read back.
            Assert.Equal(new long[] { 902, 901 }, read.versions.Select(v => v.id).OrderByDescending(x => x));
            AttachmentVersion newest = read.versions.Single(v => v.id == 902);
            Assert.Equal("Work", newest.emailFolder);
            Assert.Equal("<b@x>", newest.messageId);
            // Sender name and address come from the FROM entry, and the recipients string from the
            // TO entry.
            Assert.Equal("ann@example.org", newest.getEmailSender());
            Assert.Equal("Ann", newest.getSenderName());
            Assert.Equal("me@example.org", newest.getRecipients());
        }

        [Fact]
        public void PathsFollowAccountFolderAndRenamingTable()
        {
            Attachment inbox = NewAttachment(1, 41, "a.pdf", (1, "<1@x>", "INBOX"));
            Attachment work = NewAttachment(2, 42, "a.pdf", (2, "<2@x>", "Work"));
            // Account 41 is primary and the folder is INBOX, so the file lies directly under
            // folderLocation.
            Assert.Equal(Path.Combine(folder, "a.pdf"), inbox.AbsolutPath());
            // Account 42 is not primary, so the path goes through its address and then its mail
            // folder.
            Assert.Equal(Path.Combine(folder, "other@example.org", "Work", "a.pdf"), work.AbsolutPath());
            // No cached account has id 77, so no path can be built.
            Assert.Null(NewAttachment(3, 77, "a.pdf", (3, "<3@x>", "INBOX")).AbsolutPath());

            // Once a special name is recorded for the attachment, its path uses that name instead
            // of the attachment's own.
            SQLiteUtils.doublicateFileNames.SpecialFileName_Add_LetLocalDbKnowThatForThisAttachmentIsSpecialFileName(inbox, "a_1.pdf");
            Assert.Equal(Path.Combine(folder, "a_1.pdf"), inbox.AbsolutPath());
        }

        [Fact]
        public void CacheKeepsOneEntryPerNameMessageAndMailbox()
        {
            // The second add repeats name, message id and account and is dropped. The third
            // differs by message id and the fourth by account, which leaves 3.
            DataCache.files.add(NewAttachment(0, 41, "x.pdf", (0, "<m1@x>", "INBOX")), false);
            DataCache.files.add(NewAttachment(0, 41, "x.pdf", (0, "<m1@x>", "INBOX")), false);
            DataCache.files.add(NewAttachment(0, 41, "x.pdf", (0, "<m2@x>", "INBOX")), false);
            DataCache.files.add(NewAttachment(0, 42, "x.pdf", (0, "<m1@x>", "INBOX")), false);
            Assert.Equal(3, DataCache.files.count());

            Attachment versioned = NewAttachment(5, 41, "v.pdf", (51, "<old@x>", "INBOX"));
            versioned.addVersion(new AttachmentVersion(versioned) { id = 52, name = "v.pdf", messageId = "<new@x>", emailFolder = "INBOX" });
            DataCache.files.add(versioned, false);
            // The attachment is found by the message id of its newer version, not only by its
            // first one.
            Assert.Same(versioned, DataCache.files.get("v.pdf", "<new@x>", 41));
            // The upper-cased path still finds the attachment, so path matching ignores case.
            Assert.Same(versioned, DataCache.files.getByPath(versioned.AbsolutPath().ToUpper()));
            Assert.Null(DataCache.files.getByPath(Path.Combine(folder, "missing.pdf")));
        }

        [Fact]
        public void CacheSortsByEmailDateAndSkipsAttachmentsWithoutVersions()
        {
            Attachment older = NewAttachment(11, 41, "old.pdf", (11, "<o@x>", "INBOX"));
            // Compared as text, "946684800" would sort after "1700000012"; the expected order
            // below needs the dates compared as numbers.
            older.versions[0].emailDate = 946684800; // 2000-01-01, a digit shorter than today's dates
            DataCache.files.add(NewAttachment(12, 41, "new.pdf", (12, "<n@x>", "INBOX")), false);
            DataCache.files.add(older, false);
            DataCache.files.add(NewAttachment(0, 41, "draft.pdf"), false);
            // With true, the expected order is oldest first; with ".pdf" and false, newest first.
            // In both lists, draft.pdf, which has no versions, is left out.
            Assert.Equal(new[] { "old.pdf", "new.pdf" }, DataCache.files.getAll(true).Select(a => a.name));
            Assert.Equal(new[] { "new.pdf", "old.pdf" }, DataCache.files.getAll(".pdf", false).Select(a => a.name));
        }

        [Fact]
        public void PathLookupsPassOverAttachmentsWithoutAPath()
        {
            DataCache.files.add(NewAttachment(0, 41, "draft.pdf"), false);
            Attachment att = NewAttachment(13, 41, "a.pdf", (13, "<a@x>", "INBOX"));
            DataCache.files.add(att, false);
            Assert.Same(att, DataCache.files.getByPath(att.AbsolutPath()));
            Assert.Same(att, DataCache.files.getByAbsolutePath("a.pdf", att.AbsolutPath(), 41));
        }

        [Fact]
        public void LastInsertedIdIsTheNewRowsId()
        {
            // The two inserts run one after the other on the same connection, so the second row's
            // id is expected to be one more than the first.
            SQLiteUtils.insertEmail(new EmailLite { messageId = "<l@x>", subject = "last" });
            long first = SQLiteUtils.getLastInsertedId(SQLiteUtils.db);
            SQLiteUtils.insertEmail(new EmailLite { messageId = "<m@x>", subject = "next" });
            Assert.True(first > 0);
            Assert.Equal(first + 1, SQLiteUtils.getLastInsertedId(SQLiteUtils.db));
        }

        [Fact]
        public void CurrentVersionIsTheFlaggedOneElseTheNewest()
        {
            // With no version flagged, the newer one (72) is current. Once 71 is flagged it wins,
            // and it sits at index 1 of the list.
            Attachment att = NewAttachment(7, 41, "c.pdf", (71, "<1@x>", "INBOX"), (72, "<2@x>", "INBOX"));
            Assert.Equal(72, att.getCurrentVersion().id);
            att.versions.Single(v => v.id == 71).currentVersion = true;
            Assert.Equal(71, att.getCurrentVersion().id);
            Assert.Equal(1, att.getCurrentVersionIndex());

            // After the flags are cleared, adding a version with an id already present replaces it
            // in place. The count stays 2, the index returned is 1, and the new object becomes
            // current.
            att.resetCurrentVersion();
            AttachmentVersion again = new AttachmentVersion(att) { id = 71, name = "c.pdf", messageId = "<1@x>", currentVersion = true };
            Assert.Equal(1, att.addVersion(again));
            Assert.Equal(2, att.versions.Count);
            Assert.Same(again, att.getCurrentVersion());
        }

        [Fact]
        public void FavoriteIsAHardLinkInFavorites()
        {
            Attachment att = NewAttachment(8, 41, "fav.txt", (81, "<f@x>", "INBOX"));
            File.WriteAllText(att.AbsolutPath(), "favourite content");
            // The checksum is taken from the file on disk, as a scan would store it.
            att.versions[0].fileChecksum = Welvera.Utils.MD5Checksum.getMD5Checksum(att.AbsolutPath());
            string link = Path.Combine(folder, "Favorites", "fav.txt");

            att.favorite = true;
            att.CreateOrRemoveHardLinkInFavoriteFolder();
            Assert.Equal("favourite content", File.ReadAllText(link));
            // Text appended to the original is read through the favourite, so the favourite is a
            // second name for the same file rather than a copy.
            File.AppendAllText(att.AbsolutPath(), " edited");
            Assert.Equal("favourite content edited", File.ReadAllText(link));

            att.favorite = false;
            att.CreateOrRemoveHardLinkInFavoriteFolder();
            // Unflagging removes only the entry in Favorites, not the original file.
            Assert.False(File.Exists(link));
            Assert.True(File.Exists(att.AbsolutPath()));
        }
    }
}
