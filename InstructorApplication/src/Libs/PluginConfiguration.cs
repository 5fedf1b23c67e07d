/*
 * Keeps a list of disabled plugin names persisted as XML in the local profile directory. Get loads
 * the file if present or starts with an empty list, runs Update, which has no body, and writes the
 * result back, so the file exists after any Get. Every add or remove saves immediately.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using ObsaVex;

namespace InstructorApplication.Libs
{
    [Serializable]
    public class PluginConfiguration
    {
        private static string _filename = "LLEAPPluginConfiguration.xml";

        public List<string> DisabledPlugins { get; set; }

        /// <summary>
        /// Outside code obtains instances only through Get.
        /// </summary>
        private PluginConfiguration()
        {
            this.DisabledPlugins = new List<string>();
        }

        private static string GetPath()
        {
            string folder = FolderManager.Get().GetLocalProfileDirectory();
            // Creating the folder here lets both Get and Save work on a fresh profile.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, _filename);
        }

        public static PluginConfiguration Get()
        {
            string path = PluginConfiguration.GetPath();
            if (File.Exists(path))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(PluginConfiguration));
                var memStream = new StringReader(File.ReadAllText(path));
                PluginConfiguration cfg = (PluginConfiguration)xmlSerializer.Deserialize(memStream);
                cfg.Update();
                cfg.Save();
                return cfg;
            }

            var freshCfg = new PluginConfiguration();
            freshCfg.Update();
            freshCfg.Save();
            return freshCfg;
        }

        public void RemoveDisabledPlugin(string name)
        {
            // Removing an absent name changes nothing in the list, but the file is still
            // rewritten.
            if (DisabledPlugins.Contains(name))
            {
                DisabledPlugins.Remove(name);
            }

            Save();
        }

        public void AddDisabledPlugin(string name)
        {
            // Keeps names unique; adding a duplicate only rewrites the file.
            if (!DisabledPlugins.Contains(name))
            {
                DisabledPlugins.Add(name);
            }

            Save();
        }

        public void Update()
        {
        }

        public void Save()
        {
            string path = PluginConfiguration.GetPath();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PluginConfiguration));
            // Serializes to memory first, then writes the bytes as a UTF-8 string, replacing the
            // whole file.
            var memStream = new MemoryStream();
            xmlSerializer.Serialize(memStream, this);
            File.WriteAllText(path, Encoding.UTF8.GetString(memStream.ToArray()));
        }


    }
}
