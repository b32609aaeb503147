using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Welvera.View.Custom
{
    /// <summary>
    /// A text box for a comma separated list of addresses. While the user types, the Values that
    /// contain the address being typed (the text after the last comma) are listed in a pop-up over
    /// the form given to MySetFormUsedForPopList; choosing one (click, or arrows and Enter) puts it
    /// in place of that text and adds ", " for the next address. Escape closes the list.
    /// </summary>
    public class AutoCompleteTextBox : TextBox
    {
        private const int MaxVisibleItems = 8;

        private string[] values = new string[0];
        private Form form;
        private readonly ListBox popList = new ListBox { Visible = false, TabStop = false, IntegralHeight = false };

        public AutoCompleteTextBox()
        {
            popList.MouseClick += (sender, e) => Choose();
        }

        public string[] Values { set { values = value ?? new string[0]; } }

        public void MySetFormUsedForPopList(Form f)
        {
            form = f;
            popList.Font = Font;
            f.Controls.Add(popList);
        }

        /// <summary>
        /// Mono stacks a sibling shown later (the box's background picture) over the box, so an
        /// enabled box comes to the front.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            if (Enabled)
            {
                BringToFront();
            }
        }

        private string Typed()
        {
            return Text.Substring(Text.LastIndexOf(',') + 1).Trim();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            string typed = Typed();
            string[] found = form == null || !Focused || typed.Length == 0 ? new string[0]
                : values.Where(v => v.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0 && v != typed).ToArray();
            if (found.Length == 0)
            {
                popList.Visible = false;
                return;
            }
            popList.Items.Clear();
            popList.Items.AddRange(found);
            popList.SelectedIndex = 0;
            popList.Bounds = new Rectangle(form.PointToClient(PointToScreen(new Point(0, Height + 2))),
                new Size(Width, Math.Min(found.Length, MaxVisibleItems) * popList.ItemHeight + 4));
            popList.Visible = true;
            popList.BringToFront();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (popList.Visible)
            {
                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
                {
                    int index = popList.SelectedIndex + (e.KeyCode == Keys.Down ? 1 : -1);
                    popList.SelectedIndex = Math.Max(0, Math.Min(popList.Items.Count - 1, index));
                    e.Handled = e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    Choose();
                    e.Handled = e.SuppressKeyPress = true;
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    popList.Visible = false;
                    e.Handled = e.SuppressKeyPress = true;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// A click on the list moves the focus there; the list stays for that click.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (!popList.ClientRectangle.Contains(popList.PointToClient(MousePosition)))
            {
                popList.Visible = false;
            }
        }

        private void Choose()
        {
            if (popList.SelectedItem == null)
            {
                return;
            }
            string before = Text.Substring(0, Text.LastIndexOf(',') + 1);
            string chosen = (before.Length > 0 ? before + " " : "") + popList.SelectedItem + ", ";
            popList.Visible = false;
            Text = chosen;
            Focus();
            SelectionStart = Text.Length;
        }
    }
}
