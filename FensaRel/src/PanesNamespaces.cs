// Namespaces that files of the session and scenario panes import and take nothing from; a namespace needs a type
// to exist in the assembly.
namespace FensaRel.HardwareStatus { internal static class PanesNamespaceMarker { } }
namespace FensaRel.EventViews.LogicControls { internal static class PanesNamespaceMarker { } }
namespace FensaRel.ViewModels { internal static class PanesNamespaceMarker { } }
namespace FensaRel.ButtonPopup.Alphanumeric_PopupButton { internal static class PanesNamespaceMarker { } }
namespace FensaRel.Resource { internal static class PanesNamespaceMarker { } }
namespace FensaRel.Common { internal static class PanesNamespaceMarker { } }
namespace FensaRel.ThemeView.Util { internal static class PanesNamespaceMarker { } }
namespace FensaRel.ThemeView.Validations { internal static class PanesNamespaceMarker { } }
namespace FensaRel.UserControls.ViewModels { internal static class PanesNamespaceMarker { } }
namespace FensaRel.Help { internal static class PanesNamespaceMarker { } }
namespace FensaRel.Utils.MessageBoxes { internal static class PanesNamespaceMarker { } }
