/*
 * Builds a dialog that lists the archives in the configuration's addins folder. It reads
 * AddIns.xml from the chosen archive through Util.GetAddins and lists that file's button or
 * extension elements for multiple selection. Choosing another archive reloads the list, and each
 * reload records the archive's name in _reference, so Reference follows the drop-down. In
 * extension mode the size and separator rows are shown but disabled. OK is refused until at least
 * one entry is selected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>
    /// Chooses an add-in archive in the configuration's addins folder and its buttons (or its
    /// extensions), with size and separator for buttons.
    /// </summary>
    public class AddinPropertiesForm : DialogForm
    {
        private readonly string _path;
        private readonly bool _extensions;
        private readonly ComboBox _archive;
        private readonly ListBox _addins;
        private readonly ComboBox _size;
        private readonly CheckBox _separator;
        /// <summary>
        /// Starts as the reference passed in and is replaced by the selected archive's name
        /// whenever ListAddins finds a selection; with no archives at all it keeps the passed
        /// value.
        /// </summary>
        private string _reference;

        /// <summary>Opens on lastArchive, or on the first archive when it is null or gone.</summary>
        public AddinPropertiesForm(string lastArchive, string path, bool extensions)
            : this(lastArchive, null, path, extensions)
        {
        }

        /// <summary>Opens showing the custom button's archive, add-in, size and separator.</summary>
        public AddinPropertiesForm(XmlNode button, string path, bool extensions)
            : this(Util.GetAttributeValue(button, "reference"), button, path, extensions)
        {
        }

        private AddinPropertiesForm(string reference, XmlNode button, string path, bool extensions)
            : base(extensions ? "Add Extensions" : "Button Properties", 310)
        {
            _path = path;
            _extensions = extensions;
            _reference = reference;
            DirectoryInfo addins = new DirectoryInfo(Path.Combine(path, "addins"));
            // A missing addins folder gives an empty array, which leaves both lists empty so OK
            // can never be accepted; otherwise every file in the folder is offered, sorted by
            // name.
            string[] archives = addins.Exists ? addins.GetFiles().Select(f => f.Name).OrderBy(n => n).ToArray() : new string[0];
            // AddChoices selects the archive named reference, or else the first one; the change
            // handler is attached only afterwards, so this selection triggers no reload.
            _archive = AddChoices("Add-in file:", archives.Select(a => new Choice { Text = a }), c => c.Text == reference);
            _addins = AddList(extensions ? "Extensions:" : "Buttons:", 160);
            _archive.SelectedIndexChanged += delegate { ListAddins(null); };
            // The first fill passes the button's addInID so that entry starts selected; later
            // fills from the handler pass null.
            ListAddins(Util.GetAttributeValue(button, "addInID"));
            _size = AddRow("Size:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = !extensions });
            _size.Items.AddRange(new object[] { "small", "large" });
            // A missing size attribute gives small; a value that is neither item leaves nothing
            // selected, and ButtonSize then returns null.
            _size.SelectedItem = Util.GetAttributeValue(button, "size", "small");
            _separator = AddRow("", new CheckBox { Text = "Begin with a separator", Enabled = !extensions, Checked = Util.GetAttributeValue(button, "separator") == "true" });
        }

        /// <summary>
        /// Clears and refills the list from the selected archive's AddIns.xml, taking extension
        /// elements at any depth in extension mode and button elements otherwise; an unreadable
        /// archive or one without that file leaves the list empty.
        /// </summary>
        private void ListAddins(string selectedId)
        {
            _addins.Items.Clear();
            if (_archive.SelectedItem == null)
                return;
            _reference = _archive.SelectedItem.ToString();
            XmlDocument document = Util.GetAddins(_path, _reference);
            if (document == null)
                return;
            foreach (XmlNode addin in document.SelectNodes(_extensions ? "//extension" : "//button"))
            {
                int index = _addins.Items.Add(new Choice { Text = Util.GetAttributeValue(addin, "caption", ""), Node = addin });
                if (Util.GetAttributeValue(addin, "id") == selectedId)
                    _addins.SetSelected(index, true);
            }
        }

        /// <summary>The chosen archive's name; read after Cancel too.</summary>
        public string Reference { get { return _reference; } }

        /// <summary>
        /// The id attribute of each selected entry's node, in list order.
        /// </summary>
        public List<string> AddinIds
        {
            get { return Chosen(_addins).Select(a => Util.GetAttributeValue(a, "id")).ToList(); }
        }

        public string ButtonSize { get { return (string)_size.SelectedItem; } }
        public string ButtonSeparator { get { return _separator.Checked ? "true" : "false"; } }

        /// <summary>
        /// Cancel closes the dialog regardless of this check.
        /// </summary>
        protected override bool CanAccept()
        {
            return _addins.SelectedItems.Count > 0;
        }
    }
}
