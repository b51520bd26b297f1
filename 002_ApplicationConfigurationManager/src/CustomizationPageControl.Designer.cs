#pragma warning disable 1591

namespace ApplicationConfigurationManager
{
    partial class CustomizationPageControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomizationPageControl));
            this.panel4 = new ESRI.ArcGIS.Desktop.Framework.Globalization.Panel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel6 = new ESRI.ArcGIS.Desktop.Framework.Globalization.Panel();
            this.lineControl1 = new ExplorerCore.LineControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label11 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel6.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.linkLabel1);
            this.panel4.Controls.Add(this.pictureBox1);
            this.panel4.Controls.Add(this.panel6);
            this.panel4.Controls.Add(this.treeView1);
            this.panel4.Name = "panel4";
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
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panel6
            // 
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel6.Controls.Add(this.lineControl1);
            this.panel6.Controls.Add(this.tableLayoutPanel1);
            this.panel6.Controls.Add(this.label11);
            this.panel6.Controls.Add(this.label10);
            this.panel6.Name = "panel6";
            // 
            // lineControl1
            // 
            this.lineControl1.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            resources.ApplyResources(this.lineControl1, "lineControl1");
            this.lineControl1.Name = "lineControl1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // treeView1
            // 
            this.treeView1.AllowDrop = true;
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.ItemHeight = 20;
            this.treeView1.LineColor = System.Drawing.Color.DimGray;
            this.treeView1.Name = "treeView1";
            this.treeView1.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseDoubleClick);
            this.treeView1.DragLeave += new System.EventHandler(this.treeView1_DragLeave);
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView1_DragDrop);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
            this.treeView1.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView1_DragOver);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Button16.png");
            this.imageList1.Images.SetKeyName(1, "checkbox.png");
            this.imageList1.Images.SetKeyName(2, "ComboBox16.png");
            this.imageList1.Images.SetKeyName(3, "editbox.png");
            this.imageList1.Images.SetKeyName(4, "Gallery16.png");
            this.imageList1.Images.SetKeyName(5, "Group16.png");
            this.imageList1.Images.SetKeyName(6, "label.png");
            this.imageList1.Images.SetKeyName(7, "Menu16.png");
            this.imageList1.Images.SetKeyName(8, "SplitButton16.png");
            this.imageList1.Images.SetKeyName(9, "Tab16.png");
            this.imageList1.Images.SetKeyName(10, "DeleteButton16.png");
            this.imageList1.Images.SetKeyName(11, "checkbox_del.png");
            this.imageList1.Images.SetKeyName(12, "DeleteComboBox16.png");
            this.imageList1.Images.SetKeyName(13, "editbox_del.png");
            this.imageList1.Images.SetKeyName(14, "DeleteGallery16.png");
            this.imageList1.Images.SetKeyName(15, "DeleteGroup16.png");
            this.imageList1.Images.SetKeyName(16, "label_del.png");
            this.imageList1.Images.SetKeyName(17, "DeleteMenu16.png");
            this.imageList1.Images.SetKeyName(18, "DeleteSplitButton16.png");
            this.imageList1.Images.SetKeyName(19, "DeleteTab16.png");
            this.imageList1.Images.SetKeyName(20, "AddButton16.png");
            this.imageList1.Images.SetKeyName(21, "AddGroup16.png");
            this.imageList1.Images.SetKeyName(22, "AddTab16.png");
            this.imageList1.Images.SetKeyName(23, "ArcGIS_Exp_Icon.ico");
            this.imageList1.Images.SetKeyName(24, "SymbolOptions16.png");
            this.imageList1.Images.SetKeyName(25, "remove.png");
            this.imageList1.Images.SetKeyName(26, "Extension16.png");
            // 
            // CustomizationPageControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panel4);
            this.Name = "CustomizationPageControl";
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel6.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ESRI.ArcGIS.Desktop.Framework.Globalization.Panel panel4;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TreeView treeView1;
        private ExplorerCore.LineControl lineControl1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
