using System;
using Newtonsoft.Json.Linq;

namespace Welvera.Models
{
    public class VirtualAttachment : Attachment
    {
        public VirtualAttachment(JObject o) { throw new NotImplementedException(); }
    }
}
