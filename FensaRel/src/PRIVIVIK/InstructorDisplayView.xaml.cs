/*
 * Shows the choices of the "SetDialog" user-defined variable as a list and highlights the one that
 * best matches the variable's current value, with a patient name and age line read from the
 * scenario file. The view builds the view model in its constructor and hands it two callbacks, so
 * the model can raise NeedAttention and scroll the list without a reference to the control.
 * SetupParameters must be called after construction: it creates the server-mirrored parameters
 * whose listeners drive the rest, then runs the session-start handler once by hand. A highlighted
 * instruction stays until a 15-second timer removes it or a later, different match replaces it.
 */
using ElteNoPublic.Tools;
using FensaRel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.Windows;
using NetClientLib;
using NetDataLib;
using NetParamLibCS;
using System.Windows.Threading;
using ObsaVex;
using Zalrevel.ScenarioFile;
using Log = ElteNoPublic.Tools.Log;
using Zalrevel.ScenarioFileLib;
using SapsCommonResources;

namespace FensaRel.PRIVIVIK
{
    /// <summary>
    /// Interaction logic for InstructorDisplayView.xaml
    /// </summary>
    public partial class InstructorDisplayView : UserControl, IGenericWPFUserControl, INeedAttentionInterface
    {
        /// <summary>
        /// Built in the constructor and used as the DataContext, so every binding in the panel
        /// reads from it.
        /// </summary>
        private InstructorDisplayViewModel model;
        public event NeedAttentionHandler NeedAttention;

        public InstructorDisplayView()
        {
            try
            {
                // The lambdas pass this control's TriggerNeedAttention and ScrollIntoView into the
                // model, which stores them and calls them while handling UDV changes.
                model = new InstructorDisplayViewModel(() => { TriggerNeedAttention(); }, (item) => { ScrollIntoView(item); });
                InitializeComponent();
                this.DataContext = model;
            }
            catch (Exception e)
            {
                // Failures are logged, not rethrown, so the control is still handed to its host
                // even if the model or the XAML failed to build.
                Log.Info("Error: " + e);
            }
        }

        public void PrepareToClose() // called when we are removed
        {
        }
        
        public void SetPaused(bool paused) // called when we are paused/degraded 
        {
            // Disabling the control also disables every child element, including the instruction
            // list.
            IsEnabled = !paused; // this controls when then whole panel is disable/enabled (user can't change settings when disabled)
        }

        public void VisibilityChanged(bool visible)
        {
        }
        
        public void SetupParameters() // called for new session when we are created and paused, and from logic when unpaused
        {
            try
            {
                // Errors while creating parameters are reported inside the model; anything else
                // that escapes, such as from the first session-start run, is logged here.
                model.SetupParameters();
            }
            catch (Exception e)
            {
                Log.Info("Error: " + e);
            }
        }

        public void UpdateGUIFromCapabilities() // called when we need to update GUI for new session ( capability change )
        {
        }

        /// <summary>
        /// Reached through the model's callback when a SetDialog or Comp_rate change arrives; does
        /// nothing when no host has subscribed to NeedAttention.
        /// </summary>
        public void TriggerNeedAttention()
        {
            try
            {
                if (this.NeedAttention != null)
                {
                    NeedAttentionArgs na = new NeedAttentionArgs();
                    na.SetPropertyEvenIfSelected = false;
                    NeedAttention(this, na);
                }
            }
            catch (Exception e)
            {
                Log.Info("Error: " + e);
            }
        }

        public void ScrollIntoView(object item)
        {
            try
            {
                // The item is one of the model's Instruction objects, so it can be found in the
                // list bound to Instructions.
                lvDataBinding.ScrollIntoView(item);                
            }
            catch (Exception e)
            {
                Log.Info("Error: " + e);
            }
        }
    }

