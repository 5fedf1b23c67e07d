using System.Collections.Generic;
using System.IO;

namespace ObsaVex
{
    /// <summary>
    /// One node of a case list (see FolderManager.GetCases): a scenario file, a shortcut, or a
    /// folder whose entries are in next.
    /// </summary>
    public partial class DirectoryEntry
    {
        public string path = "";
        public string relativePath = "";
        public string niceName = "";
        /// <summary>True for a SimStore file inside its instance folder; niceName is then its guid.</summary>
        public bool isSimStore;
        /// <summary>The entries of a folder; null for a file.</summary>
        public List<DirectoryEntry> next;

        public DirectoryEntry()
        {
        }

        public DirectoryEntry(string path) : this(path, Path.GetFileNameWithoutExtension(path))
        {
        }

        public DirectoryEntry(string path, string name) : this(path, name, false)
        {
        }

        public DirectoryEntry(string path, string name, bool isSimStore)
        {
            this.path = path;
            this.niceName = name;
            this.isSimStore = isSimStore;
        }
    }
}
