/*
 * Shows one multi-line box that starts with the given text and returns the edited text through
 * EmailContent; OK is always accepted.
 */
using System.Windows.Forms;

namespace ApplicationConfigurationManager
{
    /// <summary>Edits the text of the custom e-mail content.</summary>
    public class CustomEmailContentForm : DialogForm
    {
        private readonly TextBox _text;

        public CustomEmailContentForm(string text)
            : base("Custom E-mail Content", 220)
        {
            // AcceptsReturn makes Enter add a new line instead of triggering OK.
            _text = AddRow("Content:", new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Height = 170, Text = text });
        }

        public string EmailContent { get { return _text.Text; } }
    }
}