    /// <summary>
    /// Holds the instruction list, the patient line and the fade-out timer that the view binds to;
    /// the UDV listener, the match routine and the timer tick all edit the same Instructions
    /// collection.
    /// </summary>
    public class InstructorDisplayViewModel : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        /// <summary>
        /// Exposed read-only through Counter and starts at 10; nothing in this class changes it.
        /// </summary>
        int counter = 10;
        /// <summary>
        /// Starting value of Comp_rate, shown until something sets the property.
        /// </summary>
        long comp_rate = 110;
        private string _patientInfo;
        private int tapCount;
        Stopwatch stopWatch;
        DispatcherTimer textFadeOutTimer;
        /// <summary>
        /// Fade-out delay in milliseconds: 15000 ms gives a 15-second interval, applied once in
        /// Init.
        /// </summary>
        int textFadeOutTimerInterval = 15000;
        /// <summary>
        /// Resolved once from the "CL" key and shared by every parameter created in
        /// SetupParameters.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");
        private ParameterDocEvent startSessionEvent;
        private ParameterDocValue<string> udv;
        private ParameterDocEventBool isPatientCaseMode;
        /// <summary>
        /// Both names are looked for as substrings of the udv value in OnUDVsChanged; UDV_SetDialog
        /// also names the variable whose choices and current value are read.
        /// </summary>
        const string UDV_SetDialog = "SetDialog";
        const string UDV_CompRate = "Comp_rate";
        ObservableCollection<Instruction> instructions;
        /// <summary>
        /// Callbacks supplied by the view; they are assigned before Init and invoked from
        /// OnUDVsChanged and SetDialog_StringValueChanged.
        /// </summary>
        private Action TriggerNeedAttention;
        private Action<object> ScrollIntoView; // Use object as the type of the item is not known

