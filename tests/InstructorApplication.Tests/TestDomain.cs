using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace InstructorApplication.Tests
{
    // The program always runs with an entry assembly, which ObsaVex's SessionManager.IsPM() reads when the
    // parameter lists are named. The test runner's domain has none; executing this (empty) program once gives it
    // one. The folders ObsaVex's FolderManager creates are removed afterwards when they were not there before.
    [SetUpFixture]
    public class TestDomain
    {
        readonly List<string> createdFolders = new List<string>();

        [OneTimeSetUp]
        public void MakeEntryAssembly()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestDomain).Assembly.Location);
            foreach (string folder in new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalrevel Simulation"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimSW"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical"),
                Path.Combine(Path.GetTempPath(), "SimSW"),
            })
            {
                if (!Directory.Exists(folder))
                    createdFolders.Add(folder);
            }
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

        public static void Main()
        {
        }
    }
}
