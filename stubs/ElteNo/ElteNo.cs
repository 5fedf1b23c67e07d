// Stand-in for the ElteNo assembly: the WinForms controls the instructor program (012) wraps in its panes, and the
// forms and dialogs it opens (technical alerts, calibration wizards, statistics, comments, message dialogs).
// Plain stand-ins: each is an empty form or control with the members the program calls; they keep what they are
// given (connection, pause state, texts) and show their texts, but hold no simulator logic. The event-hub service
// the constructors take is kept as object (007's service type is passed in).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NetClientLib;

namespace ElteNo
{
    /// <summary>Base of the pane controls: a user control that gets the simulator connection and its parameters.</summary>
    public class GenericUserControl : UserControl
    {
        public enum DisplayStyleEnum
        {
            NONE,
            TITLE,
            TITLE_AND_BORDER
        }

        public GenericUserControl()
        {
        }

        public GenericUserControl(Form parent)
        {
            OwnerForm = parent;
        }

        /// <summary>The main form the control belongs to.</summary>
        public Form OwnerForm { get; private set; }

        public bool PaintBevel { get; set; } = true;
        public bool PaintGradient { get; set; } = true;
        public DisplayStyleEnum DisplayStyle { get; set; } = DisplayStyleEnum.TITLE;
        public Color GradientColorStart { get; set; }
        public Color GradientColorEnd { get; set; }
        public Control OriginalControl { get; set; }
        public bool IsTabbed { get; set; }

        /// <summary>While paused the control takes no input.</summary>
        public bool Paused
        {
            get { return !Enabled; }
            set { Enabled = !value; }
        }

        public INetClient NetClient { get; private set; }

        public virtual void ConnectionObtained(INetClient client)
        {
            NetClient = client;
        }

        public bool ParametersSetUp { get; private set; }

        public virtual void SetupParameters()
        {
            ParametersSetUp = true;
        }
    }

    public class CommonActionsList : GenericUserControl
    {
        public CommonActionsList(Form parent) : base(parent) { }

        /// <summary>How the common actions are listed: "123" (numbered), "ABC" (alphabetical) or "Custom".</summary>
        public string View { get; private set; } = "123";

        public void activate123View() { View = "123"; }

        public void activateABCView() { View = "ABC"; }

        public void activateCustomView() { View = "Custom"; }
    }

    public class TrendsControl : GenericUserControl
    {
        public TrendsControl(Form parent) : base(parent) { }
    }

    public class ModelControlContainer : GenericUserControl
    {
        public ModelControlContainer(Form parent) : base(parent) { }
    }

    public class AutoModeEyeControl : GenericUserControl
    {
        public AutoModeEyeControl(Form parent) : base(parent) { }
    }

    /// <summary>The WinForms airway status of patient-case mode (FensaRel has a WPF control of the same name).</summary>
    public class AirwayStatus : GenericUserControl
    {
        public AirwayStatus(Form parent) : base(parent) { }
    }

    /// <summary>The WinForms circulation and fluids status of patient-case mode (FensaRel has a WPF one of the same name).</summary>
    public class CirculationAndFluidsStatus : GenericUserControl
    {
        public CirculationAndFluidsStatus(Form parent) : base(parent) { }
    }

    /// <summary>The sound pane; it also hands the obstetrics screens the synchronized-sound choice (FensaRel's ISoundControl).</summary>
    public class SoundControl : GenericUserControl, ISoundControl
    {
        public SoundControl(Form parent) : base(parent) { }

        public event Action SynchSoundListChangedEvent;
        public event Action SynchSoundChangedEvent;

        /// <summary>The synchronized sounds: the CTG ultrasound sounds (FensaRel's CtgUltraSound1 to 9). The index and the use flag are kept as set.</summary>
        public List<string> GetSynchSounds() => new List<string> { "CtgUltraSound1", "CtgUltraSound2", "CtgUltraSound3", "CtgUltraSound4", "CtgUltraSound5", "CtgUltraSound6", "CtgUltraSound7", "CtgUltraSound8", "CtgUltraSound9" };
        public int SynchedSoundIndex { get; private set; }
        public int DefaultSyncIndexForDeliverySetup => 0;
        public bool IsSynchSoundSelected { get; private set; }

        public void ApplySynchSoundIndex(int soundIndex)
        {
            SynchedSoundIndex = soundIndex;
            SynchSoundChangedEvent?.Invoke();
        }

        public void EnableSynchSound(bool enable)
        {
            IsSynchSoundSelected = enable;
            SynchSoundChangedEvent?.Invoke();
        }

