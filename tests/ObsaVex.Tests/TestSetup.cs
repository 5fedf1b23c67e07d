using System;
using System.IO;
using NUnit.Framework;

namespace ObsaVex.Tests
{
    /// <summary>
    /// Sets up ObsaVex's folders once, after the shared TestDomain (tests/TestDomain.cs) has given the test
    /// domain its entry assembly; the tests' own scratch folder is removed afterwards.
    /// </summary>
    [SetUpFixture]
    public class TestSetup
    {
        [OneTimeSetUp]
        public void InitFolders()
        {
            TestDomain.RemoveAfterwards(Path.Combine(Path.GetTempPath(), "ObsaVexTests"));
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
    }
}