        public string PatientInfo
        {
            get { return _patientInfo; }
            set
            {
                _patientInfo = value;
                NotifyPropertyChanged(() => this.PatientInfo);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="triggerNeedAttention"></param>
        public InstructorDisplayViewModel(Action triggerNeedAttention, Action<object> scrollIntoView)
        {
            TriggerNeedAttention = triggerNeedAttention;
            ScrollIntoView = scrollIntoView;
            // Init must run here, before any listener can fire, because
            // StartSessionEvent_Triggered stops textFadeOutTimer and the UDV handlers fill
            // instructions.
            Init();
        }

        /// <summary>
        /// Creates the three server-mirrored parameters and hooks their listeners, then runs the
        /// session-start handler once so the patient line and list state match the session already
        /// loaded.
        /// </summary>
        public void SetupParameters()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            try
            {
                startSessionEvent = (ParameterDocEvent)pm.createServerMirrorParameter(ParameterListName, "Session Ready For Start", ParameterType.PT_EVENT);
                startSessionEvent.AddEventListener(StartSessionEvent_Triggered);

                // Its listener, OnUDVsChanged, fires when the udv string changes; that string is
                // then searched for variable names.
                udv = (ParameterDocValue<string>)pm.createServerMirrorParameter(ParameterListName, "udv", ParameterType.PT_EVENT);
                udv.AddValueListener(OnUDVsChanged);

                isPatientCaseMode = (ParameterDocEventBool)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Enable automatic mode", ParameterType.PT_EVENT);

            }
            catch (Exception e)
            {
                // Creation errors are reported through the client warning manager and not thrown,
                // and the method continues.
                ClientWarningManager.@get().reportException(e);
            }

            // Only when automatic mode is off does the client subscribe to Comp_rate and SetDialog
            // updates here.
            if (isPatientCaseMode.paramValue == false)
            {
                NetClientManager.sGet().SetUserDefinedVariableSubscription("Comp_rate", true);
                NetClientManager.sGet().SetUserDefinedVariableSubscription("SetDialog", true);
            }

            // Null sender and args are passed because the handler reads neither.
            StartSessionEvent_Triggered(null, null);
        }

        /// <summary>
        /// Runs on each "Session Ready For Start" event and once from SetupParameters: it renews
        /// the UDV subscriptions, rebuilds the patient line and clears the list's initialised flag.
        /// </summary>
        private void StartSessionEvent_Triggered(object sender, PropertyChangedEventArgs e)
        {
            if (isPatientCaseMode.paramValue == false)
            {
                NetClientManager.sGet().SetUserDefinedVariableSubscription("Comp_rate", true);
                NetClientManager.sGet().SetUserDefinedVariableSubscription("SetDialog", true);
            }

            try
            {
                // Unknown XML attributes and elements are skipped, so a patient file with extra
                // content still loads.
                var context = new LiquidTechnologies.Runtime.SerializationContext();
                context.IgnoreUnknownAttributes = true;
                context.IgnoreUnknownElements = true;

                string patientData = SessionResources.GetPatientFileAsString(SessionManager.@get().ScenarioFilePath);

                ScenarioPatient patient = null;

                if (patientData != null)
                {
                    patient = (ScenarioPatient)ClassFactory.FromXml(patientData, context);
                }
                else
                {
                    patient = null;
                }

                if (patient != null)
                {
                    string patientTransAge = "";
                    // Turns the age unit's enum text into display text through the session
                    // resources; the string starts empty and is filled by reference.
                    SessionResources.Get().TranslatePresentation(patient.AgeUnit.ToString(), ref patientTransAge);
                    // For example, with Age 45 and a unit that translates to "years", the line is
                    // the name followed by " (45 years)".
                    PatientInfo = patient.Name + " (" + patient.Age + " " + patientTransAge + ")";
                }
                else
                {
                    PatientInfo = "";
                }
            }
            catch (Exception)
            {
                // Any failure reading, parsing or translating leaves the patient line empty.
                PatientInfo = "";
            }

            // Makes the next SetDialog update rebuild the list from the variable's choices for the
            // new session.
            instructionsInitialized = false;
            // Stops any pending fade-out so no tick fires until a new match restarts the timer.
            textFadeOutTimer.Stop();
        }

        /// <summary>
        /// Initialize properties
        /// </summary>
        private void Init()
        {
            instructions = new ObservableCollection<Instruction>();
            stopWatch = new Stopwatch();
            // A DispatcherTimer ticks on the dispatcher thread it was created on and repeats every
            // interval until stopped.
            textFadeOutTimer = new DispatcherTimer();
            textFadeOutTimer.Interval = TimeSpan.FromMilliseconds(textFadeOutTimerInterval);
            textFadeOutTimer.Tick += textFadeOutTimer_Tick;
        }

        public long Comp_rate
        {
            get { return comp_rate; }
            set
            {
                comp_rate = value;
                NotifyPropertyChanged(() => this.Comp_rate);
            }
        }

        public int Counter
        {
            get { return counter; }
        }

        public ObservableCollection<Instruction> Instructions
        {
            get { return instructions; }
        }

        /// <summary>
        /// Both checks are independent: a value naming SetDialog fills the list if needed and
        /// matches it, one naming Comp_rate only requests attention, and one naming both does both.
        /// </summary>
        public void OnUDVsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Returns early if udv has not been assigned by SetupParameters yet.
            if (udv == null) return;

            if (udv.paramValue.Contains(UDV_SetDialog))
            {
                TriggerNeedAttention();

                // Populate instructions
                if (!instructionsInitialized)
                {
                    // Clearing first drops the choices of a previous session before the new ones
                    // are added.
                    Instructions.Clear();
                    foreach (string o in NetClientManager.sGet().GetUserDefinedVariableChoices(UDV_SetDialog))
                    {                        
                        // Skips empty choices and choices made of just two double-quote
                        // characters, so only real text becomes a row.
                        if (o != "" && o != "\"\"")
                        {
                            instructions.Add(new Instruction() { Name = o, Current = false});
                        }
                    }
                    
                    instructionsInitialized = true;
                }
                // Runs after the list is filled so even the first value can be matched.
                SetDialog_StringValueChanged(sender, e);
            }

            if (udv.paramValue.Contains(UDV_CompRate))
            {
                TriggerNeedAttention();
            }
        }

