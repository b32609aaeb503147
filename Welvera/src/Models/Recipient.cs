using System;
using System.Data;

namespace Welvera.Models
{
    /// <summary>
    /// An address the user has mailed with; a row of the recipient table and an entry of GET_RECIPIENT.
    /// </summary>
    public class Recipient
    {
        public long id { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string created { get; set; }

        public Recipient()
        {
        }

        public Recipient(DataRow r)
        {
            id = Convert.ToInt64(r["id"]);
            email = r["email"].ToString();
            name = r["name"].ToString();
            created = r["created"].ToString();
        }
    }
}
