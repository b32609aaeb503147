using System;
using System.Collections.Generic;
using System.Drawing;

namespace Welvera.Cache
{
    /// <summary>
    /// What the thumbnails need to know of a file type: whether its files are pictures, and the icon
    /// drawn for it. Extensions may come with or without their leading dot.
    /// </summary>
    public static class FilesTypesCache
    {
        private static readonly HashSet<string> imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "bmp", "gif", "jpg", "jpeg", "png", "tif", "tiff", "ico"
        };

        private static string trimDot(string ext)
        {
            if (ext == null)
            {
                return "";
            }
            return ext.StartsWith(".") ? ext.Substring(1) : ext;
        }

        public static bool isImage(string ext)
        {
            return imageExtensions.Contains(trimDot(ext));
        }

        /// <summary>
        /// There are no per-type icons; every type gets a copy of the generic document icon, which
        /// the thumbnail then labels with the extension.
        /// </summary>
        public static Bitmap getImage(string ext)
        {
            return new Bitmap(Properties.Resources.document_generic);
        }
    }
}
