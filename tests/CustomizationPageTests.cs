/*
 * Drives the customization page through its tree and action links as a user would, over the
 * registry's tabs, groups and controls and the add-ins in tools.zip, then reads the saved XML back
 * to check what each action writes. Each test opens the page with an optional E3Config document
 * and uses helpers inherited from ManagerTest, such as Open, Saved, Answer and Named. Dialogs are
 * answered by a handler passed to Answer before the link that shows them. Where a step has no
 * public way in, as with dragging, private fields and handlers are reached by reflection.
 * OpenedHelp puts its own xdg-open on the PATH to catch the help address.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ApplicationConfigurationManager;
using Xunit;

namespace Tests
{
    /// <summary>The customization page's actions, on the registry stand-in's items.</summary>
    public class CustomizationPageTests : ManagerTest
    {
        /// <summary>
        /// Marks Share, Find on Home and Zoom Out in Navigate as removed, and adds a custom tab, a
        /// group on Home and an extension. insertWith places the new item before the one it names:
        /// My Tab lands between Home and Share, and Extra between Navigate and Layers. My Tab mixes
        /// an existing group (e3Group) with a custom group that holds an add-in button and an
        /// existing control.
        /// </summary>
        private const string Customized = @"<E3Config><Customizations>
  <removeTab e3TabID='T_Share'/>
  <removeGroup e3TabID='T_Home' e3GroupID='G_Find'/>
  <removeControl e3ContainerID='G_Navigate' e3ControlID='C_ZoomOut'/>
  <addTab caption='My Tab' insertWith='T_Share'>
    <e3Group e3GroupID='G_Layers'/>
    <group caption='My Group'><button reference='tools.zip' addInID='btnA' size='small'/><e3Control e3ControlID='C_Print' size='large'/></group>
  </addTab>
  <addGroup caption='Extra' e3TabID='T_Home' insertWith='G_Layers'/>
  <addExtension reference='tools.zip' addInID='extA'/>
</Customizations><Resources><ResourceCenter/><Basemaps/></Resources></E3Config>";

        /// <summary>
        /// One custom tab with one empty custom group. Without insertWith, Mine sits after the
        /// standard tabs.
        /// </summary>
        private const string CustomTab = "<E3Config><Customizations><addTab caption='Mine'><group caption='G1'/></addTab></Customizations><Resources><ResourceCenter/><Basemaps/></Resources></E3Config>";

        /// <summary>
        /// Looked up by its designer name on each use.
        /// </summary>
        private TreeView Tree { get { return Named<TreeView>(Customization, "treeView1"); } }

        /// <summary>The node at the path of captions from a root, expanding as the user would.</summary>
        private TreeNode Node(params string[] path)
        {
            // Single fails the test when no child, or more than one, has the caption, so each path
            // must be unique. Each level is expanded before its children are read. An empty path
            // returns null.
            TreeNodeCollection nodes = Tree.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                node = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                node.Expand();
                nodes = node.Nodes;
            }
            return node;
        }

        private string[] Children(params string[] path)
        {
            return Node(path).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// Colors are compared by Name, so only the GrayText system color counts. A different color
        /// with the same value would not match.
        /// </summary>
        private static bool Gray(TreeNode node)
        {
            return node.ForeColor.Name == SystemColors.GrayText.Name;
        }

        private void Select(params string[] path)
        {
            Tree.SelectedNode = Node(path);
        }

        /// <summary>Selects the node at the path without expanding it, as a click on a collapsed node does.</summary>
        private void SelectCollapsed(params string[] path)
        {
            // Only the parents are expanded, and the last node is taken from its parent's
            // children, so the path needs at least two captions.
            Tree.SelectedNode = Node(path.Take(path.Length - 1).ToArray()).Nodes.Cast<TreeNode>().Single(n => n.Text == path.Last());
        }

        private LinkLabel[] Links()
        {
            // Each control in the action panel must hold exactly one link. The tests read the
            // panel's control order as the order in which the actions are listed.
            return Named<TableLayoutPanel>(Customization, "tableLayoutPanel1").Controls.Cast<Control>().Select(c => All<LinkLabel>(c).Single()).ToArray();
        }

        private string[] LinkTexts()
        {
            return Links().Select(l => l.Text).ToArray();
        }

        private void Link(string text)
        {
            ClickLink(Links().Single(l => l.Text == text));
            Rethrow();
        }

        private void DoubleClick(params string[] path)
        {
            // The node is selected first, as a real click would do. The event is then raised
            // through the protected OnNodeMouseDoubleClick with the left button, two clicks, at
            // 0,0.
            Select(path);
            Raise(Tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(Node(path), MouseButtons.Left, 2, 0, 0));
            Rethrow();
        }

        private static void Ok(Form form)
        {
            Press(form, "OK");
        }

        [Fact]
        public void OpenShowsMenusTabsAndExtensionsWithRegistryChildren()
        {
            Open();
            // The roots come in a fixed order: menus, context menus, tabs, extensions.
            Assert.Equal(new[] { "Application Menu", "Context Menus", "Tabs", "Extensions" }, Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Open", "Save", "Print" }, Children("Application Menu"));
            Assert.Equal(new[] { "Layer", "Map" }, Children("Context Menus"));
            Assert.Equal(new[] { "Properties", "Remove" }, Children("Context Menus", "Layer"));
            Assert.Equal(new[] { "Home", "Share", "Display (Imagery)" }, Children("Tabs"));
            Assert.Equal(new[] { "Navigate", "Layers", "Find" }, Children("Tabs", "Home"));
            // A split button is captioned after its default item and lists the others.
            Assert.Equal(new[] { "Zoom In", "Zoom Out", "Measure Distance" }, Children("Tabs", "Home", "Navigate"));
            Assert.Equal(new[] { "Measure Area" }, Children("Tabs", "Home", "Navigate", "Measure Distance"));
            Assert.Equal(new[] { "Topographic", "Streets" }, Children("Tabs", "Home", "Layers", "Basemap"));
            Assert.Equal(new[] { "Light", "Dark" }, Children("Tabs", "Home", "Layers", "Styles"));
            // An item without a caption is shown as "(no caption)".
            Assert.Equal(new[] { "Brightness", "(no caption)" }, Children("Tabs", "Display (Imagery)", "Image Display"));
            Assert.Empty(Children("Extensions"));
        }

        [Fact]
        public void SavedCustomizationsShowOnOpen()
        {
            Open(Customized);
            Assert.True(Gray(Node("Tabs", "Share")));
            Assert.True(Gray(Node("Tabs", "Home", "Find")));
            Assert.True(Gray(Node("Tabs", "Home", "Navigate", "Zoom Out")));
            Assert.False(Gray(Node("Tabs", "Home", "Navigate", "Zoom In")));
            // Share is gray (checked above), so this holds only if Home is not: removing a tab
            // grays that tab alone.
            Assert.False(Gray(Node("Tabs", "Share")) && Gray(Node("Tabs", "Home")));
            // Custom items follow insertWith, so My Tab comes before Share and Extra before
            // Layers. The extension is shown by its add-in's caption, so extA appears as Extension
            // A.
            Assert.Equal(new[] { "Home", "My Tab", "Share", "Display (Imagery)" }, Children("Tabs"));
            Assert.Equal(new[] { "Navigate", "Extra", "Layers", "Find" }, Children("Tabs", "Home"));
            Assert.Equal(new[] { "Layers", "My Group" }, Children("Tabs", "My Tab"));
            Assert.Equal(new[] { "Button A", "Print" }, Children("Tabs", "My Tab", "My Group"));
            Assert.Equal(new[] { "Extension A" }, Children("Extensions"));
        }

        [Fact]
        public void SelectingAnItemListsItsActions()
        {
            Open(Customized);
            // label10 heads the action list. It reads "No actions" for the application menu and
            // context menu items, and "Actions" for tabs and their contents.
            Label actions = Named<Label>(Customization, "label10");
            Select("Tabs");
            Assert.Equal(new[] { "New tab", "Remove all", "Include all" }, LinkTexts());
            Select("Extensions");
            Assert.Equal(new[] { "New extension" }, LinkTexts());
            Select("Application Menu");
            Assert.Equal("No actions", actions.Text);
            Select("Context Menus", "Layer");
            Assert.Equal("No actions", actions.Text);
            Assert.Empty(LinkTexts());
            // The links depend on the item. A standard tab offers Remove, a removed one Include,
            // custom items Delete and mostly Properties, and an existing group placed on a custom
            // tab only Delete.
            Select("Tabs", "Home");
            Assert.Equal("Actions", actions.Text);
            Assert.Equal(new[] { "Remove", "New group" }, LinkTexts());
            Select("Tabs", "Share");
            Assert.Equal(new[] { "Include" }, LinkTexts());
            Select("Tabs", "My Tab");
            Assert.Equal(new[] { "Delete", "New group", "Add existing groups", "Properties" }, LinkTexts());
            Select("Tabs", "My Tab", "My Group");
            Assert.Equal(new[] { "Delete", "New button", "Add existing controls", "Properties" }, LinkTexts());
            Select("Tabs", "My Tab", "My Group", "Print");
            Assert.Equal(new[] { "Delete", "Properties" }, LinkTexts());
            Select("Tabs", "My Tab", "Layers");
            Assert.Equal(new[] { "Delete" }, LinkTexts());
        }

        [Fact]
        public void ContextMenusAreHiddenAndShownAgain()
        {
            Open();
            Select("Context Menus");
            // Hiding grays the node, drops its children and swaps the link for "Display context
            // menus". A double-click shows them again.
            Link("Hide context menus");
            Assert.True(Gray(Node("Context Menus")));
            Assert.Empty(Children("Context Menus"));
            Assert.Equal(new[] { "Display context menus" }, LinkTexts());
            DoubleClick("Context Menus");
            Assert.False(Gray(Node("Context Menus")));
            Assert.Equal(new[] { "Layer", "Map" }, Children("Context Menus"));
            // Showing them again is saved as hideContextMenus="false", not by removing the
            // attribute.
            Assert.Equal("false", Saved().SelectSingleNode("E3Config/Customizations/@hideContextMenus").Value);
        }

        [Fact]
        public void NewCustomTabThenItsProperties()
        {
            Open();
            Select("Tabs");
            // The text box holds the caption, the first combo box the condition and the second the
            // tab to insert before.
            Answer<TabPropertiesForm>(f =>
            {
                All<TextBox>(f).Single().Text = "New";
                Choose(All<ComboBox>(f)[0], "Editing is on");
                Choose(All<ComboBox>(f)[1], "Share");
                Ok(f);
            });
            Link("New tab");
            // Inserted before Share, as chosen.
            Assert.Equal(new[] { "Home", "New", "Share", "Display (Imagery)" }, Children("Tabs"));

            Answer<TabPropertiesForm>(f =>
            {
                // Properties reopens the dialog with the stored values.
                Assert.Equal("New", All<TextBox>(f).Single().Text);
                Assert.Equal("Editing is on", All<ComboBox>(f)[0].Text);
                Assert.Equal("Share", All<ComboBox>(f)[1].Text);
                All<TextBox>(f).Single().Text = "Renamed";
                // "(at the end)" moves the tab after the standard ones and drops insertWith from
                // the saved element.
                Choose(All<ComboBox>(f)[1], "(at the end)");
                Ok(f);
            });
            Link("Properties");
            Assert.Equal(new[] { "Home", "Share", "Display (Imagery)", "Renamed" }, Children("Tabs"));

            XmlNode tab = Saved().SelectSingleNode("E3Config/Customizations/addTab");
            Assert.Equal("Renamed", tab.Attributes["caption"].Value);
            // The condition is saved by its id: "Editing is on" becomes Cond_Editing.
            Assert.Equal("Cond_Editing", tab.Attributes["condition"].Value);
            Assert.Null(tab.Attributes["insertWith"]);
        }

        [Fact]
        public void ABlankCaptionKeepsTheTabDialogOpen()
        {
            Open();
            Select("Tabs");
            Answer<TabPropertiesForm>(f =>
            {
                // OK with an empty caption leaves the dialog open, so Cancel is needed to close
                // it.
                Ok(f);
                Assert.True(f.Visible);
                Press(f, "Cancel");
            });
            Link("New tab");
            // Cancel adds nothing: the three standard tabs remain.
            Assert.Equal(3, Children("Tabs").Length);
        }

        [Fact]
        public void AllStandardTabsAreRemovedAndIncludedAgain()
        {
            Open();
            Select("Tabs");
            Link("Remove all");
            Assert.All(Node("Tabs").Nodes.Cast<TreeNode>(), n => Assert.True(Gray(n)));
            Link("Include all");
            Assert.All(Node("Tabs").Nodes.Cast<TreeNode>(), n => Assert.False(Gray(n)));
            Link("Remove all");
            // Exactly three removeTab entries, in tab order. Include all dropped the first round's
            // entries; otherwise there would be six.
            Assert.Equal(new[] { "T_Home", "T_Share", "T_ImageDisplay" }, Saved().SelectNodes("//removeTab/@e3TabID").Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void StandardItemsAreRemovedAndIncludedAgain()
        {
            Open();
            Select("Tabs", "Home", "Navigate", "Zoom In");
            Link("Remove");
            Assert.True(Gray(Node("Tabs", "Home", "Navigate", "Zoom In")));
            Select("Tabs", "Home", "Layers");
            Link("Remove");
            // A removed group shows no children in the tree. Include brings back all three.
            Assert.Empty(Children("Tabs", "Home", "Layers"));
            // A double-click toggles: it removes an included item and includes a removed one.
            DoubleClick("Tabs", "Share");
            Assert.True(Gray(Node("Tabs", "Share")));
            DoubleClick("Tabs", "Home", "Navigate", "Zoom In");
            Assert.False(Gray(Node("Tabs", "Home", "Navigate", "Zoom In")));
            Select("Tabs", "Home", "Layers");
            Link("Include");
            Assert.Equal(3, Children("Tabs", "Home", "Layers").Length);
            Select("Tabs", "Home", "Find");
            Link("Remove");

            XmlNode customizations = Saved().SelectSingleNode("E3Config/Customizations");
            // Only removals still in force are saved. Zoom In and Layers were included again, so
            // there is no removeControl, and the one removeGroup (Find) sits beside Share's
            // removeTab.
            Assert.Equal(new[] { "removeTab", "removeGroup" }, customizations.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal("T_Share", customizations.SelectSingleNode("removeTab/@e3TabID").Value);
            Assert.Equal("G_Find", customizations.SelectSingleNode("removeGroup/@e3GroupID").Value);
            Assert.Equal("T_Home", customizations.SelectSingleNode("removeGroup/@e3TabID").Value);
        }

        [Fact]
        public void AGroupOnTwoTabsIsFoundOnItsOwnTab()
        {
            // Navigate stands on Home and on Share.
            Open("<E3Config><Customizations><addGroup caption='Later' e3TabID='T_Share' insertWith='G_Navigate'/></Customizations><Resources><ResourceCenter/><Basemaps/></Resources></E3Config>");
            // Later is inserted before Navigate on Share only. Share's own group, also named
            // Share, stays first.
            Assert.Equal(new[] { "Share", "Later", "Navigate" }, Children("Tabs", "Share"));
            Select("Tabs", "Home", "Navigate");
            Link("Remove");
            Select("Tabs", "Share", "Navigate");
            Link("Remove");
            // Include acts on the selected node, which is still Share's Navigate, so Home's
            // removal stays.
            Link("Include");
            Assert.True(Gray(Node("Tabs", "Home", "Navigate")));
            // removeGroup carries the tab id, so the two copies of Navigate are removed and
            // included separately: only T_Home remains.
            Assert.Equal(new[] { "T_Home" }, Saved().SelectNodes("//removeGroup/@e3TabID").Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void RemovedControlNamesItsContainer()
        {
            Open();
            Select("Tabs", "Home", "Layers", "Basemap", "Streets");
            Link("Remove");
            XmlNode remove = Saved().SelectSingleNode("//removeControl");
            // A control inside a menu names the menu (M_Basemap) as its container, not the group
            // Layers.
            Assert.Equal("C_Streets", remove.Attributes["e3ControlID"].Value);
            Assert.Equal("M_Basemap", remove.Attributes["e3ContainerID"].Value);
        }

        [Fact]
        public void NewGroupsOnStandardAndCustomTabsThenProperties()
        {
            Open(CustomTab);
            Select("Tabs", "Home");
            // The group dialog has a caption text box and one combo box for the group to insert
            // before.
            Answer<GroupPropertiesForm>(f =>
            {
                All<TextBox>(f).Single().Text = "Extra";
                Choose(All<ComboBox>(f).Single(), "Layers");
                Ok(f);
            });
            Link("New group");
            // Extra lands before Layers.
            Assert.Equal(new[] { "Navigate", "Extra", "Layers", "Find" }, Children("Tabs", "Home"));
            Answer<GroupPropertiesForm>(f =>
            {
                Assert.Equal("Layers", All<ComboBox>(f).Single().Text);
                All<TextBox>(f).Single().Text = "Extra 2";
                Choose(All<ComboBox>(f).Single(), "(at the end)");
                Ok(f);
            });
            Link("Properties");
            // "(at the end)" moves the group after Find and drops insertWith.
            Assert.Equal(new[] { "Navigate", "Layers", "Find", "Extra 2" }, Children("Tabs", "Home"));

            Select("Tabs", "Mine");
            Answer<GroupPropertiesForm>(f =>
            {
                // The combo box is left untouched, so the new group goes after G1.
                All<TextBox>(f).Single().Text = "Inner";
                Ok(f);
            });
            Link("New group");
            Assert.Equal(new[] { "G1", "Inner" }, Children("Tabs", "Mine"));

            XmlDocument saved = Saved();
            XmlNode addGroup = saved.SelectSingleNode("//addGroup");
            Assert.Equal("Extra 2", addGroup.Attributes["caption"].Value);
            // A group on a standard tab is saved as addGroup with the tab's id. A group on a
            // custom tab becomes a second group element inside addTab.
            Assert.Equal("T_Home", addGroup.Attributes["e3TabID"].Value);
            Assert.Null(addGroup.Attributes["insertWith"]);
            Assert.Equal("Inner", saved.SelectSingleNode("//addTab/group[2]/@caption").Value);
        }

        [Fact]
        public void ExistingGroupsAreAddedToACustomTab()
        {
            Open(CustomTab);
            // Add existing groups also works on a collapsed tab node.
            SelectCollapsed("Tabs", "Mine");
            Answer<SelectExplorerGroupForm>(f =>
            {
                // Groups are listed as "caption (tab caption)". The picked ones are appended after
                // G1 in pick order and saved as e3Group by id.
                Pick(All<ListBox>(f).Single(), "Find (Home)", "Share (Share)");
                Ok(f);
            });
            Link("Add existing groups");
            Assert.Equal(new[] { "G1", "Find", "Share" }, Children("Tabs", "Mine"));
            Assert.Equal(new[] { "G_Find", "G_Share" }, Saved().SelectNodes("//addTab/e3Group/@e3GroupID").Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void NewCustomButtonFromAnAddinThenItsProperties()
        {
            Open(CustomTab);
            Select("Tabs", "Mine", "G1");
            Answer<AddinPropertiesForm>(f =>
            {
                // The add-in file defaults to tools.zip. The list holds its buttons, the second
                // combo box the size and the check box the separator.
                Assert.Equal("tools.zip", All<ComboBox>(f)[0].Text);
                Pick(All<ListBox>(f).Single(), "Button A");
                Choose(All<ComboBox>(f)[1], "large");
                All<CheckBox>(f).Single().Checked = true;
                Ok(f);
            });
            Link("New button");
            Assert.Equal(new[] { "Button A" }, Children("Tabs", "Mine", "G1"));

            Select("Tabs", "Mine", "G1", "Button A");
            Answer<AddinPropertiesForm>(f =>
            {
                // Properties reopens the dialog with the button, size and separator already set.
                Assert.Equal("Button A", All<ListBox>(f).Single().SelectedItem.ToString());
                Assert.Equal("large", All<ComboBox>(f)[1].Text);
                Assert.True(All<CheckBox>(f).Single().Checked);
                Pick(All<ListBox>(f).Single(), "Button B");
                Ok(f);
            });
            Link("Properties");
            // Picking another button replaces the node in place. The saved button keeps its
            // reference, size and separator and takes the new addInID, btnB.
            Assert.Equal(new[] { "Button B" }, Children("Tabs", "Mine", "G1"));

            XmlNode button = Saved().SelectSingleNode("//group/button");
            Assert.Equal("tools.zip", button.Attributes["reference"].Value);
            Assert.Equal("btnB", button.Attributes["addInID"].Value);
            Assert.Equal("large", button.Attributes["size"].Value);
            Assert.Equal("true", button.Attributes["separator"].Value);
        }

        [Fact]
        public void ChoosingNoAddinKeepsTheDialogOpen()
        {
            Open(CustomTab);
            Select("Tabs", "Mine", "G1");
            Answer<AddinPropertiesForm>(f =>
            {
                // OK with no button picked keeps the dialog open. After Cancel the group stays
                // empty.
                Ok(f);
                Assert.True(f.Visible);
                Press(f, "Cancel");
            });
            Link("New button");
            Assert.Empty(Children("Tabs", "Mine", "G1"));
        }

        [Fact]
        public void ExistingControlsAreAddedToACustomGroupThenProperties()
        {
            Open(CustomTab);
            // Add existing controls also works while G1 is collapsed.
            SelectCollapsed("Tabs", "Mine", "G1");
            Answer<SelectExplorerControlForm>(f =>
            {
                // Controls picked together share one size and one check box setting, and are
                // appended in pick order.
                Pick(All<ListBox>(f).Single(), "Print", "Search");
                Choose(All<ComboBox>(f).Single(), "large");
                All<CheckBox>(f).Single().Checked = true;
                Ok(f);
            });
            Link("Add existing controls");
            Assert.Equal(new[] { "Print", "Search" }, Children("Tabs", "Mine", "G1"));

            Select("Tabs", "Mine", "G1", "Print");
            Answer<SelectExplorerControlForm>(f =>
            {
                Assert.Equal("Print", All<ListBox>(f).Single().SelectedItem.ToString());
                // Replacing Print with Zoom In keeps its place, before Search.
                Pick(All<ListBox>(f).Single(), "Zoom In");
                Choose(All<ComboBox>(f).Single(), "small");
                Ok(f);
            });
            Link("Properties");
            Assert.Equal(new[] { "Zoom In", "Search" }, Children("Tabs", "Mine", "G1"));

            // The selection follows the replaced node, so this Properties and the Delete after it
            // both act on Zoom In.
            Answer<SelectExplorerControlForm>(f =>
            {
                Assert.Equal("Zoom In", All<ListBox>(f).Single().SelectedItem.ToString());
                Assert.Equal("small", All<ComboBox>(f).Single().Text);
                Assert.True(All<CheckBox>(f).Single().Checked);
                Ok(f);
            });
            Link("Properties");
            Link("Delete");
            Assert.Equal(new[] { "Search" }, Children("Tabs", "Mine", "G1"));

            XmlNode control = Saved().SelectSingleNode("//group/e3Control");
            // Search keeps the large size it was given when added.
            Assert.Equal("C_Search", control.Attributes["e3ControlID"].Value);
            Assert.Equal("large", control.Attributes["size"].Value);
        }

        [Fact]
        public void CustomItemsAreDeleted()
        {
            Open(Customized);
            // Children are deleted before their group, leaving My Group empty. Then the group,
            // Home's Extra and the extension are deleted.
            foreach (string[] path in new[] { new[] { "Tabs", "My Tab", "Layers" }, new[] { "Tabs", "My Tab", "My Group", "Print" }, new[] { "Tabs", "My Tab", "My Group", "Button A" } })
            {
                Select(path);
                Link("Delete");
            }
            Assert.Equal(new[] { "My Group" }, Children("Tabs", "My Tab"));
            Assert.Empty(Children("Tabs", "My Tab", "My Group"));
            Select("Tabs", "My Tab", "My Group");
            Link("Delete");
            Select("Tabs", "Home", "Extra");
            Link("Delete");
            Select("Extensions", "Extension A");
            Link("Delete");
            Assert.Equal(new[] { "Navigate", "Layers", "Find" }, Children("Tabs", "Home"));
            Assert.Empty(Children("Extensions"));

            XmlNode customizations = Saved().SelectSingleNode("E3Config/Customizations");
            // Deleting custom items removes their elements. The three removals and the now-empty
            // addTab remain, in document order.
            Assert.Equal(new[] { "removeTab", "removeGroup", "removeControl", "addTab" }, customizations.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
            Assert.False(customizations.SelectSingleNode("addTab").HasChildNodes);
        }

        [Fact]
        public void EntriesTheRegistryOrTheAddinsDoNotKnowAreLeftOut()
        {
            // Each entry names something that is not known: the tab T_Gone, the control C_Gone,
            // the add-in file missing.zip and the add-in extGone.
            Open("<E3Config><Customizations><removeTab e3TabID='T_Gone'/><removeControl e3ContainerID='G_Navigate' e3ControlID='C_Gone'/>" +
                "<addGroup caption='Lost' e3TabID='T_Gone'/><addExtension reference='missing.zip' addInID='extA'/><addExtension reference='tools.zip' addInID='extGone'/>" +
                "</Customizations><Resources><ResourceCenter/><Basemaps/></Resources></E3Config>");
            // Unknown ids gray nothing, hide no control and add no extension.
            Assert.All(Node("Tabs").Nodes.Cast<TreeNode>(), n => Assert.False(Gray(n)));
            Assert.Equal(new[] { "Zoom In", "Zoom Out", "Measure Distance" }, Children("Tabs", "Home", "Navigate"));
            Assert.Empty(Children("Extensions"));
        }

        [Fact]
        public void ACustomTabIsDeleted()
        {
            Open(Customized);
            Select("Tabs", "My Tab");
            Link("Delete");
            // Deleting a custom tab removes its addTab element altogether.
            Assert.Equal(new[] { "Home", "Share", "Display (Imagery)" }, Children("Tabs"));
            Assert.Null(Saved().SelectSingleNode("//addTab"));
        }

        [Fact]
        public void NewExtensionFromAnAddin()
        {
            Open();
            Select("Extensions");
            Answer<AddinPropertiesForm>(f =>
            {
                // The second add-in has no caption, so it is listed as an empty string.
                Assert.Equal(new[] { "Extension A", "" }, All<ListBox>(f).Single().Items.Cast<object>().Select(i => i.ToString()));
                // An add-in without a caption is written but, as on open, left out of the tree.
                Pick(All<ListBox>(f).Single(), "Extension A", "");
                Ok(f);
            });
            Link("New extension");
            Assert.Equal(new[] { "Extension A" }, Children("Extensions"));
            XmlNode extension = Saved().SelectSingleNode("//addExtension");
            Assert.Equal("tools.zip", extension.Attributes["reference"].Value);
            // Both picked add-ins are saved, extA and extB, with tools.zip as the reference.
            Assert.Equal(new[] { "extA", "extB" }, Saved().SelectNodes("//addExtension/@addInID").Cast<XmlNode>().Select(a => a.Value));
        }

        [Fact]
        public void DraggingReordersACustomTabsChildren()
        {
            // Mine starts with Find and Share as e3Group references.
            Open("<E3Config><Customizations><addTab caption='Mine'><e3Group e3GroupID='G_Find'/><e3Group e3GroupID='G_Share'/></addTab></Customizations><Resources><ResourceCenter/><Basemaps/></Resources></E3Config>");
            // A group made in this session is dragged, as well as one read from the file.
            Select("Tabs", "Mine");
            Answer<GroupPropertiesForm>(f =>
            {
                All<TextBox>(f).Single().Text = "G1";
                Ok(f);
            });
            Link("New group");
            TreeNode dragged = Node("Tabs", "Mine", "G1");
            TreeNode target = Node("Tabs", "Mine", "Find");
            Tree.SelectedNode = dragged;
            // Lets the tree process the selection before the drag begins.
            Application.DoEvents();
            // As ItemDrag starts a drag: the node, its parent and index are kept.
            SetField("_dragNode", dragged);
            SetField("_dragParent", dragged.Parent);
            SetField("_dragIdx", dragged.Index);
            // DragEventArgs takes screen coordinates, so a point two pixels inside Find's bounds
            // is converted from tree coordinates.
            Point over = Tree.PointToScreen(new Point(target.Bounds.X + 2, target.Bounds.Y + 2));
            DragEventArgs drag = new DragEventArgs(new DataObject(dragged), 0, over.X, over.Y, DragDropEffects.Move, DragDropEffects.Move);
            // DragOver runs before DragDrop, as in a real drag.
            Call("treeView1_DragOver", Tree, drag);
            Call("treeView1_DragDrop", Tree, drag);
            Assert.Equal(new[] { "G1", "Find", "Share" }, Children("Tabs", "Mine"));
            // G1 now comes first, and the saved addTab children follow the new order: the custom
            // group, then the two e3Group references.
            Assert.Equal(new[] { "group", "e3Group", "e3Group" }, Saved().SelectSingleNode("//addTab").ChildNodes.Cast<XmlNode>().Select(n => n.Name));
        }

        /// <summary>
        /// Both helpers reach non-public instance members by name. A renamed member gives null from
        /// reflection, and the test then fails with a NullReferenceException.
        /// </summary>
        private void SetField(string name, object value)
        {
            typeof(CustomizationPageControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Customization, value);
        }

        private void Call(string method, params object[] args)
        {
            typeof(CustomizationPageControl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Customization, args);
        }

        [Fact]
        public void HelpLinkOpensTheHelpTopic()
        {
            Open();
            // linkLabel1 is the page's help link.
            string opened = OpenedHelp(() => ClickLink(Named<LinkLabel>(Customization, "linkLabel1")));
            Assert.EndsWith("help/hh_goto.htm#appconfig_customize_ui.htm", opened);
        }

        /// <summary>
        /// What the help link hands to the system's handler, caught by an xdg-open put first on the
        /// PATH.
        /// </summary>
        internal static string OpenedHelp(Action click)
        {
            // A fresh directory for each call keeps the scripts of separate runs apart.
            string bin = Path.Combine(Path.GetTempPath(), "acm-xdg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string handler = Path.Combine(bin, "xdg-open");
            // The script writes its first argument to a file named after itself, with ".out"
            // added.
            File.WriteAllText(handler, "#!/bin/sh\necho \"$1\" > \"$0.out\"\n");
            // Waited on, so the script is executable before anything runs it.
            System.Diagnostics.Process.Start("chmod", "+x " + handler).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Put first on the PATH, using the Unix ':' separator, so this xdg-open is found
            // before any other.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                click();
                // Polls up to 100 times at 50 ms each, about five seconds, for the output file.
                for (int i = 0; i < 100 && !File.Exists(handler + ".out"); i++)
                    System.Threading.Thread.Sleep(50);
                // The file can exist before echo has finished writing it, so another 100 ms passes
                // before reading. Trim drops echo's newline. If no file appeared, ReadAllText
                // throws.
                System.Threading.Thread.Sleep(100);
                return File.ReadAllText(handler + ".out").Trim();
            }
            finally
            {
                // The PATH is restored and the script removed even when the click or the read
                // throws.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }
    }
}
