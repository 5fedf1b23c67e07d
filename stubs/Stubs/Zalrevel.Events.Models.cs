// Stands in for Zalrevel.Events.Models, the maker's event DTO library (the payloads sent to its
// event hub). Working replacement of plain data classes: only the types and fields that 007, 012 and
// 014 set or read. Context carries [JsonProperty] names because 012 and 014 key the shared context
// map by them. The namespaces follow the callers' usings (012 imports metadata,
// metadata.extensions, Models.Common and Modules, so each holds some of the types 012 uses).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zalrevel.Events.Enums;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using Zalrevel.Events.Models.Enums.Module;
using Zalrevel.Events.Models.metadata;
using Zalrevel.Events.Models.metadata.extensions;
using Zalrevel.Events.Models.Models.Common;

namespace Zalrevel.Events.Enums
{
    public enum ScoringMode { MOVING_AVERAGE }
}

namespace Zalrevel.Events.Models.Enums
{
    public enum AppEndCause { Normally, Crash }
    public enum DeviceType { Pc, Computer }
    public enum InteractionType { Clicked, SelectButton }
    public enum LogLevel { Error }
    public enum CprProtocol { Other }
}

namespace Zalrevel.Events.Models.Enums.Module
{
    public enum ModuleEventSendingTrigger { Scheduled }
}

namespace Zalrevel.Events.Models.Base
{
    /// <summary>Envelope of every event sent to the hub.</summary>
    public class Event<T> where T : class
    {
        public string EventUid { get; set; }
        public long EventTimestampMs { get; set; }
        public string DeviceUid { get; set; }
        public string ApplicationUid { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationNamespace { get; set; }
        public string ApplicationSessionId { get; set; }
        public string ApplicationVersion { get; set; }
        public bool ApplicationOnline { get; set; }
        public T Data { get; set; }
    }

    /// <summary>Base of the module events (SystemDisk is one).</summary>
    public class ModuleLifetime
    {
        public ModuleEventSendingTrigger ModuleEventSendingTrigger { get; set; }
    }
}

namespace Zalrevel.Events.Models.Common
{
    public class Context
    {
        [JsonProperty("manikin_connect_id")] public string ManikinConnectId { get; set; }
        [JsonProperty("training_session_id")] public string TrainingSessionId { get; set; }
        [JsonProperty("training_scenario_id")] public string TrainingScenarioId { get; set; }
        [JsonProperty("zalrevel_connect_user_id")] public string ZalrevelConnectUserId { get; set; }
        [JsonProperty("zalrevel_connect_organisation_id")] public string ZalrevelConnectOrganisationId { get; set; }
    }

    public class Application
    {
        public string Locale { get; set; }
        public long? ApplicationStartTimestamp { get; set; }
        public long? ApplicationReadyTimestamp { get; set; }
    }

    public class ScreenSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Device
    {
        public DeviceType Type { get; set; }
        public string SerialNumber { get; set; }
        public string Architecture { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Os { get; set; }
        public string OsVersion { get; set; }
        public ScreenSize ScreenSize { get; set; }
        public string Locale { get; set; }
    }

    public class SecuritySettings
    {
        public List<string> AntivirusList { get; set; }
        public bool? DisableUac { get; set; }
        public string FirewallAntivirus { get; set; }
        public bool? FirewallEnabled { get; set; }
        public List<string> WifiAutoconnect { get; set; }
    }

    public class UserInteractionTransitionData
    {
        public InteractionType InteractionType { get; set; }
        public string Value { get; set; }
    }

    public class ExceptionContext
    {
        public ExceptionContext(string callerMemberName, string callerFilePath, int callerLineNumber, object additionalObject)
        {
            CallerMemberName = callerMemberName;
            CallerFilePath = callerFilePath;
            CallerLineNumber = callerLineNumber;
            AdditionalObject = additionalObject;
        }

        public string CallerMemberName { get; }
        public string CallerFilePath { get; }
        public int CallerLineNumber { get; }
        public object AdditionalObject { get; }
    }