        public void ToggleSynchSoundUsage()
        {
            EnableSynchSound(!IsSynchSoundSelected);
        }

        /// <summary>The sound last played (or paused) and whether it plays.</summary>
        public string CurrentSound { get; private set; }
        public bool IsPlaying { get; private set; }

        public void PlayPauseMedia(string sound, bool play)
        {
            CurrentSound = sound;
            IsPlaying = play;
        }

        /// <summary>The vocal sounds follow the session language; the stand-in has none to list.</summary>
        public void UpdateVocalSoundsList()
        {
            CurrentSound = null;
            IsPlaying = false;
        }
    }

    public class ManualModeEyeControl : GenericUserControl
    {
        readonly Timer reopen = new Timer();

        public ManualModeEyeControl(Form parent) : base(parent)
        {
            reopen.Tick += (s, e) => { reopen.Stop(); EyesShut = false; };
        }

        public bool EyesShut { get; private set; }

        /// <summary>Shuts the eyes for the given time (ms); the delay is the blink's closing time.</summary>
        public void ShutEyes(int durationMs, int delayMs)
        {
            EyesShut = true;
            reopen.Interval = Math.Max(1, durationMs);
            reopen.Start();
        }
    }

    public class CommentControl : GenericUserControl
    {
        public CommentControl(Form parent) : base(parent) { }

        /// <summary>The grades offered for a comment (none in the stand-in's profile).</summary>
        public List<string> Grades { get; } = new List<string>();

        public void ReloadGrades()
        {
            Grades.Clear();
        }
    }

    /// <summary>Event registration of patient-case mode: a search box; a space typed in the empty box is passed on.</summary>
    public class ManikinEventRegistration : GenericUserControl
    {
        readonly TextBox search = new TextBox { Dock = DockStyle.Top };
        EventHandler spacePressedInEmptySearchBox;

        public ManikinEventRegistration(Form parent) : base(parent)
        {
            Controls.Add(search);
            search.KeyPress += (s, e) =>
            {
                if (e.KeyChar == ' ' && search.Text.Length == 0)
                {
                    e.Handled = true;
                    spacePressedInEmptySearchBox?.Invoke(this, EventArgs.Empty);
                }
            };
        }

        public void AddSpacePressedInEmptySearchBoxEventHandler(EventHandler handler)
        {
            spacePressedInEmptySearchBox += handler;
        }

        public void ResetControl()
        {
            search.Text = "";
        }
    }

    /// <summary>The heart rhythm controls (a WinForms pane).</summary>
    public class heartRhythmController : UserControl
    {
        public bool ParametersSetUp { get; private set; }

        public void SetupParameters()
        {
            ParametersSetUp = true;
        }

        public void SetPaused(bool paused)
        {
            Enabled = !paused;
        }

        /// <summary>The stand-in shows no rhythm controls, so no capability changes them.</summary>
        public void UpdateGUIFromCapabilities()
        {
            Invalidate();
        }
    }

    /// <summary>A value the patient monitor shows, as the scenario configures it.</summary>
    public class MonitorParameter
    {
        public string Name { get; set; }
    }

    public static class MonitorParametersReader
    {
        /// <summary>The monitor parameters of the unpacked scenario: none without the patient-monitor configuration.</summary>
        public static MonitorParameter[] getMonitorParameters()
        {
            return new MonitorParameter[0];
        }
    }

    public enum CorrectnessEnum
    {
        Unspecified,
        Correct,
        Incorrect
    }

    public enum SexEnum
    {
        Unknown,
        Male,
        Female
    }

    /// <summary>The patient of the session (sex and age) as the scenario sets it.</summary>
    public class PatientManager
    {
        static readonly PatientManager instance = new PatientManager();

        public static PatientManager Get()
        {
            return instance;
        }

        public SexEnum Sex { get; set; }
        public double Age { get; set; }

        public static SexEnum GetSexFromString(string sex)
        {
            switch ((sex ?? "").Trim().ToLowerInvariant())
            {
                case "male":
                case "m":
                    return SexEnum.Male;
                case "female":
                case "f":
                    return SexEnum.Female;
                default:
                    return SexEnum.Unknown;
            }
        }
    }

    /// <summary>The X-ray pictures the instructor can show; read from the X-ray XML file if one exists.</summary>
    public class XRayManager
    {
        static readonly XRayManager instance = new XRayManager();

        public static XRayManager get()
        {
            return instance;
        }

        /// <summary>Full path of the X-ray configuration; none is installed with the stand-in.</summary>
        public string XmlFile { get; set; }

        public List<string> Pictures { get; } = new List<string>();

