/*
 * Holds the fields of one attachment rule: its id and userId, match criteria such as folder,
 * keyword, sender, recipient, date range, file name and message ID, and the action to take. The
 * two check methods ignore their argument: messages always pass and attachments always fail.
 */
using System;
using System.Data.SQLite;


namespace Welvera.Models
{
    public class AttachmentRule : IBaseModel
    {
        /// <summary>
        /// The values are set explicitly, so casts to and from int keep these numbers in whatever
        /// order the members are listed.
        /// </summary>
        public enum Operation { 
            ignore = 0, 
            delete = 1, 
            download = 2, 
            upload = 3, 
            move = 4 
        }

        public long id { get; set; }
        public long userId { get; set; }

        public string name { get; set; }
        public string folderName { get; set; }
        public string keyword { get; set; }
        public string sender { get; set; }
        public string recipient { get; set; }
        public DateTime dateMin { get; set; }
        public DateTime dateMax { get; set; }
        public Operation action { get; set; }
        public string fileName { get; set; }
        public string messageID { get; set; }

        public bool isMessageValid(object message) { 
            return true;
        }

        public bool isAttachmentValid(object att) { 
            return false;
        }
    }
}
