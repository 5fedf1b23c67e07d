using System;
using NUnit.Framework;

namespace FensaRel.Tests
{
    // The program always runs with an entry assembly, which ObsaVex's SessionManager.IsPM() reads while
    // the parameter models are set up. The test runner's domain has none; executing this (empty) program
    // once gives it one.
    [SetUpFixture]
    public class TestDomain
    {
        [OneTimeSetUp]
        public void MakeEntryAssembly()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestDomain).Assembly.Location);
        }

        public static void Main()
        {
        }
    }
}