        public void initXML()
        {
            Pictures.Clear();
            if (string.IsNullOrEmpty(XmlFile) || !System.IO.File.Exists(XmlFile))
                return;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument { XmlResolver = null };
            doc.Load(XmlFile);
            foreach (System.Xml.XmlNode node in doc.SelectNodes("//*[@file]"))
                Pictures.Add(node.Attributes["file"].Value);
        }
    }

    /// <summary>A manager of the trend handlers (opens the add-trend and add-handler windows).</summary>
    public class TrendHandlerControllerGUI
    {
        static TrendHandlerControllerGUI instance;

        public static TrendHandlerControllerGUI get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new TrendHandlerControllerGUI());
        }

        public static TrendHandlerControllerGUI get()
        {
            return get(null);
        }

        public bool ParametersSetUp { get; private set; }

        public void SetupParameters()
        {
            ParametersSetUp = true;
        }

        public void addTrend()
        {
            MessageBox.Show("Add trend", "Trends");
        }

        public void addHandler()
        {
            MessageBox.Show("Add handler", "Trends");
        }
    }

    public class CommonActionsManager
    {
        static CommonActionsManager instance;

        public static CommonActionsManager get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new CommonActionsManager());
        }

        public bool ParametersSetUp { get; private set; }

        public void SetupParameters()
        {
            ParametersSetUp = true;
        }
    }

    /// <summary>Base of the report and media-transfer managers: a window owned by the main form.</summary>
    public class OwnedWindowManager
    {
        protected Form owner;
        protected readonly string title;

        protected OwnedWindowManager(string title)
        {
            this.title = title;
        }

        public void setOwner(Form ownerForm)
        {
            owner = ownerForm;
        }

        public bool ParametersSetUp { get; private set; }

        public void SetupParameters()
        {
            ParametersSetUp = true;
        }

        public void ShowDialog()
        {
            using (Form f = new Form { Text = title, StartPosition = FormStartPosition.CenterParent })
                f.ShowDialog(owner);
        }
    }

    public class ReportManager : OwnedWindowManager
    {
        static ReportManager instance;

        ReportManager() : base("Reports") { }

        public static ReportManager get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new ReportManager());
        }

        public static ReportManager get()
        {
            return get(null);
        }
    }

    public class MediaTransferManager : OwnedWindowManager
    {
        static MediaTransferManager instance;

        MediaTransferManager() : base("Media transfer") { }

        public static MediaTransferManager get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new MediaTransferManager());
        }

        public static MediaTransferManager get()
        {
            return get(null);
        }

        /// <summary>While the main window is hidden no transfer window stays open.</summary>
        public void OnHideMainWindow()
        {
            if (owner != null)
                foreach (Form f in owner.OwnedForms)
                    if (f.Text == title)
                        f.Close();
        }
    }

    /// <summary>Base of the dialogs: a form with a title and a text.</summary>
    public class StandInForm : Form
    {
        protected readonly Label text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public StandInForm(string title)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(text);
        }
    }

    /// <summary>The list of technical alerts.</summary>
    public class ClientWarningListForm : StandInForm
    {
        readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public ClientWarningListForm(Form owner, object lleapEventHubHandlerService) : base("Technical alerts")
        {
            Owner = owner;
            Controls.Add(list);
        }

        public void Init()
        {
            list.Items.Clear();
        }

        public void AddItemDirect(EventArgs warning)
        {
            list.Items.Add(warning);
        }
    }

    /// <summary>Shows the newest technical alert until it is cleared.</summary>
    public class DisplayClientWarning : StandInForm
    {
        readonly List<string> uncleared = new List<string>();

        public DisplayClientWarning(Form owner, object lleapEventHubHandlerService) : base("Technical alert")
        {
            Owner = owner;
        }

        public void Init()
        {
            text.Text = uncleared.Count > 0 ? uncleared[uncleared.Count - 1] : "";
        }

        public bool HasUnclearedWarnings()
        {
            return uncleared.Count > 0;
        }

        public void ClearAllWarnings()
        {
            uncleared.Clear();
            text.Text = "";
        }
    }

    /// <summary>Which technical alerts are shown (configuration window).</summary>
    public class ConfigureClientWarning : StandInForm
    {
        public static bool ClientWarningManagerInitialized { get; private set; }

        public ConfigureClientWarning(object lleapEventHubHandlerService) : base("Configure messages") { }

        public static void InitializeClientWarningManager()
        {
            ClientWarningManagerInitialized = true;
        }

        public void Init()
        {
            text.Text = "All technical alerts are shown.";
        }
    }

    public class FlowMeterFilterChange : StandInForm
    {
        public FlowMeterFilterChange(object lleapEventHubHandlerService) : base("IV filter") { }

        public void ChangeIVFilter()
        {
            text.Text = "Change the IV filter.";
            ShowDialog();
        }

        /// <summary>The stand-in simulator reports no filter wear, so no reminder is due.</summary>
        public void CheckIVFilter()
        {
            text.Text = "";
        }
    }

    /// <summary>Base of the calibration wizards.</summary>
    public class CalibrationForm : StandInForm
    {
        public CalibrationForm(string title) : base(title) { }

        public void InitCalibration()
        {
            text.Text = Text + ": connect the manikin and press OK.";
        }
    }

    public class FlowMeterCalibrationWizard : CalibrationForm
    {
        public FlowMeterCalibrationWizard(object lleapEventHubHandlerService) : base("Calibrate IV flow") { }
    }

    public class BloodPressureCuffCalibrationWizard : CalibrationForm
    {
        public BloodPressureCuffCalibrationWizard(object lleapEventHubHandlerService) : base("Calibrate BP cuff") { }
    }

    public class LungCalibrationDialog : CalibrationForm
    {
        public LungCalibrationDialog(object lleapEventHubHandlerService) : base("Calibrate lung valves") { }
    }

    public class StatisticsDialog : StandInForm
    {
        public StatisticsDialog(object lleapEventHubHandlerService) : base("Manikin statistics") { }
    }

    public class ParameterLoggerGUI : StandInForm
    {
        public ParameterLoggerGUI(object lleapEventHubHandlerService) : base("Parameter logger") { }
    }

    public class EndSessionDialog : StandInForm
    {
        public EndSessionDialog(object lleapEventHubHandlerService) : base("Session ended")
        {
            text.Text = "The session has ended.";
        }
    }

    /// <summary>Adds a comment to the session log.</summary>
    public class AddCommentDialog : StandInForm
    {
        readonly TextBox comment = new TextBox { Dock = DockStyle.Top };

        public AddCommentDialog(object lleapEventHubHandlerService) : base("Add comment")
        {
            Controls.Add(comment);
        }

        public void SetPresetComment(string preset)
        {
            comment.Text = preset;
        }

        public void FocusTextBox()
        {
            comment.Focus();
        }
    }

    /// <summary>Asks, before a session, to prepare the bleeding module (blood volume as the server reports it, -1 unknown).</summary>
    public class BleedingPreparationPopUp : StandInForm
    {
        static BleedingPreparationPopUp instance;

        BleedingPreparationPopUp() : base("Bleeding preparation") { }

        public static BleedingPreparationPopUp sGet(object lleapEventHubHandlerService)
        {
            return instance == null || instance.IsDisposed ? instance = new BleedingPreparationPopUp() : instance;
        }

        public void init(bool executionModeIsScenario, int accumulatedBloodVolume)
        {
            text.Text = accumulatedBloodVolume < 0 ? "Fill the blood reservoir." : "Blood used: " + accumulatedBloodVolume + " mL. Refill the reservoir.";
        }
    }

    public class FluidPreparationPopUp : StandInForm
    {
        static FluidPreparationPopUp instance;

        FluidPreparationPopUp() : base("Fluid preparation") { }

        public static FluidPreparationPopUp sGet(object lleapEventHubHandlerService)
        {
            return instance == null || instance.IsDisposed ? instance = new FluidPreparationPopUp() : instance;
        }

        public void init(bool executionModeIsScenario)
        {
            text.Text = "Fill and prime the fluids.";
        }
    }

    public class StartScenarioForm : Form
    {
        /// <summary>With EcoHub, the start-scenario window leaves the front to the EcoHub windows.</summary>
        public static bool DontBringToFrontWhenUsingEcoHub { get; set; }
    }

    public enum CustomDialogResult
    {
        None,
        Button1,
        Button2,
        Button3,
        Button4
    }

    public interface ICustomMessageDialog
    {
        Icon Icon { get; set; }
        bool IsDisabled { get; }
        object LastChoice { get; }
        CustomDialogResult DialogResult { get; }
        void SetupButtons(string title, string text, string button1, string button1Tooltip, string button2, string button2Tooltip,
            string button3, string button3Tooltip, string button4, string button4Tooltip);
        bool? ShowDialog();
        void Show(Action<CustomDialogResult> onClosed);
        void Close();
    }

    /// <summary>"Do not show again" choices of the disableable messages.</summary>
    public static class DisableableMessage
    {
        internal static readonly Dictionary<string, CustomDialogResult> Choices = new Dictionary<string, CustomDialogResult>();

        public static void ClearAllChoices()
        {
            Choices.Clear();
        }
    }

    /// <summary>A message with up to four buttons; a disableable one offers "do not show again" and then answers alone.</summary>
    public class CustomMessageDialog : Form, ICustomMessageDialog
    {
        readonly string id;
        readonly bool disableable;
        readonly Label message = new Label { Dock = DockStyle.Fill };
        readonly FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
        readonly CheckBox doNotShowAgain = new CheckBox { Dock = DockStyle.Bottom, Text = "Do not show again" };
        readonly ToolTip tips = new ToolTip();
        CustomDialogResult result;

        CustomMessageDialog(string id, bool disableable)
        {
            this.id = id;
            this.disableable = disableable;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(message);
            Controls.Add(buttons);
            if (disableable)
                Controls.Add(doNotShowAgain);
        }

        public static ICustomMessageDialog Create(string id, bool disableable = false)
        {
            return new CustomMessageDialog(id, disableable);
        }

        public static void ClearAllChoices()
        {
            DisableableMessage.ClearAllChoices();
        }

        public bool IsDisabled { get { return disableable && DisableableMessage.Choices.ContainsKey(id); } }

        public object LastChoice { get; private set; }

        CustomDialogResult ICustomMessageDialog.DialogResult { get { return result; } }

        public void SetupButtons(string title, string text, string button1, string button1Tooltip, string button2, string button2Tooltip,
            string button3, string button3Tooltip, string button4, string button4Tooltip)
        {
            Text = title;
            message.Text = text;
            buttons.Controls.Clear();
            AddButton(button1, button1Tooltip, CustomDialogResult.Button1);
            AddButton(button2, button2Tooltip, CustomDialogResult.Button2);
            AddButton(button3, button3Tooltip, CustomDialogResult.Button3);
            AddButton(button4, button4Tooltip, CustomDialogResult.Button4);
        }

        void AddButton(string caption, string tooltip, CustomDialogResult value)
        {
            if (string.IsNullOrEmpty(caption))
                return;
            Button b = new Button { Text = caption, AutoSize = true };
            tips.SetToolTip(b, tooltip);
            b.Click += (s, e) =>
            {
                result = value;
                if (disableable && doNotShowAgain.Checked)
                {
                    DisableableMessage.Choices[id] = value;
                    LastChoice = value;
                }
                base.DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            };
            buttons.Controls.Add(b);
        }

        /// <summary>True when a button closed the dialog; a disabled message answers with the remembered choice.</summary>
        bool? ICustomMessageDialog.ShowDialog()
        {
            CustomDialogResult remembered;
            if (disableable && DisableableMessage.Choices.TryGetValue(id, out remembered))
            {
                result = remembered;
                LastChoice = remembered;
                return true;
            }
            result = CustomDialogResult.None;
            return base.ShowDialog() == System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>Shows the dialog without blocking; the callback gets the button pressed.</summary>
        public void Show(Action<CustomDialogResult> onClosed)
        {
            FormClosed += (s, e) => onClosed?.Invoke(result);
            Show();
        }
    }
}

