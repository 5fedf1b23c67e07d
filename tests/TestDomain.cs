using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

// Linked into the test projects that reach ObsaVex (each an exe for this reason). The program always runs
// with an entry assembly, which ObsaVex's SessionManager.IsPM() reads when it names its parameter lists; the
// test runner's domain has none, so this (empty) program is executed once to give it one. The folders
// ObsaVex creates for its users are removed afterwards when they were not there before.
[SetUpFixture]
public class TestDomain
{
    static readonly List<string> createdFolders = new List<string>();

    /// <summary>Removes the folder after the last test when it does not exist yet.</summary>
    public static void RemoveAfterwards(string folder)
    {
        if (!Directory.Exists(folder))
            createdFolders.Add(folder);
    }

    [OneTimeSetUp]
    public void MakeEntryAssembly()
    {
        if (System.Reflection.Assembly.GetEntryAssembly() == null)
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestDomain).Assembly.Location);
        RemoveAfterwards(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalrevel Medical"));
        RemoveAfterwards(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalrevel Simulation"));
        RemoveAfterwards(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimSW"));
        RemoveAfterwards(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalrevel Medical"));
        RemoveAfterwards(Path.Combine(Path.GetTempPath(), "SimSW"));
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
