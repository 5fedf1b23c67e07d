// Stand-in for SimStore (the scenario store, a cloud store): the members FensaRel's support-documents panel
// calls. Plain stand-in: the store knows no scenario, so its content folder is never asked for one.
// Stand-in for SimStore (the scenario store and its ScenarioCloud client, a cloud store): the members the
// instructor program (012) calls. Plain stand-in: no one is logged in, this computer is not registered (no device
// id), the store holds no scenario and no support material, and a sync has nothing to fetch. Classes are partial so
// that other parts' members of the same library can be combined with them.
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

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

namespace SimStore
{
    public static partial class App
    {
        /// <summary>Nothing is bought or changed in the store, so no sync is needed before start.</summary>
        public static bool IsSyncNeeded()
        {
            return false;
        }
    }

    public partial class SimStoreManager
    {
        static readonly SimStoreManager instance = new SimStoreManager();

        public static SimStoreManager Instance { get { return instance; } }

        /// <summary>Guid (or file) of the support material the store shows, set by a test's own call.</summary>
        public readonly HashSet<string> SupportMaterial = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The last store window asked for (browse, options, register, synchronize, import, support material).</summary>
        public string LastRequest { get; private set; }

        public bool HasDeviceId { get { return false; } }

        public void Browse() { LastRequest = "Browse"; }
        public void Options() { LastRequest = "Options"; }
        public void Register() { LastRequest = "Register"; }
        public void Synchronize() { LastRequest = "Synchronize"; }
        public void Import() { LastRequest = "Import"; }

        public bool HasSupportMaterial(string guid)
        {
            return !string.IsNullOrEmpty(guid) && SupportMaterial.Contains(guid);
        }

        public void SupportMaterialByFilename(string filePath)
        {
            LastRequest = "SupportMaterial:" + filePath;
        }

        public void SupportMaterialByGuid(string guid)
        {
            LastRequest = "SupportMaterial:" + guid;
        }
    }
}

namespace SimStore.SimStore2020
{
    public static partial class Constants
    {
        /// <summary>Support material page of a cloud scenario (its id is appended); local here.</summary>
        public const string SUPPORTMATERIAL_URL = "http://127.0.0.1/supportmaterial/";
    }

    /// <summary>A scenario known to the cloud store.</summary>
    public partial class CloudScenario
    {
        public string _id;
    }

    /// <summary>Progress of a sync.</summary>
    public partial class SyncProgress
    {
        public int TotalProgressPercent { get; set; }
    }

    public partial class SimStore2020Manager
    {
        static readonly SimStore2020Manager instance = new SimStore2020Manager();

        public static SimStore2020Manager Get()
        {
            return instance;
        }

        public bool StartedApplicationFromScenarioCloud { get; set; }

        public bool _SyncInProgress { get; set; }

        /// <summary>No cloud account is reachable: nobody is logged in.</summary>
        public bool IsLoggedIn { get { return false; } }

        /// <summary>The login arguments a ScenarioCloud launch passes ("lleap=..."): the stand-in cloud accepts none.</summary>
        public Task ParseStartupArgumentsAsync(string[] args)
        {
            return Task.FromResult(0);
        }

        /// <summary>The login window cannot reach the cloud, so the user stays logged out.</summary>
        public void Login()
        {
            _SyncInProgress = false;
        }

        /// <summary>There is nothing to fetch: the sync reports completion at once.</summary>
        public void Sync(Action<SyncProgress> progress)
        {
            _SyncInProgress = true;
            progress?.Invoke(new SyncProgress { TotalProgressPercent = 100 });
            _SyncInProgress = false;
        }

        /// <summary>Reminder windows (e.g. subscription running out) appear only for a logged-in user.</summary>
        public void CheckNagWindows(Action<Action<int>, Action> syncWithProgress)
        {
            NagWindowsChecked = true;
        }

        public bool NagWindowsChecked { get; private set; }

        public CloudScenario FindScenarioByPath(string path)
        {
            return null;
        }

        public string GetUserID()
        {
            return null;
        }

        public string GetOrganzationID()
        {
            return null;
        }
    }
}
