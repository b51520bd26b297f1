using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace ApplicationConfigurationManager
{
    /// <summary>Helpers shared by the pages and their dialogs.</summary>
    public static class Util
    {
        /// <summary>The attribute's value, or null when the node or the attribute is missing.</summary>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            return GetAttributeValue(node, name, null);
        }

        public static string GetAttributeValue(XmlNode node, string name, string defaultValue)
        {
            if (node == null || node.Attributes == null || node.Attributes[name] == null)
                return defaultValue;
            return node.Attributes[name].Value;
        }

        /// <summary>Sets the attribute, adding it when missing.</summary>
        public static void SetAttributeValue(XmlNode node, string name, string value)
        {
            if (node.Attributes[name] == null)
                CreateAttribute(node, name, value);
            else
                node.Attributes[name].Value = value;
        }

        public static void CreateAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }

        public static void DeleteAttribute(XmlNode node, string name)
        {
            if (node.Attributes[name] != null)
                node.Attributes.Remove(node.Attributes[name]);
        }

        /// <summary>
        /// The index of the element's icon in the customization page's image list, in its
        /// SetKeyName order.
        /// </summary>
        public static int GetImage(XmlNode node)
        {
            switch (node == null ? "" : node.Name)
            {
                case "checkBox": return 1;
                case "comboBox": return 2;
                case "editBox": return 3;
                case "gallery": return 4;
                case "group":
                case "addGroup": return 5;
                case "label": return 6;
                case "menu": return 7;
                case "splitButton": return 8;
                case "tab":
                case "addTab": return 9;
                case "addExtension": return 26;
                default: return 0;
            }
        }

        /// <summary>
        /// AddIns.xml of the add-in archive path/addins/reference, or null when the archive or the
        /// file cannot be read.
        /// </summary>
        public static XmlDocument GetAddins(string path, string reference)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(Path.Combine(path, "addins"), reference)))
                {
                    ZipArchiveEntry entry = archive.GetEntry("AddIns.xml");
                    if (entry == null)
                        return null;
                    XmlDocument document = new XmlDocument();
                    using (Stream stream = entry.Open())
                        document.Load(stream);
                    return document;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The attribute of the add-in (a button or an extension) whose id is addInID in the archive
        /// path/addins/reference, or null when the archive, the add-in or the attribute is missing.
        /// </summary>
        public static string GetCustomButtonAttribute(string path, string reference, string addInID, string attribute)
        {
            XmlDocument addins = GetAddins(path, reference);
            if (addins == null)
                return null;
            foreach (XmlNode addin in addins.SelectNodes("//button | //extension"))
                if (GetAttributeValue(addin, "id") == addInID)
                    return GetAttributeValue(addin, attribute);
            return null;
        }

        private static string FromProgramFolder(string setting)
        {
            Uri programFolder = new Uri(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
            return new Uri(programFolder, ConfigurationManager.AppSettings[setting]).ToString();
        }

        /// <summary>The host application's registry file, from the ExplorerRegistryXML setting.</summary>
        public static string GetExplorerRegistryXML()
        {
            return new Uri(FromProgramFolder("ExplorerRegistryXML")).LocalPath;
        }

        /// <summary>
        /// Opens the topic at the HelpBaseAddress setting with the system's handler (xdg-open on
        /// Unix, where Mono does not hand addresses to it).
        /// </summary>
        public static void ShowHelp(string topic)
        {
            string address = FromProgramFolder("HelpBaseAddress") + topic;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", address);
            else
                Process.Start(address);
        }

        /// <summary>
        /// The user's connections file, Explorer/Connections.xml in the application-data folder, or
        /// null when there is none.
        /// </summary>
        public static XmlDocument GetProfileConnectionsXML()
        {
            string file = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Properties.Resources.ExplorerFolder), "Connections.xml");
            if (!File.Exists(file))
                return null;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            return document;
        }

        /// <summary>
        /// Copies the connection into the document's GeodatabaseConnections (a
        /// GeodatabaseConnectionInfo) or WebConnections (any other), and returns the copy.
        /// </summary>
        public static XmlNode AddConnection(XmlDocument connectionsXML, XmlNode node)
        {
            string section = node.Name == "GeodatabaseConnectionInfo" ? "GeodatabaseConnections" : "WebConnections";
            return connectionsXML.SelectSingleNode("ConnectionsSettings/" + section).AppendChild(connectionsXML.ImportNode(node, true));
        }

        public static string GetConfigurationName(string path)
        {
            return new DirectoryInfo(path).Name;
        }

        /// <summary>Copies the file to toPath, creating its folder and replacing a file there.</summary>
        public static void CopyFile(FileInfo file, string toPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(toPath));
            file.CopyTo(toPath, true);
        }

        public static XmlNode CreateEmailNode(XmlNode resources)
        {
            XmlNode email = resources.AppendChild(resources.OwnerDocument.CreateElement("EmailContent"));
            CreateAttribute(email, "useCustomContent", "false");
            return email;
        }

        public static XmlNode CreateServicesNode(XmlNode resources)
        {
            XmlNode services = resources.AppendChild(resources.OwnerDocument.CreateElement("Services"));
            foreach (string name in new[] { "PlaceFinderService", "AddressLocatorService", "RoutingService" })
                services.AppendChild(resources.OwnerDocument.CreateElement(name));
            return services;
        }
    }
}
