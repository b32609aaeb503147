using Newtonsoft.Json.Linq;

namespace Welvera.Models
{
    /// <summary>
    /// A file that lives on a remote service rather than in a mailbox; the folder shows it as a
    /// shortcut until it is downloaded. Built from a notification object like Attachment.
    /// </summary>
    public class VirtualAttachment : Attachment
    {
        public VirtualAttachment(JObject o) : base(o)
        {
        }
    }
}
