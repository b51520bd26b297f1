/*
 * Lists items whose element name is one of the control names and that are not marked as
 * context-menu items, with size and separator rows below. Given an e3Control node, it selects the
 * control whose id equals its e3ControlID and takes size and separator from its attributes. With
 * null, it starts on small with no separator. OK is refused until a control is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>
    /// Chooses standard controls with their size and separator; given an e3Control reference it
    /// opens showing that reference's values.
    /// </summary>
    public class SelectExplorerControlForm : DialogForm
    {
        /// <summary>
        /// Element names that count as controls; items with any other name are left out of the
        /// list.
        /// </summary>
        private static readonly string[] ControlElements = { "button", "checkBox", "comboBox", "editBox", "gallery", "label", "menu", "splitButton" };
        private readonly ListBox _controls;
        private readonly ComboBox _size;
        private readonly CheckBox _separator;

        public SelectExplorerControlForm(Dictionary<string, XmlNode> items, XmlNode e3Control)
            : base("Add Existing Controls", 325)
        {
            _controls = AddList("Controls:", 200);
            foreach (XmlNode item in items.Values.Where(i => ControlElements.Contains(i.Name) && Util.GetAttributeValue(i, "contextMenu") != "true"))
            {
                // A split button is captioned after its default item, as in the tree.
                string caption = item.Name == "splitButton" ? Util.GetAttributeValue(items[Util.GetAttributeValue(item.FirstChild, "refID")], "caption", "") : Util.GetAttributeValue(item, "caption", "");
                // An empty caption shows the placeholder text from the resources, so no entry
                // appears blank.
                int index = _controls.Items.Add(new Choice { Text = caption == "" ? Properties.Resources.PlaceHolderCaption : caption, Node = item });
                if (Util.GetAttributeValue(item, "id") == Util.GetAttributeValue(e3Control, "e3ControlID"))
                    _controls.SetSelected(index, true);
            }
            _size = AddRow("Size:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            _size.Items.AddRange(new object[] { "small", "large" });
            _size.SelectedItem = Util.GetAttributeValue(e3Control, "size", "small");
            _separator = AddRow("", new CheckBox { Text = "Begin with a separator", Checked = Util.GetAttributeValue(e3Control, "separator") == "true" });
        }

        /// <summary>
        /// Ids of the selected controls, in list order.
        /// </summary>
        public List<string> ExplorerControlIDs
        {
            get { return Chosen(_controls).Select(c => Util.GetAttributeValue(c, "id")).ToList(); }
        }

        public string ButtonSize { get { return (string)_size.SelectedItem; } }
        public string ButtonSeparator { get { return _separator.Checked ? "true" : "false"; } }

        protected override bool CanAccept()
        {
            return _controls.SelectedItems.Count > 0;
        }
    }
}
