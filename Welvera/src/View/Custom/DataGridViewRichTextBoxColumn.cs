using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Welvera.View.Custom
{
    /// <summary>
    /// The details column of CListView, its only column: each cell holds a CFileItemCommon and
    /// draws the whole row from it. Left, in ColumnThumbnailWidth, the thumbnail (at most
    /// ThumbnailMaxWidth); then, in ColumnDetailsWidth, the file name, the details, subject,
    /// sender and email lines with the sent marker at the top right (x 380-400, y 6-26, where
    /// CListView shows its tooltip); last, in ColumnFavoritesWidth (x 400 on, where CListView
    /// takes star clicks), the favourite star.
    /// </summary>
    public class DataGridViewRichTextBoxColumn : DataGridViewColumn
    {
        internal Font fileNameFont;
        internal Font detailsFont;
        internal Font subjectFont;

        public DataGridViewRichTextBoxColumn() : base(new DataGridViewRichTextBoxCell())
        {
            MyInit(new FontFamily("Arial"));
        }

        /// <summary>
        /// The fonts of the row texts, all of this family.
        /// </summary>
        public void MyInit(FontFamily fontFamily)
        {
            fileNameFont = new Font(fontFamily, 9.75f, FontStyle.Bold);
            detailsFont = new Font(fontFamily, 8.25f, FontStyle.Regular);
            subjectFont = new Font(fontFamily, 8.25f, FontStyle.Italic);
        }
    }

    /// <summary>
    /// Draws one CFileItemCommon (see DataGridViewRichTextBoxColumn).
    /// </summary>
    public class DataGridViewRichTextBoxCell : DataGridViewCell
    {
        private static readonly Color fileNameColor = Color.FromArgb(67, 119, 179);
        private static readonly Color detailsColor = Color.Gray;
        private static readonly Color separatorColor = Color.FromArgb(230, 230, 230);
        private const int sentMarkerLeft = 380;
        private const int sentMarkerTop = 6;
        private const int textTop = 4;
        private const int sentMarkerSize = 20;
        private const TextFormatFlags lineFlags = TextFormatFlags.Left | TextFormatFlags.Top | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;

        public override Type ValueType
        {
            get { return typeof(CFileItemCommon); }
        }

        public override Type FormattedValueType
        {
            get { return typeof(string); }
        }

        /// <summary>
        /// The file name stands for the row where text is asked for (tooltips, accessibility).
        /// </summary>
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            CFileItemCommon item = value as CFileItemCommon;
            return item != null && item.FileName != null ? item.FileName : "";
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            bool selected = (cellState & DataGridViewElementStates.Selected) != 0;
            using (SolidBrush background = new SolidBrush(selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
            {
                graphics.FillRectangle(background, cellBounds);
            }
            using (Pen separator = new Pen(separatorColor))
            {
                graphics.DrawLine(separator, cellBounds.Left, cellBounds.Bottom - 1, cellBounds.Right, cellBounds.Bottom - 1);
            }

            CFileItemCommon item = value as CFileItemCommon;
            if (item == null)
                return;

            DataGridViewRichTextBoxColumn column = (DataGridViewRichTextBoxColumn)OwningColumn;
            Color foreColor = selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor;

            if (item.Image != null)
            {
                graphics.DrawImage(item.Image, Centered(item.Image.Size, CListView.ThumbnailMaxWidth, cellBounds.X, CListView.ColumnThumbnailWidth, cellBounds));
            }

            int left = cellBounds.X + CListView.ColumnThumbnailWidth;
            int width = CListView.ColumnDetailsWidth;
            int top = cellBounds.Y + textTop;
            DrawLine(graphics, item.FileName, column.fileNameFont, selected ? foreColor : fileNameColor, left, top, sentMarkerLeft - CListView.ColumnThumbnailWidth);
            top += column.fileNameFont.Height + 1;
            DrawLine(graphics, item.Details, column.detailsFont, selected ? foreColor : detailsColor, left, top, width);
            top += column.detailsFont.Height + 1;
            DrawLine(graphics, item.Subject, column.subjectFont, foreColor, left, top, width);
            top += column.subjectFont.Height + 1;
            DrawLine(graphics, item.Sender, column.detailsFont, foreColor, left, top, width);
            top += column.detailsFont.Height + 1;
            DrawLine(graphics, item.Email, column.detailsFont, selected ? foreColor : detailsColor, left, top, width);

            if (item.Sent)
            {
                graphics.DrawImage(Properties.Resources.sent, new Rectangle(cellBounds.X + sentMarkerLeft, cellBounds.Y + sentMarkerTop, sentMarkerSize, sentMarkerSize));
            }

            Bitmap star = item.Favorite ? Properties.Resources.favorite_selected : Properties.Resources.favorite_unselected;
            graphics.DrawImage(star, Centered(star.Size, CListView.ColumnFavoritesWidth, cellBounds.X + CListView.ColumnThumbnailWidth + CListView.ColumnDetailsWidth, CListView.ColumnFavoritesWidth, cellBounds));
        }

        private static void DrawLine(Graphics graphics, string text, Font font, Color color, int left, int top, int width)
        {
            if (String.IsNullOrEmpty(text))
                return;
            TextRenderer.DrawText(graphics, text, font, new Rectangle(left, top, width, font.Height), color, lineFlags);
        }

        /// <summary>
        /// The image scaled down (never up) to maxSide, centred in the strip of the given width
        /// starting at x, and in the cell's height.
        /// </summary>
        private static Rectangle Centered(Size size, int maxSide, int x, int stripWidth, Rectangle cellBounds)
        {
            double ratio = Math.Min(1.0, Math.Min((double)maxSide / size.Width, (double)maxSide / size.Height));
            int w = (int)(size.Width * ratio);
            int h = (int)(size.Height * ratio);
            return new Rectangle(x + (stripWidth - w) / 2, cellBounds.Y + (cellBounds.Height - h) / 2, w, h);
        }
    }
}
