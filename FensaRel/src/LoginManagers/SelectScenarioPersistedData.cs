namespace FensaRel.LoginManagers
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

	/// <summary>
	/// SelectScenarioPersistedData is what gets serialized between TraningCenter runs
	/// It has recently used scenarios, etc...
	/// </summary>
	[Serializable]
    [XmlRootAttribute(ElementName = "Preferences")]
    public class SelectScenarioPersistedData
    {
        /// <summary>
        /// Defaults for a first run, when no saved preferences exist: empty lists, and only
        /// compatible scenarios are shown.
        /// </summary>
        public SelectScenarioPersistedData()
        {
            // Collections are created here so callers can add to them without null checks;
            // deserialization may replace them.
            this.ExpandedFolders = new ExpandedFolders();
            RecentFiles = new List<RecentFile>();
            ShowOnlyCompatible = true;
        }

        /// <summary>
        /// Gets or sets the selected scenario in the collection currently being browsed.
        /// </summary>
        /// <value>
        /// The selected scenario in the collection currently being browsed.
        /// </value>
        public string SelectedScenarioInCollection { get; set; }

        /// <summary>
        /// Gets or sets the selected scenario.
        /// </summary>
        /// <value>
        /// The selected scenario.
        /// </value>
        public string SelectedScenario { get; set; }

        /// <summary>
        /// Gets or sets the default browse folder.
        /// </summary>
        /// <value>
        /// The default browse folder.
        /// </value>
        public string DefaultBrowseFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show only compatible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show only compatible]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowOnlyCompatible { get; set; }

        /// <summary>
        /// Gets or sets the expanded folders.
        /// </summary>
        /// <value>
        /// The expanded folders.
        /// </value>
        [XmlArrayAttribute]
        [XmlArrayItem(ElementName = "FolderExpanded")]
        public ExpandedFolders ExpandedFolders { get; set; }

        /// <summary>
        /// Gets or sets the recent files.
        /// </summary>
        /// <value>
        /// The recent files.
        /// </value>
        public List<RecentFile> RecentFiles { get; set; }
    }

    /// <summary>
    /// Just a placeholder class representing list of expanded folders.
    /// </summary>
    [Serializable]
    public class ExpandedFolders : List<string>
    {
        /// <summary>
        /// A parameterless constructor is required for XmlSerializer to rebuild the list.
        /// </summary>
        public ExpandedFolders()
        {
        }
    }

	/// <summary>
	/// Just a placeholder class representing recent files.
	/// </summary>
	[Serializable]
    public class RecentFile
    {
        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Set to local time when the file is added; it records when the file was last opened here.
        /// </summary>
        public DateTime DateTime { get; set; }
    }
}
