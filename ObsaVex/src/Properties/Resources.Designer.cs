namespace ObsaVex.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("ObsaVex.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Title_SaveThemeAs
        {
            get { return ResourceManager.GetString("Title_SaveThemeAs", resourceCulture); }
        }

        internal static string Filter_SaveThemeAs
        {
            get { return ResourceManager.GetString("Filter_SaveThemeAs", resourceCulture); }
        }

        internal static string Error_UnableToSaveTheme
        {
            get { return ResourceManager.GetString("Error_UnableToSaveTheme", resourceCulture); }
        }

        internal static string Warning_ShouldResourcesBeOverwrittenWithUpdatedVersions
        {
            get { return ResourceManager.GetString("Warning_ShouldResourcesBeOverwrittenWithUpdatedVersions", resourceCulture); }
        }

        internal static string Warning_ShouldResourcesBeOverwrittenWithUpdatedVersionsTitle
        {
            get { return ResourceManager.GetString("Warning_ShouldResourcesBeOverwrittenWithUpdatedVersionsTitle", resourceCulture); }
        }
    }
}
