using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Welvera.Utils
{
    public class FileToIconConverter
    {
        /// <summary>
        /// Scales img to fit size, keeping its proportions, centred on a transparent bitmap of that
        /// size. A positive padding leaves that many pixels free on every side.
        /// </summary>
        public static Image resizeImage(Image img, Size size, int padding)
        {
            int free = Math.Max(padding, 0);
            float ratio = Math.Min((float)(size.Width - 2 * free) / img.Width, (float)(size.Height - 2 * free) / img.Height);
            int width = (int)(img.Width * ratio);
            int height = (int)(img.Height * ratio);
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, (size.Width - width) / 2, (size.Height - height) / 2, width, height);
            }
            return result;
        }
    }
}
