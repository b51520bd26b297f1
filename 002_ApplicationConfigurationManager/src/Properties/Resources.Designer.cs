namespace ApplicationConfigurationManager.Properties
{
    /// <summary>Strongly typed access to Properties/Resources.resx.</summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager _resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new System.Resources.ResourceManager("ApplicationConfigurationManager.Properties.Resources", typeof(Resources).Assembly);
                return _resourceManager;
            }
        }

        internal static string Actions { get { return ResourceManager.GetString("Actions"); } }
        internal static string AddCustomButton { get { return ResourceManager.GetString("AddCustomButton"); } }
        internal static string AddExtension { get { return ResourceManager.GetString("AddExtension"); } }
        internal static string AddNew { get { return ResourceManager.GetString("AddNew"); } }
        internal static string Delete { get { return ResourceManager.GetString("Delete"); } }
        internal static string DeleteAddinCaption { get { return ResourceManager.GetString("DeleteAddinCaption"); } }
        internal static string DeleteAddinConfirmation { get { return ResourceManager.GetString("DeleteAddinConfirmation"); } }
        internal static string DisplayContextMenus { get { return ResourceManager.GetString("DisplayContextMenus"); } }
        internal static string ExistingControl { get { return ResourceManager.GetString("ExistingControl"); } }
        internal static string ExistingGroup { get { return ResourceManager.GetString("ExistingGroup"); } }
        internal static string ExplorerFolder { get { return ResourceManager.GetString("ExplorerFolder"); } }
        internal static string Include { get { return ResourceManager.GetString("Include"); } }
        internal static string IncludeAll { get { return ResourceManager.GetString("IncludeAll"); } }
        internal static string MapsFilter { get { return ResourceManager.GetString("MapsFilter"); } }
        internal static string MyBasemaps { get { return ResourceManager.GetString("MyBasemaps"); } }
        internal static string NewGroup { get { return ResourceManager.GetString("NewGroup"); } }
        internal static string NoActions { get { return ResourceManager.GetString("NoActions"); } }
        internal static string NoConnectionsError { get { return ResourceManager.GetString("NoConnectionsError"); } }
        internal static string NoConnectionsErrorCaption { get { return ResourceManager.GetString("NoConnectionsErrorCaption"); } }
        internal static string NoDisplayContextMenus { get { return ResourceManager.GetString("NoDisplayContextMenus"); } }
        internal static string PlaceHolderCaption { get { return ResourceManager.GetString("PlaceHolderCaption"); } }
        internal static string Properties { get { return ResourceManager.GetString("Properties"); } }
        internal static string Remove { get { return ResourceManager.GetString("Remove"); } }
        internal static string RemoveAll { get { return ResourceManager.GetString("RemoveAll"); } }
        internal static string ReplaceAddinCaption { get { return ResourceManager.GetString("ReplaceAddinCaption"); } }
        internal static string ReplaceAddinConfirmation { get { return ResourceManager.GetString("ReplaceAddinConfirmation"); } }
        internal static string RootApplicationMenuNode { get { return ResourceManager.GetString("RootApplicationMenuNode"); } }
        internal static string RootContextMenusNode { get { return ResourceManager.GetString("RootContextMenusNode"); } }
        internal static string RootExtensionsNode { get { return ResourceManager.GetString("RootExtensionsNode"); } }
        internal static string RootTabsNode { get { return ResourceManager.GetString("RootTabsNode"); } }
    }
}
