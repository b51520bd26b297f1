/*
 * Edits the resources part of an XML configuration document through a WinForms page: help
 * location, basemap files, data connections, custom email text and custom service URLs. The
 * constructor finds and caches the needed nodes under E3Config, creating missing Basemaps,
 * EmailContent and Services nodes, then fills the controls and both lists. Each event handler
 * writes its change straight into those cached nodes, or into the separate connections document,
 * and then raises DocumentModified through SetDocumentDirty. Adding or removing a basemap also
 * copies or deletes files in the "basemaps" folder under the configuration path. Connection list
 * items carry their XmlNode in Tag, so a removal acts on the connections document itself.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using ApplicationConfigurationManager.Properties;

namespace ApplicationConfigurationManager
{
    /// <summary>
    /// Represents a page for customizing resources in the ArcGIS Explorer configuration.
    /// </summary>
    public class ResourcesPageControl : ESRI.ArcGIS.Desktop.Framework.Globalization.UserControl
    {
        /// <summary>
        /// Designer container that owns imageList1; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnRemoveConnection;
        private System.Windows.Forms.Button btnRemoveBasemap;
        private System.Windows.Forms.Button btnAddConnection;
        private System.Windows.Forms.ListView listViewConnections;
        private System.Windows.Forms.Button btnAddBasemap;
        private ExplorerCore.LineControl lineControl4;
        private ExplorerCore.LineControl lineControl3;
        private System.Windows.Forms.ListView listViewBasemaps;
        private System.Windows.Forms.CheckBox chkESRIBasemaps;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnCategory;
        private System.Windows.Forms.TextBox txtHelpPath;
        private System.Windows.Forms.CheckBox chkLocalHelp;
        private System.Windows.Forms.Label label2;
        private ExplorerCore.LineControl lineControl1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnEditEmailContent;
        private ExplorerCore.LineControl lineControl2;
        private System.Windows.Forms.CheckBox chkCustomEmailContent;
        private System.Windows.Forms.Label label4;
        private ExplorerCore.LineControl lineControl5;
        private System.Windows.Forms.Button btnCustomServices;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Shared configuration document. The handlers edit it in place, and the page never saves
        /// it.
        /// </summary>
        private XmlDocument _configurationDocument;
        /// <summary>
        /// Separate connections document. Its GeodatabaseConnections and WebConnections children
        /// feed listViewConnections.
        /// </summary>
        private XmlDocument _connectionsXML;
        /// <summary>
        /// Only used to test whether the document has a Resources/ResourceCenter node; when it
        /// doesn't, every node field below stays null.
        /// </summary>
        private XmlNode _resourceCenterNode;
        private XmlNode _basemapsNode;
        /// <summary>
        /// The E3Config root element, which carries the useLocalHelp and helpUrl attributes.
        /// </summary>
        private XmlNode _baseNode;
        private XmlNode _emailNode;
        private XmlNode _servicesNode;
        private XmlNode _placeFinderServiceNode;
        private XmlNode _addressLocatorServiceNode;
        private XmlNode _routeServiceNode;
        /// <summary>
        /// Configuration folder. Basemap files and their images are copied into its "basemaps"
        /// subfolder, and its configuration name labels basemaps that have no category.
        /// </summary>
        private string _path;

        /// <summary>
        /// Raised after every edit the page makes. Nothing can subscribe before the constructor
        /// returns, so changes the constructor triggers raise nothing.
        /// </summary>
        public event EventHandler DocumentModified;

        /// <summary>
        /// Win32 call from uxtheme.dll; the constructor passes "explorer" to give both list views
        /// the Explorer look.
        /// </summary>
        [DllImport("uxtheme", CharSet = CharSet.Unicode)]
        public extern static Int32 SetWindowTheme(IntPtr hWnd, String textSubAppName, String textSubIdList);

        /// <summary>
        /// Releases the designer container and its components, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout. Most properties come from the resource file by control name.
        /// The imageList1 key order fixes the indices that GetImageIndex returns, and LabelEdit on
        /// listViewBasemaps lets the user rename the first (category) column.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResourcesPageControl));
            this.panel2 = new ESRI.ArcGIS.Desktop.Framework.Globalization.Panel();
            this.btnCustomServices = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.txtHelpPath = new System.Windows.Forms.TextBox();
            this.chkLocalHelp = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnRemoveConnection = new System.Windows.Forms.Button();
            this.btnRemoveBasemap = new System.Windows.Forms.Button();
            this.btnEditEmailContent = new System.Windows.Forms.Button();
            this.btnAddConnection = new System.Windows.Forms.Button();
            this.listViewConnections = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lineControl5 = new ExplorerCore.LineControl();
            this.btnAddBasemap = new System.Windows.Forms.Button();
            this.lineControl2 = new ExplorerCore.LineControl();
            this.lineControl4 = new ExplorerCore.LineControl();
            this.lineControl1 = new ExplorerCore.LineControl();
            this.lineControl3 = new ExplorerCore.LineControl();
            this.listViewBasemaps = new System.Windows.Forms.ListView();
            this.columnCategory = new System.Windows.Forms.ColumnHeader();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.chkCustomEmailContent = new System.Windows.Forms.CheckBox();
            this.chkESRIBasemaps = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.Window;
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.tableLayoutPanel2);
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Controls.Add(this.btnCustomServices);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label14);
            this.panel2.Controls.Add(this.label13);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.linkLabel1);
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Controls.Add(this.chkLocalHelp);
            this.panel2.Controls.Add(this.btnRemoveConnection);
            this.panel2.Controls.Add(this.btnRemoveBasemap);
            this.panel2.Controls.Add(this.btnAddConnection);
            this.panel2.Controls.Add(this.listViewConnections);
            this.panel2.Controls.Add(this.lineControl5);
            this.panel2.Controls.Add(this.btnAddBasemap);
            this.panel2.Controls.Add(this.lineControl2);
            this.panel2.Controls.Add(this.lineControl4);
            this.panel2.Controls.Add(this.lineControl1);
            this.panel2.Controls.Add(this.lineControl3);
            this.panel2.Controls.Add(this.listViewBasemaps);
            this.panel2.Controls.Add(this.chkESRIBasemaps);
            this.panel2.Name = "panel2";
            // 
            // btnCustomServices
            // 
            resources.ApplyResources(this.btnCustomServices, "btnCustomServices");
            this.btnCustomServices.Name = "btnCustomServices";
            this.btnCustomServices.UseVisualStyleBackColor = true;
            this.btnCustomServices.Click += new System.EventHandler(this.btnCustomServices_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabel1
            // 
            this.linkLabel1.ActiveLinkColor = System.Drawing.SystemColors.HotTrack;
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.LinkColor = System.Drawing.SystemColors.HotTrack;
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.VisitedLinkColor = System.Drawing.SystemColors.HotTrack;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // txtHelpPath
            // 
            resources.ApplyResources(this.txtHelpPath, "txtHelpPath");
            this.txtHelpPath.Name = "txtHelpPath";
            this.txtHelpPath.TextChanged += new System.EventHandler(this.txtHelpPath_TextChanged);
            // 
            // chkLocalHelp
            // 
            resources.ApplyResources(this.chkLocalHelp, "chkLocalHelp");
            this.chkLocalHelp.Name = "chkLocalHelp";
            this.chkLocalHelp.UseVisualStyleBackColor = true;
            this.chkLocalHelp.CheckedChanged += new System.EventHandler(this.chkLocalHelp_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btnRemoveConnection
            // 
            resources.ApplyResources(this.btnRemoveConnection, "btnRemoveConnection");
            this.btnRemoveConnection.Name = "btnRemoveConnection";
            this.btnRemoveConnection.UseVisualStyleBackColor = true;
            this.btnRemoveConnection.Click += new System.EventHandler(this.btnRemoveConnection_Click);
            // 
            // btnRemoveBasemap
            // 
            resources.ApplyResources(this.btnRemoveBasemap, "btnRemoveBasemap");
            this.btnRemoveBasemap.Name = "btnRemoveBasemap";
            this.btnRemoveBasemap.UseVisualStyleBackColor = true;
            this.btnRemoveBasemap.Click += new System.EventHandler(this.btnRemoveBasemap_Click);
            // 
            // btnEditEmailContent
            // 
            resources.ApplyResources(this.btnEditEmailContent, "btnEditEmailContent");
            this.btnEditEmailContent.Name = "btnEditEmailContent";
            this.btnEditEmailContent.UseVisualStyleBackColor = true;
            this.btnEditEmailContent.Click += new System.EventHandler(this.btnEditEmailContent_Click);
            // 
            // btnAddConnection
            // 
            resources.ApplyResources(this.btnAddConnection, "btnAddConnection");
            this.btnAddConnection.Name = "btnAddConnection";
            this.btnAddConnection.UseVisualStyleBackColor = true;
            this.btnAddConnection.Click += new System.EventHandler(this.btnAddConnection_Click);
            // 
            // listViewConnections
            // 
            resources.ApplyResources(this.listViewConnections, "listViewConnections");
            this.listViewConnections.FullRowSelect = true;
            this.listViewConnections.LargeImageList = this.imageList1;
            this.listViewConnections.Name = "listViewConnections";
            this.listViewConnections.ShowItemToolTips = true;
            this.listViewConnections.SmallImageList = this.imageList1;
            this.listViewConnections.TileSize = new System.Drawing.Size(310, 22);
            this.listViewConnections.UseCompatibleStateImageBehavior = false;
            this.listViewConnections.View = System.Windows.Forms.View.Tile;
            this.listViewConnections.SelectedIndexChanged += new System.EventHandler(this.listViewConnections_SelectedIndexChanged);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "NMF_File16.png");
            this.imageList1.Images.SetKeyName(1, "GISserver16.png");
            this.imageList1.Images.SetKeyName(2, "MultiUserGeodatabase16.png");
            this.imageList1.Images.SetKeyName(3, "rss32.png");
            this.imageList1.Images.SetKeyName(4, "PersonalGeodatabase16.png");
            this.imageList1.Images.SetKeyName(5, "ArcIMSserver16.png");
            this.imageList1.Images.SetKeyName(6, "WMSserver16.png");
            // 
            // lineControl5
            // 
            resources.ApplyResources(this.lineControl5, "lineControl5");
            this.lineControl5.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lineControl5.Name = "lineControl5";
            // 
            // btnAddBasemap
            // 
            resources.ApplyResources(this.btnAddBasemap, "btnAddBasemap");
            this.btnAddBasemap.Name = "btnAddBasemap";
            this.btnAddBasemap.UseVisualStyleBackColor = true;
            this.btnAddBasemap.Click += new System.EventHandler(this.btnAddBasemap_Click);
            // 
            // lineControl2
            // 
            resources.ApplyResources(this.lineControl2, "lineControl2");
            this.lineControl2.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lineControl2.Name = "lineControl2";
            // 
            // lineControl4
            // 
            resources.ApplyResources(this.lineControl4, "lineControl4");
            this.lineControl4.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lineControl4.Name = "lineControl4";
            // 
            // lineControl1
            // 
            resources.ApplyResources(this.lineControl1, "lineControl1");
            this.lineControl1.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lineControl1.Name = "lineControl1";
            // 
            // lineControl3
            // 
            resources.ApplyResources(this.lineControl3, "lineControl3");
            this.lineControl3.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.lineControl3.Name = "lineControl3";
            // 
            // listViewBasemaps
            // 
            resources.ApplyResources(this.listViewBasemaps, "listViewBasemaps");
            this.listViewBasemaps.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnCategory,
            this.columnName});
            this.listViewBasemaps.FullRowSelect = true;
            this.listViewBasemaps.LabelEdit = true;
            this.listViewBasemaps.Name = "listViewBasemaps";
            this.listViewBasemaps.TileSize = new System.Drawing.Size(228, 22);
            this.listViewBasemaps.UseCompatibleStateImageBehavior = false;
            this.listViewBasemaps.View = System.Windows.Forms.View.Details;
            this.listViewBasemaps.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listViewBasemaps_AfterLabelEdit);
            this.listViewBasemaps.SelectedIndexChanged += new System.EventHandler(this.listViewBasemaps_SelectedIndexChanged);
            // 
            // columnCategory
            // 
            resources.ApplyResources(this.columnCategory, "columnCategory");
            // 
            // columnName
            // 
            resources.ApplyResources(this.columnName, "columnName");
            // 
            // chkCustomEmailContent
            // 
            resources.ApplyResources(this.chkCustomEmailContent, "chkCustomEmailContent");
            this.chkCustomEmailContent.Name = "chkCustomEmailContent";
            this.chkCustomEmailContent.UseVisualStyleBackColor = true;
            this.chkCustomEmailContent.CheckedChanged += new System.EventHandler(this.chkCustomEmailContent_CheckedChanged);
            // 
            // chkESRIBasemaps
            // 
            resources.ApplyResources(this.chkESRIBasemaps, "chkESRIBasemaps");
            this.chkESRIBasemaps.Name = "chkESRIBasemaps";
            this.chkESRIBasemaps.UseVisualStyleBackColor = true;
            this.chkESRIBasemaps.CheckedChanged += new System.EventHandler(this.chkESRIBasemaps_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.txtHelpPath, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.btnEditEmailContent, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.chkCustomEmailContent, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // ResourcesPageControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.Controls.Add(this.panel2);
            this.Name = "ResourcesPageControl";
            this.Resize += new System.EventHandler(this.ResourcesPageControl_Resize);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Raises DocumentModified only when there is at least one subscriber, so calling it with
        /// no listeners is harmless.
        /// </summary>
        private void SetDocumentDirty()
        {
            if (DocumentModified != null)
            {
                DocumentModified(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The order of steps matters. Each checkbox or text assignment below can fire its change
        /// handler at once, and those handlers write to the node fields, so every node is assigned
        /// before the control that uses it.
        /// </summary>
        public ResourcesPageControl(XmlDocument configurationDocument, XmlDocument connectionsXML, string path)
        {
            InitializeComponent();

            // SetWindowTheme is used to ensure that the ListView control has stylistic consistency across all supported versions of Windows. 
            SetWindowTheme(this.listViewConnections.Handle, "explorer", null);
            SetWindowTheme(this.listViewBasemaps.Handle, "explorer", null);

            // Check for RTL
            if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
            {
                // Mirrors the list icons for right-to-left layouts and left-aligns the file-name
                // column.
                ESRI.ArcGIS.Desktop.Framework.Globalization.RTLHelper.ImageListFlipX(imageList1);
                this.listViewBasemaps.Columns[1].TextAlign = HorizontalAlignment.Left;
            }

            this._configurationDocument = configurationDocument;
            this._connectionsXML = connectionsXML;
            this._path = path;

            this._resourceCenterNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/ResourceCenter");
            // When ResourceCenter is missing, the constructor stops early. The lists stay empty
            // and the later node fields stay unset.
            if (this._resourceCenterNode == null)
            {
                return;
            }
            
            this._baseNode = this._configurationDocument.SelectSingleNode("E3Config");
            // The comparison is exact and case-sensitive, so "True" or "TRUE" leaves local help
            // unchecked. The handlers below write only lowercase values.
            chkLocalHelp.Checked = Util.GetAttributeValue(this._baseNode, "useLocalHelp", "false") == "true";

            string helpUrl = Util.GetAttributeValue(this._baseNode, "helpUrl", "http://webhelp.esri.com/arcgisexplorer/900/");
            // Setting Text fires txtHelpPath_TextChanged, which writes the value back to helpUrl.
            // When the attribute is missing, the default URL is written into the document.
            txtHelpPath.Text = helpUrl;
            txtHelpPath.Enabled = chkLocalHelp.Checked;

            // Creating a missing Basemaps node requires E3Config/Resources to exist.
            this._basemapsNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/Basemaps");
            if (this._basemapsNode == null)
            {
                // A file without a Basemaps node gains an empty one, as for EmailContent below.
                this._basemapsNode = this._configurationDocument.SelectSingleNode("E3Config/Resources").AppendChild(this._configurationDocument.CreateElement("Basemaps"));
            }

            // Convert.ToBoolean accepts only "true" or "false" in any letter case. Any other
            // attribute text throws FormatException here.
            this.chkESRIBasemaps.Checked = Convert.ToBoolean(Util.GetAttributeValue(this._basemapsNode, "includeE3Basemaps", "true"));

            this._emailNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/EmailContent");
            if (this._emailNode == null)
            {
                // if the old file format is being used there may not be a node for custom email content.  In this case, this
                // will create a new empty node for email content.
                this._emailNode = Util.CreateEmailNode(this._configurationDocument.SelectSingleNode("E3Config/Resources"));
            }
            // Also sets btnEditEmailContent.Enabled through its change handler, but only when the
            // value actually changes to true.
            this.chkCustomEmailContent.Checked = Convert.ToBoolean(Util.GetAttributeValue(this._emailNode, "useCustomContent", "false"));

            this._servicesNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/Services");
            if (this._servicesNode == null)
            {
                // If old file is being used this will create a new node
                this._servicesNode = Util.CreateServicesNode(this._configurationDocument.SelectSingleNode("E3Config/Resources"));
            }

            // These three are plain lookups with no fallback. Each stays null if its element is
            // absent under Services.
            this._placeFinderServiceNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/Services/PlaceFinderService");
            this._addressLocatorServiceNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/Services/AddressLocatorService");
            this._routeServiceNode = this._configurationDocument.SelectSingleNode("E3Config/Resources/Services/RoutingService");

            // Both lists are filled after all node fields are set, because the basemap list reads
            // _basemapsNode.
            UpdateBasemapsList();
            UpdateConnectionsList();

            // Tiles are made 25 pixels narrower than the list. For example, a 335-pixel list gives
            // 310-pixel tiles.
            this.listViewConnections.TileSize = new Size(listViewConnections.Width - 25, listViewConnections.TileSize.Height);
        }
        
        #region Basemaps

        /// <summary>
        /// Rebuilds the basemap list from scratch, one row per child of the Basemaps node. Column 0
        /// is the category and column 1 is the file attribute, which the remove and rename handlers
        /// read back as SubItems[1].
        /// </summary>
        private void UpdateBasemapsList()
        {
            listViewBasemaps.Items.Clear();
            string fileName;
            string category;
            ListViewItem item;

            // Every child node gets a row, whatever its element name.
            foreach (XmlNode baseMapNode in this._basemapsNode)
            {
                fileName = Util.GetAttributeValue(baseMapNode, "file", "");
                category = Util.GetAttributeValue(baseMapNode, "category", null);
                // Without a category attribute, the row is labelled with the configuration name
                // derived from _path.
                if (category == null)
                {
                    item = new ListViewItem(Util.GetConfigurationName(this._path));
                }
                else
                {
                    item = new ListViewItem(category);
                }
                item.ImageIndex = 0;
                item.SubItems.Add(fileName);
                listViewBasemaps.Items.Add(item);
            }
        }

        /// <summary>
        /// Lets the user pick one or more map files and copies each into the basemaps folder. Files
        /// that are new get registered in the Basemaps node.
        /// </summary>
        private void btnAddBasemap_Click(object sender, EventArgs e)
        {
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string explorerPath = Path.Combine(documentsPath, Resources.ExplorerFolder);
            string myMapsPath = Path.Combine(explorerPath, Resources.MyBasemaps);
            DirectoryInfo myMapsDir = new DirectoryInfo(myMapsPath);
            DirectoryInfo explorerDir = new DirectoryInfo(explorerPath);

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Resources.MapsFilter;
            openFileDialog.Multiselect = true;
            // The dialog opens in the first folder that exists: the basemaps folder under the
            // Explorer documents folder, then the Explorer folder, then Documents.
            if (myMapsDir.Exists)
            {
                openFileDialog.InitialDirectory = myMapsPath;
            }
            else if (explorerDir.Exists)
            {
                openFileDialog.InitialDirectory = explorerPath;
            }
            else
            {
                openFileDialog.InitialDirectory = documentsPath;
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (string name in openFileDialog.FileNames)
                {
                    FileInfo physicalFile = new FileInfo(name);
                    // This is the destination inside the configuration's basemaps folder, not the
                    // picked file.
                    FileInfo toFile = new FileInfo(Path.Combine(this._path, "basemaps") + "/" + physicalFile.Name);
                    // The prompt shows both file names with their last-write times. Answering No
                    // skips only this file and leaves the rest of the selection going.
                    if (toFile.Exists)
                    {
                        string existingInfo = toFile.Name + " (" + toFile.LastWriteTime.ToString() + ")";
                        string selectedInfo = physicalFile.Name + " (" + physicalFile.LastWriteTime.ToString() + ")"; 
                        DialogResult result = MessageBox.Show(string.Format(Resources.ReplaceAddinConfirmation, existingInfo, selectedInfo), 
                            Resources.ReplaceAddinCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (result == DialogResult.No)
                        {
                            continue;
                        }
                    }

                    // The file is copied, then any matching .png beside it, and only then is an
                    // addBasemap element with the file name appended, unless one already names it.
                    Util.CopyFile(physicalFile, Path.Combine(this._path, "basemaps") + "/" + physicalFile.Name);
                    CopyBasemapImage(physicalFile);
                    // When the file was already registered, for example on a replace, the file is
                    // overwritten but no second element is added.
                    if (FindBasemap(physicalFile.Name) != null)
                        continue;

                    XmlNode newBaseMapNode = this._configurationDocument.CreateNode(XmlNodeType.Element, "addBasemap", "");
                    Util.CreateAttribute(newBaseMapNode, "file", physicalFile.Name);
                    this._basemapsNode.AppendChild(newBaseMapNode);
                }

                // Runs once after the loop whenever the dialog returned OK, even if every file was
                // skipped.
                this.UpdateBasemapsList();
                SetDocumentDirty();
            }
            openFileDialog.Dispose();
        }

        /// <summary>
        /// Removes only the first selected basemap: its element, its file in the basemaps folder
        /// and any matching .png there, after the user confirms.
        /// </summary>
        private void btnRemoveBasemap_Click(object sender, EventArgs e)
        {
            if (this.listViewBasemaps.SelectedItems.Count == 0) 
            {
                return;
            }

            // SubItems[1] holds the file name that UpdateBasemapsList copied from the file
            // attribute.
            string fileName = this.listViewBasemaps.SelectedItems[0].SubItems[1].Text;
            FileInfo physicalFile = new FileInfo(Path.Combine(this._path, "basemaps") + "/" + fileName);
            DialogResult result = MessageBox.Show(string.Format(Resources.DeleteAddinConfirmation, physicalFile.Name), 
                Resources.DeleteAddinCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                XmlNode deleteNode = null;
                foreach (XmlNode baseMapNode in this._basemapsNode)
                {
                    // Names are matched case-insensitively, and the loop doesn't stop, so with
                    // duplicate entries the last match is removed.
                    if (Util.GetAttributeValue(baseMapNode, "file", "").ToLower() == fileName.ToLower())
                    {
                        deleteNode = baseMapNode;
                    }
                }

                this._basemapsNode.RemoveChild(deleteNode);
                physicalFile.Delete();
                // Passes the file in the basemaps folder, so the .png deleted is the copy beside
                // it, not the original source image.
                DeleteBasemapImage(physicalFile);

                this.UpdateBasemapsList();
                SetDocumentDirty();
            }
        }
        #endregion

        #region Internet Connections

        /// <summary>
        /// Rebuilds the connection list with all geodatabase connections first and then all web
        /// connections, in document order.
        /// </summary>
        private void UpdateConnectionsList()
        {
            listViewConnections.Items.Clear();

            // add geodatabases
            XmlNode geoDatabaseNode = _connectionsXML.SelectSingleNode("ConnectionsSettings/GeodatabaseConnections");
            // Assumes both section nodes exist in the connections document.
            foreach (XmlNode connectionNode in geoDatabaseNode.ChildNodes)
            {
                AddConnectionItem(connectionNode);
            }

            // add url connections
            XmlNode urlNode = _connectionsXML.SelectSingleNode("ConnectionsSettings/WebConnections");
            foreach (XmlNode connectionNode in urlNode.ChildNodes)
            {
                AddConnectionItem(connectionNode);
            }
        }

        /// <summary>
        /// The Name child gives the row text. Geodatabase entries show their Path as a sub-item and
        /// web entries their URL, and a missing path or URL just leaves the sub-item out.
        /// </summary>
        private void AddConnectionItem(XmlNode connectionNode)
        {
            XmlNode nameNode = connectionNode.SelectSingleNode("Name");
            XmlNode pathNode;
            if (connectionNode.Name == "GeodatabaseConnectionInfo")
            {
                pathNode = connectionNode.SelectSingleNode("Path");
            }
            else
            {
                pathNode = connectionNode.SelectSingleNode("URL");
            }

            // add the item
            ListViewItem item = new ListViewItem(nameNode.InnerText);
            if (pathNode != null)
            {
                item.SubItems.Add(pathNode.InnerText);
            }
            // The tag is the node inside _connectionsXML, so btnRemoveConnection_Click can detach
            // it from its parent directly.
            item.Tag = connectionNode;

            item.ImageIndex = GetImageIndex(connectionNode);
                      
            listViewConnections.Items.Add(item);
        }

        /// <summary>
        /// Picks an icon index into imageList1 from the node's element name and its ConnectionType
        /// text.
        /// </summary>
        private int GetImageIndex(XmlNode connectionNode)
        {
            if (connectionNode.Name == "GeodatabaseConnectionInfo")
            {
                XmlNode pathNode = connectionNode.SelectSingleNode("Path");

                // A geodatabase without a Path gets index 2 ("MultiUserGeodatabase16.png"), and
                // one with a Path gets index 4 ("PersonalGeodatabase16.png").
                if (pathNode == null)
                {
                    return 2;
                }
                else
                {
                    return 4;
                }
            }

            // Web connections require a ConnectionType child. The match is exact, so "ims" falls
            // through to the default index 1.
            XmlNode serverNode = connectionNode.SelectSingleNode("ConnectionType");
            switch (serverNode.InnerText)
            {
                case "ArcGISServer":               
                    return 1;
                case "GeoRss":
                    return 3;
                case "Ims":
                    return 5;
                case "Wms":
                    return 6;
            }

            // if its not one of the above types default to arcgis server
            return 1;
        }

        /// <summary>
        /// Offers connections from the user's profile connections file and copies the chosen ones
        /// into _connectionsXML.
        /// </summary>
        private void btnAddConnection_Click(object sender, EventArgs e)
        {
            // Load in connections XML from the user's profile
            XmlDocument document = Util.GetProfileConnectionsXML();
            if (document == null)
            {
                MessageBox.Show(Resources.NoConnectionsError, Resources.NoConnectionsErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }


            XmlNode geoDatabaseNode = document.SelectSingleNode("ConnectionsSettings/GeodatabaseConnections");
            XmlNode webConnectionsNode = document.SelectSingleNode("ConnectionsSettings/WebConnections");

            // A profile file with both sections empty is handled like a missing file: the same
            // message, then nothing else.
            if (geoDatabaseNode.ChildNodes.Count == 0 && webConnectionsNode.ChildNodes.Count == 0)
            {
                //if the file is empty
                MessageBox.Show(Resources.NoConnectionsError, Resources.NoConnectionsErrorCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            ChooseConnectionsForm form = new ChooseConnectionsForm(this._path);
            if (form.ShowDialog() == DialogResult.OK)
            {
                foreach (XmlNode connectionNode in form.SelectedConnections)
                {
                    XmlNode nameNode = connectionNode.SelectSingleNode("Name");
                    bool alreadyExists = false;
                    // Duplicates are found by exact, case-sensitive name against the rows already
                    // shown. A chosen connection that matches one is skipped.
                    foreach (ListViewItem item in listViewConnections.Items)
                    {
                        if (item.Text == nameNode.InnerText)
                        {
                            alreadyExists = true;
                        }
                    }
                    if (!alreadyExists)
                    {
                        // New items are appended to the end of the list. Geodatabase-before-web
                        // ordering returns only on the next rebuild. The item is tagged with the
                        // copy in the connections document, so removing it takes it out there.
                        AddConnectionItem(Util.AddConnection(_connectionsXML, connectionNode));
                    }
                }
                // Raised whenever the dialog returns OK, even when every choice was a duplicate.
                SetDocumentDirty();
            }
            form.Dispose();
        }

        /// <summary>
        /// Detaches every selected connection's node from the connections document, then rebuilds
        /// the list from that document.
        /// </summary>
        private void btnRemoveConnection_Click(object sender, EventArgs e)
        {
            if (this.listViewConnections.SelectedItems.Count == 0)
            {
                return;
            }

            // Only XML nodes change inside the loop. The list items are cleared later by
            // UpdateConnectionsList, so the loop doesn't change the collection it walks.
            foreach (ListViewItem item in listViewConnections.SelectedItems)
            {
                XmlNode connectionNode = item.Tag as XmlNode;
                connectionNode.ParentNode.RemoveChild(connectionNode);
            }

            UpdateConnectionsList();
            SetDocumentDirty();
        }

        #endregion

        /// <summary>
        /// Writes "true" or "false" in lowercase, which both Convert.ToBoolean and the exact "true"
        /// test accept.
        /// </summary>
        private void chkESRIBasemaps_CheckedChanged(object sender, EventArgs e)
        {
            Util.SetAttributeValue(_basemapsNode, "includeE3Basemaps", chkESRIBasemaps.Checked.ToString().ToLower());
            SetDocumentDirty();
        }

        /// <summary>
        /// Also enables the edit button only while custom content is on.
        /// </summary>
        private void chkCustomEmailContent_CheckedChanged(object sender, EventArgs e)
        {
            Util.SetAttributeValue(_emailNode, "useCustomContent", chkCustomEmailContent.Checked.ToString().ToLower());
            btnEditEmailContent.Enabled = chkCustomEmailContent.Checked;
            SetDocumentDirty();
        }

        /// <summary>
        /// Opens the editor on the EmailContent element's text. On OK the element's whole text is
        /// replaced with the result.
        /// </summary>
        private void btnEditEmailContent_Click(object sender, EventArgs e)
        {
            string text = _emailNode.InnerText;
            CustomEmailContentForm form = new CustomEmailContentForm(text);
            if (form.ShowDialog() == DialogResult.OK)
            {
                _emailNode.InnerText = form.EmailContent;
                SetDocumentDirty();
            }
            form.Dispose();
        }

        private void listViewBasemaps_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRemoveBasemap.Enabled = listViewBasemaps.SelectedItems.Count > 0;
        }

        private void listViewConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnRemoveConnection.Enabled = listViewConnections.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Turns an edit of the first column into the basemap's category attribute, looking up the
        /// node by the row's file name.
        /// </summary>
        private void listViewBasemaps_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the user cancels the edit or leaves the text unchanged, so
            // nothing is written.
            if (e.Label == null)
                return;
            ListViewItem item = listViewBasemaps.Items[e.Item];
            string fileName = item.SubItems[1].Text;
            XmlNode basemapNode = FindBasemap(fileName);
            if (basemapNode == null)
            {
                return;
            }
            Util.SetAttributeValue(basemapNode, "category", e.Label);
            SetDocumentDirty();
        }

        /// <summary>
        /// Returns the first child whose file attribute matches case-insensitively, or null. For
        /// example, "City.NMF" finds an entry stored as "city.nmf".
        /// </summary>
        private XmlNode FindBasemap(string fileName)
        {
            foreach (XmlNode basemapNode in this._basemapsNode)
            {
                if (Util.GetAttributeValue(basemapNode, "file", "").ToLower() == fileName.ToLower())
                {
                    return basemapNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the flag and enables the path box only while local help is on.
        /// </summary>
        private void chkLocalHelp_CheckedChanged(object sender, EventArgs e)
        {
            Util.SetAttributeValue(this._baseNode, "useLocalHelp", chkLocalHelp.Checked ? "true" : "false");
            txtHelpPath.Enabled = chkLocalHelp.Checked;
            SetDocumentDirty();
        }

        /// <summary>
        /// Runs on every keystroke, so each character typed rewrites helpUrl and raises
        /// DocumentModified.
        /// </summary>
        private void txtHelpPath_TextChanged(object sender, EventArgs e)
        {
            Util.SetAttributeValue(this._baseNode, "helpUrl", txtHelpPath.Text);
            SetDocumentDirty();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Util.ShowHelp("hh_goto.htm#appconfig_custom_resources.htm");
        }

        /// <summary>
        /// Derives the image path by replacing every ".nmf" in the full path; "C:\maps\City.nmf"
        /// looks for "C:\maps\City.png". The image is copied only if it exists.
        /// </summary>
        private void CopyBasemapImage(FileInfo basemapFile)
        {
            FileInfo imageFile = new FileInfo(basemapFile.FullName.Replace(".nmf", ".png"));
            if (imageFile.Exists)
            {
                Util.CopyFile(imageFile, Path.Combine(this._path, "basemaps") + "/" + basemapFile.Name.Replace(".nmf", ".png"));
            }
        }

        /// <summary>
        /// Uses the same ".nmf" to ".png" replacement, applied to the path it is given, and deletes
        /// only an image that exists.
        /// </summary>
        private void DeleteBasemapImage(FileInfo basemapFile)
        {
            FileInfo imageFile = new FileInfo(basemapFile.FullName.Replace(".nmf", ".png"));
            if (imageFile.Exists)
            {
                imageFile.Delete();
            }
        }

        
        /// <summary>
        /// Loads the three services' on/off flags and URLs into the dialog. When the user confirms,
        /// all six values are written back, flags in lowercase, whether or not they changed.
        /// </summary>
        private void btnCustomServices_Click(object sender, EventArgs e)
        {   
            CustomServicesForm form = new CustomServicesForm()
            {
                UseCustomPlaceFinder = Convert.ToBoolean(Util.GetAttributeValue(_placeFinderServiceNode, "useCustomService", "false")),
                UseCustomAddressLocator = Convert.ToBoolean(Util.GetAttributeValue(_addressLocatorServiceNode, "useCustomService", "false")),
                UseCustomRouteService = Convert.ToBoolean(Util.GetAttributeValue(_routeServiceNode, "useCustomService", "false")),
                PlaceFinderUrl = Util.GetAttributeValue(_placeFinderServiceNode, "url", null),
                AddressLocatorUrl = Util.GetAttributeValue(_addressLocatorServiceNode, "url", null),
                RouteServiceUrl = Util.GetAttributeValue(_routeServiceNode, "url", null)
            };

            // On Cancel nothing is written and no event is raised.
            if (form.ShowDialog() == DialogResult.OK)
            {
                Util.SetAttributeValue(_placeFinderServiceNode, "useCustomService", form.UseCustomPlaceFinder.ToString().ToLower());
                Util.SetAttributeValue(_addressLocatorServiceNode, "useCustomService", form.UseCustomAddressLocator.ToString().ToLower());
                Util.SetAttributeValue(_routeServiceNode, "useCustomService", form.UseCustomRouteService.ToString().ToLower());
                Util.SetAttributeValue(_placeFinderServiceNode, "url", form.PlaceFinderUrl);
                Util.SetAttributeValue(_addressLocatorServiceNode, "url", form.AddressLocatorUrl);
                Util.SetAttributeValue(_routeServiceNode, "url", form.RouteServiceUrl);
                SetDocumentDirty();
            }
            form.Dispose();
        }

        /// <summary>
        /// Keeps tiles and the file-name column filling the list width minus 25 pixels.
        /// </summary>
        private void ResourcesPageControl_Resize(object sender, EventArgs e)
        {
            listViewConnections.TileSize = new Size(listViewConnections.Width - 25, listViewConnections.TileSize.Height);
            // For example, a 400-pixel list with a 120-pixel category column gets a 255-pixel
            // file-name column.
            listViewBasemaps.Columns[1].Width = listViewBasemaps.Width - listViewBasemaps.Columns[0].Width - 25;
        }
    }
}
