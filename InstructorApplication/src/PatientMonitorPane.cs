using System.Linq;
using System.Windows.Forms;
using ElteNo;

namespace InstructorApplication
{
    /// <summary>
    /// Pane that lists the patient-monitor values the unpacked scenario configures (PaneManager.ScenarioUnpacked
    /// passes them in). A WinForms pane owned by the main form.
    /// </summary>
    class PatientMonitorPane : PaneBase, IWinFormsPane
    {
        readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public Control Control { get { return list; } }

        public PatientMonitorPane(Form parent) : this(parent, "PatientMonitor")
        {
        }

        protected PatientMonitorPane(Form parent, string contentId)
        {
            ContentId = contentId;
        }

        public MonitorParameter[] MonitorParameters { get; private set; } = new MonitorParameter[0];

        public void SetMonitorParametersChanged(MonitorParameter[] monitorParameters)
        {
            MonitorParameters = monitorParameters ?? new MonitorParameter[0];
            list.Items.Clear();
            list.Items.AddRange(MonitorParameters.Select(p => (object)p.Name).ToArray());
        }
    }
}
