using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>
    /// Base of the pages' dialogs: labelled rows above OK and Cancel. OK goes through only when
    /// CanAccept says the values are complete.
    /// </summary>
    public class DialogForm : Form
    {
        private readonly TableLayoutPanel _rows = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8), AutoScroll = true };

        /// <summary>A list entry that shows its text and carries a registry or document node.</summary>
        protected class Choice
        {
            public string Text;
            public XmlNode Node;
            public override string ToString() { return Text; }
        }

        public DialogForm(string text, int height)
        {
            Text = text;
            ClientSize = new System.Drawing.Size(460, height);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _rows.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            _rows.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += delegate { if (CanAccept()) DialogResult = DialogResult.OK; };
            AcceptButton = ok;
            CancelButton = cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(_rows);
            Controls.Add(buttons);
        }

        /// <summary>Adds a row with the label on the left and the control filling the rest.</summary>
        protected T AddRow<T>(string label, T control) where T : Control
        {
            _rows.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Padding = new Padding(0, 4, 0, 0) });
            control.Dock = DockStyle.Fill;
            _rows.Controls.Add(control);
            return control;
        }

        /// <summary>A drop-down list of the choices, with the one whose node is selected chosen.</summary>
        protected ComboBox AddChoices(string label, IEnumerable<Choice> choices, Func<Choice, bool> selected)
        {
            ComboBox box = AddRow(label, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            foreach (Choice choice in choices)
            {
                box.Items.Add(choice);
                if (selected(choice))
                    box.SelectedItem = choice;
            }
            if (box.SelectedIndex < 0 && box.Items.Count > 0)
                box.SelectedIndex = 0;
            return box;
        }

        /// <summary>A list where several entries may be chosen at once.</summary>
        protected ListBox AddList(string label, int height)
        {
            return AddRow(label, new ListBox { SelectionMode = SelectionMode.MultiExtended, Height = height, IntegralHeight = false });
        }

        /// <summary>The nodes of the chosen entries of a list made by AddList.</summary>
        protected static List<XmlNode> Chosen(ListBox list)
        {
            return list.SelectedItems.Cast<Choice>().Select(c => c.Node).ToList();
        }

        protected static XmlNode Chosen(ComboBox box)
        {
            return box.SelectedItem == null ? null : ((Choice)box.SelectedItem).Node;
        }

        protected virtual bool CanAccept()
        {
            return true;
        }
    }
}
