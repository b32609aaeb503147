using System;
using System.Windows.Forms;

namespace MSDN.Html.Editor
{
    public class HtmlEditorControl : UserControl
    {
        public string BodyHtml { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string InnerText { set { } }
        public bool ReadOnly { set { throw new NotImplementedException(); } }
        public DisplayScrollBarOption ScrollBars { set { } }
        public bool ToolbarVisible { set { } }
    }
}
