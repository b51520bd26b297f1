/*
 * Lists the given groups in order for multiple selection and returns the ids of the selected ones.
 * Each group is labelled with the caption of its tab when groupTabs holds one. OK is refused until
 * a group is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>Chooses standard groups, each shown with the standard tab that lists it.</summary>
    public class SelectExplorerGroupForm : DialogForm
    {
        private readonly ListBox _groups;

        public SelectExplorerGroupForm(List<XmlNode> groups, Dictionary<XmlNode, XmlNode> groupTabs, Dictionary<string, XmlNode> items)
            : base("Add Existing Groups", 260)
        {
            _groups = AddList("Groups:", 200);
            foreach (XmlNode group in groups)
            {
                string text = Util.GetAttributeValue(group, "caption", "");
                if (groupTabs.ContainsKey(group))
                    text += " (" + Util.GetAttributeValue(groupTabs[group], "caption", "").TrimEnd() + ")";
                _groups.Items.Add(new Choice { Text = text, Node = group });
            }
        }

        public List<string> ExplorerGroupIDs
        {
            get { return Chosen(_groups).Select(g => Util.GetAttributeValue(g, "id")).ToList(); }
        }

        protected override bool CanAccept()
        {
            return _groups.SelectedItems.Count > 0;
        }
    }
}
