using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welvera.Views.CustomControls
{
    public class XButton : Control
    {
        public new event EventHandler OnMouseClick;

        public XButton(Image normal, Image hover, Size size, string toolTip) { throw new NotImplementedException(); }
    }
}
