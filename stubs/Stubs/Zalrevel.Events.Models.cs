// Stand-in for Zalrevel.Events.Models, the telemetry event data classes (outside data contracts):
// working replacement (plain data serialized with Newtonsoft.Json). Only the types and members 014
// uses.
using Newtonsoft.Json;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;

namespace Zalrevel.Events.Models.Enums
{
    public enum DeviceType { Computer }

    public enum AppEndCause { Normally, Crash }
}

namespace Zalrevel.Events.Models.Enums.Module
{
    public enum ModuleEventSendingTrigger { Scheduled }
}

namespace Zalrevel.Events.Models.Base
{
    /// <summary>The envelope every telemetry event is sent in.</summary>
    public class Event<T> where T : class
    {
        public string EventUid { get; set; }
        public long EventTimestampMs { get; set; }
        public int EventMajorVersion { get; set; } = 1;
        public string DeviceUid { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationNamespace { get; set; }
        public string ApplicationSessionId { get; set; }
        public string ApplicationVersion { get; set; }
        public T Data { get; set; }
    }
}

namespace Zalrevel.Events.Models.Common
{
    public class ScreenSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Device
    {
        public DeviceType Type { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Os { get; set; }
        public string OsVersion { get; set; }
        public string Locale { get; set; }
        public ScreenSize ScreenSize { get; set; }
        public string SerialNumber { get; set; }
        public string Architecture { get; set; }
    }

    /// <summary>The shared context of an event; the JSON names are the keys of the shared context map.</summary>
    public class Context
    {
        [JsonProperty("zalrevelConnectUserId")]
        public string ZalrevelConnectUserId { get; set; }

        [JsonProperty("zalrevelConnectOrganisationId")]
        public string ZalrevelConnectOrganisationId { get; set; }
    }

    public class Application
    {
        public string Locale { get; set; }
        public long? ApplicationStartTimestamp { get; set; }
        public long? ApplicationReadyTimestamp { get; set; }
    }
}

namespace Zalrevel.Events.Models.Modules
{
    public class SystemDisk
    {
        public string DeviceModel { get; set; }
        public string FirmWareVersion { get; set; }
        public bool HaveSmartSupport { get; set; }
        public int HostWrites32Mib { get; set; }
        public bool IsRepairRequired { get; set; }
        public string ModelFamily { get; set; }
        public Zalrevel.Events.Models.Enums.Module.ModuleEventSendingTrigger ModuleEventSendingTrigger { get; set; }
        public int PowerOnHours { get; set; }
        public int RemainingLifetimePercentage { get; set; }
        public string SerialNumber { get; set; }
        public bool SmartSupportEnabled { get; set; }
        public int SpareBlockCount { get; set; }
        public int TemperatureCelsius { get; set; }
        public int TotalBadBlockCount { get; set; }
        public string Uid { get; set; }
    }
}

namespace Zalrevel.Events.Models
{
    public class ApplicationSessionStart
    {
        public Application Application { get; set; }
        public Context Context { get; set; }
        public Device Device { get; set; }
    }

    public class ApplicationSessionEnd
    {
        public Context Context { get; set; }
        public AppEndCause AppEndCause { get; set; }
    }

    /// <summary>Devices other than airways that the simulator reports; the int value is the device id.</summary>
    public enum OtherDevice
    {
        DeviceTubeHolder,
        DeviceMagillForceps,
        DeviceSuction,
        DeviceNasogastricTube,
        DeviceOrogastricTube,
        DeviceForeignBody,
        DeviceIncentiveSpirometer
    }
}
