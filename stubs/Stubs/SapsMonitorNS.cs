// Stand-in for SapsMonitorNS's zipManager: working replacement (logic) for the zip operations on
// scenario and theme archives, done with System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace SapsMonitorNS
{
    public class zipManager
    {
        private static readonly zipManager instance = new zipManager();

        public static zipManager get()
        {
            return instance;
        }

        /// <summary>Replaces (or adds) the root entry named like the file with the file's content.</summary>
        public void replaceFileInZip(string zipFile, string file)
        {
            addFileToZip(zipFile, file, "");
        }

        /// <summary>Adds the file under the folder inside the archive, replacing an entry of the same name.</summary>
        public void addFileToZip(string zipFile, string file, string folderInZip)
        {
            string entryName = string.IsNullOrEmpty(folderInZip) ? Path.GetFileName(file) : folderInZip.TrimEnd('/', '\\') + "/" + Path.GetFileName(file);
            using (ZipArchive archive = ZipFile.Open(zipFile, ZipArchiveMode.Update))
            {
                foreach (ZipArchiveEntry old in archive.Entries)
                {
                    if (string.Equals(old.FullName.Replace('\\', '/'), entryName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        old.Delete();
                        break;
                    }
                }
                archive.CreateEntryFromFile(file, entryName);
            }
        }

        /// <summary>Extracts the named entry into the target folder (under the sub folder, if given).</summary>
        public bool getFileFromZipArchive(string zipFile, string entryName, string targetFolder, string subFolder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (string.Equals(entry.FullName.Replace('\\', '/'), entryName.Replace('\\', '/'), System.StringComparison.OrdinalIgnoreCase))
                    {
                        string folder = string.IsNullOrEmpty(subFolder) ? targetFolder : Path.Combine(targetFolder, subFolder);
                        Directory.CreateDirectory(folder);
                        entry.ExtractToFile(Path.Combine(folder, Path.GetFileName(entry.FullName)), true);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Zips the folder with its sub folders into the target file, replacing it.</summary>
        public void zipFolder(string folder, string zipTarget)
        {
            if (File.Exists(zipTarget))
                File.Delete(zipTarget);
            ZipFile.CreateFromDirectory(folder, zipTarget);
        }
    }
}
