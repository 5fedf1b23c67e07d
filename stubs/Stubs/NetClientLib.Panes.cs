// Stand-in for NetClientLib (the simulator link): members FensaRel's session and scenario panes call
// (issue 10). Plain stand-in (server): the choices of a user-defined variable are kept in memory by name; a
// test sets a variable and its choices with SetUserDefinedVariable as the running scenario would.
using System;
using System.Collections.Generic;

namespace NetClientLib
{
    public partial class NetClientManager
    {
        private readonly Dictionary<string, string[]> userDefinedVariableChoices = new Dictionary<string, string[]>(StringComparer.Ordinal);

        /// <summary>Sets a user-defined variable of the running scenario, with its choices.</summary>
        public void SetUserDefinedVariable(string name, string value, params string[] choices)
        {
            SetUserDefinedVariableValue(name, value);
            userDefinedVariableChoices[name] = choices;
        }

        public string[] GetUserDefinedVariableChoices(string name)
        {
            string[] choices;
            return userDefinedVariableChoices.TryGetValue(name, out choices) ? choices : new string[0];
        }
    }
}

namespace NetClientLib
{
    public partial class NetClientManager
    {
        /// <summary>Log elements changed by the instructor (graded), by id: the XML last sent.</summary>
        public readonly Dictionary<int, string> ChangedLogElements = new Dictionary<int, string>();

        public void changeLogElement(int id, string logElementXml)
        {
            ChangedLogElements[id] = logElementXml;
        }
    }
}

namespace NetClientLib
{
    /// <summary>Reports the end of a file transfer: the file, the caller's data and whether it succeeded.</summary>
    public delegate void FileTransferCompleted(string file, object data, bool success);

    public partial class NetClientManager
    {
        /// <summary>Uploads a file to the session folder of the server and reports the outcome.</summary>
        public void uploadFile(string localPath, string remotePath, FileTransferCompleted completed, object data)
        {
            completed?.Invoke(localPath, data, uploadFileAndWait(localPath, remotePath));
        }

        /// <summary>Downloads a file of the session folder and reports the outcome.</summary>
        public void downloadFile(string remotePath, string localPath, FileTransferCompleted completed, object data)
        {
            completed?.Invoke(localPath, data, downloadFileAndWait(remotePath, localPath));
        }

        /// <summary>
        /// The files of the server under a folder ("{Session}" is the session folder, so "{Session}..\X" is the
        /// server's X) whose names match the pattern, by path relative to the server root.
        /// </summary>
        public string[] getFilesInDirectory(string folder, bool recursive, string pattern)
        {
            string root = folder.Replace("{Session}..\\", "").Replace("{Session}", "CurrentSession").TrimEnd('\\') + "\\";
            var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var found = new List<string>();
            foreach (string file in serverFiles.Keys)
            {
                string f = file.Replace('/', '\\');
                if (!f.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    continue;
                string rest = f.Substring(root.Length);
                if ((recursive || !rest.Contains("\\")) && regex.IsMatch(System.IO.Path.GetFileName(rest)))
                    found.Add(file);
            }
            return found.ToArray();
        }
    }
}
