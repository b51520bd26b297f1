/*
 * Edits a tab's caption and chooses its condition from conditions and the tab it is inserted
 * before from tabs. Each drop-down starts with an entry meaning none or the end. The tab's current
 * condition and insertWith ids select their entries, otherwise that first entry, for which
 * Condition and InsertWith return null. OK is refused while the trimmed caption is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>Caption, condition and position of a custom tab.</summary>
    public class TabPropertiesForm : DialogForm
    {
        private readonly TextBox _caption;
        private readonly ComboBox _condition;
        private readonly ComboBox _insertWith;

        public TabPropertiesForm(XmlNode tab, List<XmlNode> conditions, List<XmlNode> tabs, List<XmlNode> tabGroups)
            : base("Tab Properties", 140)
        {
            _caption = AddRow("Caption:", new TextBox { Text = Util.GetAttributeValue(tab, "caption", "") });
            string condition = Util.GetAttributeValue(tab, "condition");
            // A condition without a caption is shown by its id.
            _condition = AddChoices("Condition:", new[] { new Choice { Text = "(none)" } }.Concat(conditions.Select(c => new Choice { Text = Util.GetAttributeValue(c, "caption", Util.GetAttributeValue(c, "id")), Node = c })),
                c => c.Node != null && Util.GetAttributeValue(c.Node, "id") == condition);
            // Tabs are listed as the tree shows them, a tab in a tab group with the group's caption.
            string insertWith = Util.GetAttributeValue(tab, "insertWith");
            _insertWith = AddChoices("Insert before:", new[] { new Choice { Text = "(at the end)" } }.Concat(tabs.Select(t => new Choice { Text = TabCaption(t, tabGroups), Node = t })),
                c => c.Node != null && Util.GetAttributeValue(c.Node, "id") == insertWith);
        }

        /// <summary>
        /// Uses the caption, or tab when there is none. A tab with a tabGroupID adds the caption of
        /// the first matching group in tabGroups, or Tab Group when no group matches or it has no
        /// caption; for example Insert in a group captioned Tools gives Insert (Tools).
        /// </summary>
        private static string TabCaption(XmlNode tab, List<XmlNode> tabGroups)
        {
            string caption = Util.GetAttributeValue(tab, "caption", "tab");
            string tabGroupId = Util.GetAttributeValue(tab, "tabGroupID");
            if (tabGroupId == null)
                return caption;
            XmlNode tabGroup = tabGroups.FirstOrDefault(g => Util.GetAttributeValue(g, "id") == tabGroupId);
            return caption.TrimEnd() + " (" + Util.GetAttributeValue(tabGroup, "caption", "Tab Group") + ")";
        }

        public string Caption { get { return _caption.Text.Trim(); } }
        public XmlNode Condition { get { return Chosen(_condition); } }
        public XmlNode InsertWith { get { return Chosen(_insertWith); } }

        protected override bool CanAccept()
        {
            return Caption != "";
        }
    }
}
