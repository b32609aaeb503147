/*
 * Builds attachment-like JSON items from a local text file made of three-line groups, and looks up
 * an item's download URL by its size. Each group yields one JObject whose id, attachmentId and
 * size all come from the group's number, while the other fields are fixed values.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Welvera
{
    public abstract class FakeVirtualItems
    {
        public static List<JObject> createFakeItems()
        {
            // Read virual items from a text file and create them. So it can work without server until the server is realy finished.

            List<JObject> res = new List<JObject>();
            // Without the file the returned list is simply empty.
            if (File.Exists(@"C:\welveraVirtualItemsTest.txt"))
            {
                // Format:
                //
                //test/file1_very_very_very_very_very_very_very_very_very_very_long.txt
                //777777777777
                //test/file2.txt
                //888888888888
                //test/text.txt
                //09090

                string[] lines = File.ReadAllLines(@"C:\welveraVirtualItemsTest.txt");

                // Any error ends parsing, such as an incomplete last group, a non-numeric third
                // line, or a name or URL containing a double quote or backslash that breaks the
                // JSON. Items built before the error are still returned.
                try
                {
                    // The body advances i twice more, so each pass consumes one group of three
                    // lines: URL, name, number.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Get vars
                        string urlToDownloadFileFromRemoteService = lines[i];
                        i++;
                        string name = lines[i];
                        i++;
                        string id = long.Parse(lines[i]).ToString();

                        #region Do some changes
                        // Extension
                        string ext = Path.GetExtension(name);
                        try
                        {
                            // Path.GetExtension gives ".txt" for "test/file2.txt", which becomes
                            // "txt". A name without an extension gives "" and stays "".
                            if (ext.Length > 0) // Remove the dot
                            {
                                ext = ext.Substring(1);
                            }
                        }
                        catch
                        {
                            ext = "";
                        }
                        #endregion

                        // Set vars.
                        {
                            // id is read as a number, so "09090" gives 9090, and spliced in
                            // unquoted. It fills attachmentId, id and size.
                            string itemJson = "{\"folderId\": 123,\"notificationAction\": \"create\",\"attachmentId\": " + id + ",\"fileChecksum\": \"d8ec950ef314639b1c449c725e953ecc\",\"created\": 1399188553132,\"extension\": \"" + ext + "\",\"deleted\": false,\"favorite\": false,\"size\": " + id + ",\"path\": \"none\",\"id\": " + id + ",\"notificationDate\": 1399188553,\"webFile\": \"0\",\"emailId\": 608,\"emailDate\": 1399188396,\"lastModified\": 1399188396,\"name\": \"" + name + "\",\"urlToDownloadFileFromRemoteService\": \"" + urlToDownloadFileFromRemoteService + "\" }";

                            JObject node = JObject.Parse(itemJson);

                            res.Add(node);
                        }
                    }
                }
                catch
                {
                }
            }

            return res;
        }


        /// <summary>
        /// Rereads the file on every call and returns the URL of the first item whose size text
        /// equals fileSize, or null if none does. Sizes are stored without leading zeros, so
        /// "09090" does not match but "9090" does.
        /// </summary>
        public static string GetUrlViaFileSize_insteadOfId(string fileSize)
        {
            List<JObject> items = FakeVirtualItems.createFakeItems();
            foreach(JObject node in items)
            {
                string size = (string)node["size"];
                if(size == fileSize)
                {
                    return (string)node["urlToDownloadFileFromRemoteService"];
                }
            }

            return null;
        }
    }
}
