using System;
using System.Diagnostics;
using System.Reflection;

namespace Lleap.EventHub.Handler.Model
{
    /// <summary>
    ///     Name, version and build kind of the application that sends the events
    /// </summary>
    public class ApplicationMetadata
    {
        public ApplicationMetadata(Assembly assembly)
        {
            var assemblyName = assembly.GetName();
            Name = assemblyName.Name;
            Version = assemblyName.Version;
            // A debug build carries a DebuggableAttribute that enables JIT tracking.
            IsDebug = assembly.GetCustomAttribute<DebuggableAttribute>()?.IsJITTrackingEnabled == true;
        }

        public string Name { get; }

        public Version Version { get; }

        public bool IsDebug { get; }
    }
}