    public class ExceptionData
    {
        public ExceptionData(Exception exception, ExceptionContext exceptionContext)
        {
            Exception = exception;
            ExceptionContext = exceptionContext;
        }

        public Exception Exception { get; }
        public ExceptionContext ExceptionContext { get; }
    }

    public class TrainingSession
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public int? DurationMs { get; set; }
        public int? ExpectedDurationS { get; set; }
        public string Debriefer { get; set; }
        public int? NumberOfParticipants { get; set; }
        public CprProtocol? CprProtocol { get; set; }
    }

    public class CprScoringGuidelines
    {
        public CprScoringGuidelinesCompressions Compressions { get; set; }
        public CprScoringGuidelinesVentilations Ventilations { get; set; }
    }

    public class CprSettings
    {
        public bool? IsHandpositionActive { get; set; }
        public int? HigherLimitScoreLevelPercentage { get; set; }
        public bool? IsTraining5InitialBreathsActive { get; set; }
        public bool? IsTrainingFeedbackActive { get; set; }
        public bool? IsVentilationAudioAlertsActive { get; set; }
        public int? LowerLimitScoreLevelPercentage { get; set; }
        public int? MovingAverageScoringMode { get; set; }
        public ScoringMode? ScoringMode { get; set; }
        public string UserSelectedCompressionDepthUnits { get; set; }
    }

    public class CprScore
    {
        public int? CompressionScorePercentage { get; set; }
        public int? FlowFractionPercentage { get; set; }
        public string HintForImprovement { get; set; }
        public bool? IsSessionPassed { get; set; }
        public int? TotalScorePercentage { get; set; }
        public int? VentilationScorePercentage { get; set; }
    }

    public class CprTrainingStatistics
    {
        public CprTrainingStatisticsCompressions Compressions { get; set; }
        public CprTrainingStatisticsVentilations Ventilations { get; set; }
        public CprTrainingStatisticsOthers Others { get; set; }
    }

    public class ManikinLifetimeMetrics
    {
        public int? VentilationCounter { get; set; }
        public int? BabyCriesCounter { get; set; }
        public int? BatteryChangeCounter { get; set; }
        public int? CompressionCounter { get; set; }
        public int? ForeignObjectsRemovedCounter { get; set; }
        public int? PowerOnCounter { get; set; }
        public int? PowerButtonPressCounter { get; set; }
        public int? SkillguideButtonPressCounter { get; set; }
        public int? SkillguideRuntimeS { get; set; }
        public int? UptimeS { get; set; }
        public int? TrainingSessionTimeS { get; set; }
        public int? TrainingSessionCompressionCounter { get; set; }
        public int? TrainingSessionVentilationCounter { get; set; }
    }
}

namespace Zalrevel.Events.Models.metadata
{
    public class CprScoringGuidelinesCompressions
    {
        public int? MinDepthMm { get; set; }
        public int? MaxDepthMm { get; set; }
        public int? MinRateCompPerMinute { get; set; }
        public int? MaxRateCompPerMinute { get; set; }
        public bool? TooDeepCompressionActive { get; set; }
    }

    public class CprScoringGuidelinesVentilations
    {
        public int? MinVolumeMl { get; set; }
        public int? MaxVolumeMl { get; set; }
        public int? MinRateVentPerMinute { get; set; }
        public int? MaxRateVentPerMinute { get; set; }
    }
}

namespace Zalrevel.Events.Models.metadata.extensions
{
    public class CprTrainingStatisticsCompressions
    {
        public double? AdequateCompressionRatePercentage { get; set; }
        public double? AdequateCompressionReleasePercentage { get; set; }
        public double? AdequateDepthPercentage { get; set; }
        public double? AdequateHandPositionPercentage { get; set; }
        public double? AverageCompressionRate { get; set; }
        public int? AverageCompressionsPerCycleCount { get; set; }
        public double? AverageDepthMm { get; set; }
        public int? AveragePauseTimeMs { get; set; }
        public int? CompressionCount { get; set; }
        public double? CompressionDecompressionRatio { get; set; }
        public double? LongestPauseInSeconds { get; set; }
        public int? NumberOfHandsOffPauses { get; set; }
        public double? TooDeepDepthPercentage { get; set; }
        public double? TooFastCompressionRatePercentage { get; set; }
        public double? TooShallowDepthPercentage { get; set; }
        public double? TooSlowCompressionRatePercentage { get; set; }
    }

