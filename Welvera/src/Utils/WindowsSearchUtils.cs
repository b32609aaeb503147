using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Welvera.Utils
{
    public static class WindowsSearchUtils
    {
        /// <summary>
        /// The paths of the files under folder (subfolders included) whose content holds
        /// searchText, ignoring case.
        /// </summary>
        public static List<string> getFilesContent(string folder, string searchText)
        {
            List<string> found = new List<string>();
            foreach (string path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                string content = Encoding.UTF8.GetString(File.ReadAllBytes(path));
                if (content.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found.Add(path);
                }
            }
            return found;
        }
    }
}
