// Stand-in for the MSHTML editor control (an Internet Explorer editing surface, a renderer Mono
// lacks): a plain text box that holds the HTML. It shows the HTML as readable text (tags dropped,
// line breaks kept); BodyHtml gives the HTML back as it was set until the user edits the text, and
// then the edited text as HTML. There is no toolbar.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MSDN.Html.Editor
{
    public class HtmlEditorControl : UserControl
    {
        private readonly TextBox textBox = new TextBox { Multiline = true, Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, AcceptsReturn = true, AcceptsTab = true, BackColor = System.Drawing.Color.White };
        private string html = "";
        private string shownText = "";

        public HtmlEditorControl()
        {
            Controls.Add(textBox);
        }

        /// <summary>
        /// Text with no tag in it is shown as it is (a plain-text body).
        /// </summary>
        public string BodyHtml
        {
            get { return textBox.Text == shownText ? html : TextToHtml(textBox.Text); }
            set
            {
                html = value ?? "";
                shownText = Regex.IsMatch(html, "<[a-zA-Z!/]") ? HtmlToText(html) : html.Replace("\r\n", "\n").Replace("\n", "\r\n");
                textBox.Text = shownText;
                shownText = textBox.Text;
                // The caret at the start, where a reply is written (else the focus selects all).
                textBox.Select(0, 0);
            }
        }

        public string InnerText { set { BodyHtml = TextToHtml(value ?? ""); } }

        public bool ReadOnly { set { textBox.ReadOnly = value; } }

        public DisplayScrollBarOption ScrollBars { set { textBox.ScrollBars = value == DisplayScrollBarOption.No ? System.Windows.Forms.ScrollBars.None : System.Windows.Forms.ScrollBars.Vertical; } }

        /// <summary>
        /// Kept for the designer; the stand-in has no toolbar to show.
        /// </summary>
        public bool ToolbarVisible { get; set; }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(head|script|style)[^>]*>.*?</\1\s*>|<!--.*?-->", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h[1-6]|blockquote)\s*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Replace("\r\n ", "\r\n").Trim(' ');
        }

        private static string TextToHtml(string text)
        {
            return "<html><body>" + WebUtility.HtmlEncode(text).Replace("\r\n", "<br>").Replace("\n", "<br>") + "</body></html>";
        }
    }
}
