/*
 * Shows a modal window with a help URL and a warning text, used when a help page can't be opened;
 * the window binds to its own URL, Warning and CloseCommand properties by making itself the
 * DataContext. The static ShowDialog builds the window with the shared event-hub service instance
 * and blocks until the window closes. A value converter in the same file turns multi-line
 * requirement text into a dash-bulleted list for display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;

namespace FensaRel.Framework
{
    public partial class HelpFileOfflineWindow : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow
    {
        public string URL { get; private set; }
        public string Warning { get; private set; }

        /// <summary>
        /// Closing through CloseCommand leaves DialogResult unset, so the WPF ShowDialog call
        /// returns false in that case.
        /// </summary>
        public static bool? ShowDialog(string url, string warning)
        {
            var helpWindow = new HelpFileOfflineWindow(LleapSimulationEventHubHandlerService.Instance(), url, warning);
            return helpWindow.ShowDialog();
        }

        public ICommand CloseCommand { get; private set; }

        public HelpFileOfflineWindow(LleapSimulationEventHubHandlerService service, string url, string warning) : base(service)
        {
            // URL and Warning raise no change notification, so they must be assigned before
            // DataContext is set at the end of the constructor for bindings to pick them up.
            URL = url;
            Warning = warning;
            CloseCommand = new RelayCommand(o => Close());
            InitializeComponent();
            this.DataContext = this;
        }

        private void StartDragMove(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands on a background element, so buttons and
            // other controls keep their clicks.
            if (e.MouseDevice.Target is Border ||
                e.MouseDevice.Target is Grid ||
                e.MouseDevice.Target is TextBlock) {
                DragMove();
            }
        }
    }

    class RequirementTextConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var text = value as string;
            // Null and non-string values pass through unchanged.
            if (text == null)
                return value;

            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles "\r\n" without
            // producing empty entries, and it drops blank lines.
            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new System.Text.StringBuilder();

            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                // For example, "  ● Sterile field" is trimmed, loses its first character and
                // becomes "- Sterile field"; a line with no marker is kept as trimmed text.
                if (trimmed.StartsWith("●") || trimmed.StartsWith(".") || trimmed.StartsWith("·") || trimmed.StartsWith("-") || trimmed.StartsWith("*"))
                {
                    sb.Append("- ");
                    sb.AppendLine(trimmed.Substring(1).TrimStart());
                }
                else
                {
                    sb.AppendLine(trimmed);
                }
            }

            // Every line, including the last, ends with a newline from AppendLine; an empty input
            // string yields "".
            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
