using System;
using System.Windows.Forms;

namespace Welvera.Views
{
    public class FmTour : Form
    {
        public Form PreviousForm { get; set; }

        public FmTour(bool b)
        {
        }
    }
}
