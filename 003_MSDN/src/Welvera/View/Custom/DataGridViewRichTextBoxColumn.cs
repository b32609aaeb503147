using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welvera.View.Custom
{
    public class DataGridViewRichTextBoxColumn : DataGridViewColumn
    {
        public void MyInit(FontFamily fontFamily) { throw new NotImplementedException(); }
    }
}
