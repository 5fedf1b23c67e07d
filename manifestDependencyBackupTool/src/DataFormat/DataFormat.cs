/*
 * Maps an assembly manifest XML to objects for XmlSerializer and turns it into one flat list of
 * dependent files. Assembly holds the identity, the dependency entries and the file entries.
 * GetDependentFilesAndAssemblies merges these, and optionally the references of a compiled
 * assembly, into File objects that callers check or copy by name. File equality and its string
 * form rest on name and version alone, so two entries that differ only in md5 count as one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace manifestDependencyBackupTool.DataFormat
{
    /// <summary>
    /// The namespace binds the root to the asm.v1 manifest schema, so Deserialize throws if the
    /// root "assembly" element is in a different namespace.
    /// </summary>
    [XmlRoot(Namespace = "urn:schemas-microsoft-com:asm.v1", ElementName = "assembly", IsNullable = true)]
    public class Assembly
    {
        [XmlElement("assemblyIdentity")]
        public AssemblyIdentity AssemblyIndentity { get; set; }

        /// <summary>
        /// Gathers the "dependentAssembly" items of every "dependency" element, filled through
        /// DependencyElements.
        /// </summary>
        [XmlIgnore]
        public List<DependentAssembly> Dependency { get; set; }

        [XmlElement("dependency")]
        public DependencyElement[] DependencyElements
        {
            // When written back out, every entry goes inside a single "dependency" element, even
            // if the input held several.
            get { return Dependency == null ? null : new[] { new DependencyElement() { DependentAssemblies = Dependency } }; }
            set
            {
                // Entries from each dependency element are appended in document order; a null
                // element, or one with no dependentAssembly children, adds nothing.
                if (value == null) { Dependency = null; return; }
                Dependency = new List<DependentAssembly>();
                foreach (var e in value)
                    if (e != null && e.DependentAssemblies != null) Dependency.AddRange(e.DependentAssemblies);
            }
        }

        [XmlElement(ElementName = "file")]
        public List<File> Files { get; set; }

        [XmlAttribute("manifestVersion")]
        public String ManifestVersion { get; set; }

        /// <summary>
        /// Builds the list in up to three passes: dependentAssembly identities, then file entries,
        /// then the references of the compiled assembly at pathToMainEntry when one is given.
        /// Duplicates are kept, and with no entries and no path the list is empty.
        /// </summary>
        public List<File> GetDependentFilesAndAssemblies(string pathToMainEntry = null)
        {
            List<File> deps = new List<File>();
            if (Dependency != null)
            {
                foreach (var d in Dependency)
                {
                    // The identity name is used as written, with no extension added, so callers
                    // that join it to a folder look for a file of exactly that name.
                    File f = new File() { Name = d.AssemblyIdentity.Name, Version = d.AssemblyIdentity.Version };
                    deps.Add(f);
                }
            }
            if (Files != null)
            {
                foreach (var d in Files)
                {
                    deps.Add(d);
                }
            }
            try
            {
                if (pathToMainEntry != null)
                {
                    // LoadFile loads the file into the running process and keeps it locked until
                    // the process exits. It takes only an absolute path, so a relative pattern's
                    // path is made absolute first.
                    var r = System.Reflection.Assembly.LoadFile(System.IO.Path.GetFullPath(pathToMainEntry));
                    foreach (AssemblyName a in r.GetReferencedAssemblies())
                    {
                        // The version comes from the reference, so it is the compile-time version,
                        // which can differ from the file version checked in verify. The name is the
                        // file name that copy looks for beside the manifest.
                        deps.Add(new File() { Name = a.Name + ".dll", Version = a.Version.ToString() });
                    }
                }
            }
            catch (Exception e)
            {
                // A load failure is only printed, and the entries gathered before it are still
                // returned.
                Console.WriteLine("Ex: " + e.ToString());
            }
            return deps;

        }
    }

    
    public class AssemblyIdentity
    {
        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlAttribute("version")]
        public String Version { get; set; }
    }

    public class DependencyElement
    {
        [XmlElement("dependentAssembly")]
        public List<DependentAssembly> DependentAssemblies { get; set; }
    }

    [XmlType("dependentAssembly")]
    public class DependentAssembly
    {
        [XmlElement("assemblyIdentity")]
        public AssemblyIdentity AssemblyIdentity { get; set; }
    }

    [XmlType("file")]
    public class File
    {
        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlAttribute("version")]
        public String Version { get; set; }

        [XmlAttribute("md5")]
        public String MD5 { get; set; }


        public override int GetHashCode()
        {
            return (Name + "-" + Version).GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (Name + "-" + Version).Equals((obj as File).Name + "-" + (obj as File).Version);
        }

        public override string ToString()
        {
            return Name + "-" + Version;
        }
    }

    
}
