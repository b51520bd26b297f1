/*
 * Edits a group's caption and chooses, from tabGroups, the group it is inserted before; the
 * leading entry stands for the end. InsertWith returns null for that entry and the chosen group's
 * node otherwise. OK is refused while the trimmed caption is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>Caption and position of a custom group among its tab's groups.</summary>
    public class GroupPropertiesForm : DialogForm
    {
        private readonly TextBox _caption;
        private readonly ComboBox _insertWith;

        public GroupPropertiesForm(XmlNode group, Dictionary<string, XmlNode> tabGroups)
            : base("Group Properties", 110)
        {
            _caption = AddRow("Caption:", new TextBox { Text = Util.GetAttributeValue(group, "caption", "") });
            string insertWith = Util.GetAttributeValue(group, "insertWith");
            // Each group shows its caption, or its dictionary key when it has none; the one whose
            // id equals the group's insertWith starts selected, otherwise the first entry, (at the
            // end).
            _insertWith = AddChoices("Insert before:", new[] { new Choice { Text = "(at the end)" } }.Concat(tabGroups.Select(g => new Choice { Text = Util.GetAttributeValue(g.Value, "caption", g.Key), Node = g.Value })),
                c => c.Node != null && Util.GetAttributeValue(c.Node, "id") == insertWith);
        }

        public string Caption { get { return _caption.Text.Trim(); } }
        public XmlNode InsertWith { get { return Chosen(_insertWith); } }

        protected override bool CanAccept()
        {
            return Caption != "";
        }
    }
}
