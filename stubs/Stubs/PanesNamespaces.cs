// Stand-in for outside libraries FensaRel's session and scenario panes import and take nothing from:
// CommonResourcesWPF, Lleap.Sapi, UnifiedLogLib, OwconDefinition, SimulatorCloudWPF, NetClientConnectionLib, UserControlsWPF,
// Zalrevel.ScenarioFileLib.Validation, Lleap.EventHub.Abstractions, LllConfigs.Api, LLEAP.ScenarioCloud.DataClasses,
// Zalrevel.ValidationLib and LiquidTechnologies.Runtime.QuickXml. Plain stand-in: a namespace needs a type to
// exist in the assembly, so each holds one empty internal class.
namespace CommonResourcesWPF { internal static class NamespaceMarker { } }
namespace Lleap.Sapi.Lib.BufferExchangingInterface { internal static class NamespaceMarker { } }
namespace UnifiedLogLib { internal static class NamespaceMarker { } }
namespace OwconDefinition { internal static class NamespaceMarker { } }
namespace SimulatorCloudWPF.CloudHelpers { internal static class NamespaceMarker { } }
namespace NetClientConnectionLib { internal static class NamespaceMarker { } }
namespace Zalrevel.ValidationLib { internal static class NamespaceMarker { } }
namespace LiquidTechnologies.Runtime.QuickXml { internal static class NamespaceMarker { } }
namespace UserControlsWPF.ViewModels { internal static class NamespaceMarker { } }
namespace Zalrevel.ScenarioFileLib.Validation { internal static class NamespaceMarker { } }
namespace Lleap.EventHub.Abstractions { internal static class NamespaceMarker { } }
namespace LllConfigs.Api { internal static class NamespaceMarker { } }
namespace LLEAP.ScenarioCloud.DataClasses { internal static class NamespaceMarker { } }
