/*
 * Command-line tool that reads the assembly manifests matched by one or more wildcard patterns and
 * checks, copies or lists their dependencies. For each manifest, every command takes the assembly
 * path by dropping ".manifest", deserializes the manifest into DataFormat.Assembly and walks the
 * list from GetDependentFilesAndAssemblies. verify checks each dependency in the target folder for
 * presence, version and md5, then tries to load the main assembly's types. copy and overwrite put
 * the manifest, the assembly and its dependencies into the target folder, and list prints all
 * dependencies plus those named by more than one manifest. The exit code shows which step failed.
 */
using manifestDependencyBackupTool.DataFormat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using File = System.IO.File;

namespace manifestDependencyBackupTool
{
    class Program
    {
        /// <summary>
        /// Exit codes: -1 wrong argument count, -2 manifest missing, -3 unhandled exception, -4
        /// manifest not parsed, 1 dependency missing, 2 version mismatch, 3 md5 mismatch, 5 type
        /// load failure, and 0 for success or for an unknown command.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                ShowHelp();
                return -1;
            }
            try
            {
                string command = args[0];
                string filePattern = args[1];
                string targetPath = args[2];

                if (command == "verify")
                {
                    // The pattern argument is split on ';' and each part is a directory plus a
                    // wildcard file name, e.g. "bin\*.dll.manifest" lists bin for files matching
                    // *.dll.manifest. A part with no directory gives an empty directory name,
                    // which is read as the current folder.
                    foreach (var cmd in filePattern.Split(';'))
                    {
                        // Directory.GetFiles throws if the pattern's directory does not exist,
                        // which ends the run in the outer handler with -3.
                        var ManifestFiles = Directory.GetFiles(String.IsNullOrEmpty(Path.GetDirectoryName(cmd)) ? "." : Path.GetDirectoryName(cmd), Path.GetFileName(cmd));
                        foreach (var manifestFile in ManifestFiles)
                        {
                            Console.WriteLine(Path.GetFileName(manifestFile));
                            if (File.Exists(manifestFile) == false)
                            {
                                Console.WriteLine("Error: Unable to find manifest @ " + filePattern);
                                return -2;
                            }
                            string pathToAssembly = Path.GetDirectoryName(manifestFile);
                            // The assembly path is the manifest path minus its last nine
                            // characters, e.g. "bin\Foo.dll.manifest" gives "bin\Foo.dll", so the
                            // pattern is expected to match names ending in ".manifest".
                            string pathToMainEntry = manifestFile.Substring(0, manifestFile.Length - ".manifest".Length);
                            XmlSerializer s = new XmlSerializer(typeof(Assembly));
                            // The manifest is read as text and re-encoded as UTF-8 bytes for the
                            // serializer.
                            var assembly = s.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(manifestFile)))) as Assembly;
                            if (assembly == null)
                            {
                                Console.WriteLine("Error: Manifest data structure is invalid");
                                return -4;
                            }

                            // verify passes null, so only the entries written in the manifest are
                            // checked here and the compiled assembly is not loaded at this stage.
                            foreach (var backup in assembly.GetDependentFilesAndAssemblies(null))
                            {
                                // verify looks for dependencies in the target folder, not beside
                                // the manifest.
                                string localDependentFile = Path.Combine(targetPath, backup.Name);
                                if (File.Exists(localDependentFile) == false)
                                {
                                    Console.WriteLine("Unable to find the file: " + backup.Name);
                                    // The first failing file ends the whole run, so later
                                    // dependencies and manifests are not checked.
                                    return 1;
                                }
                                if (String.IsNullOrEmpty(backup.Version) == false && backup.Version != "0.0.0.0")
                                {
                                    string localVersion = FileVersionInfo.GetVersionInfo(localDependentFile).FileVersion.ToString().Replace(", ", ".").Trim();
                                    if (localVersion != backup.Version)
                                    {
                                        Console.WriteLine("Incorrect version of file: " + backup.Name);
                                        Console.WriteLine("Expected " + backup.Version + ", found " + localVersion);
                                        return 2;
                                    }
                                }
                                if (String.IsNullOrEmpty(backup.MD5) == false)
                                {
                                    string localMd5 = "";
                                    using (var md5 = MD5.Create())
                                    {
                                        using (var stream = File.OpenRead(localDependentFile))
                                        {
                                            // With toUpper false, each byte becomes two lowercase
                                            // hex digits, e.g. 0x0A gives "0a", so the 16-byte
                                            // hash gives 32 characters.
                                            bool toUpper = false;
                                            var hash = md5.ComputeHash(stream);
                                            var sb = new StringBuilder(hash.Length * 2);

                                            for (int i = 0; i < hash.Length; i++)
                                            {
                                                sb.Append(hash[i].ToString(toUpper ? "X2" : "x2"));
                                            }
                                            localMd5 = sb.ToString();
                                        }
                                    }
                                    // The manifest md5 may contain dashes and either case, so
                                    // "AB-CD-…" matches a computed "abcd…".
                                    if (localMd5.ToLower() != backup.MD5.Replace("-", "").ToLower())
                                    {
                                        Console.WriteLine("Incorrect md5 of file: " + backup.Name);
                                        Console.WriteLine("Expected " + backup.MD5.Replace("-", "").ToLower() + ", found " + localMd5);
                                        return 3;
                                    }
                                }

                            }
                            try
                            {
                                // The load runs only when the directory part of targetPath equals
                                // the current directory. Assembly.Load is given a name rather than
                                // a path, e.g. "Foo" for "bin\Foo.dll", and the loader resolves
                                // it.
                                if (pathToMainEntry != null && Path.GetDirectoryName(targetPath) == Environment.CurrentDirectory)
                                {
                                    var a = System.Reflection.Assembly.Load(Path.GetFileNameWithoutExtension(pathToMainEntry));
                                    // GetTypes forces every type to resolve, so a missing or
                                    // mismatched dependency surfaces here as
                                    // ReflectionTypeLoadException; each dot stands for one
                                    // interface and shows progress only.
                                    var types = a.GetTypes();
                                    foreach (var type in types)
                                    {
                                        foreach (var t in type.GetInterfaces())
                                        {
                                            Console.Write(".");
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Ex: " + e.ToString());
                                if (e is System.Reflection.ReflectionTypeLoadException)
                                {
                                    // LoaderExceptions holds the underlying error for each type
                                    // that failed to load.
                                    foreach (var le in (e as System.Reflection.ReflectionTypeLoadException).LoaderExceptions)
                                    {
                                        Console.WriteLine("le: " + le.ToString());

                                    }
                                }
                                // Any load failure ends the run with 5, even though every file
                                // check above passed.
                                return 5;
                            }
                        }
                    }
                    Console.WriteLine("All dependent files found");
                    return 0;

                }
                else if (command == "copy" || command == "overwrite")
                {
                    // CreateDirectory also creates any missing parent folders of the target.
                    if (Directory.Exists(targetPath) == false)
                    {
                        Directory.CreateDirectory(targetPath);
                    }

                    foreach (var cmd in filePattern.Split(';'))
                    {
                        var ManifestFiles = Directory.GetFiles(String.IsNullOrEmpty(Path.GetDirectoryName(cmd)) ? "." : Path.GetDirectoryName(cmd), Path.GetFileName(cmd));
                        foreach (var manifestFile in ManifestFiles)
                        {
                            Console.WriteLine(Path.GetFileName(manifestFile));
                            if (File.Exists(manifestFile) == false)
                            {
                                Console.WriteLine("Error: Unable to find manifest @ " + filePattern);
                                return -2;
                            }
                            string pathToAssembly = Path.GetDirectoryName(manifestFile);
                            string pathToMainEntry = manifestFile.Substring(0, manifestFile.Length - ".manifest".Length);
                            // "copy" skips a file already present in the target; "overwrite" replaces it.
                            CopyFile(manifestFile, Path.Combine(targetPath, Path.GetFileName(manifestFile)), command == "overwrite");
                            // The manifest and its assembly are copied before the manifest is
                            // parsed, so they reach the target even when parsing then fails with
                            // -4.
                            CopyFile(pathToMainEntry, Path.Combine(targetPath, Path.GetFileName(pathToMainEntry)), command == "overwrite");
                            XmlSerializer s = new XmlSerializer(typeof(Assembly));
                            var assembly = s.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(manifestFile)))) as Assembly;
                            if (assembly == null)
                            {
                                Console.WriteLine("Error: Manifest data structure is invalid");
                                return -4;
                            }

                            // Here the main assembly's references are included too, so each
                            // referenced assembly not found beside the manifest is reported below.
                            foreach (var backup in assembly.GetDependentFilesAndAssemblies(pathToMainEntry))
                            {
                                // copy looks for sources beside the manifest, while verify looks
                                // in the target folder.
                                string localDependentFile = Path.Combine(pathToAssembly, backup.Name);
                                if (File.Exists(localDependentFile) == false)
                                {
                                    // A missing source is reported but does not stop the copy or
                                    // change the exit code.
                                    Console.WriteLine("Unable to find local version of the dependent assembly: " + backup.Name);
                                }
                                else
                                {
                                    CopyFile(localDependentFile, Path.Combine(targetPath, backup.Name), command == "overwrite");
                                }
                            }
                        }
                    }

                   


                    Console.WriteLine("All dependent files copied");
                    return 0;
                }
                else if (command == "list")
                {
                    // Both dictionaries are keyed by File.ToString(), "Name-Version". deps keeps
                    // the last File seen for each key, and duplicate collects the names of the
                    // manifests that listed it.
                    Dictionary<string, manifestDependencyBackupTool.DataFormat.File> deps = new Dictionary<string, manifestDependencyBackupTool.DataFormat.File>();
                    Dictionary<string, List<string>> duplicate = new Dictionary<string, List<string>>();
                    foreach (var cmd in filePattern.Split(';'))
                    {
                        var ManifestFiles = Directory.GetFiles(String.IsNullOrEmpty(Path.GetDirectoryName(cmd)) ? "." : Path.GetDirectoryName(cmd), Path.GetFileName(cmd));
                        foreach (var manifestFile in ManifestFiles)
                        {
                            Console.WriteLine(Path.GetFileName(manifestFile));
                            if (File.Exists(manifestFile) == false)
                            {
                                Console.WriteLine("Error: Unable to find manifest @ " + filePattern);
                                return -2;
                            }
                            string pathToAssembly = Path.GetDirectoryName(manifestFile);
                            string pathToMainEntry = manifestFile.Substring(0, manifestFile.Length - ".manifest".Length);

                            XmlSerializer s = new XmlSerializer(typeof(Assembly));
                            var assembly = s.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(manifestFile)))) as Assembly;
                            if (assembly == null)
                            {
                                Console.WriteLine("Error: Manifest data structure is invalid");
                                return -4;
                            }

                            foreach (var backup in assembly.GetDependentFilesAndAssemblies(pathToMainEntry))
                            {
                                string localDependentFile = Path.Combine(targetPath, backup.Name);

                                List<string> names = null;
                                if (duplicate.TryGetValue(backup.ToString(), out names) == false)
                                {
                                    names = new List<string>();
                                    duplicate[backup.ToString()] = names;
                                }
                                // A manifest that lists the same name and version twice adds its
                                // name twice, so that key is printed as a duplicate even with a
                                // single manifest.
                                names.Add(Path.GetFileName(manifestFile));

                                deps[backup.ToString()] = backup;
                            }
                        }
                        // This output sits inside the pattern loop, so it runs once per pattern
                        // part; because the dictionaries persist across parts, each printout
                        // repeats the entries of earlier parts.
                        Console.WriteLine("All dependencies:");
                        foreach (var d in deps)
                        {
                            Console.WriteLine(d.Value.ToString());
                        }
                        Console.WriteLine("All duplicates:");
                        foreach (var d in duplicate)
                        {
                            if (d.Value.Count > 1)
                            {
                                Console.WriteLine(d.Key.ToString() + " : " + String.Join(",", d.Value));
                            }
                        }
                    }
                    Console.WriteLine("All dependent files listed");
                    return 0;
                }
            }
            catch (Exception e)
            {
                // Invalid manifest XML, a missing pattern directory, or a main assembly missing
                // during copy all end here with -3.
                Console.WriteLine("Exception: " + e.ToString());
                return -3;

            }
            return 0;
        }

        /// <summary>
        /// With overwrite false an existing target is left as it is; with overwrite true, File.Copy
        /// replaces it.
        /// </summary>
        private static void CopyFile(string source, string target, bool overwrite)
        {
            if (overwrite || File.Exists(target) == false)
                File.Copy(source, target, overwrite);
        }

        private static void ShowHelp()
        {
            Console.WriteLine("Usage: manifestDependencyBackupTool.exe  <command> <manifest> <targetfolder>");
            Console.WriteLine("<Commands>");
            Console.WriteLine(" copy: Copies manifest, dll and dependent dlls into the given targetfolder, if missing");
            Console.WriteLine(" overwrite: Copies manifest, dll and dependent dlls into the given targetfolder, overwriting if exists");
            Console.WriteLine(" verify: Verifies that all dependencies in manifest is available in the given targetfolder");
            Console.WriteLine(" list: Lists all dependencies and duplicates. ");
            Console.WriteLine("<Manifest>");
            Console.WriteLine(" path to manifest file. Can be semicolon separated list of files. Each file can be a file pattern.");
        }
    }
}
