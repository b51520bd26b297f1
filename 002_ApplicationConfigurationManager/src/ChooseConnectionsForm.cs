/*
 * Lists every child of the GeodatabaseConnections and WebConnections sections of the user's
 * profile connections file and returns the selected nodes through SelectedConnections; without a
 * profile file the list stays empty and OK is refused.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>Chooses connections from the user's profile connections file.</summary>
    public class ChooseConnectionsForm : DialogForm
    {
        private readonly ListBox _connections;

        public ChooseConnectionsForm(string path)
            : base("Add Connections", 240)
        {
            _connections = AddList("Connections:", 200);
            XmlDocument profile = Util.GetProfileConnectionsXML();
            if (profile == null)
                return;
            foreach (XmlNode connection in profile.SelectNodes("ConnectionsSettings/GeodatabaseConnections/* | ConnectionsSettings/WebConnections/*"))
                _connections.Items.Add(new Choice { Text = connection.SelectSingleNode("Name").InnerText, Node = connection });
        }

        /// <summary>
        /// These nodes belong to the profile document, so they must be imported before they are
        /// appended elsewhere, as Util.AddConnection does.
        /// </summary>
        public List<XmlNode> SelectedConnections { get { return Chosen(_connections); } }

        protected override bool CanAccept()
        {
            return _connections.SelectedItems.Count > 0;
        }
    }
}
