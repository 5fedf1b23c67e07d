// Stand-in for SimStore (the scenario store, a cloud store): the members FensaRel's support-documents panel
// calls (issue 10). Plain stand-in: the store knows no scenario, so its content folder is never asked for one.
using System;
using System.IO;

namespace SimStore.SimStore2020
{
    public partial class SimStore2020Manager
    {
        public ContentManager _ContentManager { get; } = new ContentManager();
    }

    /// <summary>Where the store keeps downloaded scenarios.</summary>
    public class ContentManager
    {
        public string ContentFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SimStore", "Content");

        public string GetSupportMaterialFilename(CloudScenario scenario) => Path.Combine(ContentFolder, scenario._id, "SupportMaterial.json");
    }
}
