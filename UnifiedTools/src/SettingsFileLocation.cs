/*
 * Pairs a location enum with a path; the copy constructor copies both values into a new instance,
 * and the parameterless constructor leaves them at their defaults.
 */
using System;
using UnifiedTools;

namespace UnifiedTools
{
    public class SettingsFileLocation
    {
        public FileLocationEnum FileLocation { get; set; }

        public String Path { get; set; }

        public SettingsFileLocation(SettingsFileLocation other)
            : this(other.FileLocation, other.Path)
        {
        }

        public SettingsFileLocation(FileLocationEnum fileLocation, String path)
        {
            this.FileLocation=fileLocation;
            Path = path;
        }

        public SettingsFileLocation()
        {
        }
    }
}