namespace ElteNo.Startup
{
    /// <summary>The EcoHub set-up of this station; no EcoHub is installed with the stand-in.</summary>
    public class EcoHubConfiguration
    {
        static readonly EcoHubConfiguration instance = new EcoHubConfiguration();

        public static EcoHubConfiguration Get()
        {
            return instance;
        }

        public bool IsEcoHubMaster { get; set; }
    }

    /// <summary>Base of the start-up view models that wait for the main window before they show their windows.</summary>
    public class MainWindowFollower
    {
        public bool MainWindowIsShown { get; private set; }

        public void MainWindowShown()
        {
            MainWindowIsShown = true;
        }
    }

    public class EcoHubSelectUsersViewModel : MainWindowFollower
    {
        static EcoHubSelectUsersViewModel instance;

        public static EcoHubSelectUsersViewModel Get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new EcoHubSelectUsersViewModel());
        }
    }

    public class SimCaptureRegistrationViewModel : MainWindowFollower
    {
        static SimCaptureRegistrationViewModel instance;

        public static SimCaptureRegistrationViewModel Get(object lleapEventHubHandlerService)
        {
            return instance ?? (instance = new SimCaptureRegistrationViewModel());
        }
    }
}

namespace ElteNo.Properties
{
    /// <summary>The texts of ElteNo that the program shows on its own dialogs.</summary>
    public static class Resources
    {
        public static string DisableableMessage_Ok { get { return "OK"; } }
        public static string DisableableMessage_Cancel { get { return "Cancel"; } }
    }
}
