using System;
using System.Windows.Forms;
using Welvera.Models;

namespace Welvera.Views
{
    public class EditAccount : Form
    {
        public EditAccount(EmailAddress acc) { throw new NotImplementedException(); }
    }
}
