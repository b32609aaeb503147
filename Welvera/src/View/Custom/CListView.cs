/*
 * Shows a list of file items in a grid with its own vertical scroll bar, a search box, a sort
 * toggle, per-row favourite toggles and a right-click menu, and it pages in more items on request.
 * The host calls MyInit once, fills the grid through AddRow and subscribes to the events. Every
 * row keeps a CFileItemCommon in cell 0, and the handlers read that cell back. A change in the
 * search box starts a worker thread that calls SearchFilesContents once per word and then reports
 * on the UI thread. Menu actions gather the selected rows' attachments into lists and hand them to
 * one shared CRowObject, whose callbacks come in through the add*Calback methods. Scrolling keeps
 * the grid and the scroll bar in step. At the end of the list a flag is set, and a polling timer
 * raises OnScrolledToEndOfList once the mouse button is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Welvera.View.Custom.Properties;
using Timer=System.Windows.Forms.Timer;

namespace Welvera.View.Custom
{
	/// <summary>
	/// Handlers throughout cast cell 0 of a row to CFileItemCommon, so a row holding anything else
	/// there throws InvalidCastException in those handlers.
	/// </summary>
	public class CListView : UserControl
	{
	    /// <summary>
	    /// One logger for the class, named after the declaring type. In the shown code it is used
	    /// only by the catch block in searchBody.
	    /// </summary>
	    private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	    private static Bitmap favorite_selected = Resources.favorite_selected;
	    private static Bitmap favorite_unselected = Resources.favorite_unselected;

	    /// <summary>
	    /// TextBoxSearchText maps this placeholder to "", and the Enter and Leave handlers swap it
	    /// in and out, so the placeholder text itself is never searched.
	    /// </summary>
	    public const string defaultSearchText = "Search your attachments";

	    public const int ThumbnailMaxWidth = 72;
        public const int ColumnThumbnailWidth = 90;
	    public const int ColumnFavoritesWidth = 40;
	    public const int ColumnDetailsWidth = 310;


        /// <summary>
        /// Raised on the search worker thread, once for each kept word, with no null check. A
        /// handler must be attached before the search text first changes, and it runs off the UI
        /// thread.
        /// </summary>
        public event SearchFilesContentsDelegate SearchFilesContents;

        public delegate List<string> SearchFilesContentsDelegate(string searchText);

        public delegate void AddToFavoriteHandler(object MyObject, ClickArgs myArgs);

        public delegate bool CopyClick(object sender, string path);

        public delegate bool DeleteClick(object sender, string path);

        public delegate bool FavoriteClick(object sender, string path);

		/// <summary>
		/// Holds one value that is set in the constructor and then only read.
		/// </summary>
		private class EventArgs<T> : EventArgs
		{
			private T argValue;

			public EventArgs(T value)
			{
				argValue = value;
			}

			public T Value
			{
				get { return argValue; }
			}
		}

        /// <summary>
        /// Builds only the designer controls. The details column, the fonts and the wheel handler
        /// are added later by MyInit.
        /// </summary>
        public CListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run once before rows are added. It creates the details column and then styles all
        /// columns, including the new one.
        /// </summary>
        public void MyInit(FontFamily fontFamily, string extraTextToShowForUserIfNoFilesOnList)
        {
            // RemoveAllRows shows this text on the empty-list label. A null value leaves that
            // label hidden.
            this.extraTextToShowForUserIfNoFilesOnList = extraTextToShowForUserIfNoFilesOnList;
            changeFonts(fontFamily);
            // Added after the designer columns, so it is the last column. SetColumnsStyle, called
            // just after, sets its width to 440.
            DataGridViewRichTextBoxColumn detailsColumn = new DataGridViewRichTextBoxColumn();
            detailsColumn.MyInit(fontFamily);
            detailsColumn.Name = "ColumnObjectDetails";
            detailsColumn.DataPropertyName = "ColumnObjectDetails";
            dataGridView.Columns.Add(detailsColumn);
            SetColumnsStyle();
            dataGridView.Columns[0].Visible = true;
            // Places the caret at the start so the placeholder text is not shown selected.
            textBoxSearch.Select(0, 0);
            this.ActiveControl = dataGridView;
            // Each MyInit call subscribes the wheel handler once more. A second call would make
            // every notch move two rows.
            dataGridView.MouseWheel += new MouseEventHandler(dataGridView_MouseWheel);
            // AddRow enables the bar once there are more rows than fit in view.
            vScrollBar.Enabled = false;
            SetDoubleBuffered(dataGridView, true);
        }

        /// <summary>
        /// Builds new Font objects on every call and applies them to the title, the label, the two
        /// information labels and the search box. Grid cells are not touched; the details column
        /// gets its font family through its own MyInit.
        /// </summary>
        public void changeFonts(FontFamily fontFamily)
        {
            Font titleFont = new Font(fontFamily, 10f, FontStyle.Bold);
            labelTitle.Font = titleFont;
            Font labelFont = new Font(fontFamily, 9f, FontStyle.Regular);
            label.Font = labelFont;
            Font infoFont = new Font(fontFamily, 12f, FontStyle.Regular);
            labelNoFilesFound.Font = infoFont;
            labelBottomInformationAboutReleaseMouseButton.Font = infoFont;
            Font searchFont = new Font(fontFamily, 10f, FontStyle.Regular);
            textBoxSearch.Font = searchFont;
        }

        /// <summary>
        /// DoubleBuffered is protected on Control, so it is set through reflection to reduce
        /// flicker while scrolling.
        /// </summary>
        private void SetDoubleBuffered(DataGridView grid, bool setting)
        {
            // DoubleBuffered is declared on Control, and GetProperty on the concrete grid type
            // still finds it because non-public instance properties of base classes are searched
            // too.
            Type gridType = grid.GetType();
            PropertyInfo property = gridType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            // If the lookup finds nothing, property is null and this call throws
            // NullReferenceException.
            property.SetValue(grid, setting, null);
        }

        #region methods
		/// <summary>
		/// One shared object for all rows. The add*Calback methods subscribe to its events, and the
		/// menu and keyboard actions pass it lists of selected attachments.
		/// </summary>
		private CRowObject objRow = new CRowObject();

	    
		/// <summary>
		/// Starts true, which matches the ASC image the designer puts on pictureBoxSorting.
		/// pictureBoxSorting_Click flips it.
		/// </summary>
		public bool bSortASC = true;
        bool bClearTooltip = false;

        public ArrayList arExtraRowsAddress = new ArrayList();

        public CopyClick CopyClickCallback;
        public DeleteClick DeleteClickCallback;

        string extraTextToShowForUserIfNoFilesOnList;

		#region methods sub
        /// <summary>
        /// AddRow sets this and RemoveAllRows resets it. Clear leaves it as it is.
        /// </summary>
        bool firstItemAdded;

        /// <summary>
        /// Set from the clicked row when the context menu opens, and read later when its favourite
        /// entry is clicked, so the action keeps the state chosen at right-click time.
        /// </summary>
        bool addFavoriteMenuItem_setThisFavoriteValueToSelected;

		/// <summary>
		/// Each add*Calback method wraps the Func in the matching CRowObject handler type and adds
		/// it as one more subscriber. Nothing here removes a subscriber, so registering twice makes
		/// both copies run.
		/// </summary>
		public void addFavoriteCalback(System.Func<object, ClickArgs, bool> method)
		{
			objRow.AddFavoriteClick += new CRowObject.AddToFavoriteHandler(method);
		}
		
		public void addCopyCalback(System.Func<object, ClickArgs, bool> method)
		{
			objRow.CopyClick += new CRowObject.CopyHandler(method);
		}

		public void addDeleteCalback(System.Func<object, ClickArgs, bool> method)
		{
			objRow.DeleteClick += new CRowObject.DeleteHandler(method);
		}

	    public void addEmailContentCalback(System.Func<object, ClickArgs, bool> method)
	    {
            objRow.EmailContentClick += new CRowObject.EmailContentHandler(method);
	    }

	    public void addVersionsCalback(System.Func<object, ClickArgs, bool> method)
	    {
            objRow.VersionsClick += new CRowObject.VersionsHandler(method);
	    }

	    public void addReplyCalback(System.Func<object, ClickArgs, bool> method)
	    {
            objRow.ReplyClick += new CRowObject.ReplyHandler(method);
	    }

	    public void addForwardCalback(System.Func<object, ClickArgs, bool> method)
	    {
            objRow.ForwardClick += new CRowObject.ForwardHandler(method);
	    }

        /// <summary>
        /// searchBody reads this after the search subscriber returns to decide whether to show "No
        /// files found!".
        /// </summary>
        public int RowCount
	    {
	        get { return dataGridView.RowCount; }
	    }

		public void AddRow(CFileItemCommon item)
		{
		    // Rows.Add(params object[]) puts the item into the first column, where every handler
		    // later reads it back.
		    dataGridView.Rows.Add(item);
            // Set the vertical scroll bar's properties.
            vScrollBar.Minimum = 0;
            // With LargeChange equal to the visible row count, the highest reachable Value is
            // Maximum - LargeChange + 1. Example: 20 rows with 4 visible gives 19 - 4 + 1 = 16,
            // the last valid first row.
            vScrollBar.Maximum = dataGridView.Rows.Count-1;
            vScrollBar.SmallChange = 1;
            // DisplayedRowCount(true) also counts a partly visible last row.
            vScrollBar.LargeChange = dataGridView.DisplayedRowCount(true);
            
            // Example: with 4 rows in view, 4 rows leave the bar disabled and a fifth row enables
            // it.
            if (dataGridView.Rows.Count > dataGridView.DisplayedRowCount(true))
                vScrollBar.Enabled = true;
            else
		        vScrollBar.Enabled = false;

            // Any row added hides the empty-list message that RemoveAllRows or searchBody may have
            // shown.
            labelNoFilesFound.Visible = false;


            // Adding the first row selects it automatically. Clearing once keeps the list from
            // starting with a highlighted row.
            if (!firstItemAdded)
            {
                dataGridView.ClearSelection();
                firstItemAdded = true;
            }
                
		}

        /// <summary>
        /// Changes the label text but not its visibility. Passing null also sets the stored text to
        /// null, so RemoveAllRows will then leave the label hidden.
        /// </summary>
        public void UpdateExraTextToShowForUserIfNoFilesOnList(string extraTextToShowForUserIfNoFilesOnList)
        {
            this.extraTextToShowForUserIfNoFilesOnList = extraTextToShowForUserIfNoFilesOnList;
            if (extraTextToShowForUserIfNoFilesOnList != null)
                labelNoFilesFound.Text = extraTextToShowForUserIfNoFilesOnList;
            else
                labelNoFilesFound.Text = "No files found!";
        }

        public void RemoveAllRows()
        {
            // Maximum keeps its old value. The bar is only disabled, and the next AddRow sets the
            // range again.
            dataGridView.Rows.Clear();
            // Re-arms the clear-selection step for the next first row.
            firstItemAdded = false;
            vScrollBar.Enabled = false;
            labelNoFilesFound.Visible = false;
            // A null text leaves the empty-list label hidden.
            if (extraTextToShowForUserIfNoFilesOnList != null)
            {
                labelNoFilesFound.Text = extraTextToShowForUserIfNoFilesOnList;
                labelNoFilesFound.Visible = true;
            }
        }
	    

        /// <summary>
        /// The grid's Top inside this control. The designer places it at y 80, below the title and
        /// the search row.
        /// </summary>
        public int TopHeaderHeight
		{
		    get { return dataGridView.Top; }
		}

		/// <summary>
		/// Applies to every column present at the time of the call, which is why MyInit calls it
		/// after adding the details column. The per-column blue selection colour replaces the grid
		/// default of DarkRed.
		/// </summary>
		private void SetColumnsStyle()
		{
			foreach (DataGridViewColumn col in dataGridView.Columns)
			{
				col.Resizable = DataGridViewTriState.False;
				col.DefaultCellStyle.SelectionBackColor = Color.FromArgb(65, 115, 178);

			    if (col.Name == "ColumnObjectDetails")
			    {
			        col.Width = 440;          
			    }
			}
		}
		
		private void addFavoriteMenuItem(object sender, EventArgs e)
		{
			// The selection can include rows other than the clicked one, because selectClickedRow
			// keeps an existing multi-selection.
			DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
			List<object> objs = new List<object>();

			for (int i = 0; i < rows.Count; ++i)
			{
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
				objs.Add(row.attachment);
			}
			
            CRowObject.Favorite arg = new CRowObject.Favorite();
			arg.paths = objs;
			// true means add to favourites and false means remove, as fixed when the menu was
			// built.
			arg.state = addFavoriteMenuItem_setThisFavoriteValueToSelected;
			// Rows change only if the single call for all selected items succeeds.
			if (objRow.SetFavorite(arg))
			{
                foreach (DataGridViewRow i in rows)
				{
				    CFileItemCommon row = (CFileItemCommon) i.Cells[0].Value;
				    row.Favorite = addFavoriteMenuItem_setThisFavoriteValueToSelected;
				}
			}
			// Redraws every row whether or not SetFavorite succeeded, so the icons show the
			// current Favorite values.
			dataGridView.Refresh();
		}

        /// <summary>
        /// Assigning the list to objRow.Copy is the whole action. The Ctrl+C handler also calls
        /// this with null arguments; an empty selection gives an empty list.
        /// </summary>
        private void copyMenuItem(object sender, EventArgs e)
		{
			DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
			List<object> objs = new List<object>();

			for (int i = 0; i < rows.Count; ++i)
			{
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
				objs.Add(row.attachment);
			}
			objRow.Copy = objs;
		}

		/// <summary>
		/// The menu offers this entry only when one row is selected, so the list normally holds one
		/// attachment.
		/// </summary>
		private void emailContentMenuItem(object sender, EventArgs e)
		{
			DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
			List<object> objs = new List<object>();

			for (int i = 0; i < rows.Count; ++i)
			{
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
				objs.Add(row.attachment);
			}
			objRow.EmailContent = objs;
		}

	    /// <summary>
	    /// Offered only for a single selected row. The list goes to objRow.Reply.
	    /// </summary>
	    private void replyMenuItem(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
            List<object> objs = new List<object>();
            for (int i = 0; i < rows.Count; ++i)
            {
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
                objs.Add(row.attachment);
            }
            objRow.Reply = objs;
        }

        /// <summary>
        /// Offered only for a single selected row. The list goes to objRow.Forward.
        /// </summary>
        private void forwardMenuItem(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
            List<object> objs = new List<object>();
            for (int i = 0; i < rows.Count; ++i)
            {
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
                objs.Add(row.attachment);
            }
            objRow.Forward = objs;
        }

        /// <summary>
        /// Offered only for a single selected row. The list goes to objRow.FileVersion.
        /// </summary>
        private void fileVersionsMenuItem(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
            List<object> objs = new List<object>();
            for (int i = 0; i < rows.Count; ++i)
            {
                CFileItemCommon row = (CFileItemCommon)rows[i].Cells[0].Value;
                objs.Add(row.attachment);
            }
            objRow.FileVersion = objs;
        }

	    /// <summary>
	    /// Reached from the menu and from the Delete key. A single objRow.Delete call covers the
	    /// whole selection.
	    /// </summary>
	    private void deleteMenuItem(object sender, EventArgs e)
		{
			DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
			List<object> objs = new List<object>();

			for (int i = 0; i < rows.Count; ++i)
			{
			    CFileItemCommon row = (CFileItemCommon) rows[i].Cells[0].Value;
			    objs.Add(row.attachment);
			}
			// Rows leave the grid only after the delete callback reports success.
			if (objRow.Delete(objs))
			{
				foreach (DataGridViewRow i in rows)
					dataGridView.Rows.Remove(i);
				// Recomputes the range and the enable flag as AddRow does. LargeChange is not
				// changed here.
				vScrollBar.Maximum = dataGridView.Rows.Count-1;
				vScrollBar.Enabled = dataGridView.Rows.Count > dataGridView.DisplayedRowCount(true);
			}
		}

        /// <summary>
        /// Disposes each row object before clearing the collection. Unlike RemoveAllRows, it leaves
        /// the scroll bar, the empty-list label and firstItemAdded as they are.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < dataGridView.RowCount; ++i)
            {
                dataGridView.Rows[i].Dispose();
            }
            dataGridView.Rows.Clear();
        }

		#endregion

		/// <summary>
		/// Has no body, so calling it only raises the event and does nothing more.
		/// </summary>
		private void dataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
		{
		}

        /// <summary>
        /// Marshals to the UI thread and waits for completion. Does nothing once the control is
        /// disposed or disposing. The recursive call repeats the dispose check on the UI thread.
        /// </summary>
        public static void ControlInvoke(Control control, Action function)
        {
            // Calls made after disposal return without running function. searchBody relies on this
            // and ends its loop through IsDisposed.
            if (control.IsDisposed || control.Disposing)
                return;
            if (control.InvokeRequired)
            {
                // Invoke is synchronous, so the caller is blocked until the UI thread has run the
                // nested call.
                control.Invoke(
                    new UniversalVoidDelegate(() => { ControlInvoke(control, function); }));
                return;
            }
            function();
        }

        /// <summary>
        /// Control.Invoke takes a Delegate, and a lambda needs a concrete delegate type before it
        /// can be passed, so this type wraps it.
        /// </summary>
        private delegate void UniversalVoidDelegate();

        #endregion

        /// <summary>
        /// The list holds one entry per searched word, in the word order of the query. It is empty
        /// for an empty query.
        /// </summary>
        public delegate void OnTextBoxSearchTextChangedDelegate(object sender, string searchText, List<SearchFileContentsResultForOneWord> listOfFilePathsWithMatchingContent);

        /// <summary>
        /// Repeated words in a query give repeated entries, because the words are not
        /// de-duplicated. foundPathsList is whatever the SearchFilesContents handler returned.
        /// </summary>
        public class SearchFileContentsResultForOneWord
        {
            public string word;
            public List<string> foundPathsList;
        }
        /// <summary>
        /// Raised on the UI thread from inside the ControlInvoke lambda in searchBody.
        /// </summary>
        public event OnTextBoxSearchTextChangedDelegate OnTextBoxSearchTextChanged;

        /// <summary>
        /// Starts as "", so a search that ends on an empty box reports nothing until some other
        /// text has been reported. Example: "a" is reported, and clearing the box then reports ""
        /// because it differs from "a".
        /// </summary>
        string lastReportedSearchText = "";
        /// <summary>
        /// Volatile because the worker thread writes it and the UI thread reads it in TextChanged.
        /// </summary>
        volatile bool stoppedSearching = true;
        /// <summary>
        /// Runs on a worker thread and searches each word of the query through SearchFilesContents.
        /// It loops until the text it searched still matches the search box, so edits made
        /// mid-search are picked up by the same thread and no second thread is started.
        /// </summary>
        void searchBody()
        {
            try
            {
                bool done = false;
                while (!done && !IsDisposed)
                {
                    // The text is read once per pass. The lambda later compares this copy with the
                    // current text to decide whether the pass is final.
                    string textToSearch = TextBoxSearchText;
                    List<SearchFileContentsResultForOneWord> foundFiles = new List<SearchFileContentsResultForOneWord>();
                    // An empty query skips the searches, and the empty result list is still passed
                    // to the UI step.
                    if (TextBoxSearchText.Length > 0)
                    {
                        // Repeated spaces produce empty entries, which the check below skips along
                        // with a lone ".".
                        string[] words = textToSearch.Split(' ');
                        foreach (string word in words)
                        {
                            if (word != "" && word != " " && word != ".")
                            {
                                // Example: "cat  dog." splits into "cat", "", "dog." and gives two
                                // calls. The empty entry is skipped, and "dog." is kept because
                                // only a lone "." is skipped.
                                List<string> foundPathsList = SearchFilesContents(word);
                                SearchFileContentsResultForOneWord wordResult = new SearchFileContentsResultForOneWord();
                                wordResult.word = word;
                                wordResult.foundPathsList = foundPathsList;
                                foundFiles.Add(wordResult);
                            }
                        }
                    }




                    // Invoke blocks this thread until the lambda has run on the UI thread, so
                    // `done` is set before the loop condition is read again. If the text changed
                    // meanwhile, `done` stays false and the new text is searched. A disposed
                    // control runs no lambda, so the loop ends on IsDisposed instead.
                    ControlInvoke(this, () =>
                    {
                        if (textToSearch == TextBoxSearchText)
                        {
                            done = true;
                            // The indicator stays visible while a changed text forces another
                            // pass, and it is hidden only on the final pass.
                            pictureBoxLoading.Visible = false;
                            // With no subscriber the pass still finishes, but
                            // lastReportedSearchText is left unchanged.
                            if (OnTextBoxSearchTextChanged != null)
                            {
                                lblFoundFiles.Text = "";
                                // Subscribers are told only when the query differs from the last
                                // one reported, so a search that ends on the same text adds no
                                // second notification.
                                if (lastReportedSearchText != textToSearch)
                                {
                                    lastReportedSearchText = textToSearch;
                                    OnTextBoxSearchTextChanged(this, textToSearch, foundFiles);
                                    // The handler is expected to refill the grid, so an empty grid
                                    // after it returns means nothing matched.
                                    if (RowCount == 0)
                                    {
                                        labelNoFilesFound.Visible = true;
                                        labelNoFilesFound.Text = "No files found!";
                                    }
                                }

                            }
                        }
                    });



                }


            }
            catch (Exception ex)
            {
                LOGGER.Error(ex.Message, ex);
            }
            // Placed after the try/catch, so it runs both after a normal end and after a logged
            // exception, and the next text change can start a new thread.
            stoppedSearching = true;
        }

		/// <summary>
		/// Also fires when Enter clears the placeholder, when Leave restores it and when
		/// pictureBoxClear empties the box. Each of these searches for "".
		/// </summary>
		private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {

            // Only one search thread runs at a time. Text changed while it runs is seen by its
            // loop instead.
            if (stoppedSearching)
            {
                pictureBoxLoading.Visible = true;

                stoppedSearching = false;
                // A new thread is created for each burst of typing. The stoppedSearching check
                // above keeps it to one at a time.
                Thread searchThread = new Thread(searchBody);
                searchThread.Start();
            }
        }
        private void textBoxSearch_MouseClick(object sender, MouseEventArgs e)
		{
			// Only acts while the placeholder is still the text.
			if(textBoxSearch.Text.Equals(defaultSearchText))
			{
				textBoxSearch.Select(0, 0);
			}
		}

        public delegate void SortingButtonClickedHandler(object sender, bool sortAsc);

        /// <summary>
        /// Raised after bSortASC has been flipped. The argument is the new value, true for
        /// ascending.
        /// </summary>
        public event SortingButtonClickedHandler OnSortingButtonClicked;

        /// <summary>
        /// Only flips the arrow and reports the new order. The rows are reordered by the
        /// subscriber, not here.
        /// </summary>
        private void pictureBoxSorting_Click(object sender, EventArgs e)
        {
			if (bSortASC)
			{
				pictureBoxSorting.Image = Resources.DESC;
				bSortASC = false;
			}
			else
			{
				pictureBoxSorting.Image = Resources.ASC;
				bSortASC = true;
			}
			if(OnSortingButtonClicked != null)
                OnSortingButtonClicked(this, bSortASC);
        }

		private void dataGridView_MouseClick(object sender, MouseEventArgs e)
		{
            // HitTest returns -1 when no row is under the pointer, for example in the empty area
            // below the last row.
            int currentMouseOverRow = dataGridView.HitTest(e.X, e.Y).RowIndex;

            if (currentMouseOverRow < 0)
                return;

            // Clicks at x >= 400 hit the favourite icon. Every selected row is set to the opposite
            // of the clicked row's state, one call per row. A row is reverted if its call returns
            // false.
            if (e.Button == MouseButtons.Left && (e.X >= 400))
            {
                // Read before the selection changes. Example: if the clicked row is a favourite,
                // every selected row is set to not-favourite.
                bool currentState = ((CFileItemCommon)dataGridView.Rows[currentMouseOverRow].Cells[0].Value).Favorite;

                // Selecting first means a click on an unselected row acts on that row alone, while
                // a click inside a multi-selection toggles all of it.
                selectClickedRow(currentMouseOverRow);

                DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;

				foreach (DataGridViewRow row in rows)
				{
                    CFileItemCommon item = (CFileItemCommon) row.Cells[0].Value;
				    // Set before the call so the row shows the new state, and put back below when
				    // the call fails.
				    item.Favorite = !currentState;
				    CRowObject.Favorite arg = new CRowObject.Favorite();
				    arg.state = item.Favorite;
				    arg.paths = new List<object>() { item.attachment };
				    if (!objRow.SetFavorite(arg))
				    {
                        item.Favorite = currentState;
				    }
				}

			    dataGridView.Refresh();


			    

                return;
            }

            
            // A new menu is built on each right-click, so its entries match the current selection.
            if (e.Button == MouseButtons.Right)
            {
                selectClickedRow(currentMouseOverRow);

			    // The menu's favourite action is fixed at right-click time from the clicked row
			    // and applied to the whole selection.
			    addFavoriteMenuItem_setThisFavoriteValueToSelected = !((CFileItemCommon)dataGridView.Rows[currentMouseOverRow].Cells[0].Value).Favorite;
				string favoriteItemText = "Add to Favorite";
				if (!addFavoriteMenuItem_setThisFavoriteValueToSelected)
					favoriteItemText = "Remove from Favorite";
				ContextMenu contextMenu = new ContextMenu();
				
				MenuItem favoriteItem = new MenuItem(favoriteItemText);
				favoriteItem.Click += addFavoriteMenuItem;
				contextMenu.MenuItems.Add(favoriteItem);
				
				// A "-" caption is shown as a separator line.
				contextMenu.MenuItems.Add("-");

				MenuItem copyItem = new MenuItem("Copy");
				copyItem.Click += copyMenuItem;
				contextMenu.MenuItems.Add(copyItem);
				
				MenuItem deleteItem = new MenuItem("Delete");
				deleteItem.Click += deleteMenuItem;
				contextMenu.MenuItems.Add(deleteItem);

                DataGridViewSelectedRowCollection rows = dataGridView.SelectedRows;
                // Version, email, reply and forward entries are offered only for a single selected
                // row.
                if (rows.Count == 1)
                {
                    MenuItem separator = new MenuItem("-");
                    contextMenu.MenuItems.Add(separator);

                    MenuItem fileVersionsItem = new MenuItem("File Versions...");
                    fileVersionsItem.Click += fileVersionsMenuItem;
                    contextMenu.MenuItems.Add(fileVersionsItem);

                    MenuItem viewEmailItem = new MenuItem("View Email...");
                    viewEmailItem.Click += emailContentMenuItem;
                    contextMenu.MenuItems.Add(viewEmailItem);

                    MenuItem replyItem = new MenuItem("Reply...");
                    replyItem.Click += replyMenuItem;
                    contextMenu.MenuItems.Add(replyItem);

                    MenuItem forwardItem = new MenuItem("Forward...");
                    forwardItem.Click += forwardMenuItem;
                    contextMenu.MenuItems.Add(forwardItem);
                }


			    // The point is in grid coordinates, so the menu opens at the click position.
			    contextMenu.Show(dataGridView, new Point(e.X, e.Y));
			}

            return;
		}

        /// <summary>
        /// A click on a row outside the selection replaces the selection with that row. A click
        /// inside keeps a multi-selection, so menu actions cover every selected row.
        /// </summary>
        private void selectClickedRow(int currentMouseOverRow)
        {
            if (!dataGridView.Rows[currentMouseOverRow].Selected)
            {
                foreach (DataGridViewRow row in dataGridView.SelectedRows)
                {
                    row.Selected = false;
                }
                dataGridView.Rows[currentMouseOverRow].Selected = true;
            }
        }

        /// <summary>
        /// Sends column 3 and row i to the empty CellClick handler, so only the refresh has an
        /// effect. i is not checked against RowCount.
        /// </summary>
        public void ShowLike(int i)
		{
			DataGridViewCellEventArgs args = new DataGridViewCellEventArgs(3, i);
			dataGridView_CellClick(null, args);
			dataGridView.Refresh();
		}

		private void textBoxSearch_Enter(object sender, EventArgs e)
		{
			// Clears the placeholder on focus. Leave restores it when the box is empty.
			if(textBoxSearch.Text.Equals(defaultSearchText))
			{
				textBoxSearch.Text = "";
				// Typed text is black, in contrast to the silver placeholder.
				textBoxSearch.ForeColor = Color.Black;
			}
		}

		private void textBoxSearch_Leave(object sender, EventArgs e)
		{
			// The colour is set before the text, so the placeholder appears already grey. Setting
			// the text raises TextChanged, which searches for "".
			if (textBoxSearch.Text.Length == 0)
			{
				textBoxSearch.ForeColor = Color.Silver;
				textBoxSearch.Text = defaultSearchText;
			}
		}

        public delegate void ItemDoubleClickedDelegate(object sender, int rowId, CFileItemCommon fileItem);

        /// <summary>
        /// Receives the row index at the time of the double-click and the item in its cell 0.
        /// </summary>
        public event ItemDoubleClickedDelegate ItemDoubleClickedEvent;

        private void dataGridView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The same x >= 400 favourite area as in MouseClick is excluded below, so
            // double-clicking a favourite icon toggles it but does not open the item.
            int currentMouseOverRow = dataGridView.HitTest(e.X, e.Y).RowIndex;

            // Check whether user has clicked in-between cells.
            if (currentMouseOverRow < 0)
                return;

            // Check is it mouse click on second side on right.
            if (e.X >= 400)
                return;


            DataGridViewRow row = dataGridView.Rows[currentMouseOverRow];
            CFileItemCommon rowObj = (CFileItemCommon)row.Cells[0].Value;



            if (ItemDoubleClickedEvent != null)
                ItemDoubleClickedEvent(this, currentMouseOverRow, rowObj);

            return;
        }

        
        /// <summary>
        /// Set by paginationCode_OnScroll at the end of the list, and cleared by any scroll and by
        /// the release timer once it acts.
        /// </summary>
        private bool nextPagePending; 
        public delegate bool AskIfMorePagesExistsDelegate();
        /// <summary>
        /// Asked each time a vertical scroll reaches the end. It returns true when another page can
        /// be loaded.
        /// </summary>
        public event AskIfMorePagesExistsDelegate AskIfMorePagesExists;

        
        /// <summary>
        /// The grid's own scroll bars are off, so this scroll bar and the grid are kept in step in
        /// both directions.
        /// </summary>
        private void dataGridView_Scroll(object sender, ScrollEventArgs e)
        {
            // Mono's grid scrolls itself by pixels (wheel, arrow keys) and reports the offset in an
            // event not marked vertical, as it reports resizing too: only a change of the first row
            // it shows counts here, as that row.
            if (e.ScrollOrientation != ScrollOrientation.VerticalScroll)
            {
                // The row under the top-left pixel is the first row shown. HitTest returns -1 when
                // no row is there, and that becomes 0.
                int firstRow = Math.Max(0, dataGridView.HitTest(1, 1).RowIndex);
                if (firstRow == vScrollBar.Value)
                    return;
                // Snaps the grid to a whole row so the grid and the bar agree on one row index.
                dataGridView.FirstDisplayedScrollingRowIndex = firstRow;
                e = new ScrollEventArgs(e.Type, firstRow, ScrollOrientation.VerticalScroll);
            }
            // ScrollBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so the
            // bar's range must already cover every row index the grid can report.
            this.vScrollBar.Value = e.NewValue;
            paginationCode_OnScroll(e);
        }

        private void vScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Dragging or clicking the bar moves the grid. The bar's Value is set by the bar
            // itself before this event.
            this.dataGridView.FirstDisplayedScrollingRowIndex = e.NewValue;
        }


        /// <summary>
        /// Any scroll clears the pending page request, so scrolling back up before releasing the
        /// mouse cancels it.
        /// </summary>
        private void paginationCode_OnScroll(ScrollEventArgs e)
        {
            nextPagePending = false;
            labelBottomInformationAboutReleaseMouseButton.Visible = false;

            // At the end when the visible rows reach the last one. Example: 20 rows, first shown
            // at index 16 with 4 displayed gives 16 + 4 >= 20. The request is not a null-checked
            // event call, so a handler must be attached before the grid scrolls vertically.
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll && 
                dataGridView.DisplayedRowCount(true) + dataGridView.FirstDisplayedScrollingRowIndex >= dataGridView.RowCount)
            {
                if (AskIfMorePagesExists())
                {
                    nextPagePending = true;
                    labelBottomInformationAboutReleaseMouseButton.Visible = true;
                }
            }
        }

        


        private void dataGridView_MouseWheel(object sender, MouseEventArgs e)
        {
            int newValue;
            // A positive Delta means the wheel turned away from the user, which moves one row up.
            if (e.Delta > 0)
                newValue = vScrollBar.Value - 1;
            else
                newValue = vScrollBar.Value + 1;

            // Moves one row per wheel notch. It refuses a first row that would leave blank space
            // below the last row. Example: 20 rows with 4 visible allows at most 16.
            if (newValue >= vScrollBar.Minimum && (newValue + dataGridView.DisplayedRowCount(true) - 1) <= vScrollBar.Maximum && dataGridView.RowCount > 0)
            {
                dataGridView.FirstDisplayedScrollingRowIndex = newValue;
            }
        }

        /// <summary>
        /// Raised by timerCheckMouseReleaseOnScrollBarEnd_Tick with this control as sender and null
        /// arguments.
        /// </summary>
        public event EventHandler OnScrolledToEndOfList;

        public String TextBoxSearchText
		{
            // Returns "" while the placeholder is shown, so the placeholder is never searched.
            // Leave writes the placeholder back, which fires TextChanged and searches for "".
            get
            {
                if (textBoxSearch.Text != defaultSearchText)
                    return textBoxSearch.Text;
                return "";
            }
		}

        /// <summary>
        /// Giving focus raises Enter, which clears the placeholder.
        /// </summary>
        public void SetFocusOnSearchTextBox()
        {
            textBoxSearch.Focus();
        }

        private void timerUpdateScrollBar_Tick(object sender, EventArgs e)
        {
            // Runs once at the default 100 ms interval and then stops, to recompute the page size
            // after layout has settled.
            timerUpdateScrollBar.Enabled = false;
            // Layout may change how many rows fit after AddRow set LargeChange, so the value is
            // read again here.
            vScrollBar.LargeChange = dataGridView.DisplayedRowCount(true);
        }

        private void timerCheckMouseReleaseOnScrollBarEnd_Tick(object sender, EventArgs e)
        {
            // Polls once a second. The next page is requested only after the mouse is released
            // while the end-of-list flag is still set.
            if (nextPagePending && Control.MouseButtons == MouseButtons.None)
            {
                labelBottomInformationAboutReleaseMouseButton.Visible = false;
                nextPagePending = false;
                if (OnScrolledToEndOfList != null)
                    OnScrolledToEndOfList(this, null); //otwieramy kolejna strone
            }
        }

        private void pictureBoxClear_Click(object sender, EventArgs e)
        {
            // Clearing raises TextChanged, which starts a search for "". The focus call then
            // raises Enter, which finds no placeholder to clear.
            textBoxSearch.Clear();
            textBoxSearch.Focus();
        }


        /// <summary>
        /// Set by KeyDown for Ctrl+C and Delete, and reset by the next KeyPress, which it swallows.
        /// </summary>
        bool disableNextKeyPressInDataGrid = false;
        private void dataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData must match exactly, so Ctrl+Shift+C does not copy.
            if (e.KeyData == (Keys.C | Keys.Control))
            {
                copyMenuItem(null, null);
                // Ctrl+C also produces a KeyPress. The flag stops that character from being
                // forwarded to the search box.
                disableNextKeyPressInDataGrid = true;
                return;
            }
            // Goes through the same path as the Delete menu entry, so the rows are removed only if
            // the delete callback succeeds.
            if (e.KeyData == Keys.Delete)
            {
                deleteMenuItem(null, null);
                disableNextKeyPressInDataGrid = true;
                return;
            }
            // With nothing selected, an arrow key selects the first row, and Handled keeps the
            // grid from moving past it.
            if (e.KeyData == Keys.Down || e.KeyData == Keys.Up)
                if (dataGridView.SelectedCells.Count == 0 && dataGridView.Rows.Count > 0)
                {
                    // Selecting one cell selects the whole row, because the grid uses
                    // FullRowSelect.
                    dataGridView.Rows[0].Cells[0].Selected = true;
                    e.Handled = true;
                }
        }

        private void dataGridView_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (disableNextKeyPressInDataGrid)
            {
                disableNextKeyPressInDataGrid = false;
                return;
            }
            // Typing in the grid moves focus to the search box and replays the character there, so
            // the search starts from the grid. A printable character goes in as text, as SendKeys
            // reads some (+^%~(){}[]) as keys of its own; a control key (Backspace) is replayed.
            textBoxSearch.Focus();
            if (char.IsControl(e.KeyChar))
                SendKeys.SendWait(e.KeyChar.ToString());
            else
                textBoxSearch.SelectedText = e.KeyChar.ToString();
        }

        /// <summary>
        /// SendWait blocks until the replayed key has been processed by the grid, which now has
        /// focus.
        /// </summary>
        private void textBoxSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys move focus to the grid and are replayed there, so the selection moves in
            // the list.
            if(e.KeyData == Keys.Down)
            {
                dataGridView.Focus();
                SendKeys.SendWait("{DOWN}");
            }
            if (e.KeyData == Keys.Up)
            {
                dataGridView.Focus();
                SendKeys.SendWait("{UP}");
            }
        }

        /// <summary>
        /// One instance is reused, so showing it again replaces the tooltip already shown.
        /// </summary>
        private ToolTip tooltipReply = new ToolTip();
        private void dataGridView_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {




            // Cell-relative coordinates of the sent-marker area. The tooltip appears only for
            // items marked Sent.
            if ((e.X > 380 && e.X < 400) && (e.Y > 6 && e.Y < 26))
            {
                DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                if (row != null)
                {
                    CFileItemCommon item = (CFileItemCommon)row.Cells[0].Value;
                    if ((item != null) && (!item.Sent))
                        return;
                }

                

                // Turns off the grid's own cell tooltips so they do not appear over this one.
                dataGridView.ShowCellToolTips = false;
                Point position = dataGridView.PointToClient(Cursor.Position);
                // Shown 20 pixels below the cursor for 2000 ms.
                tooltipReply.Show("This file was sent by you", dataGridView, position.X, position.Y+20, 2000);


                
                // Blocks the UI thread for 300 ms after each tooltip display.
                Thread.Sleep(300);

            }
          

          }

        private void dataGridView_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
        }

        #region designer

        /// <summary>
        /// Owns the two timers, which are created with it, and Dispose releases them through it.
        /// </summary>
        private IContainer components;
        private DataGridView dataGridView;
        private Label labelTitle;
        private PictureBox pictureBox1;
        private Label label;
        private PictureBox pictureBoxSorting;
        private TextBox textBoxSearch;
        private PictureBox pictureBox2;
        private Label lblFoundFiles;
        private PictureBox pictureBoxLoading;
        /// <summary>
        /// Stands in for the grid's own scroll bars, which the designer turns off with
        /// ScrollBars.None.
        /// </summary>
        private VScrollBar vScrollBar;
        private Timer timerUpdateScrollBar;
        private Label labelNoFilesFound;
        private Timer timerCheckMouseReleaseOnScrollBarEnd;
        private Label labelBottomInformationAboutReleaseMouseButton;
        private PictureBox pictureBox3;
        private PictureBox pictureBox4;
        private PictureBox pictureBoxClear;

        /// <summary>
        /// Disposing components stops and releases the timers. Child controls are disposed by the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the grid at y 80 with a row height of 84, read-only, full-row selection and no
        /// headers or scroll bars. Both timers start as soon as the control is built: the
        /// scroll-bar timer runs at the default interval and the release check every 1000 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CListView));
            this.dataGridView = new DataGridView();
            this.labelTitle = new Label();
            this.label = new Label();
            this.lblFoundFiles = new Label();
            this.textBoxSearch = new TextBox();
            this.vScrollBar = new VScrollBar();
            this.timerUpdateScrollBar = new Timer(this.components);
            this.labelNoFilesFound = new Label();
            this.timerCheckMouseReleaseOnScrollBarEnd = new Timer(this.components);
            this.labelBottomInformationAboutReleaseMouseButton = new Label();
            this.pictureBoxClear = new PictureBox();
            this.pictureBoxLoading = new PictureBox();
            this.pictureBox4 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.pictureBoxSorting = new PictureBox();
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxClear)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxLoading)).BeginInit();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxSorting)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridView.BackgroundColor = Color.White;
            this.dataGridView.BorderStyle = BorderStyle.None;
            this.dataGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridView.ColumnHeadersVisible = false;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Window;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = Color.DarkRed;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.False;
            this.dataGridView.DefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView.GridColor = Color.Red;
            this.dataGridView.Location = new Point(0, 80);
            this.dataGridView.Margin = new Padding(0);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dataGridView.RowTemplate.Height = 84;
            this.dataGridView.ScrollBars = ScrollBars.None;
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new Size(447, 270);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.TabStop = false;
            this.dataGridView.CellClick += new DataGridViewCellEventHandler(this.dataGridView_CellClick);
            this.dataGridView.CellMouseEnter += new DataGridViewCellEventHandler(this.dataGridView_CellMouseEnter);
            this.dataGridView.CellMouseMove += new DataGridViewCellMouseEventHandler(this.dataGridView_CellMouseMove);
            this.dataGridView.Scroll += new ScrollEventHandler(this.dataGridView_Scroll);
            this.dataGridView.KeyDown += new KeyEventHandler(this.dataGridView_KeyDown);
            this.dataGridView.KeyPress += new KeyPressEventHandler(this.dataGridView_KeyPress);
            this.dataGridView.MouseClick += new MouseEventHandler(this.dataGridView_MouseClick);
            this.dataGridView.MouseDoubleClick += new MouseEventHandler(this.dataGridView_MouseDoubleClick);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font("Arial", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = Color.FromArgb(67, 119, 179);
            this.labelTitle.Location = new Point(37, 12);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(160, 16);
            this.labelTitle.TabIndex = 8;
            this.labelTitle.Text = "Recently Received Files";
            // 
            // label
            // 
            this.label.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label.AutoSize = true;
            this.label.Font = new Font("Arial", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label.Location = new Point(386, 52);
            this.label.Name = "label";
            this.label.Size = new Size(31, 14);
            this.label.TabIndex = 12;
            this.label.Text = "Date";
            // 
            // lblFoundFiles
            // 
            this.lblFoundFiles.AutoSize = true;
            this.lblFoundFiles.Location = new Point(307, 54);
            this.lblFoundFiles.Name = "lblFoundFiles";
            this.lblFoundFiles.Size = new Size(0, 13);
            this.lblFoundFiles.TabIndex = 13;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.BackColor = Color.FromArgb(249, 249, 249);
            this.textBoxSearch.BorderStyle = BorderStyle.None;
            this.textBoxSearch.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.textBoxSearch.ForeColor = Color.Silver;
            this.textBoxSearch.Location = new Point(34, 51);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new Size(323, 19);
            this.textBoxSearch.TabIndex = 10;
            this.textBoxSearch.Text = defaultSearchText;
            this.textBoxSearch.MouseClick += new MouseEventHandler(this.textBoxSearch_MouseClick);
            this.textBoxSearch.TextChanged += new EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.Enter += new EventHandler(this.textBoxSearch_Enter);
            this.textBoxSearch.KeyDown += new KeyEventHandler(this.textBoxSearch_KeyDown);
            this.textBoxSearch.Leave += new EventHandler(this.textBoxSearch_Leave);
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.vScrollBar.Location = new Point(431, 81);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new Size(16, 269);
            this.vScrollBar.TabIndex = 18;
            this.vScrollBar.Scroll += new ScrollEventHandler(this.vScrollBar_Scroll);
            // 
            // timerUpdateScrollBar
            // 
            this.timerUpdateScrollBar.Enabled = true;
            this.timerUpdateScrollBar.Tick += new EventHandler(this.timerUpdateScrollBar_Tick);
            // 
            // labelNoFilesFound
            // 
            this.labelNoFilesFound.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelNoFilesFound.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelNoFilesFound.Location = new Point(3, 93);
            this.labelNoFilesFound.Name = "labelNoFilesFound";
            this.labelNoFilesFound.Size = new Size(425, 23);
            this.labelNoFilesFound.TabIndex = 19;
            this.labelNoFilesFound.Text = "No files found!";
            this.labelNoFilesFound.TextAlign = ContentAlignment.MiddleCenter;
            this.labelNoFilesFound.Visible = false;
            // 
            // timerCheckMouseReleaseOnScrollBarEnd
            // 
            this.timerCheckMouseReleaseOnScrollBarEnd.Enabled = true;
            this.timerCheckMouseReleaseOnScrollBarEnd.Interval = 1000;
            this.timerCheckMouseReleaseOnScrollBarEnd.Tick += new EventHandler(this.timerCheckMouseReleaseOnScrollBarEnd_Tick);
            // 
            // labelBottomInformationAboutReleaseMouseButton
            // 
            this.labelBottomInformationAboutReleaseMouseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelBottomInformationAboutReleaseMouseButton.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.labelBottomInformationAboutReleaseMouseButton.Location = new Point(0, 318);
            this.labelBottomInformationAboutReleaseMouseButton.Name = "labelBottomInformationAboutReleaseMouseButton";
            this.labelBottomInformationAboutReleaseMouseButton.Size = new Size(431, 32);
            this.labelBottomInformationAboutReleaseMouseButton.TabIndex = 20;
            this.labelBottomInformationAboutReleaseMouseButton.Text = "Release mouse button to load new page";
            this.labelBottomInformationAboutReleaseMouseButton.TextAlign = ContentAlignment.MiddleCenter;
            this.labelBottomInformationAboutReleaseMouseButton.Visible = false;
            // 
            // pictureBoxClear
            // 
            this.pictureBoxClear.Image = Resources.btn_clean;
            this.pictureBoxClear.Location = new Point(363, 52);
            this.pictureBoxClear.Name = "pictureBoxClear";
            this.pictureBoxClear.Size = new Size(14, 14);
            this.pictureBoxClear.TabIndex = 23;
            this.pictureBoxClear.TabStop = false;
            this.pictureBoxClear.Click += new EventHandler(this.pictureBoxClear_Click);
            // 
            // pictureBoxLoading
            // 
            this.pictureBoxLoading.Image = ((Image)(resources.GetObject("pictureBoxLoading.Image")));
            this.pictureBoxLoading.Location = new Point(356, 1);
            this.pictureBoxLoading.Name = "pictureBoxLoading";
            this.pictureBoxLoading.Size = new Size(33, 33);
            this.pictureBoxLoading.TabIndex = 17;
            this.pictureBoxLoading.TabStop = false;
            this.pictureBoxLoading.Visible = false;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = ((Image)(resources.GetObject("pictureBox4.Image")));
            this.pictureBox4.Location = new Point(0, 33);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new Size(501, 12);
            this.pictureBox4.TabIndex = 22;
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = Resources.ListOfRecentFiles_Line;
            this.pictureBox3.Location = new Point(0, 75);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(545, 7);
            this.pictureBox3.TabIndex = 21;
            this.pictureBox3.TabStop = false;
            // 
            // pictureBoxSorting
            // 
            this.pictureBoxSorting.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.pictureBoxSorting.Image = Resources.ASC;
            this.pictureBoxSorting.Location = new Point(423, 50);
            this.pictureBoxSorting.Name = "pictureBoxSorting";
            this.pictureBoxSorting.Size = new Size(18, 18);
            this.pictureBoxSorting.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBoxSorting.TabIndex = 11;
            this.pictureBoxSorting.TabStop = false;
            this.pictureBoxSorting.Click += new EventHandler(this.pictureBoxSorting_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.Logo16;
            this.pictureBox1.Location = new Point(10, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(25, 25);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = Resources.searchTextBox;
            this.pictureBox2.Location = new Point(11, 47);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(370, 26);
            this.pictureBox2.TabIndex = 13;
            this.pictureBox2.TabStop = false;
            // 
            // CListView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.pictureBoxClear);
            this.Controls.Add(this.vScrollBar);
            this.Controls.Add(this.pictureBoxLoading);
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.labelBottomInformationAboutReleaseMouseButton);
            this.Controls.Add(this.labelNoFilesFound);
            this.Controls.Add(this.lblFoundFiles);
            this.Controls.Add(this.label);
            this.Controls.Add(this.pictureBoxSorting);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.pictureBox2);
            this.DoubleBuffered = true;
            this.Name = "CListView";
            this.Size = new Size(447, 350);
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            ((ISupportInitialize)(this.pictureBoxClear)).EndInit();
            ((ISupportInitialize)(this.pictureBoxLoading)).EndInit();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            ((ISupportInitialize)(this.pictureBoxSorting)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

	}
}
