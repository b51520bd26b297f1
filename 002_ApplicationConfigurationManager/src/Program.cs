using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ApplicationConfigurationManager
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ApplicationConfigurationManager.exe <configuration folder>");
                return 1;
            }
            Application.EnableVisualStyles();
            Application.Run(CreateMainForm(args[0]));
            return 0;
        }

        /// <summary>
        /// The window with the two pages on tabs, editing the folder's Configuration.xml and
        /// Connections.xml (blank documents where a file is missing). When it closes after a page
        /// reported a change, both documents are written into the folder.
        /// </summary>
        public static Form CreateMainForm(string path)
        {
            path = Path.GetFullPath(path);
            string configurationFile = Path.Combine(path, "Configuration.xml");
            string connectionsFile = Path.Combine(path, "Connections.xml");
            XmlDocument configuration = Load(configurationFile, "<E3Config><Customizations /><Resources><ResourceCenter /><Basemaps /></Resources></E3Config>");
            XmlDocument connections = Load(connectionsFile, "<ConnectionsSettings><GeodatabaseConnections /><WebConnections /></ConnectionsSettings>");

            bool modified = false;
            CustomizationPageControl customizationPage = new CustomizationPageControl(configuration, path) { Dock = DockStyle.Fill };
            ResourcesPageControl resourcesPage = new ResourcesPageControl(configuration, connections, path) { Dock = DockStyle.Fill };
            customizationPage.DocumentModified += delegate { modified = true; };
            resourcesPage.DocumentModified += delegate { modified = true; };

            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            Form form = new Form { Text = "Application Configuration Manager - " + Util.GetConfigurationName(path), ClientSize = new System.Drawing.Size(720, 620), Controls = { tabs } };
            tabs.TabPages.Add("Customization");
            tabs.TabPages.Add("Resources");
            // The tab pages take their size only when the window loads; the pages go in then, so
            // that their anchored controls never shrink below their design size.
            form.Load += delegate
            {
                tabs.TabPages[0].Controls.Add(customizationPage);
                tabs.TabPages[1].Controls.Add(resourcesPage);
            };
            form.FormClosed += delegate
            {
                if (!modified)
                    return;
                configuration.Save(configurationFile);
                connections.Save(connectionsFile);
            };
            return form;
        }

        private static XmlDocument Load(string file, string blank)
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(file))
                document.Load(file);
            else
                document.LoadXml(blank);
            return document;
        }
    }
}
