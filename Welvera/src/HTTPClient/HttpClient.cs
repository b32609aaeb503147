/*
 * Thin static wrappers over WebClient: a GET that returns the response body as a string, and a
 * form POST whose response bytes are decoded as UTF-8.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Welvera.HTTPClient
{
    public class HttpClient
    {
        private static string baseURLRest = "https://dev1.filestore.example";
        private static string apiURLRest = baseURLRest + "/api/";
        private static string oauthURLRest = baseURLRest + "/oauth/";

        public void connect()
        {
            
        }

        /// <summary>
        /// WebClient throws WebException on connection failures and non-success status codes;
        /// nothing is caught here.
        /// </summary>
        public static string get(string url)
        {
            string res = null;
            using (WebClient client = new WebClient()) //WebClient
            {
                res = client.DownloadString(url);
            }
            return res;
        }

        public static string post(string url, NameValueCollection data)
        {
            string res = null;
            using (WebClient client = new WebClient()) //WebClient
            {
                byte[] response = client.UploadValues(url, "POST", data);
                // Decodes as UTF-8 whatever charset the response declares.
                res = System.Text.Encoding.UTF8.GetString(response);
            }
            return res;
        }
    }
}
