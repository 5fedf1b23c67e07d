/*
 * Each test runs the tool's Main in the same process, through reflection, against a temporary
 * folder built fresh for that test, and captures what the tool prints. SetUp fills "src" and then
 * makes the folder root the current directory. TearDown restores the old directory before deleting
 * the folder. Each test passes a command word, a manifest pattern and a target folder to Run. It
 * then checks the exit code, the files in "target" or the printed text.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace manifestDependencyBackupTool.Tests
{
    // Runs the tool's Main on a folder the test makes: "src" holds main.dll (a copy of this test
    // assembly, which references nunit.framework), its manifest naming dep.dll, dep.dll and
    // nunit.framework.dll. Patterns are relative, as the tool's usage documents.
    public class ProgramTests
    {
        /// <summary>
        /// oldDir keeps the working directory because the current directory is shared by the whole
        /// process and the tests change it.
        /// </summary>
        private string root, oldDir;

        [SetUp]
        public void MakeFolder()
        {
            oldDir = Environment.CurrentDirectory;
            // The "N" format gives 32 hex digits with no dashes, so each test gets its own folder
            // name.
            root = Path.Combine(Path.GetTempPath(), "mdbt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "src"));
            // A copy of a real assembly gives main.dll metadata, and the copy test expects its
            // reference to nunit.framework to be followed.
            File.Copy(typeof(ProgramTests).Assembly.Location, Src("main.dll"));
            File.Copy(typeof(Assert).Assembly.Location, Src("nunit.framework.dll"));
            File.WriteAllText(Src("dep.dll"), "dependency");
            WriteManifest("main.dll.manifest", "dep.dll", "");
            // This is set only after every file has been written through the absolute root, so
            // that relative patterns in the tests resolve under root.
            Environment.CurrentDirectory = root;
        }

        [TearDown]
        public void RemoveFolder()
        {
            // This is restored before the delete so the folder being removed is not the working
            // directory.
            Environment.CurrentDirectory = oldDir;
            // Cleanup errors are swallowed so that a locked file cannot fail a passing test,
            // though the folder may then be left behind.
            try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private string Src(string name) { return Path.Combine(root, "src", name); }
        private string Target(string name) { return Path.Combine(root, "target", name); }

        /// <summary>
        /// The file name and md5 are put into the XML attributes without escaping.
        /// </summary>
        private void WriteManifest(string name, string file, string md5)
        {
            File.WriteAllText(Src(name),
                "<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\">" +
                "<assemblyIdentity name=\"main\" version=\"1.0.0.0\"/>" +
                "<file name=\"" + file + "\" md5=\"" + md5 + "\"/></assembly>");
        }

        private static int Run(params string[] args) { return Run(new StringWriter(), args); }

        private static int Run(StringWriter output, params string[] args)
        {
            // The entry point of the assembly that defines DataFormat.Assembly is the tool's Main,
            // and args goes in as its single string[] parameter.
            var main = typeof(DataFormat.Assembly).Assembly.EntryPoint;
            var saved = Console.Out;
            Console.SetOut(output);
            // The finally block puts the console back even when Main throws.
            try { return (int)main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(saved); }
        }

        [Test]
        public void CopyTakesManifestDllDeclaredAndReferencedFilesAndKeepsExistingOnes()
        {
            Directory.CreateDirectory(Path.Combine(root, "target"));
            // This file already exists in "target", and a copy must leave it unchanged.
            File.WriteAllText(Target("main.dll"), "kept");

            Assert.That(Run("copy", Path.Combine("src", "*.dll.manifest"), "target"), Is.EqualTo(0));

            Assert.That(File.ReadAllText(Target("main.dll")), Is.EqualTo("kept"));
            Assert.That(File.Exists(Target("main.dll.manifest")), Is.True);
            Assert.That(File.Exists(Target("dep.dll")), Is.True);
            Assert.That(File.Exists(Target("nunit.framework.dll")), Is.True, "referenced by main.dll");
        }

        [Test]
        public void OverwriteReplacesExistingFiles()
        {
            Directory.CreateDirectory(Path.Combine(root, "target"));
            File.WriteAllText(Target("dep.dll"), "old");

            Assert.That(Run("overwrite", Path.Combine("src", "*.dll.manifest"), "target"), Is.EqualTo(0));

            Assert.That(File.ReadAllText(Target("dep.dll")), Is.EqualTo("dependency"));
        }

        [Test]
        public void VerifyChecksPresenceAndChecksum()
        {
            var pattern = Path.Combine("src", "*.dll.manifest");
            Assert.That(Run("verify", pattern, "src"), Is.EqualTo(0));
            // The "target" folder does not exist yet at this point.
            Assert.That(Run("verify", pattern, "target"), Is.EqualTo(1), "dep.dll missing");

            // md5 of "dependency", written as the manifest may: upper case with dashes.
            WriteManifest("main.dll.manifest", "dep.dll", "E5-4D-EB-D6-5D-81-42-E7-78-52-75-AA-B4-11-FD-8F");
            Assert.That(Run("verify", pattern, "src"), Is.EqualTo(0));
            File.WriteAllText(Src("dep.dll"), "changed");
            // The file's content no longer matches the declared md5, and that mismatch gives exit
            // code 3.
            Assert.That(Run("verify", pattern, "src"), Is.EqualTo(3));
        }

        [Test]
        public void ListNamesReferencesAndDuplicates()
        {
            // This adds a second manifest that also names dep.dll, so that dep.dll shows up as a
            // duplicate.
            WriteManifest("other.dll.manifest", "dep.dll", "");
            File.Copy(Src("main.dll"), Src("other.dll"));
            var output = new StringWriter();
            int code = Run(output, "list", Path.Combine("src", "*.dll.manifest"), "target");

            Assert.That(code, Is.EqualTo(0));
            StringAssert.Contains("nunit.framework.dll-", output.ToString());
            // The order of the manifests is not fixed, so either name may come first.
            StringAssert.IsMatch(@"dep\.dll- : (main|other)\.dll\.manifest,(main|other)\.dll\.manifest", output.ToString());
        }

        [Test]
        public void PatternWithoutFolderReadsTheCurrentFolder()
        {
            Environment.CurrentDirectory = Path.Combine(root, "src");
            Assert.That(Run("verify", "*.dll.manifest", "."), Is.EqualTo(0));
        }

        [Test]
        public void ErrorExitCodes()
        {
            // With only two arguments, the tool returns -1.
            Assert.That(Run("copy", "src"), Is.EqualTo(-1), "wrong argument count");
            Assert.That(Run("verify", Path.Combine("missing", "*.manifest"), "target"), Is.EqualTo(-3), "folder not found");
        }
    }
}
