using NetClientLib;

namespace InstructorApplication
{
    /// <summary>
    /// A pane showing a plugin's content (loaded by PluginManager from a Plugin_*.dll); the plugin is created
    /// with the pane, its id is the plugin name and its title the plugin's display name.
    /// </summary>
    class PluginPane : PaneBase, IParameterContainer, IPaneContent
    {
        public PluginPane( PluginWrapper plugin, string name )
        {
            Plugin = plugin;
            ContentId = name;
            Plugin.Create();
            Title = Plugin.DisplayName;
        }

        /// <summary>
        /// The plugin; null once the plugin has been disabled and closed.
        /// </summary>
        public IPlugin Plugin { get; set; }

        public object Content
        {
            get { return Plugin?.Content; }
        }

        public void ConnectionObtained( INetClient con )
        {
        }

        public void SetupParameters()
        {
            Plugin?.SetupParameters();
        }

        public void SetPaused( bool paused )
        {
        }

        public void PrepareToClose()
        {
            Plugin?.PrepareToClose();
        }

        public void UpdateGUIFromCapabilities()
        {
        }
    }
}
