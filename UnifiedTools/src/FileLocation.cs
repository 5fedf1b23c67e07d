/*
 * Holds a display name paired with a path string.
 */
using System;
using System.Xml.Serialization;

namespace UnifiedTools
{
    public class FileLocation
    {
        public String Name { get; set; }

        public String Path { get; set; }
    }
}
