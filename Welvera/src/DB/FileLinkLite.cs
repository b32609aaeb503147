/*
 * Holds an email reference and a link, and getData maps them to the email_ref and link columns of
 * the file_link table.
 */
using System.Collections.Generic;

namespace Welvera.DB {
    public class FileLinkLite {
        public string emailRef { get; set; }
        public string link { get; set; }
        
        public Dictionary<string, string> getData() {
            return new Dictionary<string, string> {
                { "email_ref",emailRef },
                { "link",link }
            };
        }
    }
}
