// Stand-in for the COM interop assembly IWshRuntimeLibrary (Windows Script Host shell): working
// replacement for reading shortcuts. CreateShortcut on an existing .lnk file reads the target path
// from the shell link's LinkInfo block (local base path); a new or unreadable shortcut has an empty
// target.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
    }

    public interface IWshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShell : IWshShell
    {
        private class Shortcut : IWshShortcut
        {
            public string TargetPath { get; set; }
        }

        public object CreateShortcut(string pathLink)
        {
            return new Shortcut { TargetPath = ReadTarget(pathLink) };
        }

        // Shell link layout: 76-byte header (flags at 0x14); an optional ID list (HasLinkTargetIDList, bit 0)
        // with a 2-byte size; then the LinkInfo block (HasLinkInfo, bit 1) whose local base path offset
        // is at +16.
        private static string ReadTarget(string pathLink)
        {
            try
            {
                if (!File.Exists(pathLink))
                    return "";
                byte[] b = File.ReadAllBytes(pathLink);
                if (b.Length < 76 || BitConverter.ToInt32(b, 0) != 0x4C)
                    return "";
                int flags = BitConverter.ToInt32(b, 0x14);
                int pos = 76;
                if ((flags & 1) != 0)
                    pos += 2 + BitConverter.ToUInt16(b, pos);
                if ((flags & 2) == 0)
                    return "";
                int basePathOffset = BitConverter.ToInt32(b, pos + 16);
                int start = pos + basePathOffset;
                int end = start;
                while (end < b.Length && b[end] != 0)
                    end++;
                return Encoding.Default.GetString(b, start, end - start);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
