using System.IO;

namespace ObsaVex
{
    public static class DirectoryCopy
    {
        /// <summary>
        /// Copies the files at the top level of the source folder into the target folder, keeping
        /// files that are already there. A missing source folder copies nothing.
        /// </summary>
        public static void CopyFiles(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
                return;
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string target = Path.Combine(targetDir, Path.GetFileName(file));
                if (!File.Exists(target))
                    File.Copy(file, target);
            }
        }
    }
}
