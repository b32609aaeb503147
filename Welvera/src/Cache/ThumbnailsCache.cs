/*
 * Builds and caches 72-pixel thumbnails keyed by file path, with every dictionary access under a
 * lock on that dictionary. get returns a cached bitmap unless the entry is missing or flagged as a
 * default, and in that case getImage rebuilds it and replaces the entry. getImage tries three
 * sources in turn: a scaled copy of the file itself when its extension counts as an image, then a
 * type icon from FilesTypesCache with the extension drawn on it, and last the generic document
 * resource. Each source copies its result into a new Bitmap and disposes the intermediate image
 * before returning.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace Welvera.Cache {
    public class ThumbnailsCache {
        /// <summary>
        /// Maps a file path to its thumbnail and to whether it is a placeholder that get should
        /// rebuild on the next request.
        /// </summary>
        private Dictionary<string, ThumbnailElement> images = new Dictionary<string, ThumbnailElement>();

        public ThumbnailsCache() {

        }

        public void Clear() {
            lock (images) {
                images.Clear();
            }
        }

        public class ThumbnailElement {
            public Bitmap image;
            /// <summary>
            /// When true, get treats the entry as stale and regenerates it instead of returning it.
            /// </summary>
            public bool isDefault;

            public ThumbnailElement(Bitmap image, bool isDefault) {
                this.image = image;
                this.isDefault = isDefault;
            }
        }

        public int Count {
            get {
                lock (images) {
                    return images.Count;
                }
            }
        }

        /// <summary>
        /// An existing key is kept unchanged, so a second add for the same path is ignored even
        /// when its image or flag differs.
        /// </summary>
        public void add(string path, Bitmap image, bool isDefault) {
            lock (images) {
                if (images.ContainsKey(path)) {
                    return;
                }
                images.Add(path, new ThumbnailElement(image, isDefault));
            }
        }
        public Bitmap get(string key) {
            lock (images) {
                // Missing or default entries fall through to a rebuild; remove and Add run inside
                // this same lock, which the same thread may take again, so other threads never see
                // the key absent in between.
                if (images.ContainsKey(key) && !images[key].isDefault) {
                    return images[key].image;
                }
                ThumbnailElement imgElement = getImage(key);
                remove(key);
                images.Add(key, imgElement);
                return imgElement.image;
            }
        }
        public bool remove(string key) {
            lock (images) {
                return images.ContainsKey(key) && images.Remove(key);
            }
        }
        private Bitmap getImageExtension(string path) {
            string extension = Path.GetExtension(path);
            // GetExtension keeps the leading dot, so "report.pdf" gives ".pdf" and is looked up as
            // "pdf".
            if (extension.StartsWith(".")) {
                extension = extension.Substring(1);
            }
            return FilesTypesCache.getImage(extension);
        }

        private Image addText(Bitmap img, string txt) {
            using (Graphics gr = Graphics.FromImage(img)) {
                // Font size and offset shrink as the label grows: up to 4 characters gives 8pt at
                // (3,2), 5 to 7 gives 6pt at (3,5), and more than 7 gives 4pt at (3,9).
                int size = 8;
                PointF pointF = new PointF(3, 2);
                if (txt.Length > 7) {
                    size = 4;
                    pointF = new PointF(3, 9);
                }
                else if (txt.Length > 4) {
                    size = 6;
                    pointF = new PointF(3, 5);
                }
                using (Font fnt = new Font("Arial", size, FontStyle.Bold)) {
                    gr.DrawString(txt, fnt, Brushes.White, pointF);
                }
            }

            // The text is drawn onto img itself, so the returned image is the same object that was
            // passed in.
            return img;
        }

        private ThumbnailElement getImage(string path) {
            int thumbSize = 72;
            Image thumbnail = null;
            string extension = Path.GetExtension(path);
            // Here the extension still has its leading dot; it is stripped only on the icon path
            // further down.
            if (FilesTypesCache.isImage(extension)) {
                // An exception while loading or scaling is swallowed, and if thumbnail is still
                // null the icon path runs next.
                try {
                    using (Image img = Image.FromFile(path)) {
                        // The smaller of the two ratios fits the whole image inside a 72x72 box
                        // and keeps its aspect: 400x200 gives ratios 0.18 and 0.36, so 0.18 yields
                        // 72x36.
                        double imageRatio = (double)thumbSize / img.Width;
                        double imageRatioHeight = (double)thumbSize / img.Height;
                        double ratio = Math.Min(imageRatio, imageRatioHeight);
                        int newWidth = (int)(img.Width * ratio);
                        int newHeight = (int)(img.Height * ratio);
                        // The abort callback always returns false and the callback data is a zero
                        // IntPtr.
                        thumbnail = img.GetThumbnailImage(newWidth, newHeight,
                            new Image.GetThumbnailImageAbort(delegate () { return false; }), new IntPtr());
                    }
                    if (thumbnail != null) {
                        Bitmap copy = new Bitmap(thumbnail);
                        thumbnail.Dispose();
                        return new ThumbnailElement(copy, false);
                    }
                }
                catch (Exception) { }
            }

            // Reached when the extension is not an image type or loading the file failed.
            if (thumbnail == null) {
                try {
                    Bitmap img = getImageExtension(path);
                    thumbnail = Utils.FileToIconConverter.resizeImage(img, new Size(thumbSize, thumbSize), -1);
                    if (extension.StartsWith(".")) {
                        extension = extension.Substring(1);
                    }
                    // The label is the extension without its dot, drawn over the resized icon.
                    thumbnail = addText((Bitmap)thumbnail, extension);
                    if (thumbnail != null) {
                        Bitmap copy = new Bitmap(thumbnail);
                        thumbnail.Dispose();
                        // The default flag comes from isImage on the dotless extension; when it is
                        // true, get rebuilds this entry on its next call instead of returning it.
                        return new ThumbnailElement(copy, FilesTypesCache.isImage(extension));
                    }
                }
                catch (Exception) { }
            }

            if (thumbnail == null) {
                // Last resort: the generic document resource resized to 72x72.
                thumbnail = Utils.FileToIconConverter.resizeImage(Properties.Resources.document_generic, new Size(thumbSize, thumbSize), -1);
            }
            Bitmap thumbnailCopy = new Bitmap(thumbnail);
            thumbnail.Dispose();
            return new ThumbnailElement(thumbnailCopy, false);
        }

        /// <summary>
        /// Fills a bitmap of the same size with BackgroundColor, then paints StartImage through a
        /// texture brush into a path made of four corner arcs. CornerRadius is doubled because
        /// AddArc takes the side of the bounding square, so radius 10 gives 20x20 arc boxes. The
        /// arcs run clockwise from the top-left, the path joins them with straight edges, and
        /// FillPath closes the figure.
        /// </summary>
        public Image RoundCorners(Image StartImage, int CornerRadius, Color BackgroundColor) {

            CornerRadius *= 2;
            Bitmap RoundedImage = new Bitmap(StartImage.Width, StartImage.Height);
            Graphics g = Graphics.FromImage(RoundedImage);
            g.Clear(BackgroundColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Brush brush = new TextureBrush(StartImage);
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc(0, 0, CornerRadius, CornerRadius, 180, 90);
            gp.AddArc(RoundedImage.Width - CornerRadius, 0, CornerRadius, CornerRadius, 270, 90);
            gp.AddArc(RoundedImage.Width - CornerRadius, RoundedImage.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
            gp.AddArc(0, RoundedImage.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
            g.FillPath(brush, gp);
            return RoundedImage;
        }
    }
}
