using System.Drawing;

namespace Welvera.View.Custom
{
    public class CFileItemCommon
    {
        public long id { get; set; }
        public object attachment { get; set; }
        public string FileName { get; set; }
        public string Details { get; set; }
        public string Subject { get; set; }
        public string Sender { get; set; }
        public string Email { get; set; }
        public string Path { get; set; }
        public Image Image { get; set; }
        public bool Favorite { get; set; }
        public bool Sent { get; set; }
        public long DateTimeCreated { get; set; }
    }

    public class CFileItemMailAttachment : CFileItemCommon
    {
    }

    public class CFileItemVirtualAttachment : CFileItemCommon
    {
    }
}
