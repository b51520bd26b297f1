/*
 * Tests for the resources page. Each test writes the shared configuration and connections files
 * into the base class's temporary folder, opens the window on the page's tab, and drives its
 * controls. It then checks the list views and what closing the window saved. Any dialog a button
 * opens must be answered with Answer before the click, because the click returns only once the
 * modal loop ends. Profile connections come from a per-test folder that the constructor points the
 * process at.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ApplicationConfigurationManager;
using Xunit;

namespace Tests
{
    /// <summary>The resources page's actions.</summary>
    public class ResourcesPageTests : ManagerTest
    {
        /// <summary>
        /// One basemap has a category and one has none; includeE3Basemaps is false, so the default
        /// basemaps box opens unchecked.
        /// </summary>
        private const string Configuration = @"<E3Config useLocalHelp='true' helpUrl='/opt/help/'><Customizations/><Resources><ResourceCenter/>
  <Basemaps includeE3Basemaps='false'><addBasemap file='city.nmf' category='City'/><addBasemap file='roads.nmf'/></Basemaps>
</Resources></E3Config>";

        /// <summary>
        /// The second geodatabase entry has no Path, so its list item shows only the name; the two
        /// web entries differ in ConnectionType, and the first test checks the image index each
        /// entry gets.
        /// </summary>
        private const string Connections = @"<ConnectionsSettings>
  <GeodatabaseConnections>
    <GeodatabaseConnectionInfo><Name>Parcels</Name><Path>/data/parcels.gdb</Path></GeodatabaseConnectionInfo>
    <GeodatabaseConnectionInfo><Name>Enterprise</Name></GeodatabaseConnectionInfo>
  </GeodatabaseConnections>
  <WebConnections>
    <WebConnectionInfo><Name>Server</Name><URL>http://maps.example/server</URL><ConnectionType>ArcGISServer</ConnectionType></WebConnectionInfo>
    <WebConnectionInfo><Name>News</Name><URL>http://maps.example/rss</URL><ConnectionType>GeoRss</ConnectionType></WebConnectionInfo>
  </WebConnections>
</ConnectionsSettings>";

        private readonly string _profile;

        public ResourcesPageTests()
        {
            // The user's application-data folder, where the profile connections file is looked for.
            _profile = Path.Combine(Dir, "profile");
            // xUnit builds a new instance for every test, so each test gets its own Dir and its
            // own profile folder under it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _profile);
        }

        private void OpenResources(string configuration = Configuration)
        {
            Open(configuration, Connections);
            // Tab index 1 holds the resources page; DoEvents lets the switch be processed before
            // any control is read.
            All<TabControl>(Window).Single().SelectedIndex = 1;
            Application.DoEvents();
        }

        private T Get<T>(string name) where T : Control
        {
            // Controls are searched only under the resources page, and Single throws if the name
            // matches none or more than one.
            return Named<T>(Resources, name);
        }

        private void Click(string button)
        {
            Get<Button>(button).PerformClick();
            // PerformClick returns after any dialog it opened has closed; Rethrow then turns a
            // failure inside the answer into this test's failure.
            Rethrow();
        }

        private string[] Items(string list)
        {
            // Each item becomes its subitem texts joined by "|", e.g. "City|city.nmf"; an item
            // with only its own text gives just that, e.g. "Enterprise".
            return Get<ListView>(list).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        private void WriteProfile(string connections)
        {
            Directory.CreateDirectory(Path.Combine(_profile, "Explorer"));
            // The profile file sits at <profile>/Explorer/Connections.xml.
            File.WriteAllText(Path.Combine(_profile, "Explorer", "Connections.xml"), connections);
        }

        [Fact]
        public void OpenShowsHelpBasemapsEmailAndConnections()
        {
            OpenResources();
            Assert.True(Get<CheckBox>("chkLocalHelp").Checked);
            Assert.Equal("/opt/help/", Get<TextBox>("txtHelpPath").Text);
            Assert.True(Get<TextBox>("txtHelpPath").Enabled);
            Assert.False(Get<CheckBox>("chkESRIBasemaps").Checked);
            // A basemap without a category shows under the configuration's name.
            Assert.Equal(new[] { "City|city.nmf", Path.GetFileName(Dir) + "|roads.nmf" }, Items("listViewBasemaps"));
            Assert.False(Get<CheckBox>("chkCustomEmailContent").Checked);
            Assert.Equal(new[] { "Parcels|/data/parcels.gdb", "Enterprise", "Server|http://maps.example/server", "News|http://maps.example/rss" }, Items("listViewConnections"));
            // Each connection's type shows as its image, so the two geodatabase entries, one with
            // and one without a path, differ as well as the two web types.
            Assert.Equal(new[] { 4, 2, 1, 3 }, Get<ListView>("listViewConnections").Items.Cast<ListViewItem>().Select(i => i.ImageIndex));

            // A change is needed for closing to write anything, as the blank-folder test shows;
            // the save then adds EmailContent and three service elements that the input lacked.
            Get<CheckBox>("chkESRIBasemaps").Checked = true;
            XmlNode resources = Saved().SelectSingleNode("E3Config/Resources");
            Assert.Equal("false", resources.SelectSingleNode("EmailContent/@useCustomContent").Value);
            Assert.Equal(new[] { "PlaceFinderService", "AddressLocatorService", "RoutingService" }, resources.SelectSingleNode("Services").ChildNodes.Cast<XmlNode>().Select(n => n.Name));
        }

        [Fact]
        public void ABlankFolderOpensAndSavesNothingUnchanged()
        {
            Open();
            Assert.Empty(Items("listViewBasemaps"));
            // With no configuration file, the default basemaps box starts checked.
            Assert.True(Get<CheckBox>("chkESRIBasemaps").Checked);
            Window.Close();
            // Nothing was changed, so closing writes no configuration file.
            Assert.False(File.Exists(Path.Combine(Dir, "Configuration.xml")));
        }

        /// <summary>Answers the file dialog with the files.</summary>
        private void AnswerFiles(params string[] files)
        {
            // The file dialog is a modal form of this framework type, so it is matched by its full
            // type name.
            Answer(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm", f =>
            {
                // The file name box is the only editable plain ComboBox; several files are typed
                // as quoted paths separated by spaces.
                All<ComboBox>(f).Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = string.Join(" ", files.Select(n => "\"" + n + "\""));
                Press(f, "Open");
            });
        }

        [Fact]
        public void BasemapsAreAddedWithTheirImagesAndAReplaceAsksFirst()
        {
            string source = Path.Combine(Dir, "source");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "park.nmf"), "park");
            File.WriteAllText(Path.Combine(source, "park.png"), "image");
            File.WriteAllText(Path.Combine(source, "city.nmf"), "new city");
            Directory.CreateDirectory(Path.Combine(Dir, "basemaps"));
            // An older city.nmf already sits in the basemaps folder, so adding one of the same
            // name must ask before replacing it.
            File.WriteAllText(Path.Combine(Dir, "basemaps", "city.nmf"), "old city");
            OpenResources();

            // Two answers are queued: the timer answers the file dialog first, then the replace
            // question.
            AnswerFiles(Path.Combine(source, "park.nmf"), Path.Combine(source, "city.nmf"));
            AnswerMessage("No");
            Click("btnAddBasemap");
            Assert.Equal("park", File.ReadAllText(Path.Combine(Dir, "basemaps", "park.nmf")));
            Assert.Equal("image", File.ReadAllText(Path.Combine(Dir, "basemaps", "park.png")));
            // Answering No keeps the old file, while park.nmf and the image of the same name
            // beside it are still copied.
            Assert.Equal("old city", File.ReadAllText(Path.Combine(Dir, "basemaps", "city.nmf")));
            // Three items: city, roads and park; the refused city.nmf adds no second entry.
            Assert.Equal(3, Items("listViewBasemaps").Length);

            AnswerFiles(Path.Combine(source, "city.nmf"));
            AnswerMessage("Yes");
            Click("btnAddBasemap");
            // Answering Yes overwrites the file, and the list keeps one city entry.
            Assert.Equal("new city", File.ReadAllText(Path.Combine(Dir, "basemaps", "city.nmf")));
            XmlDocument saved = Saved();
            // New basemaps are appended after the existing ones, and replacing city.nmf keeps its
            // category.
            Assert.Equal(new[] { "city.nmf", "roads.nmf", "park.nmf" }, saved.SelectNodes("//Basemaps/addBasemap/@file").Cast<XmlNode>().Select(a => a.Value));
            Assert.Equal("City", saved.SelectSingleNode("//addBasemap[@file='city.nmf']/@category").Value);
        }

        [Fact]
        public void ABasemapIsRemovedWithItsFiles()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "basemaps"));
            File.WriteAllText(Path.Combine(Dir, "basemaps", "city.nmf"), "city");
            File.WriteAllText(Path.Combine(Dir, "basemaps", "city.png"), "image");
            OpenResources();
            Get<ListView>("listViewBasemaps").Items[0].Selected = true;
            Assert.True(Get<Button>("btnRemoveBasemap").Enabled);
            AnswerMessage("Yes");
            Click("btnRemoveBasemap");
            Assert.Equal(new[] { Path.GetFileName(Dir) + "|roads.nmf" }, Items("listViewBasemaps"));
            Assert.False(File.Exists(Path.Combine(Dir, "basemaps", "city.nmf")));
            // The image of the same name is deleted along with the basemap file.
            Assert.False(File.Exists(Path.Combine(Dir, "basemaps", "city.png")));
            Assert.Equal(new[] { "roads.nmf" }, Saved().SelectNodes("//addBasemap/@file").Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void ABasemapsCategoryIsEditedInPlace()
        {
            OpenResources();
            // Item 1 is roads.nmf; the label edited in place is the category shown in the first
            // column.
            Raise(Get<ListView>("listViewBasemaps"), "OnAfterLabelEdit", new LabelEditEventArgs(1, "Roads"));
            // A cancelled or unchanged edit comes without a label and keeps the category.
            Raise(Get<ListView>("listViewBasemaps"), "OnAfterLabelEdit", new LabelEditEventArgs(0));
            XmlDocument saved = Saved();
            Assert.Equal("Roads", saved.SelectSingleNode("//addBasemap[@file='roads.nmf']/@category").Value);
            Assert.Equal("City", saved.SelectSingleNode("//addBasemap[@file='city.nmf']/@category").Value);
        }

        [Fact]
        public void ProfileConnectionsAreAddedSkippingDuplicatesAndRemoved()
        {
            // The profile repeats the name Parcels with another path, and adds Imagery.
            WriteProfile(@"<ConnectionsSettings><GeodatabaseConnections><GeodatabaseConnectionInfo><Name>Parcels</Name><Path>/other.gdb</Path></GeodatabaseConnectionInfo></GeodatabaseConnections>
<WebConnections><WebConnectionInfo><Name>Imagery</Name><URL>http://maps.example/wms</URL><ConnectionType>Wms</ConnectionType></WebConnectionInfo></WebConnections></ConnectionsSettings>");
            OpenResources();
            Answer<ChooseConnectionsForm>(f =>
            {
                Pick(All<ListBox>(f).Single(), "Parcels", "Imagery");
                Press(f, "OK");
            });
            Click("btnAddConnection");
            // Only Imagery is added, because Parcels already exists by name, so the list grows to
            // five items.
            Assert.Equal("Imagery|http://maps.example/wms", Items("listViewConnections").Last());
            Assert.Equal(6, Get<ListView>("listViewConnections").Items[4].ImageIndex);

            // The connection added in this session and an older one are removed from the document.
            ListView connections = Get<ListView>("listViewConnections");
            connections.Items[4].Selected = true;
            // Items 4 (Imagery, just added) and 2 (Server, from the file) are selected together.
            connections.Items[2].Selected = true;
            Click("btnRemoveConnection");
            Assert.Equal(new[] { "Parcels", "Enterprise", "News" }, Items("listViewConnections").Select(i => i.Split('|')[0]));

            XmlDocument saved = Saved("Connections.xml");
            Assert.Equal(new[] { "Parcels", "Enterprise", "News" }, saved.SelectNodes("//Name").Cast<XmlNode>().Select(n => n.InnerText));
            // The only remaining Path is the original one, so the profile's Parcels never replaced
            // it.
            Assert.Equal("/data/parcels.gdb", saved.SelectSingleNode("//Path").InnerText);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<ConnectionsSettings><GeodatabaseConnections/><WebConnections/></ConnectionsSettings>")]
        public void AMissingOrEmptyProfileGivesAMessage(string profile)
        {
            // A null profile leaves the profile file absent; the other case writes one with empty
            // sections.
            if (profile != null)
                WriteProfile(profile);
            OpenResources();
            string message = null;
            Answer(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                message = f.Text;
                Press(f, "OK");
            });
            Click("btnAddConnection");
            // The message box's title is checked; the list keeps its four connections.
            Assert.Equal("No Connections", message);
            Assert.Equal(4, Items("listViewConnections").Length);
        }

        [Fact]
        public void DefaultBasemapsAndCustomEmailContent()
        {
            OpenResources();
            Get<CheckBox>("chkESRIBasemaps").Checked = true;
            Get<CheckBox>("chkCustomEmailContent").Checked = true;
            // Checking custom email content enables its edit button.
            Assert.True(Get<Button>("btnEditEmailContent").Enabled);
            Answer<CustomEmailContentForm>(f =>
            {
                All<TextBox>(f).Single().Text = "See this map";
                Press(f, "OK");
            });
            Click("btnEditEmailContent");
            XmlNode resources = Saved().SelectSingleNode("E3Config/Resources");
            Assert.Equal("true", resources.SelectSingleNode("Basemaps/@includeE3Basemaps").Value);
            Assert.Equal("true", resources.SelectSingleNode("EmailContent/@useCustomContent").Value);
            // The text from the dialog becomes the EmailContent element's text.
            Assert.Equal("See this map", resources.SelectSingleNode("EmailContent").InnerText);
        }

        [Fact]
        public void LocalHelpAndItsAddress()
        {
            OpenResources();
            Get<CheckBox>("chkLocalHelp").Checked = false;
            // Unchecking local help disables the help address box.
            Assert.False(Get<TextBox>("txtHelpPath").Enabled);
            Get<CheckBox>("chkLocalHelp").Checked = true;
            Get<TextBox>("txtHelpPath").Text = "/srv/help/";
            XmlNode config = Saved().SelectSingleNode("E3Config");
            Assert.Equal("true", config.Attributes["useLocalHelp"].Value);
            Assert.Equal("/srv/help/", config.Attributes["helpUrl"].Value);
        }

        [Fact]
        public void CustomServices()
        {
            OpenResources();
            Answer<CustomServicesForm>(f =>
            {
                f.UseCustomPlaceFinder = true;
                f.PlaceFinderUrl = "http://geo.example/find";
                f.UseCustomRouteService = true;
                f.RouteServiceUrl = "http://geo.example/route";
                Press(f, "OK");
            });
            Click("btnCustomServices");
            // Reopening the dialog shows the values accepted the first time.
            Answer<CustomServicesForm>(f =>
            {
                Assert.True(f.UseCustomPlaceFinder);
                Assert.Equal("http://geo.example/route", f.RouteServiceUrl);
                // Cancel leaves the accepted values in place for the save.
                Press(f, "Cancel");
            });
            Click("btnCustomServices");
            XmlNode services = Saved().SelectSingleNode("//Services");
            Assert.Equal("true", services.SelectSingleNode("PlaceFinderService/@useCustomService").Value);
            Assert.Equal("http://geo.example/find", services.SelectSingleNode("PlaceFinderService/@url").Value);
            // The address locator was never switched on, so it is saved as not custom.
            Assert.Equal("false", services.SelectSingleNode("AddressLocatorService/@useCustomService").Value);
            Assert.Equal("http://geo.example/route", services.SelectSingleNode("RoutingService/@url").Value);
        }

        [Fact]
        public void HelpLinkOpensTheHelpTopic()
        {
            OpenResources();
            string opened = CustomizationPageTests.OpenedHelp(() => ClickLink(Get<LinkLabel>("linkLabel1")));
            // The address ends with the help folder, its goto page and the resources topic anchor.
            Assert.EndsWith("help/hh_goto.htm#appconfig_custom_resources.htm", opened);
        }

        [Fact]
        public void ResizingResizesTilesAndTheFileColumn()
        {
            OpenResources();
            ListView basemaps = Get<ListView>("listViewBasemaps");
            ListView connections = Get<ListView>("listViewConnections");
            int width = basemaps.Width;
            Window.Width += 200;
            Application.DoEvents();
            // The basemap list grows by the full 200 pixels the window gains.
            Assert.Equal(width + 200, basemaps.Width);
            // Connection tiles are kept 25 pixels narrower than their list.
            Assert.Equal(connections.Width - 25, connections.TileSize.Width);
            // The file column takes the list width left after the first column, less 25.
            Assert.Equal(basemaps.Width - basemaps.Columns[0].Width - 25, basemaps.Columns[1].Width);
        }
    }
}
