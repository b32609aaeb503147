/*
 * Drives the Recently Received Files window (FmReceivedFiles and its CListView) the way a user
 * would: scrolling, searching, typing, clicking stars, deleting and copying. It reaches private
 * fields and protected event handlers through reflection. Each test first seeds DataCache.files
 * through AddFile, which writes the real file and records its MD5 checksum. It then opens the
 * window with OpenWindow, which pumps messages until the expected row count appears. The
 * constructor resets the static caches and Program properties before each test, in order: settings
 * folder and tables first, then preferences, icon, client and mailbox. Dispose closes any open
 * form and drains pending messages.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Welvera.Cache;
using Welvera.DB;
using Welvera.Models;
using Welvera.NotifyIcon;
using Welvera.Utils;
using Welvera.View.Custom;
using Welvera.Views;
using Welvera.WSClient;
using Xunit;

namespace Welvera.Tests
{
    /// <summary>
    /// The Recently Received Files window over attachments in DataCache.files whose files lie in a
    /// temporary Welvera folder. The server connection is a client that never connected: its
    /// requests fail quietly, as with no server.
    /// </summary>
    public class RecentFilesTests : IDisposable
    {
        /// <summary>
        /// A fresh random folder per test instance; it becomes the preferences folder, so the
        /// Favorites links the window creates land under it.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// Kept so Dispose can close the window a test opened; it stays null when a test never
        /// opens one.
        /// </summary>
        private FmReceivedFiles form;

        public RecentFilesTests()
        {
            // The settings folder and the database tables must exist before preferences or the
            // caches are touched.
            Directory.CreateDirectory(Preferences.PathToSettingsFolder());
            SQLiteCreateTables.getInstance();
            folder = Path.Combine(Path.GetTempPath(), "welvera-recent-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Program.preferences = new Preferences { folderLocation = folder };
            SetProgram("appIcon", new WelveraAppIcon());
            // A client for this address is never connected, so requests the window makes fail
            // without any server.
            SetProgram("wsClient", new WebSocketClient("ws://127.0.0.1:9/none"));
            // The caches are static and shared by every test, so they are emptied here; the one
            // mailbox, id 41, is primary and matches the emailId and TO address that AddFile uses.
            DataCache.files.Clear();
            DataCache.virtualFiles.Clear();
            DataCache.emails.clear();
            DataCache.emails.add(new EmailAddress { id = 41, email = "me@example.org", primary = true });
        }

        public void Dispose()
        {
            // Only a form that is still alive is closed; DoEvents then lets the close and any
            // queued messages finish before the next test starts.
            if (form != null && !form.IsDisposed)
                form.Close();
            Application.DoEvents();
        }

        private static void SetProgram(string property, object value)
        {
            // Sets a public static property by name, with a null target because it is static; a
            // misspelled name makes GetProperty return null and this line throw.
            typeof(Program).GetProperty(property).SetValue(null, value);
        }

        private static T Field<T>(object o, string name)
        {
            // Reads a private instance field declared on the object's runtime type.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        private static void Call(object o, string method, params object[] args)
        {
            // Finds a non-public instance method whose parameter types exactly match the runtime
            // types of args, which is how the tests raise protected On… handlers as if the user
            // acted; for example, new object() and EventArgs.Empty select a handler taking
            // (object, EventArgs).
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o, args);
        }

        /// <summary>
        /// A received file of the primary account: its file in the folder, its checksum recorded.
        /// </summary>
        private Attachment AddFile(long id, string name, string content, long date, string subject = "Files", string senderName = "Ann", string senderEmail = "ann@example.org")
        {
            // The version id is ten times the attachment id, and the message id is built from the
            // id, which keeps both unique per file; id 3 gives version 30 and "<3@x>".
            Attachment att = new Attachment { id = id, emailId = 41, name = name, extension = Path.GetExtension(name), path = "" };
            AttachmentVersion version = new AttachmentVersion(att) { id = id * 10, name = name, messageId = "<" + id + "@x>", emailFolder = "INBOX", emailDate = date, subject = subject, size = content.Length };
            // The FROM address supplies the sender the list shows; the TO address is the primary
            // mailbox set up in the constructor.
            version.recipients.Add(new AttachmentAddress(version, senderName, senderEmail, AttachmentAddress.TypeOfAttachmentAddress.FROM));
            version.recipients.Add(new AttachmentAddress(version, "Me", "me@example.org", AttachmentAddress.TypeOfAttachmentAddress.TO));
            att.addVersion(version);
            // The file is written before its checksum is taken, so the recorded checksum matches
            // the content; a later change on disk makes them differ.
            File.WriteAllText(att.AbsolutPath(), content);
            version.fileChecksum = MD5Checksum.getMD5Checksum(att.AbsolutPath());
            DataCache.files.add(att, false);
            return att;
        }

        private CListView OpenWindow(int expectedRows)
        {
            // Rows load after Show, so messages are pumped until the row count reaches the
            // expected value, or the wait times out.
            form = new FmReceivedFiles();
            form.Show();
            CListView list = Field<CListView>(form, "cListView");
            TestWindows.Pump(() => list.RowCount == expectedRows, "timed out");
            return list;
        }

        private static DataGridView Grid(CListView list)
        {
            return Field<DataGridView>(list, "dataGridView");
        }

        private static List<string> Names(CListView list)
        {
            // Column 0 of each row holds a CFileItemCommon; names come back in display order.
            return Grid(list).Rows.Cast<DataGridViewRow>().Select(r => ((CFileItemCommon)r.Cells[0].Value).FileName).ToList();
        }

        private static void Search(CListView list, string text)
        {
            Field<TextBox>(list, "textBoxSearch").Text = text;
            // Waits until the typed text reached the list, the search has stopped and the loading
            // picture is hidden, so the rows reflect the finished search.
            TestWindows.Pump(() => list.TextBoxSearchText == text && Field<bool>(list, "stoppedSearching") && !Field<PictureBox>(list, "pictureBoxLoading").Visible, "timed out");
        }

        /// <summary>
        /// Delete is pressed on the selected rows, and the confirmation answered Yes as soon as it shows.
        /// </summary>
        private static void DeleteAnsweringYes(CListView list)
        {
            // Timer ticks run on the UI message loop, so they can find and answer the "Delete
            // Files" box while it shows after the key press below; the ampersand is stripped from
            // button text, and the timer stops before clicking so that it answers only once.
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 };
            answer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Delete Files");
                Button yes = box == null ? null : box.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                if (yes != null)
                {
                    answer.Stop();
                    yes.PerformClick();
                }
            };
            answer.Start();
            Call(Grid(list), "OnKeyDown", new KeyEventArgs(Keys.Delete));
        }

        /// <summary>
        /// The row is clicked (left, or right for its menu) as the user does, at x on the row.
        /// </summary>
        private static void ClickRow(CListView list, int row, int x)
        {
            DataGridView grid = Grid(list);
            Rectangle r = grid.GetRowDisplayRectangle(row, false);
            // The click lands at the row's vertical middle; x chooses the spot on the row, such as
            // 420, where the favorite test toggles the star.
            Call(grid, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, x, r.Top + r.Height / 2, 0));
        }

        [Fact]
        public void ListShowsNewestFirstAndPagesOfThirtyWhereSkippedRowsDoNotCount()
        {
            // 34 files are dated one minute apart, so file34 is the newest; three are then made
            // unfit for the list: 34 is marked deleted, 33's file is removed, and 32's content no
            // longer matches its checksum.
            for (int i = 1; i <= 34; i++)
                AddFile(i, "file" + i + ".txt", "content " + i, 1700000000 + i * 60);
            DataCache.files.getById(34).deleted = true;
            File.Delete(DataCache.files.getById(33).AbsolutPath());
            File.AppendAllText(DataCache.files.getById(32).AbsolutPath(), " changed on disk");
            // The photo is added with empty content and then overwritten with a 100 by 50 red PNG,
            // so its checksum is taken again to match the real bytes.
            Attachment photo = AddFile(35, "photo.png", "", 1700000000);
            using (Bitmap red = new Bitmap(100, 50))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(Path.GetFullPath(photo.AbsolutPath()), System.Drawing.Imaging.ImageFormat.Png);
            }
            photo.getCurrentVersion().fileChecksum = MD5Checksum.getMD5Checksum(photo.AbsolutPath());

            CListView list = OpenWindow(30);
            // With 34 to 32 skipped, the first page is file31 down to file2, thirty rows; file1
            // and photo.png, which has the oldest date, are left for the next page.
            Assert.Equal(Enumerable.Range(2, 30).Reverse().Select(i => "file" + i + ".txt"), Names(list));
            CFileItemCommon first = (CFileItemCommon)Grid(list).Rows[0].Cells[0].Value;
            // file31's content "content 31" is 10 characters, hence "10 B".
            Assert.Contains(" | txt | 10 B", first.Details);
            Assert.Equal("Files", first.Subject);
            Assert.Equal("Ann", first.Sender);

            // Scrolling with the wheel to the last row, then releasing the mouse, loads the next page.
            DataGridView grid = Grid(list);
            // Forty wheel steps down, each with delta -120, reach the last row; the next page then
            // loads, bringing the count to 32.
            for (int i = 0; i < 40; i++)
                Call(grid, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
            TestWindows.Pump(() => list.RowCount == 32, "timed out");
            Assert.Equal(new[] { "file1.txt", "photo.png" }, Names(list).Skip(30));

            // A picture's thumbnail is the picture itself, scaled to 72 pixels.
            Bitmap thumbnail = (Bitmap)((CFileItemCommon)grid.Rows[31].Cells[0].Value).Image;
            // Scaling 100 by 50 so that the longer side is 72 gives 72 by 36; the centre pixel
            // must still be red.
            Assert.Equal(new Size(72, 36), thumbnail.Size);
            Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(36, 18).ToArgb());
        }

        [Fact]
        public void SortButtonReversesTheList()
        {
            // new.txt is 90000 seconds newer, so it leads by default; the assertion right after
            // the click needs no pumping, so the reorder happens inside the click handler.
            AddFile(1, "old.txt", "a", 1700000000);
            AddFile(2, "new.txt", "b", 1700090000);
            CListView list = OpenWindow(2);
            Assert.Equal(new[] { "new.txt", "old.txt" }, Names(list));

            Call(Field<PictureBox>(list, "pictureBoxSorting"), "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "old.txt", "new.txt" }, Names(list));
        }

        [Fact]
        public void SortClickedBeforeTheListIsLoadedGivesTheLoadTheOtherOrder()
        {
            AddFile(1, "old.txt", "a", 1700000000);
            AddFile(2, "new.txt", "b", 1700090000);
            CListView list;
            // The window's load waits for the cache while the user clicks.
            lock (Field<List<Attachment>>(DataCache.files, "files"))
            {
                form = new FmReceivedFiles();
                form.Show();
                list = Field<CListView>(form, "cListView");
                Call(Field<PictureBox>(list, "pictureBoxSorting"), "OnClick", EventArgs.Empty);
            }
            TestWindows.Pump(() => list.RowCount == 2, "timed out");
            Assert.Equal(new[] { "old.txt", "new.txt" }, Names(list));
        }

        [Fact]
        public void SearchNeedsEveryWordInNameSenderSubjectOrContent()
        {
            // Matching ignores case and spans fields. "invoice alice" matches only the March file,
            // by name or subject plus sender. "budget  ALICE" matches notes.txt by content and
            // sender despite the double space. "april alice" matches nothing because no file has
            // both words.
            AddFile(1, "invoice-march.pdf", "total 12", 1700000000, "March invoice", "Alice", "alice@shop.example");
            AddFile(2, "invoice-april.pdf", "total 14", 1700000100, "April invoice", "Bob", "bob@shop.example");
            AddFile(3, "notes.txt", "the budget for spring", 1700000200, "Plans", "Alice", "alice@shop.example");
            CListView list = OpenWindow(3);

            Search(list, "invoice alice");
            Assert.Equal(new[] { "invoice-march.pdf" }, Names(list));

            Search(list, "budget  ALICE");
            Assert.Equal(new[] { "notes.txt" }, Names(list));

            Search(list, "april alice");
            Assert.Empty(Names(list));
            // The window's once-a-second refresh of its state text leaves the message standing.
            DateTime later = DateTime.Now.AddSeconds(1.5);
            TestWindows.Pump(() => DateTime.Now > later, "timed out");
            Label noFiles = Field<Label>(list, "labelNoFilesFound");
            Assert.True(noFiles.Visible);
            Assert.Equal("No files found!", noFiles.Text);

            // An empty search restores all three rows.
            Search(list, "");
            Assert.Equal(3, list.RowCount);
        }

        [Fact]
        public void TypingInTheListSearchesForTheCharactersTyped()
        {
            // Key presses are sent to the grid, not to the search box, and must become the search
            // text character for character, including parentheses and the plus sign.
            AddFile(1, "f(1+2).txt", "a", 1700000000);
            CListView list = OpenWindow(1);
            DataGridView grid = Grid(list);
            grid.Focus();
            foreach (char c in "f(1+2)")
                Call(grid, "OnKeyPress", new KeyPressEventArgs(c));
            TestWindows.Pump(() => list.TextBoxSearchText == "f(1+2)" && Field<bool>(list, "stoppedSearching"), "typed: " + list.TextBoxSearchText);
            Assert.Equal(new[] { "f(1+2).txt" }, Names(list));
        }

        [Fact]
        public void ClosingTheWindowDuringASearchEndsTheSearch()
        {
            AddFile(1, "a.txt", "a", 1700000000);
            CListView list = OpenWindow(1);
            // The content-search handler signals that it started and then blocks until the window
            // is closed; a call that resumes after ended is set throws OperationCanceledException
            // instead of returning.
            ManualResetEvent searching = new ManualResetEvent(false), closed = new ManualResetEvent(false);
            bool ended = false;
            list.SearchFilesContents += word =>
            {
                searching.Set();
                closed.WaitOne();
                if (ended)
                    throw new OperationCanceledException();
                return null;
            };
            Field<TextBox>(list, "textBoxSearch").Text = "a";
            // Waits up to five seconds for the search to reach the content handler, so the close
            // happens mid-search.
            Assert.True(searching.WaitOne(5000));
            form.Close();
            closed.Set();
            try
            {
                // Closing the window while the handler ran must leave the list's search stopped;
                // ended is set afterwards in any case, so a handler still running ends by
                // throwing.
                TestWindows.Pump(() => Field<bool>(list, "stoppedSearching"), "the search went on", 3);
            }
            finally
            {
                ended = true;
            }
        }

        [Fact]
        public void StarClickAndMenuSetTheFavoriteAndItsLinkInFavorites()
        {
            Attachment plan = AddFile(5, "plan.txt", "plan", 1700000100);
            Attachment memo = AddFile(6, "memo.txt", "memo", 1700000000);
            CListView list = OpenWindow(2);
            CFileItemCommon row = (CFileItemCommon)Grid(list).Rows[0].Cells[0].Value;
            // Reading the Favorites entry gives the file's own content.
            string link = Path.Combine(folder, "Favorites", "plan.txt");

            // Row 0 is plan.txt, the newer file; a click at x 420 marks it favorite and creates
            // the link, and a second click clears both.
            ClickRow(list, 0, 420);
            Assert.True(plan.favorite);
            Assert.True(row.Favorite);
            Assert.Equal("plan", File.ReadAllText(link));

            ClickRow(list, 0, 420);
            Assert.False(plan.favorite);
            Assert.False(row.Favorite);
            Assert.False(File.Exists(link));

            // "Add to Favorite" from the menu of two selected rows marks both files.
            Grid(list).SelectAll();
            // Setting this private flag to true makes the menu handler apply favorite to the
            // selected rows; the handler is then invoked directly, as the menu would.
            list.GetType().GetField("addFavoriteMenuItem_setThisFavoriteValueToSelected", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(list, true);
            Call(list, "addFavoriteMenuItem", new object(), EventArgs.Empty);
            Assert.True(plan.favorite && memo.favorite);
            Assert.Equal("memo", File.ReadAllText(Path.Combine(folder, "Favorites", "memo.txt")));
        }

        [Fact]
        public void DeleteAfterConfirmationRemovesFileAndRow()
        {
            Attachment keep = AddFile(1, "keep.txt", "k", 1700000000);
            Attachment gone = AddFile(2, "gone.txt", "g", 1700000100);
            CListView list = OpenWindow(2);
            // Row 0 is gone.txt, the newer file; after Yes, its file is removed, it is marked
            // deleted and only keep.txt stays listed.
            Grid(list).Rows[0].Selected = true;

            DeleteAnsweringYes(list);

            Assert.Equal(new[] { "keep.txt" }, Names(list));
            Assert.False(File.Exists(gone.AbsolutPath()));
            Assert.True(gone.deleted);
            Assert.True(File.Exists(keep.AbsolutPath()));
        }

        [Fact]
        public void AfterDeletingRowsTheScrollBarEndsAtTheLastRow()
        {
            for (int i = 1; i <= 30; i++)
                AddFile(i, "file" + i + ".txt", "c", 1700000000 + i);
            CListView list = OpenWindow(30);
            DataGridView grid = Grid(list);
            // Rows 15 to 29, the fifteen oldest files, are selected and deleted, leaving 15.
            for (int i = 15; i < 30; i++)
                grid.Rows[i].Selected = true;
            DeleteAnsweringYes(list);
            Assert.Equal(15, list.RowCount);

            // The thumb dragged to the bottom of the bar brings up the last page of rows.
            VScrollBar bar = Field<VScrollBar>(list, "vScrollBar");
            // Maximum - LargeChange + 1 is the highest value a dragged thumb reaches, so the grid
            // must show the last LargeChange rows, starting at RowCount - LargeChange.
            Call(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbTrack, bar.Maximum - bar.LargeChange + 1));
            Assert.Equal(list.RowCount - bar.LargeChange, grid.FirstDisplayedScrollingRowIndex);
        }

        [Fact]
        public void CopyPutsTheSelectedFilesOnTheClipboard()
        {
            Attachment a = AddFile(1, "a.txt", "a", 1700000000);
            Attachment b = AddFile(2, "b.txt", "b", 1700000100);
            CListView list = OpenWindow(2);
            Grid(list).SelectAll();

            Call(Grid(list), "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.C));

            // The tray balloon, read from the app icon's private NotifyIcon, confirms the copy
            // with the file count; the clipboard must then hold both absolute paths, in any order.
            System.Windows.Forms.NotifyIcon tray = Field<System.Windows.Forms.NotifyIcon>(Program.appIcon, "_notification");
            TestWindows.Pump(() => tray.BalloonTipText == "2 files copied to clipboard.", "timed out");
            Assert.Equal(new[] { a.AbsolutPath(), b.AbsolutPath() }.OrderBy(p => p), Clipboard.GetFileDropList().Cast<string>().OrderBy(p => p));
        }
    }
}
