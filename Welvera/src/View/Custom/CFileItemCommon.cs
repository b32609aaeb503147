using System.Drawing;

namespace Welvera.View.Custom
{
    /// <summary>
    /// One row of CListView: the value of the row's only cell, which DataGridViewRichTextBoxColumn
    /// draws. The texts are shown as given; attachment is the model object the row actions hand
    /// on to their callbacks.
    /// </summary>
    public class CFileItemCommon
    {
        /// <summary>
        /// The server id of the attachment.
        /// </summary>
        public long id { get; set; }
        public object attachment { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// "date | extension | size" under the file name.
        /// </summary>
        public string Details { get; set; }
        public string Subject { get; set; }
        public string Sender { get; set; }
        /// <summary>
        /// The account (or mail folder) the file came to.
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// The local file the row stands for.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// The thumbnail drawn on the left.
        /// </summary>
        public Image Image { get; set; }
        /// <summary>
        /// Draws the selected or the unselected star on the right.
        /// </summary>
        public bool Favorite { get; set; }
        /// <summary>
        /// Set when one of the user's own accounts sent the file: the row shows the sent marker.
        /// </summary>
        public bool Sent { get; set; }
        /// <summary>
        /// The email date, Unix time in seconds.
        /// </summary>
        public long DateTimeCreated { get; set; }
    }

    /// <summary>
    /// A row for a file the mail scan saved in the folder: a double click opens Path.
    /// </summary>
    public class CFileItemMailAttachment : CFileItemCommon
    {
    }

    /// <summary>
    /// A row for a file known from the server only: a double click downloads it first.
    /// </summary>
    public class CFileItemVirtualAttachment : CFileItemCommon
    {
    }
}