    public class CprTrainingStatisticsVentilations
    {
        public double? AdequateVolumePercentage { get; set; }
        public double? AverageVentilationPauses { get; set; }
        public double? AverageVentilationsPerCycleCount { get; set; }
        public double? AverageVolumeMl { get; set; }
        public double? PercentageVentilationPauses { get; set; }
        public double? TooLowVolumePercentage { get; set; }
        public int? VentilationCount { get; set; }
    }

    public class CprTrainingStatisticsOthers
    {
        public double? AverageShockPauses { get; set; }
        public double? AverageTimeOfOtherPauses { get; set; }
        public int? BabyCriesCount { get; set; }
        public int? ForeignObjectsRemovedCount { get; set; }
        public double? PercentageOfOtherPauses { get; set; }
        public double? PercentageShockPauses { get; set; }
    }
}

namespace Zalrevel.Events.Models.Models.Common
{
    public class Manikin
    {
        public string ConnectionType { get; set; }
        public string HostAddress { get; set; }
        public string MainApplicationVersion { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public long? TimeToConnectMs { get; set; }
        public string Type { get; set; }
        public string Uid { get; set; }
        public string EthernetMacAddress { get; set; }
        public SystemMetrics SystemMetrics { get; set; }
    }

    public class SystemMetrics
    {
        public int? BiosBootTimeMs { get; set; }
        public int? OsBootTimeMs { get; set; }
    }
}

namespace Zalrevel.Events.Models.Modules
{
    public class SystemDisk : Zalrevel.Events.Models.Base.ModuleLifetime
    {
        public string DeviceModel { get; set; }
        public string FirmWareVersion { get; set; }
        public bool HaveSmartSupport { get; set; }
        public int HostWrites32Mib { get; set; }
        public bool IsRepairRequired { get; set; }
        public string ModelFamily { get; set; }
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
        public Device Device { get; set; }
        public SecuritySettings SecuritySettings { get; set; }
        public Context Context { get; set; }
    }

    public class ApplicationSessionEnd
    {
        public AppEndCause AppEndCause { get; set; }
        public Context Context { get; set; }
    }

    public class UserInteraction
    {
        public string PageContext { get; set; }
        public string PageElementName { get; set; }
        public UserInteractionTransitionData TransitionData { get; set; }
    }

    public class GeneralLog
    {
        public GeneralLog(LogLevel logLevel, string message, ExceptionData exceptionData)
        {
            LogLevel = logLevel;
            Message = message;
            ExceptionData = exceptionData;
        }

        public LogLevel LogLevel { get; }
        public string Message { get; }
        public ExceptionData ExceptionData { get; }
    }

    public class ManikinConnected
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
    }

    public class ManikinDisconnected
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public bool? IsDisconnectedFromUser { get; set; }
    }

    public class TrainingSessionStart
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public TrainingSession TrainingSession { get; set; }
    }

    public class TrainingSessionEnd
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public TrainingSession TrainingSession { get; set; }
        public CprScoringGuidelines CprScoringGuidelines { get; set; }
        public CprSettings CprSettings { get; set; }
        public CprScore CprScore { get; set; }
        public CprTrainingStatistics CprTrainingStatistics { get; set; }
    }

    public class ManikinLifetime
    {
        public Context Context { get; set; }
        public Manikin Manikin { get; set; }
        public ManikinLifetimeMetrics ManikinLifetimeMetrics { get; set; }
    }
}

namespace Zalrevel.Events.Models
{
    /// <summary>Devices other than airways that the simulator reports (014's OtherDeviceManager); the int value is the device id.</summary>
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
