/*
 * Shows an editable tree of the application's application menu, context menus, ribbon tabs and
 * extensions, and writes the user's edits as entries in the configuration document. The
 * constructor loads a registry XML document into an id-to-element dictionary of standard items,
 * builds the four root nodes and expands then collapses the whole tree, which turns every
 * placeholder child into real nodes. ReadCustomizations then walks E3Config/Customizations: remove
 * entries gray the matching tree nodes, and add entries insert custom tabs, groups and extensions.
 * Selecting a node fills the action panel with link buttons chosen by the node's item type and
 * gray state. Each link handler changes the XML and the tree together and raises DocumentModified.
 * Drag and drop reorders children of custom tabs and custom groups and copies the new order into
 * the XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

using ESRI.ArcGIS.Desktop.Framework.Globalization;

namespace ApplicationConfigurationManager
{
    public partial class CustomizationPageControl : ESRI.ArcGIS.Desktop.Framework.Globalization.UserControl
    {
        /// <summary>
        /// The document handed to the constructor; every new customization element is created on it
        /// so that it can be appended to its nodes.
        /// </summary>
        private XmlDocument _configurationDocument;
        /// <summary>
        /// The E3Config/Customizations element, set by ReadCustomizations; it stays null until the
        /// first ReadCustomizations call at the end of the constructor. Remove entries, addTab,
        /// addGroup, addExtension and the hideContextMenus flag are all kept on it.
        /// </summary>
        private XmlNode _customizationNode;

        /// <summary>
        /// Passed to Util.GetCustomButtonAttribute and to AddinPropertiesForm so that add-in
        /// captions can be looked up for a given reference and add-in id.
        /// </summary>
        private string _path;
        /// <summary>
        /// Root of the standard and custom tabs. It has no Tag, so code compares it by reference
        /// before reading any TreeNodeItemTag.
        /// </summary>
        private TreeNode _rootTabsNode;
        /// <summary>
        /// Root of the add-in extensions. It gets no placeholder child; its children come only from
        /// addExtension entries.
        /// </summary>
        private TreeNode _rootExtensionsNode;
        /// <summary>
        /// Root for the application menu. Unlike the other roots it carries a TreeNodeItemTag of
        /// type ApplicationMenu, so BeforeExpand can fill it like any standard container.
        /// </summary>
        private TreeNode _rootApplicationMenuNode;
        /// <summary>
        /// Root of the context menus. A gray fore color on this node is what shows that
        /// hideContextMenus is on.
        /// </summary>
        private TreeNode _rootContextMenusNode;

        /// <summary>
        /// The reference picked in the last AddinPropertiesForm. It is handed to the next
        /// new-button or new-extension dialog as its starting value and is updated even when the
        /// dialog is cancelled.
        /// </summary>
        private string _lastArchive;
        /// <summary>
        /// Maps registry ids to their registry elements for conditions, tab groups, groups,
        /// controls, menus, galleries, split buttons and tabs, all in one key space, so an id
        /// shared by two sections makes Dictionary.Add throw while loading.
        /// </summary>
        private Dictionary<string, XmlNode> _standardItemsDictionary;
        /// <summary>
        /// Maps a standard group element to the standard tab element it was found on. It is filled
        /// only as standard tabs are expanded and is given to SelectExplorerGroupForm.
        /// </summary>
        private Dictionary<XmlNode, XmlNode> _standardTabGroupsDictionary;

        /// <summary>
        /// Each link button is built once in InitializeCustomizeLinks. AfterSelect clears the
        /// action panel and adds back the buttons that fit the new selection.
        /// </summary>
        private LinkButton _tabPropertiesLinkLabel;
        private LinkButton _groupPropertiesLinkLabel;
        private LinkButton _buttonPropertiesLinkLabel;
        private LinkButton _controlPropertiesLinkLabel;
        private LinkButton _removeTabLinkLabel;
        private LinkButton _removeGroupLinkLabel;
        private LinkButton _removeControlLinkLabel;
        private LinkButton _newGroupLinkLabel;
        private LinkButton _newButtonLinkLabel;
        private LinkButton _addControlLinkLabel;
        private LinkButton _addGroupLinkLabel;
        private LinkButton _includeTabLinkLabel;
        private LinkButton _includeGroupLinkLabel;
        private LinkButton _includeControlLinkLabel;
        private LinkButton _deleteLinkLabel;
        private LinkButton _includeAllTabsLinkLabel;
        private LinkButton _removeTabsLinkLabel;
        private LinkButton _newTabLinkLabel;
        private LinkButton _newExtensionLinkLabel;
        private LinkButton _toggleContextMenusOffLinkLabel;
        private LinkButton _toggleContextMenusOnLinkLabel;

        /// <summary>
        /// Win32 SetWindowTheme from uxtheme. The constructor calls it with the "explorer" sub-app
        /// name to give the tree view the Explorer visual style.
        /// </summary>
        [DllImport("uxtheme", CharSet = CharSet.Unicode)]
        public extern static Int32 SetWindowTheme(IntPtr hWnd, String textSubAppName, String textSubIdList);

        #region Document modified event

        /// <summary>
        /// Raised after each change to the configuration XML so that the owner can mark the
        /// document as modified.
        /// </summary>
        public event EventHandler DocumentModified;
        /// <summary>
        /// Raises DocumentModified with this control as sender. It does nothing when no handler is
        /// attached.
        /// </summary>
        private void SetDocumentDirty()
        {
            if (DocumentModified != null)
                DocumentModified(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// The order of the steps matters. The registry must be loaded before GetNode or
        /// GetNodesByType return anything, and the tree must be fully built before
        /// ReadCustomizations can find nodes to gray. The link buttons are created last, after the
        /// image list has been flipped when needed.
        /// </summary>
        public CustomizationPageControl(XmlDocument configurationDocument, string path)
        {
            InitializeComponent();

            // In right-to-left layout the icons are mirrored before any node or link button takes
            // one of them.
            if (this.RightToLeft == RightToLeft.Yes)
                RTLHelper.ImageListFlipX(imageList1);

            // Reading Handle creates the tree view's window, which SetWindowTheme needs.
            SetWindowTheme(treeView1.Handle, "explorer", null);

            _configurationDocument = configurationDocument;
            _path = path;

            // Fills _standardItemsDictionary, which the code below queries with GetNodesByType and
            // GetNode.
            ReadExplorerRegistry();

            // Image index 9 is the key named Tab16.png in the designer's image list.
            _rootTabsNode = new TreeNode(Properties.Resources.RootTabsNode, 9, 9);
            treeView1.Nodes.Add(_rootTabsNode);

            // One tree node per registry tab element, tagged StandardTab so that BeforeExpand
            // fills it from the tab's refID children.
            foreach (XmlNode tabNode in GetNodesByType("tab"))
            {
                // The caption falls back to "tab" when the attribute is missing. A tab with a
                // tabGroupID gets the caption of that tab group in brackets: a caption "Edit "
                // with tab group "Imagery" shows as "Edit (Imagery)".
                string caption = Util.GetAttributeValue(tabNode, "caption", "tab");
                string tabGroupIdRef = Util.GetAttributeValue(tabNode, "tabGroupID");
                if (tabGroupIdRef != null)
                {
                    string tabGroupCaption = Util.GetAttributeValue(GetNode(tabGroupIdRef), "caption", "Tab Group");
                    caption = caption.TrimEnd() + " (" + tabGroupCaption + ")";
                }
                TreeNode tabTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(tabNode), SelectedImageIndex = Util.GetImage(tabNode), Tag = new TreeNodeItemTag() { ItemNode = tabNode, ItemType = ApplicationItemType.StandardTab } };
                // The "Dummy" child is a placeholder. It makes the node expandable, and
                // BeforeExpand replaces it with the real children when the node is first expanded.
                tabTreeNode.Nodes.Add("Dummy", "Dummy");
                _rootTabsNode.Nodes.Add(tabTreeNode);
            }

            // The application menu is looked up by the fixed id in _applicationMenuID, and its
            // icon is reused below for the context menus root.
            XmlNode applicationMenuNode = GetNode(_applicationMenuID);
            _rootApplicationMenuNode = new TreeNode(Properties.Resources.RootApplicationMenuNode) { ImageIndex = Util.GetImage(applicationMenuNode), SelectedImageIndex = Util.GetImage(applicationMenuNode), Tag = new TreeNodeItemTag() { ItemNode = applicationMenuNode, ItemType = ApplicationItemType.ApplicationMenu } };
            _rootApplicationMenuNode.Nodes.Add("Dummy", "Dummy");
            // Inserted at index 0 and the context menus root at index 1, so the top-level order is
            // application menu, context menus, tabs, extensions.
            treeView1.Nodes.Insert(0, _rootApplicationMenuNode);

            // Its Tag is a new element that is never attached to the document, not a
            // TreeNodeItemTag. Every cast with "as TreeNodeItemTag" therefore gets null for this
            // node, and handlers test for it by reference first. CanMove also returns false for
            // its children for this reason.
            _rootContextMenusNode = new TreeNode(Properties.Resources.RootContextMenusNode) { ImageIndex = Util.GetImage(applicationMenuNode), SelectedImageIndex = Util.GetImage(applicationMenuNode), Tag = _configurationDocument.CreateNode(XmlNodeType.Element, "CtxMenus", "") };
            treeView1.Nodes.Insert(1, _rootContextMenusNode);

            // Context menus are registry menu elements whose contextMenu attribute is "true", one
            // tree node each, with placeholders for lazy filling.
            foreach (XmlNode contextMenuNode in GetNodesByType("contextMenu"))
            {
                TreeNode contextMenuItemTreeNode = new TreeNode(Util.GetAttributeValue(contextMenuNode, "caption", "")) { ImageIndex = Util.GetImage(contextMenuNode), SelectedImageIndex = Util.GetImage(contextMenuNode), Tag = new TreeNodeItemTag() { ItemNode = contextMenuNode, ItemType = ApplicationItemType.ContextMenu } };
                contextMenuItemTreeNode.Nodes.Add("Dummy", "Dummy");
                _rootContextMenusNode.Nodes.Add(contextMenuItemTreeNode);
            }

            // Image index 26 is the key named Extension16.png. The node has no Tag and no
            // placeholder.
            _rootExtensionsNode = new TreeNode(Properties.Resources.RootExtensionsNode) { ImageIndex = 26, SelectedImageIndex = 26 };
            treeView1.Nodes.Add(_rootExtensionsNode);

            // ExpandAll raises BeforeExpand on each node, so every placeholder down the tree is
            // replaced with real nodes. CollapseAll then closes them again. _customizationNode is
            // still null at this point, so BeforeExpand skips ReadCustomizations during this pass.
            treeView1.ExpandAll();
            treeView1.CollapseAll();

            // Runs only after the full tree exists, so FindNodeWithTag can reach any standard
            // group or control that a remove entry names.
            ReadCustomizations();

            InitializeCustomizeLinks();
        }

        /// <summary>
        /// The Tag stored on every item node except the tabs, context menus and extensions roots.
        /// ItemNode is the registry element for standard items and the configuration element for
        /// custom ones. ItemType chooses the actions, the expand routine and the XML edits that
        /// apply.
        /// </summary>
        private class TreeNodeItemTag
        {
            public ApplicationItemType ItemType { get; set; }
            public XmlNode ItemNode { get; set; }
        }

        #region Find node with xml node

        /// <summary>
        /// Depth-first search in pre-order that returns the first node whose ItemNode is the same
        /// XmlNode object as tag. Matching is by reference, not by id. A tag that is not an
        /// XmlNode, including null from a failed GetNode, never matches, so the whole subtree is
        /// walked and null is returned. The same registry group can sit under several tabs, so
        /// callers pass one tab's child collection when they need one particular copy.
        /// </summary>
        private TreeNode FindNodeWithTag(TreeNodeCollection nodes, Object tag)
        {
            foreach (TreeNode node in nodes)
            {
                if (tag is XmlNode && node.Tag is TreeNodeItemTag && ((TreeNodeItemTag)node.Tag).ItemNode == (tag as XmlNode))
                    return node;

                TreeNode result = FindNodeWithTag(node.Nodes, tag);
                if (result != null)
                    return result;
            }
            return null;
        }

        #endregion

        #region Tree view events

        /// <summary>
        /// Fills a node on its first expansion only. Once the placeholder is gone the node keeps
        /// its children and later expansions do nothing here.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only nodes that still hold the "Dummy" placeholder are rebuilt. Grayed nodes have
            // had their children cleared by ShowRemoved and do not reach this point.
            if (e.Node.Nodes[0].Text == "Dummy")
            {
                e.Node.Nodes.Clear();

                // Every node that gets a placeholder carries a TreeNodeItemTag, so the switch
                // below can read ItemType.
                TreeNodeItemTag ti = e.Node.Tag as TreeNodeItemTag;

                switch (ti.ItemType)
                {
                    case ApplicationItemType.StandardTab:
                        ExpandStandardTab(e.Node);
                        break;
                    case ApplicationItemType.StandardGroupOnStandardTab:
                    case ApplicationItemType.StandardGroupOnCustomTab:
                        ExpandStandardGroup(e.Node);
                        break;
                    case ApplicationItemType.StandardControlOnStandardContainer:
                    case ApplicationItemType.StandardControlOnCustomGroup:
                    // Context menus and the application menu list their items through refID
                    // children, like menus, galleries and split buttons, so they share one
                    // routine.
                    case ApplicationItemType.ContextMenu:
                    case ApplicationItemType.ApplicationMenu:
                        ExpandStandardContainer(e.Node);
                        break;
                    case ApplicationItemType.CustomTab:
                        ExpandCustomTab(e.Node);
                        break;
                    case ApplicationItemType.CustomGroupOnStandardTab:
                    case ApplicationItemType.CustomGroupOnCustomTab:
                        ExpandCustomGroup(e.Node);
                        break;
                }
                // The new child nodes are plain nodes. Running ReadCustomizations again grays
                // those named by remove entries. The add entries are checked with FindNodeWithTag
                // first, so running it again does not duplicate custom tabs, groups or extensions.
                if (_customizationNode != null) //and a customization: set the icons etc.
                    ReadCustomizations();
            }
        }

        /// <summary>
        /// A custom tab's XML element holds its groups directly. An e3Group child points to a
        /// registry group by e3GroupID and becomes a StandardGroupOnCustomTab tagged with the
        /// registry group. Any other non-comment child is a custom group element and is tagged with
        /// that element itself.
        /// </summary>
        private void ExpandCustomTab(TreeNode tabNode)
        {
            TreeNodeItemTag ti = tabNode.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;

            foreach (XmlNode childNode in parentNode)
            {
                TreeNode childTreeNode = null;
                if (childNode.Name == "#comment")
                    continue;

                if (childNode.Name == "e3Group") //Standard group
                {
                    // GetNode returns null for an id missing from the registry. The node must
                    // exist here, because its caption and image are read right away.
                    XmlNode node = GetNode(childNode.Attributes["e3GroupID"].Value);
                    childTreeNode = new TreeNode(Util.GetAttributeValue(node, "caption", "")) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.StandardGroupOnCustomTab } };
                    childTreeNode.Nodes.Add("Dummy", "Dummy");
                }
                else                            //Custom group
                {
                    XmlNode node = childNode;
                    string caption = Util.GetAttributeValue(node, "caption", "");
                    childTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.CustomGroupOnCustomTab } };
                    childTreeNode.Nodes.Add("Dummy", "Dummy");
                }
                tabNode.Nodes.Add(childTreeNode);
            }
        }

        /// <summary>
        /// A standard tab's children are reference elements whose refID names a registry group.
        /// Each group is shown as a StandardGroupOnStandardTab.
        /// </summary>
        private void ExpandStandardTab(TreeNode tabNode)
        {
            TreeNodeItemTag ti = tabNode.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;

            foreach (XmlNode childNode in parentNode)
            {
                if (childNode.Name == "#comment")
                    continue;
                XmlNode node = GetNode(Util.GetAttributeValue(childNode, "refID", ""));
                TreeNode childTreeNode = new TreeNode(Util.GetAttributeValue(node, "caption", "")) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.StandardGroupOnStandardTab } };
                childTreeNode.Nodes.Add("Dummy", "Dummy");
                tabNode.Nodes.Add(childTreeNode);
                // Records only the first tab on which a group is seen. A group that appears on
                // several standard tabs keeps its first tab in _standardTabGroupsDictionary.
                if (!_standardTabGroupsDictionary.ContainsKey(node))
                    _standardTabGroupsDictionary.Add(node, parentNode);
            }
        }

        /// <summary>
        /// A custom group holds e3Control references to registry controls and custom add-in
        /// buttons. Tooltip, comment and labelControl children are not shown.
        /// </summary>
        private void ExpandCustomGroup(TreeNode groupNode)
        {
            TreeNodeItemTag ti = groupNode.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;
            foreach (XmlNode childNode in parentNode)
            {
                TreeNode childTreeNode = null;
                if (childNode.Name == "tooltip" || childNode.Name == "#comment" || childNode.Name == "labelControl")
                    continue;
                if (childNode.Name == "e3Control")     //Standard control
                {
                    // A split button shows the caption of the item referenced by its first child,
                    // not a caption of its own. The same rule applies in ExpandStandardGroup and
                    // ExpandStandardContainer.
                    XmlNode node = GetNode(childNode.Attributes["e3ControlID"].Value);
                    string caption;
                    if (node.Name == "splitButton")
                        caption = GetNode(node.ChildNodes[0].Attributes["refID"].Value).Attributes["caption"].Value;
                    else
                        caption = Util.GetAttributeValue(node, "caption", "");
                    childTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.StandardControlOnCustomGroup } };
                    // Only menus, galleries and split buttons get a placeholder, because they are
                    // the only controls with children to list.
                    if (node.Name == "menu" || node.Name == "gallery" || node.Name == "splitButton")
                        childTreeNode.Nodes.Add("Dummy", "Dummy");
                }
                else                            //Custom control
                {
                    XmlNode node = childNode;
                    // Any non-e3Control child is treated as an add-in button. Its caption comes
                    // from the add-in named by its reference and addInID, so both attributes must
                    // be present.
                    string caption = Util.GetCustomButtonAttribute(_path, node.Attributes["reference"].Value, node.Attributes["addInID"].Value, "caption");
                    childTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.CustomControl } };
                }
                groupNode.Nodes.Add(childTreeNode);
            }
        }

        /// <summary>
        /// Same lookup as ExpandStandardTab one level down: each refID child names a registry
        /// control, and every result is a StandardControlOnStandardContainer.
        /// </summary>
        private void ExpandStandardGroup(TreeNode groupNode)
        {
            TreeNodeItemTag ti = groupNode.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;
            foreach (XmlNode childNode in parentNode)
            {
                if (childNode.Name == "#comment")
                    continue;
                XmlNode node = GetNode(Util.GetAttributeValue(childNode, "refID", ""));
                string caption;
                if (node.Name == "splitButton")
                    caption = GetNode(node.ChildNodes[0].Attributes["refID"].Value).Attributes["caption"].Value;
                else
                    caption = Util.GetAttributeValue(node, "caption", "");

                // A control without a caption gets the resource placeholder caption so that its
                // tree node is not blank. Only this routine applies that fallback.
                if (caption == "")
                    caption = Properties.Resources.PlaceHolderCaption;
                TreeNode childTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.StandardControlOnStandardContainer } };
                if (node.Name == "menu" || node.Name == "gallery" || node.Name == "splitButton")
                    childTreeNode.Nodes.Add("Dummy", "Dummy");
                groupNode.Nodes.Add(childTreeNode);
            }
        }

        /// <summary>
        /// Lists the items of a menu, gallery, split button, context menu or the application menu
        /// through their refID children.
        /// </summary>
        private void ExpandStandardContainer(TreeNode containerNode)
        {
            TreeNodeItemTag ti = containerNode.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;
            // foundItem only serves to let the split-button skip below happen once.
            int foundItem = 1;
            foreach (XmlNode childNode in parentNode)
            {
                // For a split button the first child node is skipped, whatever its kind, because
                // that item is the default item whose caption the split button itself shows.
                // Example: children A, B, C give tree nodes B and C.
                if (parentNode.Name == "splitButton" && foundItem == 1) //skip split button default item
                {
                    foundItem++;
                    continue;
                }
                if (childNode.Name == "tooltip" || childNode.Name == "#comment")
                    continue;
                XmlNode node = GetNode(Util.GetAttributeValue(childNode, "refID", ""));
                string caption;
                if (node.Name == "splitButton")
                    caption = GetNode(node.ChildNodes[0].Attributes["refID"].Value).Attributes["caption"].Value;
                else
                    caption = Util.GetAttributeValue(node, "caption", "");
                TreeNode childTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.StandardControlOnStandardContainer } };
                if (node.Name == "menu" || node.Name == "gallery" || node.Name == "splitButton")
                    childTreeNode.Nodes.Add("Dummy", "Dummy");
                containerNode.Nodes.Add(childTreeNode);
            }
        }

        /// <summary>
        /// Rebuilds the action panel for the current selection. Other handlers call it with null
        /// arguments to refresh after a change; it reads treeView1.SelectedNode and ignores both
        /// arguments.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            tableLayoutPanel1.Controls.Clear();
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            // label10 is the panel heading and label11 names the selection. Both are set before
            // the checks below, which may change them or stop early.
            label10.Text = Properties.Resources.Actions;
            label11.Text = selectedNode.Text;

            if (selectedNode == _rootApplicationMenuNode)
            {
                label10.Text = Properties.Resources.NoActions;
                label11.Text = selectedNode.Text;
                return;
            }
            if (selectedNode == _rootContextMenusNode)
            {
                // A gray fore color is the tree's only mark of a removed or hidden item. Comparing
                // color names makes the test depend on the color and not on the Color instance.
                if (selectedNode.ForeColor.Name == SystemColors.GrayText.Name)
                    tableLayoutPanel1.Controls.Add(_toggleContextMenusOnLinkLabel);
                else
                    tableLayoutPanel1.Controls.Add(_toggleContextMenusOffLinkLabel);
                return;
            }
            if (selectedNode == _rootTabsNode)
            {
                tableLayoutPanel1.Controls.Add(_newTabLinkLabel);
                tableLayoutPanel1.Controls.Add(_removeTabsLinkLabel);
                tableLayoutPanel1.Controls.Add(_includeAllTabsLinkLabel);
                return;
            }
            if (selectedNode == _rootExtensionsNode)
            {
                tableLayoutPanel1.Controls.Add(_newExtensionLinkLabel);
                return;
            }
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            switch (ti.ItemType)
            {
                case ApplicationItemType.ContextMenu:        //no Menus
                    label10.Text = Properties.Resources.NoActions;
                    label11.Text = selectedNode.Text;
                    break;
                // A removed standard tab offers Include only. A visible one offers Remove and New
                // group; the new group becomes an addGroup entry that names this tab.
                case ApplicationItemType.StandardTab:
                    if (selectedNode.ForeColor.Name == SystemColors.GrayText.Name)
                        tableLayoutPanel1.Controls.Add(_includeTabLinkLabel);
                    else
                    {
                        tableLayoutPanel1.Controls.Add(_removeTabLinkLabel);
                        _removeTabLinkLabel.Dock = DockStyle.None;
                        tableLayoutPanel1.Controls.Add(_newGroupLinkLabel);
                    }
                    break;
                // Custom tabs can be deleted outright, get new or existing groups, and have their
                // caption, condition and position edited.
                case ApplicationItemType.CustomTab:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    tableLayoutPanel1.Controls.Add(_newGroupLinkLabel);
                    tableLayoutPanel1.Controls.Add(_addGroupLinkLabel);
                    tableLayoutPanel1.Controls.Add(_tabPropertiesLinkLabel);
                    break;
                case ApplicationItemType.CustomGroupOnCustomTab:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    tableLayoutPanel1.Controls.Add(_newButtonLinkLabel);
                    tableLayoutPanel1.Controls.Add(_addControlLinkLabel);
                    tableLayoutPanel1.Controls.Add(_groupPropertiesLinkLabel);
                    break;
                // A registry group placed on a custom tab can only be taken off again; its
                // contents cannot be edited there.
                case ApplicationItemType.StandardGroupOnCustomTab:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    break;
                case ApplicationItemType.StandardGroupOnStandardTab:
                    if (selectedNode.ForeColor.Name == SystemColors.GrayText.Name)
                        tableLayoutPanel1.Controls.Add(_includeGroupLinkLabel);
                    else
                        tableLayoutPanel1.Controls.Add(_removeGroupLinkLabel);
                    break;
                // Same actions as for a custom group on a custom tab. The two differ only in where
                // their XML is stored.
                case ApplicationItemType.CustomGroupOnStandardTab:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    tableLayoutPanel1.Controls.Add(_newButtonLinkLabel);
                    tableLayoutPanel1.Controls.Add(_addControlLinkLabel);
                    tableLayoutPanel1.Controls.Add(_groupPropertiesLinkLabel);
                    break;
                case ApplicationItemType.CustomExtension:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    break;
                case ApplicationItemType.CustomControl:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    tableLayoutPanel1.Controls.Add(_buttonPropertiesLinkLabel);
                    break;
                // A registry control placed in a custom group can be deleted or swapped for
                // another control with other size and separator settings.
                case ApplicationItemType.StandardControlOnCustomGroup:
                    tableLayoutPanel1.Controls.Add(_deleteLinkLabel);
                    tableLayoutPanel1.Controls.Add(_controlPropertiesLinkLabel);
                    break;
                // Standard controls inside standard containers are switched between removed and
                // included, like standard tabs and groups.
                case ApplicationItemType.StandardControlOnStandardContainer:
                    if (selectedNode.ForeColor.Name == SystemColors.GrayText.Name)
                        tableLayoutPanel1.Controls.Add(_includeControlLinkLabel);
                    else
                        tableLayoutPanel1.Controls.Add(_removeControlLinkLabel);
                    break;
            }
        }

        /// <summary>
        /// Runs the main action for the clicked item. Item types with no case here, and the tabs,
        /// application menu and extensions roots, do nothing on double-click.
        /// </summary>
        private void treeView1_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;

            if (selectedNode == _rootTabsNode || selectedNode == _rootApplicationMenuNode || selectedNode == _rootExtensionsNode)
                return;
            if (selectedNode == _rootContextMenusNode)
            {
                ToggleContextMenus();
                return;
            }

            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            switch (ti.ItemType)
            {
                case ApplicationItemType.StandardTab:
                case ApplicationItemType.StandardGroupOnStandardTab:
                case ApplicationItemType.StandardControlOnStandardContainer:
                    // One handler covers standard tabs, groups and controls:
                    // _includeTabLinkLabel_Click and _removeLinkLabel_Click both pick their XML
                    // entry from the element name of the item.
                    if (selectedNode.ForeColor.Name == SystemColors.GrayText.Name)
                        _includeTabLinkLabel_Click(null, EventArgs.Empty);
                    else
                        _removeLinkLabel_Click(null, EventArgs.Empty);
                    break;
                case ApplicationItemType.CustomTab:
                    _tabPropertiesLinkLabel_Click(null, EventArgs.Empty);
                    break;
                case ApplicationItemType.CustomGroupOnCustomTab:
                    _groupPropertiesLinkLabel_Click(null, EventArgs.Empty);
                    break;
                case ApplicationItemType.CustomGroupOnStandardTab:
                    _groupPropertiesLinkLabel_Click(null, EventArgs.Empty);
                    break;
                case ApplicationItemType.CustomControl:
                    _buttonPropertiesLinkLabel_Click(null, EventArgs.Empty);
                    break;
                case ApplicationItemType.StandardControlOnCustomGroup:
                    _controlPropertiesLinkLabel_LinkClick(null, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Images 0 to 9 in the list have their delete variants at 10 to 19, in the same order, so
        /// adding 10 switches to the delete icon. Example: a group with image 5 gets 15. The guard
        /// keeps a second call from going past 19. Clearing the children keeps removed items from
        /// being expanded.
        /// </summary>
        private void ShowRemoved(TreeNode node)
        {
            if (node == null)
                return;

            if (node.ImageIndex < 10)
                node.ImageIndex += 10;
            node.SelectedImageIndex = node.ImageIndex;
            node.ForeColor = SystemColors.GrayText;
            node.Nodes.Clear();
        }

        /// <summary>
        /// Reverses ShowRemoved: 15 goes back to 5, and the default tree color is restored.
        /// Container items (tab, group, menu, gallery, split button) get a new placeholder so that
        /// their children are rebuilt from the registry on the next expand.
        /// </summary>
        private void ShowUnRemoved(TreeNode node)
        {
            if (node.ImageIndex > 9)
                node.ImageIndex -= 10;
            node.SelectedImageIndex = node.ImageIndex;
            node.ForeColor = treeView1.ForeColor;
            // For the context menus root the children have already been rebuilt by
            // ToggleContextMenus, and its Tag is no TreeNodeItemTag, so it only collapses.
            if (node == _rootContextMenusNode)
            {
                node.Collapse();
                return;
            }

            TreeNodeItemTag ti = node.Tag as TreeNodeItemTag;
            XmlNode parentNode = ti.ItemNode;
            if (parentNode.Name == "tab" || parentNode.Name == "group" || parentNode.Name == "menu" || parentNode.Name == "gallery" || parentNode.Name == "splitButton")
            {
                node.Nodes.Add("Dummy", "Dummy");
                node.Collapse();
            }
        }

        #endregion

        /// <summary>
        /// Opens the help topic for this page through Util.ShowHelp.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.ShowHelp("hh_goto.htm#appconfig_customize_ui.htm");
        }

        #region Read explorer registry

        /// <summary>
        /// Rebuilds both dictionaries, then loads one section after another from the registry
        /// document. Each of these sections must exist: SelectSingleNode returns null for a missing
        /// path, and the foreach over null throws.
        /// </summary>
        private void ReadExplorerRegistry()
        {
            _standardItemsDictionary = new Dictionary<string, XmlNode>();
            _standardTabGroupsDictionary = new Dictionary<XmlNode, XmlNode>();

            XmlDocument regDocument = new XmlDocument();
            regDocument.Load(Util.GetExplorerRegistryXML());
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(regDocument.NameTable);
            // The registry elements live in this namespace. XPath on a namespaced document only
            // matches through a prefix bound in the namespace manager, here "default".
            nsmgr.AddNamespace("default", "http://schemas.esri.com/DADF/Registry");
            XmlNode root = regDocument.SelectSingleNode("default:DADF/default:conditions", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                // Dictionary.Add throws on a repeated id, here or in any later section, since all
                // sections share one dictionary.
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:tabGroups", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:groups", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:controls", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:menus", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:galleries", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:splitButtons", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
            root = regDocument.SelectSingleNode("default:DADF/default:extensions/default:insertExtension/default:tabs", nsmgr);
            foreach (XmlNode node in root)
            {
                if (node.Name == "#comment")
                    continue;
                _standardItemsDictionary.Add(node.Attributes["id"].Value, node);
            }
        }

        #endregion

        #region Read customizations

        /// <summary>
        /// Applies every customization entry to the tree in document order, and gets the
        /// Customizations element again on each call. The constructor and each first expansion call
        /// it.
        /// </summary>
        private void ReadCustomizations()
        {
            _customizationNode = _configurationDocument.SelectSingleNode("E3Config/Customizations");
            // With hideContextMenus="true" the context menus root loses its children and turns
            // gray. The attribute counts as "false" when missing.
            if (Util.GetAttributeValue(_customizationNode, "hideContextMenus", "false") == "true")
            {
                _rootContextMenusNode.Nodes.Clear();
                ShowRemoved(_rootContextMenusNode);
            }
            foreach (XmlNode node in _customizationNode)
            {
                switch (node.Name)
                {
                    case "removeTab":
                        {
                            // GetNode maps the e3TabID to the registry tab element, which is the
                            // ItemNode of that tab's tree node. The whole tree is searched for it.
                            // Ids unknown to the registry are skipped with continue, which goes to
                            // the next entry of the foreach.
                            XmlNode tabReference = GetNode(Util.GetAttributeValue(node, "e3TabID", ""));
                            if (tabReference == null)
                                continue;
                            TreeNode tabTreeNode = FindNodeWithTag(treeView1.Nodes, tabReference);
                            ShowRemoved(tabTreeNode);
                            break;
                        }
                    case "removeGroup":
                        {
                            XmlNode tabReference = GetNode(Util.GetAttributeValue(node, "e3TabID", ""));
                            XmlNode groupReference = GetNode(Util.GetAttributeValue(node, "e3GroupID", ""));
                            if (tabReference == null || groupReference == null)
                                continue;
                            // The tab is found first and the group only among that tab's children,
                            // because the same registry group can be shown on more than one tab.
                            TreeNode tabTreeNode = FindNodeWithTag(treeView1.Nodes, tabReference);
                            TreeNode groupTreeNode = FindNodeWithTag(tabTreeNode.Nodes, groupReference);
                            ShowRemoved(groupTreeNode);
                            break;
                        }
                    case "removeControl":
                        {
                            XmlNode containerReference = GetNode(Util.GetAttributeValue(node, "e3ContainerID", ""));
                            XmlNode controlReference = GetNode(Util.GetAttributeValue(node, "e3ControlID", ""));
                            if (containerReference == null || controlReference == null)
                                continue;
                            // The container is found anywhere in the tree by reference to its
                            // registry element, and FindNodeWithTag returns its first copy. The
                            // control is then matched among that container's children only.
                            TreeNode containerTreeNode = FindNodeWithTag(treeView1.Nodes, containerReference);
                            if (containerTreeNode == null)
                                continue;
                            TreeNode controlTreeNode = FindNodeWithTag(containerTreeNode.Nodes, controlReference);
                            if (controlTreeNode == null)
                                continue;
                            ShowRemoved(controlTreeNode);
                            break;
                        }
                    // Adds a custom group on a standard tab. Custom groups on standard tabs are
                    // addGroup entries in Customizations, while custom groups on custom tabs are
                    // group elements inside their addTab element.
                    case "addGroup":
                        {
                            string caption = Util.GetAttributeValue(node, "caption");
                            string tabReferenceId = Util.GetAttributeValue(node, "e3TabID");
                            if (caption == null || tabReferenceId == null)
                                continue;
                            XmlNode tabReference = GetNode(tabReferenceId);
                            if (tabReference == null)
                                continue;
                            TreeNode tabTreeNode = FindNodeWithTag(_rootTabsNode.Nodes, tabReference);

                            TreeNode insertWithTreeNode = null;
                            // insertWith names a registry group. The new tree node goes just
                            // before that group's tree node, or at the end when the attribute is
                            // empty or the group is not found.
                            if (node.Attributes["insertWith"] != null && node.Attributes["insertWith"].Value != "")
                                insertWithTreeNode = FindNodeWithTag(tabTreeNode.Nodes, GetNode(node.Attributes["insertWith"].Value));

                            // ReadCustomizations runs on every first expansion, so this check
                            // keeps a second tree node from being added for the same addGroup
                            // element.
                            if (FindNodeWithTag(tabTreeNode.Nodes, node) == null)
                            {
                                TreeNode tabGroupTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.CustomGroupOnStandardTab } };
                                tabGroupTreeNode.Nodes.Add("Dummy", "Dummy");
                                if (insertWithTreeNode != null)
                                    tabTreeNode.Nodes.Insert(insertWithTreeNode.Index, tabGroupTreeNode);
                                else
                                    tabTreeNode.Nodes.Add(tabGroupTreeNode);
                            }
                            break;
                        }
                    case "addTab":
                        {
                            AddCustomTab(node);
                            break;
                        }
                    case "addExtension":
                        {
                            AddCustomExtension(node);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Returns the registry element for an id, or null when the id is unknown or before the
        /// registry has been read. id must not be null, since a Dictionary does not accept a null
        /// key.
        /// </summary>
        private XmlNode GetNode(string id)
        {
            if (_standardItemsDictionary != null && _standardItemsDictionary.ContainsKey(id))
                return _standardItemsDictionary[id];
            return null;
        }

        /// <summary>
        /// Picks registry elements by element name, with "menu" split by the contextMenu attribute:
        /// "contextMenu" takes menus whose attribute is "true", and "menu" takes those where it is
        /// "false" or missing. Example: GetNodesByType("tab") returns every registry tab element.
        /// </summary>
        private List<XmlNode> GetNodesByType(string type)
        {
            List<XmlNode> resultNodes = new List<XmlNode>();
            foreach (string search in _standardItemsDictionary.Keys)
            {
                switch (type)
                {
                    case "contextMenu":
                        if (_standardItemsDictionary[search].Name == "menu" && Util.GetAttributeValue(_standardItemsDictionary[search], "contextMenu", "false") == "true")
                            resultNodes.Add(_standardItemsDictionary[search]);
                        // continue moves on to the next key, so menus never reach the plain name
                        // match at the end.
                        continue;
                    case "menu":
                        if (_standardItemsDictionary[search].Name == "menu" && Util.GetAttributeValue(_standardItemsDictionary[search], "contextMenu", "false") == "false")
                            resultNodes.Add(_standardItemsDictionary[search]);
                        continue;
                }
                if (_standardItemsDictionary[search].Name == type)
                    resultNodes.Add(_standardItemsDictionary[search]);
            }
            return resultNodes;
        }

        /// <summary>
        /// Adds a tree node under the extensions root for an addExtension element, captioned with
        /// the add-in's caption. It returns null and adds nothing when the add-in gives no caption
        /// or the element is already in the tree, while the XML entry stays where it is.
        /// </summary>
        private TreeNode AddCustomExtension(XmlNode customizeNode)
        {
            //Get the configuration addin
            string addinId = Util.GetAttributeValue(customizeNode, "addInID");
            string archive = Util.GetAttributeValue(customizeNode, "reference");

            string caption = Util.GetCustomButtonAttribute(_path, archive, addinId, "caption");
            if (caption == null)
                return null;

            TreeNode extensionNode = null;
            if (FindNodeWithTag(_rootExtensionsNode.Nodes, customizeNode) == null)
            {
                extensionNode = new TreeNode(caption) { ImageIndex = Util.GetImage(customizeNode), SelectedImageIndex = Util.GetImage(customizeNode), Tag = new TreeNodeItemTag() { ItemNode = customizeNode, ItemType = ApplicationItemType.CustomExtension } };
                _rootExtensionsNode.Nodes.Add(extensionNode);
            }
            return extensionNode;
        }

        /// <summary>
        /// Adds the tree node for an addTab element under the tabs root, tagged with the addTab
        /// element itself. Returns null when the caption is missing or the element is already in
        /// the tree.
        /// </summary>
        private TreeNode AddCustomTab(XmlNode customizeNode)
        {
            //Get the configuration tab
            string caption = Util.GetAttributeValue(customizeNode, "caption");
            string conditionIdRef = Util.GetAttributeValue(customizeNode, "condition");
            if (caption == null)
                return null;
            TreeNode insertWithTreeNode = null;
            // insertWith holds a registry tab id. The custom tab is placed just before that
            // standard tab, or appended when the id is missing or not found.
            if (customizeNode.Attributes["insertWith"] != null && customizeNode.Attributes["insertWith"].Value != "")
                insertWithTreeNode = FindNodeWithTag(_rootTabsNode.Nodes, GetNode(customizeNode.Attributes["insertWith"].Value));

            TreeNode tabTreeNode = null;

            if (FindNodeWithTag(_rootTabsNode.Nodes, customizeNode) == null)
            {
                tabTreeNode = new TreeNode(caption) { ImageIndex = Util.GetImage(customizeNode), SelectedImageIndex = Util.GetImage(customizeNode), Tag = new TreeNodeItemTag() { ItemNode = customizeNode, ItemType = ApplicationItemType.CustomTab } };
                tabTreeNode.Nodes.Add("Dummy", "Dummy");
                if (insertWithTreeNode != null)
                    _rootTabsNode.Nodes.Insert(insertWithTreeNode.Index, tabTreeNode);
                else
                    _rootTabsNode.Nodes.Add(tabTreeNode);
            }
            return tabTreeNode;
        }

        /// <summary>
        /// Adds a registry group under a custom tab's tree node, at the end, for an e3Group
        /// element. The tree node is tagged with the registry group, not with the e3Group element,
        /// so delete and drag code has to search the tab's XML for the matching e3Group by id.
        /// </summary>
        private TreeNode AddExplorerGroup(XmlNode customizeNode, TreeNode tabTreeNode)
        {
            string groupIdRef = Util.GetAttributeValue(customizeNode, "e3GroupID");
            if (groupIdRef == null)
                return null;
            XmlNode e3Group = GetNode(groupIdRef);
            if (e3Group == null)
                return null;

            // Gets a placeholder so that the group's controls are listed on first expand through
            // ExpandStandardGroup.
            TreeNode groupTreeNode = new TreeNode(Util.GetAttributeValue(e3Group, "caption", "")) { ImageIndex = Util.GetImage(e3Group), SelectedImageIndex = Util.GetImage(e3Group), Tag = new TreeNodeItemTag() { ItemNode = e3Group, ItemType = ApplicationItemType.StandardGroupOnCustomTab } };
            groupTreeNode.Nodes.Add("Dummy", "Dummy");
            tabTreeNode.Nodes.Add(groupTreeNode);
            return groupTreeNode;
        }

        /// <summary>
        /// Counterpart of AddExplorerGroup for an e3Control element. The tree node is tagged with
        /// the registry control, and the e3Control element is found again later by its e3ControlID.
        /// </summary>
        private TreeNode AddExplorerButton(XmlNode customizeNode, TreeNode groupTreeNode)
        {
            string controlIdRef = Util.GetAttributeValue(customizeNode, "e3ControlID");
            if (controlIdRef == null)
                return null;
            XmlNode e3Control = GetNode(controlIdRef);
            if (e3Control == null)
                return null;

            TreeNode controlTreeNode = new TreeNode(Util.GetAttributeValue(e3Control, "caption", "")) { ImageIndex = Util.GetImage(e3Control), SelectedImageIndex = Util.GetImage(e3Control), Tag = new TreeNodeItemTag() { ItemNode = e3Control, ItemType = ApplicationItemType.StandardControlOnCustomGroup } };
            groupTreeNode.Nodes.Add(controlTreeNode);
            return controlTreeNode;
        }

        /// <summary>
        /// Adds the tree node for a new add-in button, captioned from the add-in and tagged with
        /// the button element. Returns null when addInID or reference is missing.
        /// </summary>
        private TreeNode AddCustomButton(XmlNode customizeNode, TreeNode groupTreeNode)
        {
            string addinId = Util.GetAttributeValue(customizeNode, "addInID");
            string archive = Util.GetAttributeValue(customizeNode, "reference");
            if (addinId == null || archive == null)
                return null;
            TreeNode buttonTreeNode = new TreeNode(Util.GetCustomButtonAttribute(_path, archive, addinId, "caption")) { ImageIndex = Util.GetImage(customizeNode), SelectedImageIndex = Util.GetImage(customizeNode), Tag = new TreeNodeItemTag() { ItemNode = customizeNode, ItemType = ApplicationItemType.CustomControl } };
            groupTreeNode.Nodes.Add(buttonTreeNode);
            // Expands the group so that the new button is visible. The group has already been
            // expanded by the caller, so this causes no rebuild.
            groupTreeNode.Expand();

            return buttonTreeNode;
        }

        /// <summary>
        /// Adds a new custom group to a tab's tree node. Its type follows the tab's type: a custom
        /// tab gives CustomGroupOnCustomTab, anything else gives CustomGroupOnStandardTab. The
        /// group is placed before its insertWith group when that group is found, otherwise at the
        /// end.
        /// </summary>
        private TreeNode AddCustomGroup(XmlNode customizeNode, TreeNode tabTreeNode)
        {
            TreeNodeItemTag ti = tabTreeNode.Tag as TreeNodeItemTag;

            TreeNode insertWithTreeNode = null;
            string insertWithIdRef = Util.GetAttributeValue(customizeNode, "insertWith");
            if (insertWithIdRef != null && insertWithIdRef != "")
                insertWithTreeNode = FindNodeWithTag(tabTreeNode.Nodes, GetNode(insertWithIdRef));

            TreeNode groupTreeNode = new TreeNode(customizeNode.Attributes["caption"].Value) { ImageIndex = Util.GetImage(customizeNode), SelectedImageIndex = Util.GetImage(customizeNode), Tag = new TreeNodeItemTag() { ItemNode = customizeNode, ItemType = ti.ItemType == ApplicationItemType.CustomTab ? ApplicationItemType.CustomGroupOnCustomTab : ApplicationItemType.CustomGroupOnStandardTab } };
            groupTreeNode.Nodes.Add("Dummy", "Dummy");
            if (insertWithTreeNode != null)
                tabTreeNode.Nodes.Insert(insertWithTreeNode.Index, groupTreeNode);
            else
                tabTreeNode.Nodes.Add(groupTreeNode);
            tabTreeNode.Expand();
            return groupTreeNode;
        }

        /// <summary>
        /// Maps refID to registry group for the groups on a standard tab, for the insert-position
        /// choice in GroupPropertiesForm. A custom tab has no id attribute and gets an empty map.
        /// Every refID must exist in the registry and appear once on the tab, or the lookup or Add
        /// throws.
        /// </summary>
        private Dictionary<string, XmlNode> GetTabGroups(XmlNode tabNode)
        {
            Dictionary<string, XmlNode> tabGroups = new Dictionary<string, XmlNode>();
            if (tabNode.Attributes["id"] == null)
                return tabGroups;

            foreach (XmlNode node in tabNode)
            {
                if (node.Name == "#comment")
                    continue;
                tabGroups.Add(node.Attributes["refID"].Value, _standardItemsDictionary[node.Attributes["refID"].Value]);
            }
            return tabGroups;
        }
        #endregion

        #region Initialize Links

        /// <summary>
        /// The images come from imageList1 by position, so the key order in the designer list
        /// decides each icon: for example 19 is the delete-tab icon and 22 the add-tab icon. Both
        /// toggle buttons share one handler, as do the three Remove buttons and the three Include
        /// buttons.
        /// </summary>
        private void InitializeCustomizeLinks()
        {
            _toggleContextMenusOnLinkLabel = new LinkButton(Properties.Resources.DisplayContextMenus, imageList1.Images[7]);
            _toggleContextMenusOnLinkLabel.LinkClick += new EventHandler(_toggleContextMenusLinkLabel_LinkClick);

            _toggleContextMenusOffLinkLabel = new LinkButton(Properties.Resources.NoDisplayContextMenus, imageList1.Images[17]);
            _toggleContextMenusOffLinkLabel.LinkClick += new EventHandler(this._toggleContextMenusLinkLabel_LinkClick);

            _removeTabsLinkLabel = new LinkButton(Properties.Resources.RemoveAll, imageList1.Images[19]);
            _removeTabsLinkLabel.LinkClick += new EventHandler(_removeTabsLinkLabel_LinkClick);

            _newTabLinkLabel = new LinkButton(Properties.Resources.AddNew, imageList1.Images[22]);
            _newTabLinkLabel.LinkClick += new EventHandler(_newTabLinkLabel_LinkClick);

            _includeAllTabsLinkLabel = new LinkButton(Properties.Resources.IncludeAll, imageList1.Images[9]);
            _includeAllTabsLinkLabel.LinkClick += new EventHandler(_includeAllTabsLinkLabel_LinkClick);

            _tabPropertiesLinkLabel = new LinkButton(Properties.Resources.Properties, imageList1.Images[24]);
            _tabPropertiesLinkLabel.LinkClick += new EventHandler(_tabPropertiesLinkLabel_Click);

            _groupPropertiesLinkLabel = new LinkButton(Properties.Resources.Properties, imageList1.Images[24]);
            _groupPropertiesLinkLabel.LinkClick += new EventHandler(_groupPropertiesLinkLabel_Click);

            _buttonPropertiesLinkLabel = new LinkButton(Properties.Resources.Properties, imageList1.Images[24]);
            _buttonPropertiesLinkLabel.LinkClick += new EventHandler(_buttonPropertiesLinkLabel_Click);
            _controlPropertiesLinkLabel = new LinkButton(Properties.Resources.Properties, imageList1.Images[24]);
            _controlPropertiesLinkLabel.LinkClick += new EventHandler(_controlPropertiesLinkLabel_LinkClick);

            _removeTabLinkLabel = new LinkButton(Properties.Resources.Remove, imageList1.Images[19]);
            _removeTabLinkLabel.LinkClick += new EventHandler(_removeLinkLabel_Click);

            _removeGroupLinkLabel = new LinkButton(Properties.Resources.Remove, imageList1.Images[15]);
            _removeGroupLinkLabel.LinkClick += new EventHandler(_removeLinkLabel_Click);

            _removeControlLinkLabel = new LinkButton(Properties.Resources.Remove, imageList1.Images[10]);
            _removeControlLinkLabel.LinkClick += new EventHandler(_removeLinkLabel_Click);

            _newGroupLinkLabel = new LinkButton(Properties.Resources.NewGroup, imageList1.Images[21]);
            _newGroupLinkLabel.LinkClick += new EventHandler(_newGroupLinkLabel_Click);

            _newButtonLinkLabel = new LinkButton(Properties.Resources.AddCustomButton, imageList1.Images[20]);
            _newButtonLinkLabel.LinkClick += new EventHandler(_newButtonLinkLabel_Click);

            _addControlLinkLabel = new LinkButton(Properties.Resources.ExistingControl, imageList1.Images[0]);
            _addControlLinkLabel.LinkClick += new EventHandler(_addControlLinkLabel_Click);

            _addGroupLinkLabel = new LinkButton(Properties.Resources.ExistingGroup, imageList1.Images[5]);
            _addGroupLinkLabel.LinkClick += new EventHandler(_addGroupLinkLabel_LinkClick);

            _includeTabLinkLabel = new LinkButton(Properties.Resources.Include, imageList1.Images[9]);
            _includeTabLinkLabel.LinkClick += new EventHandler(_includeTabLinkLabel_Click);
            _includeGroupLinkLabel = new LinkButton(Properties.Resources.Include, imageList1.Images[5]);
            _includeGroupLinkLabel.LinkClick += new EventHandler(_includeTabLinkLabel_Click);
            _includeControlLinkLabel = new LinkButton(Properties.Resources.Include, imageList1.Images[0]);
            _includeControlLinkLabel.LinkClick += new EventHandler(_includeTabLinkLabel_Click);

            _deleteLinkLabel = new LinkButton(Properties.Resources.Delete, imageList1.Images[25]);
            _deleteLinkLabel.LinkClick += new EventHandler(_deleteLinkLabel_Click);

            _newExtensionLinkLabel = new LinkButton(Properties.Resources.AddExtension, imageList1.Images[26]);
            _newExtensionLinkLabel.LinkClick += new EventHandler(_newExtensionLinkLabel_LinkClick);
        }

        /// <summary>
        /// Both toggle buttons run the same toggle, which reads the current state from the document
        /// and not from the button.
        /// </summary>
        private void _toggleContextMenusLinkLabel_LinkClick(object sender, EventArgs e)
        {
            ToggleContextMenus();
        }

        /// <summary>
        /// Switches the hideContextMenus attribute between "true" and "false" and updates the tree
        /// to match. When hidden, the root is grayed and emptied. When shown, one node per registry
        /// context menu is built again, as in the constructor.
        /// </summary>
        private void ToggleContextMenus()
        {
            if (Util.GetAttributeValue(_customizationNode, "hideContextMenus", "false") == "false")
            {
                Util.SetAttributeValue(_customizationNode, "hideContextMenus", "true");
                SetDocumentDirty();

                _rootContextMenusNode.Nodes.Clear();
                ShowRemoved(_rootContextMenusNode);
            }
            else
            {
                Util.SetAttributeValue(_customizationNode, "hideContextMenus", "false");
                SetDocumentDirty();
                foreach (XmlNode node in GetNodesByType("contextMenu"))
                {
                    TreeNode contextMenuItemTreeNode = new TreeNode(Util.GetAttributeValue(node, "caption", "")) { ImageIndex = Util.GetImage(node), SelectedImageIndex = Util.GetImage(node), Tag = new TreeNodeItemTag() { ItemNode = node, ItemType = ApplicationItemType.ContextMenu } };
                    contextMenuItemTreeNode.Nodes.Add("Dummy", "Dummy");
                    _rootContextMenusNode.Nodes.Add(contextMenuItemTreeNode);
                }
                ShowUnRemoved(_rootContextMenusNode);
            }

            // Refreshes the action panel so that the other toggle button replaces the one just
            // clicked.
            treeView1_AfterSelect(null, null);
        }

        /// <summary>
        /// Adds one addExtension entry per add-in picked in the dialog. It uses the same dialog as
        /// new buttons, constructed with true instead of false.
        /// </summary>
        private void _newExtensionLinkLabel_LinkClick(object sender, EventArgs e)
        {
            // The extensions root is selected here. Expanding it shows where the new entries
            // appear.
            treeView1.SelectedNode.Expand();
            AddinPropertiesForm dlg = new AddinPropertiesForm(_lastArchive, _path, true);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                foreach (string addinId in dlg.AddinIds)
                {
                    XmlNode newConfigExtension = _configurationDocument.CreateNode(XmlNodeType.Element, "addExtension", "");
                    Util.CreateAttribute(newConfigExtension, "reference", dlg.Reference);
                    Util.CreateAttribute(newConfigExtension, "addInID", addinId);
                    // The entry is appended to the document before the tree node is made, because
                    // AddCustomExtension tags the node with this element.
                    _customizationNode.AppendChild(newConfigExtension);
                    TreeNode newTreeNode = AddCustomExtension(newConfigExtension);
                    // An add-in without a caption is written but, as on open, left out of the tree.
                    if (newTreeNode == null)
                        continue;
                    // With several add-ins, each new node is selected in turn, so the last one
                    // ends up selected.
                    treeView1.SelectedNode = newTreeNode;
                    newTreeNode.EnsureVisible();
                }
                SetDocumentDirty();
            }
            // Remembered even after Cancel, so the next add-in dialog starts from the same
            // reference.
            _lastArchive = dlg.Reference;
        }

        /// <summary>
        /// Opens the tab dialog with no tab, which starts it empty, and with the registry
        /// conditions, tabs and tab groups as choices. On OK an addTab entry is appended with the
        /// caption and the ids of the chosen condition and insertWith tab.
        /// </summary>
        private void _newTabLinkLabel_LinkClick(object sender, EventArgs e)
        {
            treeView1.SelectedNode.Expand();
            TabPropertiesForm dlg = new TabPropertiesForm(null, GetNodesByType("insertCondition"), GetNodesByType("tab"), GetNodesByType("tabGroup"));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                XmlNode newConfigTab = _configurationDocument.CreateNode(XmlNodeType.Element, "addTab", "");
                Util.SetAttributeValue(newConfigTab, "caption", dlg.Caption);
                if (dlg.Condition != null)
                    Util.SetAttributeValue(newConfigTab, "condition", dlg.Condition.Attributes["id"].Value);
                if (dlg.InsertWith != null)
                    Util.SetAttributeValue(newConfigTab, "insertWith", dlg.InsertWith.Attributes["id"].Value);
                _customizationNode.AppendChild(newConfigTab);
                // The new element is not yet in the tree and its caption is set, so a node is
                // returned and selected.
                TreeNode newTreeNode = AddCustomTab(newConfigTab);
                treeView1.SelectedNode = newTreeNode;
                newTreeNode.EnsureVisible();
                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Appends a removeTab entry for each standard tab that is still visible, then grays it.
        /// Custom tabs are skipped because their element is addTab, not tab, and gray tabs are
        /// skipped so that no tab gets a second removeTab entry.
        /// </summary>
        private void _removeTabsLinkLabel_LinkClick(object sender, EventArgs e)
        {
            treeView1.SelectedNode.Expand();
            foreach (TreeNode rootNode in _rootTabsNode.Nodes)
            {
                TreeNodeItemTag ti = rootNode.Tag as TreeNodeItemTag;
                XmlNode node = ti.ItemNode;
                if (node.Name != "tab")
                    continue;

                if (rootNode.ForeColor.Name != SystemColors.GrayText.Name)
                {
                    string tabId = Util.GetAttributeValue(node, "id");
                    if (tabId != null)
                    {
                        XmlNode removeTabNode = _configurationDocument.CreateNode(XmlNodeType.Element, "removeTab", "");
                        Util.SetAttributeValue(removeTabNode, "e3TabID", tabId);
                        _customizationNode.AppendChild(removeTabNode);
                        ShowRemoved(rootNode);
                    }
                }
            }
            // Refreshes the panel, since a selected tab may just have changed from Remove to
            // Include.
            treeView1_AfterSelect(null, null);
            // Raised even if every tab was already hidden and nothing was written.
            SetDocumentDirty();
        }

        /// <summary>
        /// For each gray standard tab, deletes the matching removeTab entry from Customizations and
        /// restores the tab. When several entries name the same tab, the loop keeps the last match
        /// and only that one is deleted.
        /// </summary>
        private void _includeAllTabsLinkLabel_LinkClick(object sender, EventArgs e)
        {
            treeView1.SelectedNode.Expand();
            foreach (TreeNode rootNode in _rootTabsNode.Nodes)
            {
                TreeNodeItemTag ti = rootNode.Tag as TreeNodeItemTag;
                XmlNode node = ti.ItemNode;
                if (node.Name != "tab")
                    continue;
                string tabId = Util.GetAttributeValue(node, "id");
                if (tabId != null)
                {
                    if (rootNode.ForeColor.Name == SystemColors.GrayText.Name)
                    {
                        XmlNode removeNode = null;
                        foreach (XmlNode checkNode in _customizationNode)
                            if (checkNode.Name == "removeTab" && Util.GetAttributeValue(checkNode, "e3TabID", null) == tabId)
                                removeNode = checkNode;
                        _customizationNode.RemoveChild(removeNode);
                        ShowUnRemoved(rootNode);
                    }
                }

            }
            treeView1_AfterSelect(null, null);
            SetDocumentDirty();
        }

        /// <summary>
        /// Lets the user pick registry groups and adds them to the selected custom tab as e3Group
        /// children of its addTab element. The dialog gets the groups, the group-to-tab map and the
        /// full registry dictionary.
        /// </summary>
        private void _addGroupLinkLabel_LinkClick(object sender, EventArgs e)
        {
            SelectExplorerGroupForm dlg = new SelectExplorerGroupForm(GetNodesByType("group"), _standardTabGroupsDictionary, _standardItemsDictionary);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Expanded first, as for new buttons, so that the rebuild does not drop the new nodes.
                treeView1.SelectedNode.Expand();
                // The selected node is a custom tab, whose ItemNode is the addTab element that
                // holds its groups.
                TreeNodeItemTag ti = treeView1.SelectedNode.Tag as TreeNodeItemTag;
                XmlNode parentNode = ti.ItemNode;
                TreeNode newTreeNode = null;
                foreach (string groupId in dlg.ExplorerGroupIDs)
                {
                    XmlNode newConfigGroup = _configurationDocument.CreateNode(XmlNodeType.Element, "e3Group", "");
                    Util.CreateAttribute(newConfigGroup, "e3GroupID", groupId);
                    parentNode.AppendChild(newConfigGroup);
                    newTreeNode = AddExplorerGroup(newConfigGroup, treeView1.SelectedNode);
                }
                // After the loop the last added group is selected.
                treeView1.SelectedNode = newTreeNode;
                newTreeNode.EnsureVisible();

                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Deletes a custom item, or a registry group or control placed in a custom container, from
        /// both the XML and the tree. Custom items remove their own element. For standard items the
        /// tree node holds the registry element, so the reference element in the parent's XML is
        /// found by id: a group with id G on a custom tab removes the tab's e3Group whose e3GroupID
        /// is G.
        /// </summary>
        private void _deleteLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;

            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            XmlNode nodeToDelete = null;
            switch (ti.ItemType)
            {
                case ApplicationItemType.CustomTab:
                case ApplicationItemType.CustomGroupOnStandardTab:
                case ApplicationItemType.CustomGroupOnCustomTab:
                case ApplicationItemType.CustomControl:
                case ApplicationItemType.CustomExtension:
                    nodeToDelete = node;
                    break;
                case ApplicationItemType.StandardGroupOnCustomTab:
                    TreeNodeItemTag tabTag = selectedNode.Parent.Tag as TreeNodeItemTag;
                    XmlNode tabXmlNode = tabTag.ItemNode;

                    foreach (XmlNode childNode in tabXmlNode)
                    {
                        // The loop stops at the first match, so if the tab lists the same group
                        // twice the first e3Group entry is the one removed.
                        if (childNode.Name == "e3Group" && childNode.Attributes["e3GroupID"].Value == node.Attributes["id"].Value)
                        {
                            nodeToDelete = childNode;
                            break;
                        }
                    }
                    break;
                case ApplicationItemType.StandardControlOnCustomGroup:
                    TreeNodeItemTag groupTag = selectedNode.Parent.Tag as TreeNodeItemTag;
                    XmlNode groupXmlNode = groupTag.ItemNode;

                    foreach (XmlNode childNode in groupXmlNode)
                    {
                        if (childNode.Name == "e3Control" && childNode.Attributes["e3ControlID"].Value == node.Attributes["id"].Value)
                        {
                            nodeToDelete = childNode;
                            break;
                        }
                    }
                    break;
            }
            // The element is removed through its own parent, which serves both cases: entries that
            // sit directly in Customizations, such as addTab and addGroup, and child elements
            // inside a custom tab or group.
            nodeToDelete.ParentNode.RemoveChild(nodeToDelete);
            selectedNode.Parent.Nodes.Remove(selectedNode);
            SetDocumentDirty();
        }

        /// <summary>
        /// Undoes one hide by deleting its remove entry. Tabs match on e3TabID, groups on
        /// e3GroupID plus the parent tab's id as e3TabID, and controls on e3ControlID plus the
        /// parent tree item's id as e3ContainerID.
        /// If nothing matches, neither the tree nor the document changes.
        /// </summary>
        private void _includeTabLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;
            // Only registry items carry an id. A custom item, which has none, leaves the method
            // without a change.
            string id = Util.GetAttributeValue(node, "id");
            if (id == null)
                return;

            XmlNode nodeToDelete = null;
            foreach (XmlNode customNode in _customizationNode)
            {
                // The element name of the registry item picks the entry type: tab gives removeTab,
                // group gives removeGroup, and anything else gives removeControl.
                if (node.Name == "tab")
                {
                    if (customNode.Name != "removeTab")
                        continue;
                    string customNodeId = Util.GetAttributeValue(customNode, "e3TabID");
                    if (customNodeId != null && customNodeId == id)
                        nodeToDelete = customNode;
                    continue;
                }
                if (node.Name == "group")
                {
                    if (customNode.Name != "removeGroup")
                        continue;
                    string customNodeId = Util.GetAttributeValue(customNode, "e3GroupID");
                    string tabCustomNodeId = Util.GetAttributeValue(customNode, "e3TabID");
                    // A group matches only when the entry's e3TabID also equals the id of the tab
                    // it sits under, so including it on one tab leaves it hidden on others. The
                    // nodeToDelete check keeps the first match.
                    if (customNodeId != null && customNodeId == id && nodeToDelete == null && tabCustomNodeId == Util.GetAttributeValue((selectedNode.Parent.Tag as TreeNodeItemTag).ItemNode, "id"))
                        nodeToDelete = customNode;
                    continue;
                }
                if (customNode.Name != "removeControl")
                    continue;
                string controlCustomNodeId = Util.GetAttributeValue(customNode, "e3ControlID");
                string containerCustomNodeId = Util.GetAttributeValue(customNode, "e3ContainerID");
                string containerNodeId = null;
                // A control matches on its own id plus the id of its parent tree item, its
                // container. Example: control C inside menu M only matches removeControl entries
                // with e3ControlID C and e3ContainerID M.
                if (selectedNode.Parent != null)
                {
                    TreeNodeItemTag tip = selectedNode.Parent.Tag as TreeNodeItemTag;
                    containerNodeId = Util.GetAttributeValue(tip.ItemNode, "id");
                }
                if (controlCustomNodeId != null && containerCustomNodeId != null && nodeToDelete == null && controlCustomNodeId == id && containerNodeId == containerCustomNodeId)
                    nodeToDelete = customNode;
            }

            if (nodeToDelete != null)
            {
                _customizationNode.RemoveChild(nodeToDelete);
                ShowUnRemoved(selectedNode);
                treeView1_AfterSelect(null, null);
                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Lets the user pick registry controls and appends one e3Control per pick to the selected
        /// custom group's XML element, with the chosen size and separator. The dialog gets no
        /// current control, so it starts with nothing chosen.
        /// </summary>
        private void _addControlLinkLabel_Click(object sender, EventArgs e)
        {
            SelectExplorerControlForm dlg = new SelectExplorerControlForm(_standardItemsDictionary, null);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Expanded first, as for new buttons, so that the rebuild does not drop the new nodes.
                treeView1.SelectedNode.Expand();
                TreeNodeItemTag ti = treeView1.SelectedNode.Tag as TreeNodeItemTag;
                XmlNode parentNode = ti.ItemNode;
                TreeNode newTreeNode = null;

                foreach (string controlId in dlg.ExplorerControlIDs)
                {
                    XmlNode newConfigControl = _configurationDocument.CreateNode(XmlNodeType.Element, "e3Control", "");
                    Util.CreateAttribute(newConfigControl, "e3ControlID", controlId);
                    Util.CreateAttribute(newConfigControl, "size", dlg.ButtonSize);
                    Util.SetAttributeValue(newConfigControl, "separator", dlg.ButtonSeparator);

                    parentNode.AppendChild(newConfigControl);
                    newTreeNode = AddExplorerButton(newConfigControl, treeView1.SelectedNode);
                }
                // After the loop the last added control is selected.
                treeView1.SelectedNode = newTreeNode;
                newTreeNode.EnsureVisible();

                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Appends one button element per add-in chosen in the dialog to the selected custom
        /// group's XML element and adds its tree node. Each button stores the reference, add-in id,
        /// size and separator.
        /// </summary>
        private void _newButtonLinkLabel_Click(object sender, EventArgs e)
        {
            AddinPropertiesForm dlg = new AddinPropertiesForm(_lastArchive, _path, false);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                TreeNode node = treeView1.SelectedNode;
                // Expanded before the buttons are added, as in the other add handlers, so that an
                // unexpanded group is rebuilt first.
                node.Expand();
                TreeNodeItemTag ti = treeView1.SelectedNode.Tag as TreeNodeItemTag;


                // The group's ItemNode is where its controls live: an addGroup entry for a group
                // on a standard tab, a group element for a group on a custom tab.
                XmlNode parentNode = ti.ItemNode;
                TreeNode newTreeNode = null;
                foreach (string addinId in dlg.AddinIds)
                {
                    XmlNode newConfigButton = _configurationDocument.CreateNode(XmlNodeType.Element, "button", "");
                    Util.CreateAttribute(newConfigButton, "reference", dlg.Reference);
                    Util.CreateAttribute(newConfigButton, "size", dlg.ButtonSize);
                    Util.CreateAttribute(newConfigButton, "addInID", addinId);
                    Util.SetAttributeValue(newConfigButton, "separator", dlg.ButtonSeparator);
                    parentNode.AppendChild(newConfigButton);
                    newTreeNode = AddCustomButton(newConfigButton, node);
                    treeView1.SelectedNode = newTreeNode;
                    newTreeNode.EnsureVisible();
                }
                SetDocumentDirty();
            }
            _lastArchive = dlg.Reference;
        }

        /// <summary>
        /// The tab's kind decides where the new group goes. A standard tab has an id, so an
        /// addGroup entry naming it with e3TabID is appended to Customizations. A custom addTab
        /// element has no id, so a group element is appended inside it. Example: on standard tab T
        /// the entry is an addGroup with that caption and e3TabID T.
        /// </summary>
        private void _newGroupLinkLabel_Click(object sender, EventArgs e)
        {
            treeView1.SelectedNode.Expand();
            TreeNodeItemTag ti = treeView1.SelectedNode.Tag as TreeNodeItemTag;
            // GetTabGroups gives the choices for insertWith. For a custom tab the map is empty.
            GroupPropertiesForm dlg = new GroupPropertiesForm(null, GetTabGroups(ti.ItemNode));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                XmlNode tabNode = ti.ItemNode;
                if (tabNode.Attributes["id"] != null)
                {
                    XmlNode newConfigGroup = _configurationDocument.CreateNode(XmlNodeType.Element, "addGroup", "");
                    Util.CreateAttribute(newConfigGroup, "caption", dlg.Caption);
                    Util.CreateAttribute(newConfigGroup, "e3TabID", tabNode.Attributes["id"].Value);
                    if (dlg.InsertWith != null)
                        Util.CreateAttribute(newConfigGroup, "insertWith", dlg.InsertWith.Attributes["id"].Value);
                    _customizationNode.AppendChild(newConfigGroup);
                    TreeNode newTreeNode = AddCustomGroup(newConfigGroup, treeView1.SelectedNode);
                    treeView1.SelectedNode = newTreeNode;
                    newTreeNode.EnsureVisible();
                }
                else
                {
                    XmlNode newCustomGroup = _configurationDocument.CreateNode(XmlNodeType.Element, "group", "");
                    Util.CreateAttribute(newCustomGroup, "caption", dlg.Caption);
                    tabNode.AppendChild(newCustomGroup);
                    TreeNode newTreeNode = AddCustomGroup(newCustomGroup, treeView1.SelectedNode);
                    treeView1.SelectedNode = newTreeNode;
                    newTreeNode.EnsureVisible();
                }
                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Hides a standard tab, group or control by appending a remove entry, then grays the node.
        /// A group entry also records its parent tab's id as e3TabID, and a control entry records
        /// its parent container's id as e3ContainerID. This is the same pair that
        /// _includeTabLinkLabel_Click matches to undo the hide.
        /// </summary>
        private void _removeLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            XmlNode newConfigElement = null;
            if (node.Name == "tab")
            {
                newConfigElement = _configurationDocument.CreateNode(XmlNodeType.Element, "removeTab", "");
                Util.CreateAttribute(newConfigElement, "e3TabID", node.Attributes["id"].Value);
            }
            else if (node.Name == "group")
            {
                newConfigElement = _configurationDocument.CreateNode(XmlNodeType.Element, "removeGroup", "");
                Util.CreateAttribute(newConfigElement, "e3GroupID", node.Attributes["id"].Value);
                TreeNodeItemTag tip = selectedNode.Parent.Tag as TreeNodeItemTag;
                Util.CreateAttribute(newConfigElement, "e3TabID", tip.ItemNode.Attributes["id"].Value);
            }
            else
            {
                newConfigElement = _configurationDocument.CreateNode(XmlNodeType.Element, "removeControl", "");
                Util.CreateAttribute(newConfigElement, "e3ControlID", node.Attributes["id"].Value);
                TreeNodeItemTag ti2 = selectedNode.Parent.Tag as TreeNodeItemTag;
                Util.CreateAttribute(newConfigElement, "e3ContainerID", ti2.ItemNode.Attributes["id"].Value);
            }
            _customizationNode.AppendChild(newConfigElement);
            ShowRemoved(selectedNode);
            treeView1_AfterSelect(null, null);
            SetDocumentDirty();
        }

        /// <summary>
        /// Replaces a registry control inside a custom group. The tree node holds the registry
        /// control, so the e3Control element with the same e3ControlID is first found in the
        /// group's XML and given to the dialog as the current settings.
        /// </summary>
        private void _controlPropertiesLinkLabel_LinkClick(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            TreeNodeItemTag tic = selectedNode.Parent.Tag as TreeNodeItemTag;
            XmlNode parentNode = tic.ItemNode;
            string controlId = Util.GetAttributeValue(node, "id");
            if (controlId == null)
                return;

            XmlNode configNode = null;
            foreach (XmlNode configChild in parentNode)
            {
                if (configChild.Name != "e3Control")
                    continue;
                string id = Util.GetAttributeValue(configChild, "e3ControlID");
                if (id == controlId)
                {
                    configNode = configChild;
                    break;
                }
            }
            SelectExplorerControlForm dlg = new SelectExplorerControlForm(_standardItemsDictionary, configNode);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The edit dialog returns a list of ids, and only the first one is used.
                Util.SetAttributeValue(configNode, "e3ControlID", dlg.ExplorerControlIDs[0]);
                Util.SetAttributeValue(configNode, "size", dlg.ButtonSize);
                Util.SetAttributeValue(configNode, "separator", dlg.ButtonSeparator);
                XmlNode xmlControl = GetNode(dlg.ExplorerControlIDs[0]);
                // The tree node is tagged again with the new registry control, so later lookups by
                // id find the e3Control element that was just rewritten.
                ti.ItemNode = xmlControl;
                treeView1.SelectedNode.Text = Util.GetAttributeValue(xmlControl, "caption", "control");
                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Edits a custom add-in button in place: the reference, add-in id, size and separator are
        /// written back to its element, and the caption is looked up again from the add-in.
        /// </summary>
        private void _buttonPropertiesLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            AddinPropertiesForm dlg = new AddinPropertiesForm(node, _path, false);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string reference = dlg.Reference;
                string addinId = dlg.AddinIds[0];
                Util.SetAttributeValue(node, "reference", reference);
                Util.SetAttributeValue(node, "addInID", addinId);
                Util.SetAttributeValue(node, "size", dlg.ButtonSize);
                Util.SetAttributeValue(node, "separator", dlg.ButtonSeparator);
                treeView1.SelectedNode.Text = Util.GetCustomButtonAttribute(_path, reference, addinId, "caption");
                SetDocumentDirty();
            }
            _lastArchive = dlg.Reference;
        }

        /// <summary>
        /// Edits a custom group's caption and insert position. The group's XML element is not
        /// moved; only its insertWith attribute changes. The tree node is moved to match: before
        /// the chosen group when one is set, or to the end when the setting was cleared.
        /// </summary>
        private void _groupPropertiesLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            TreeNodeItemTag tip = treeView1.SelectedNode.Parent.Tag as TreeNodeItemTag;
            GroupPropertiesForm dlg = new GroupPropertiesForm(node, GetTabGroups(tip.ItemNode));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Util.SetAttributeValue(node, "caption", dlg.Caption);
                bool reordered = false;
                if (dlg.InsertWith != null)
                {
                    reordered = true;
                    Util.SetAttributeValue(node, "insertWith", dlg.InsertWith.Attributes["id"].Value);
                }
                else if (node.Attributes["insertWith"] != null)
                {
                    reordered = true;
                    Util.DeleteAttribute(node, "insertWith");
                }

                selectedNode.Text = dlg.Caption;
                if (reordered)
                {
                    TreeNode parentNode = selectedNode.Parent;
                    parentNode.Nodes.Remove(selectedNode);
                    if (dlg.InsertWith != null)
                        parentNode.Nodes.Insert(parentNode.Nodes.IndexOf(FindNodeWithTag(parentNode.Nodes, dlg.InsertWith)), selectedNode);
                    else
                        parentNode.Nodes.Add(selectedNode);
                }
                SetDocumentDirty();
            }
        }

        /// <summary>
        /// Same flow as the group properties for a custom tab, plus its condition, which is set or
        /// deleted. A change to the condition alone does not move the tree node; only an insertWith
        /// change does.
        /// </summary>
        private void _tabPropertiesLinkLabel_Click(object sender, EventArgs e)
        {
            TreeNode selectedNode = treeView1.SelectedNode;
            if (selectedNode == null) //someone pressed the right mouse button and still no node is selected
                return;
            TreeNodeItemTag ti = selectedNode.Tag as TreeNodeItemTag;
            XmlNode node = ti.ItemNode;

            TabPropertiesForm dlg = new TabPropertiesForm(node, GetNodesByType("insertCondition"), GetNodesByType("tab"), GetNodesByType("tabGroup"));
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Util.SetAttributeValue(node, "caption", dlg.Caption);
                bool reordered = false;
                if (dlg.Condition != null)
                {
                    Util.SetAttributeValue(node, "condition", dlg.Condition.Attributes["id"].Value);
                }
                else if (node.Attributes["condition"] != null)
                {
                    Util.DeleteAttribute(node, "condition");
                }
                if (dlg.InsertWith != null)
                {
                    reordered = true;
                    Util.SetAttributeValue(node, "insertWith", dlg.InsertWith.Attributes["id"].Value);
                }
                else if (node.Attributes["insertWith"] != null)
                {
                    reordered = true;
                    Util.DeleteAttribute(node, "insertWith");
                }

                selectedNode.Text = dlg.Caption;
                if (reordered)
                {
                    _rootTabsNode.Nodes.Remove(selectedNode);
                    if (dlg.InsertWith != null)
                        _rootTabsNode.Nodes.Insert(_rootTabsNode.Nodes.IndexOf(FindNodeWithTag(_rootTabsNode.Nodes, dlg.InsertWith)), selectedNode);
                    else
                        _rootTabsNode.Nodes.Add(selectedNode);
                }
                SetDocumentDirty();
            }
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// _dragNode, _dragParent and _dragIdx record the dragged node, its parent and its starting
        /// index, so that DragLeave can put it back and DragDrop can find the XML container.
        /// </summary>
        TreeNode _dragNode = null;
        TreeNode _dragParent = null;
        int _dragIdx;

        /// <summary>
        /// Starts a move drag only for nodes that CanMove allows. The fields are set before
        /// DoDragDrop, because DragOver and DragDrop read them while the drag runs.
        /// </summary>
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode evtNode = e.Item as TreeNode;
            if (!CanMove(evtNode)) return; // do not allow to drag unmoveable nodes

            _dragNode = evtNode;
            _dragParent = evtNode.Parent;
            _dragIdx = evtNode.Index;

            treeView1.DoDragDrop(_dragNode, DragDropEffects.Move);
        }

        /// <summary>
        /// DragOver has already moved the tree node, and this copies its final index into the
        /// parent's XML. Custom groups and buttons move their own element. Registry groups and
        /// controls move the e3Group or e3Control that references them. The mapping assumes the
        /// parent element's child nodes line up one to one with the tree children.
        /// </summary>
        private void treeView1_DragDrop(object sender, DragEventArgs e)
        {
            TreeNodeItemTag parentTag = _dragParent.Tag as TreeNodeItemTag;
            TreeNodeItemTag dragNodeTag = _dragNode.Tag as TreeNodeItemTag;
            XmlNode xmlParent = parentTag.ItemNode;
            XmlNode nodeToChange = null;
            switch (dragNodeTag.ItemType)
            {
                case ApplicationItemType.CustomGroupOnCustomTab:
                case ApplicationItemType.CustomControl:
                    nodeToChange = dragNodeTag.ItemNode;
                    break;
                case ApplicationItemType.StandardControlOnCustomGroup:
                    foreach (XmlNode childNode in xmlParent)
                    {
                        if (childNode.Name == "e3Control" && childNode.Attributes["e3ControlID"].Value == dragNodeTag.ItemNode.Attributes["id"].Value)
                        {
                            nodeToChange = childNode;
                            break;
                        }
                    }
                    break;
                case ApplicationItemType.StandardGroupOnCustomTab:
                    foreach (XmlNode childNode in xmlParent)
                    {
                        if (childNode.Name == "e3Group" && childNode.Attributes["e3GroupID"].Value == dragNodeTag.ItemNode.Attributes["id"].Value)
                        {
                            nodeToChange = childNode;
                            break;
                        }
                    }
                    break;
            }
            xmlParent.RemoveChild(nodeToChange);
            // The element is taken out, then put back at the tree index. Example: siblings A, B,
            // C, D with A dragged over C give tree B, C, A, D at index 2; in the XML, A is removed
            // to leave B, C, D and is inserted before child 2, D, giving B, C, A, D.
            if (_dragNode.Index == 0)
                xmlParent.InsertBefore(nodeToChange, xmlParent.ChildNodes[0]);
            else
                if (_dragNode.Index == _dragParent.Nodes.Count - 1) //Last item
                xmlParent.AppendChild(nodeToChange);
            else
                xmlParent.InsertBefore(nodeToChange, xmlParent.ChildNodes[_dragNode.Index]);
            CleanupAfterDrag();
            SetDocumentDirty();
        }

        /// <summary>
        /// The node is moved live during DragOver, so leaving the tree puts it back at the parent
        /// and index recorded when the drag started.
        /// </summary>
        private void treeView1_DragLeave(object sender, EventArgs e)
        {
            if (_dragNode == null) return;

            _dragNode.Remove();
            // put node back in old spot
            _dragParent.Nodes.Insert(_dragIdx, _dragNode);
            CleanupAfterDrag();
        }

        /// <summary>
        /// Moves the dragged node live to the index of the sibling under the pointer. Nodes with
        /// another parent are ignored, but Move is still allowed over them, so a drop there keeps
        /// the position from the last valid hover.
        /// </summary>
        private void treeView1_DragOver(object sender, DragEventArgs e)
        {
            Point pt = treeView1.PointToClient(new Point(e.X, e.Y));
            TreeNode overNode = treeView1.GetNodeAt(pt);
            if (_dragNode == null) return;
            e.Effect = DragDropEffects.Move;

            // Don't want to move past or outside target node
            if (overNode == null || overNode == _dragNode || overNode.Parent != _dragNode.Parent) return;

            // Store value in case we try to put it after the last node
            int newIndex = overNode.Index;
            // BeginUpdate and EndUpdate stop the tree from redrawing between removing and
            // reinserting the node.
            treeView1.BeginUpdate();
            _dragNode.Remove();

            // Determine where to insert the node we're moving
            TreeNodeCollection insertCol = overNode.Parent == null ? treeView1.Nodes : overNode.Parent.Nodes;
            insertCol.Insert(newIndex, _dragNode);
            treeView1.EndUpdate();

            // Make the node being dragged the currently selected node
            treeView1.SelectedNode = _dragNode;

            // Make sure the parent of the drop node and the new neighbors are visible
            TreeNode neighborNode = _dragNode.PrevVisibleNode;
            if (neighborNode != null) neighborNode.EnsureVisible();

            neighborNode = _dragNode.NextVisibleNode;
            if (neighborNode != null) neighborNode.EnsureVisible();
        }

        /// <summary>
        /// A node can be dragged only when its parent is a custom tab or a custom group, so only
        /// groups on custom tabs and controls in custom groups move. Nodes with a null parent, and
        /// children of untagged roots, cannot be dragged.
        /// </summary>
        private bool CanMove(TreeNode node)
        {
            if (node == null || node.Parent == null)
                return false;
            TreeNodeItemTag ti = node.Parent.Tag as TreeNodeItemTag;
            if (ti == null)
                return false;

            return ti.ItemType == ApplicationItemType.CustomGroupOnCustomTab || ti.ItemType == ApplicationItemType.CustomGroupOnStandardTab || ti.ItemType == ApplicationItemType.CustomTab;
        }

        private void CleanupAfterDrag()
        {
            // Reselects the moved node, whose selection can be lost by the remove and insert
            // during the drag. The fields are then cleared so that a later DragLeave does nothing.
            treeView1.SelectedNode = _dragNode; //Make sure the drag node is still selected even when moved.
            _dragParent = null;
            _dragNode = null;
        }

        #endregion

        /// <summary>
        /// Registry id of the application menu, which the constructor looks up for the application
        /// menu root.
        /// </summary>
        private string _applicationMenuID = "E3_ApplicationMenu";

        /// <summary>
        /// "Standard" items come from the registry and "Custom" items from the configuration
        /// document. The "On" part names the container kind. Together they decide the offered
        /// actions, the expand routine and where the XML for an edit is written.
        /// </summary>
        private enum ApplicationItemType
        {
            StandardTab,
            CustomTab,
            StandardGroupOnStandardTab,
            StandardGroupOnCustomTab,
            CustomGroupOnStandardTab,
            CustomGroupOnCustomTab,
            StandardControlOnStandardContainer,
            StandardControlOnCustomGroup,
            CustomControl,
            CustomExtension,
            ContextMenu,
            ApplicationMenu
        }
    }
}
#pragma warning restore 1591