        bool instructionsInitialized = false;
         /// <summary>
         /// Compares the SetDialog value with each instruction by character-code sums: each
         /// string's codes are added and the smaller sum is divided by the larger. "abcd" (394)
         /// against "abce" (395) gives 0.997, a match; "ab" (195) against "abc" (294) gives 0.66,
         /// no match. Strings with the same letters in any order give 1.
         /// </summary>
         private void SetDialog_StringValueChanged(object sender, PropertyChangedEventArgs e)
         {
             // Primitive string similarity check
             string newInstruction = NetClientManager.sGet().GetUserDefinedVariableValue(UDV_SetDialog);
             Instruction oldInstructionNode = null;
             foreach (Instruction instruction in instructions)
             {
                 int instractionSum = instruction.Name.Sum(p => Convert.ToInt32(p));
                 int newInstructionSum = newInstruction.Sum(p => Convert.ToInt32(p));

                 double equality = 0;
                 // An empty string sums to 0; scoring it as 0 avoids dividing by zero.
                 if (instractionSum == 0 || newInstructionSum == 0)
                 {
                     equality = 0;
                 }
                 else
                 {
                     // Dividing the smaller sum by the larger keeps the ratio between 0 and 1
                     // whichever string is longer.
                     equality = instractionSum < newInstructionSum ? ((double)instractionSum / (double)newInstructionSum) : ((double)newInstructionSum / (double)instractionSum);
                 }                 

                 // Several instructions can pass 0.8; each is marked current and scrolled to, so
                 // the last one passing ends up in view.
                 if (equality > 0.8)
                 {
                     instruction.Current = true;
                     textFadeOutTimer.Stop();
                     // Stop then Start restarts the 15-second countdown, so each new match gets
                     // the full delay.
                     textFadeOutTimer.Start();

                     ScrollIntoView(instruction);
                 }
                 else
                 {
                     // Store node that has been matched in the past
                     if (instruction.Current)
                     {
                         // Only the last previously current, now unmatched instruction is kept;
                         // earlier ones met in the loop stay in the list.
                         oldInstructionNode = instruction;
                     }
                     else
                     {
                         // Reassigning false reapplies the default weight and opacity through the
                         // Current setter.
                         instruction.Current = false;
                     }
                 }
             }

             // Remove node that has been matched in the past
             if (oldInstructionNode != null)
             {
                 // Removed after the loop because changing the collection inside the foreach would
                 // throw.
                 Instructions.Remove(oldInstructionNode);
             }
         }

        /// <summary>
        /// Removes every instruction still marked current once the interval passes; they are
        /// collected first because removing from Instructions while enumerating it would throw.
        /// </summary>
        private void textFadeOutTimer_Tick(object sender, EventArgs e)
        {
            List<Instruction> tmpList = new List<Instruction>();
            foreach (Instruction instruction in Instructions)
            {
                if (instruction.Current == true)
                {
                    tmpList.Add(instruction);
                }
            }

            foreach (Instruction instruction in tmpList)
            {
                Instructions.Remove(instruction);
            }
        }
        
        public void PrepareToClose()
        {
        }

        /// <summary>
        /// One row of the list: Current switches its look between bold at full opacity and normal
        /// weight at 0.30 opacity, and each style property raises a change notification for its
        /// binding.
        /// </summary>
        public class Instruction : Lleap.Ui.Base.Bases.PropertyChangedBase
        {
            const string DEFAULT_FONT_WEIGHT = "normal";
            const int DEFAULT_FONT_SIZE = 24;
            const double DEFAULT_INIT_OPACITY = 0.30;

            bool _current = false;

            int id;

            private string _name;

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                    NotifyPropertyChanged(() => this.Name);
                }
            }

            public bool Current
            {
                get
                {
                    return _current;
                }
                set
                {
                    _current = value;
                    if (_current)
                    {
                        FontWeight = "Bold";
                        Opacity = 1;
                    }
                    else
                    {
                        FontWeight = DEFAULT_FONT_WEIGHT;
                        Opacity = DEFAULT_INIT_OPACITY;
                    }                    
                }
            }

            /// <summary>
            /// Sets _current directly, so no notification is raised for Current, and also restores
            /// the font size to 24, which the Current setter leaves alone.
            /// </summary>
            public void Reset()
            {
                _current = false;
                FontWeight = DEFAULT_FONT_WEIGHT; 
                FontSize = DEFAULT_FONT_SIZE;
                Opacity = DEFAULT_INIT_OPACITY;
            }

            private string _fontWeight = DEFAULT_FONT_WEIGHT;
            private int _fontSize = DEFAULT_FONT_SIZE;
            private double _opactiy = DEFAULT_INIT_OPACITY;

            public event PropertyChangedEventHandler PropertyChanged;
            
            public double Opacity
            {
                get { return _opactiy; }
                set { _opactiy = value; NotifyPropertyChanged(() => this.Opacity); }
            }

            public string FontWeight
            {
                get { return _fontWeight; }
                set { _fontWeight = value; NotifyPropertyChanged(() => this.FontWeight); }
            }
            
            public int FontSize
            {
                get { return _fontSize; }
                set { _fontSize = value; NotifyPropertyChanged(() => this.FontSize); }
            }
        }
    }
}
