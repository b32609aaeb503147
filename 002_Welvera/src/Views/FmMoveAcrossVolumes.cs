using System;
using System.Windows.Forms;

namespace Welvera.Views
{
    public class FmMoveAcrossVolumes : Form
    {
        public FmMoveAcrossVolumes(string from, string to) { throw new NotImplementedException(); }
    }
}
