using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    /// <summary>
    /// ObsaVex asks for the entry assembly (to tell the instructor application from the patient
    /// monitor). Under the test host there is none, so the test assembly is run once as the entry
    /// assembly of this application domain before any test. The folders ObsaVex creates for its
    /// users are removed afterwards when they were not there before.
    /// </summary>
    [SetUpFixture]
    public class TestSetup
    {
        public static void Main()
        {
        }

        private readonly List<string> createdFolders = new List<string>();

        [OneTimeSetUp]
        public void RunAsEntryAssembly()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestSetup).Assembly.Location);
            foreach (string folder in new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalrevel Simulation"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimSW"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical"),
                Path.Combine(Path.GetTempPath(), "SimSW"),
                Path.Combine(Path.GetTempPath(), "ObsaVexTests"),
            })
            {
                if (!Directory.Exists(folder))
                    createdFolders.Add(folder);
            }
            FolderManager.Init("TestClient");
        }

        private static bool connected;

        /// <summary>
        /// The program's connection fan-out (Util.ConnectionObtained, which Mono cannot load since
        /// Util holds a WPF Window), run once as in the program.
        /// </summary>
        public static SessionManager Connected()
        {
            if (!connected)
            {
                connected = true;
                UserManager.get().init("user1");
                UserManager.get().ConnectionObtained(NetClientLib.NetClientManager.sGet());
                SessionManager.get().ConnectionObtained(NetClientLib.NetClientManager.sGet());
                ProfileManager.get().ConnectionObtained(NetClientLib.NetClientManager.sGet());
            }
            return SessionManager.get();
        }

        [OneTimeTearDown]
        public void RemoveCreatedFolders()
        {
            foreach (string folder in createdFolders)
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
