using System;
using System.Windows.Forms;

namespace Welvera.View.Custom
{
    public class AutoCompleteTextBox : TextBox
    {
        public string[] Values { set { throw new NotImplementedException(); } }

        public void MySetFormUsedForPopList(Form f) { throw new NotImplementedException(); }
    }
}
