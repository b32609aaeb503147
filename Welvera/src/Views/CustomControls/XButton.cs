using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welvera.Views.CustomControls
{
    /// <summary>
    /// A borderless image button (the windows' close button): it shows the normal image, the
    /// hover image while the mouse is over it, a tooltip, and raises OnMouseClick on a left click.
    /// </summary>
    public class XButton : Control
    {
        public new event EventHandler OnMouseClick;

        private readonly Image normal;
        private readonly Image hover;
        private readonly ToolTip toolTip = new ToolTip();
        private bool mouseOver;

        public XButton(Image normal, Image hover, Size size, string toolTip)
        {
            this.normal = normal;
            this.hover = hover;
            Size = size;
            Cursor = Cursors.Hand;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            this.toolTip.SetToolTip(this, toolTip);

            MouseEnter += (sender, e) => { mouseOver = true; Invalidate(); };
            MouseLeave += (sender, e) => { mouseOver = false; Invalidate(); };
            MouseClick += (sender, e) =>
            {
                EventHandler handler = OnMouseClick;
                if (e.Button == MouseButtons.Left && handler != null)
                    handler(this, EventArgs.Empty);
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Image image = mouseOver && hover != null ? hover : normal;
            if (image != null)
                e.Graphics.DrawImage(image, ClientRectangle);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
