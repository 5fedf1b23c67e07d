/*
 * Drives a dialog that asks the user to confirm, edit or ignore an event reported through RFID.
 * SetupParameters mirrors three server parameters. Changes to the pending event XML go through
 * unifiedEventChanged and Parse, which build ViewItem with ValueEventFactory. Changes to the
 * control flag or GUI mode go through rfidGuiModeChanged, which sets Visible and so raises
 * ShowDialog or HideDialog. The text properties are derived from ViewItem and InRange, and each
 * command writes a negative number into the control flag and hides the dialog; nothing is shown
 * until AfterStartOrEditDialog has cleared the block flag.
 */
using Zalrevel.ScenarioFileLib;
using ObsaVex;
using Lleap.Ui.Base;
using Lleap.Ui.Base.Tools;
using NetClientLib;
using NetParamLibCS;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

namespace FensaRel.EventViews
{
    public class RFID_AckNack_VM : Base_VM
    {
        // parameters
        static private string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Mirror of the server control flag; rfidGuiModeChanged reads it into controlFlag, and
        /// each command writes a negative value into it.
        /// </summary>
        ParameterDocValue<int> rfidControlFlagDoc;
        /// <summary>
        /// Mirror of the GUI mode; values of 128 or more carry the remove-tag setting on top of the
        /// mode.
        /// </summary>
        ParameterDocValue<int> rfidGuiModeDoc;
        /// <summary>
        /// Mirror of the pending event as XML; an empty string means there is no pending event.
        /// </summary>
        ParameterDocValue<string> unifiedEventDoc;

        /// <summary>
        /// True when the raw XML contains the InRangeEvent element name; it selects the given or
        /// in-range texts over the removed or out-of-range ones and shows the route.
        /// </summary>
        protected bool InRange { get; set; }

        /// <summary>
        /// Starts true, so rfidGuiModeChanged ignores every change until AfterStartOrEditDialog
        /// clears it.
        /// </summary>
        bool blockedByStartOrEditDialog = true;

        /// <summary>
        /// Called whenever an evaluation leaves the dialog visible, so the owner can bring its tab
        /// forward.
        /// </summary>
        public Action SelectTabCallback;

        public RFID_AckNack_VM()
        {
        }

        /// <summary>
        /// Rebuilds ViewItem from the pending XML and works out edit visibility, then notifies
        /// every text property so bindings refresh even when ViewItem itself did not change.
        /// </summary>
        public void Parse(string xml)
        {
            ViewItem            = ValueEventFactory.Parse(xml);
            // A plain substring check on the raw XML, made even when parsing fails.
            InRange             = xml.Contains("ScenarioFileLib:InRangeEvent");
            // Editing is offered only for in-range events whose edit command can run.
            _EditVisibility     = InRange && EditCommand.CanExecute(null);
            if (ViewItem == null){
                _EditVisibility = false;
            }
            // An enum event with one value or none leaves nothing to choose in the edit dialog, so
            // editing is hidden.
            if (   ViewItem is ValueEvent_Enum_VM
                && (ViewItem as ValueEvent_Enum_VM).Values.Count <= 1)
            {
                _EditVisibility = false;
            }

            NotifyPropertyChanged<Visibility>(() => EditVisibility);
            NotifyPropertyChanged<string>(()    => EventHeader);
            NotifyPropertyChanged<Visibility>(() => RouteVisibility);
            NotifyPropertyChanged<string>(()    => EventText);
            NotifyPropertyChanged<string>(()    => EventValue);
            NotifyPropertyChanged<string>(()    => OxygenRate);
            NotifyPropertyChanged<string>(()    => Concentration);
        }

        /// <summary>
        /// Creates the three server mirror parameters and attaches their listeners; it must run
        /// before any command or evaluation, because those read the parameter fields.
        /// </summary>
        override public void SetupParameters()
        {
            base.SetupParameters();

            ParameterMaker pMaker = ParameterMaker.sGet();

            {
                ParameterDoc doc        = pMaker.createServerMirrorParameter(RFID_AckNack_VM.ParameterListName, "SAPS_RFIDControlFlag", ParameterType.CONTROL);
                rfidControlFlagDoc      = doc as ParameterDocValue<int>;
                // The control flag and the GUI mode share one handler, so a change in either one
                // re-evaluates the dialog.
                rfidControlFlagDoc.AddValueListener((PropertyChangedEventHandler)rfidGuiModeChanged);
            }
            {
                ParameterDoc doc        = pMaker.createServerMirrorParameter(RFID_AckNack_VM.ParameterListName, "SAPS_RFIDGUIMode", ParameterType.CONTROL);
                rfidGuiModeDoc          = doc as ParameterDocValue<int>;
                rfidGuiModeDoc.AddValueListener((PropertyChangedEventHandler)rfidGuiModeChanged);
            }
            {
                ParameterDoc doc        = pMaker.createServerMirrorParameter(RFID_AckNack_VM.ParameterListName, "pendingRfidAsEventXML", ParameterType.CONTROL);
                unifiedEventDoc         = doc as ParameterDocValue<string>;
                unifiedEventDoc.AddValueListener((PropertyChangedEventHandler)unifiedEventChanged);
            }
            // Loads any event that is already pending, because the listener only fires on later
            // changes.
            unifiedEventChanged(this, null);
        }

        /// <summary>
        /// Stops dialog evaluation while another start or edit dialog is open.
        /// </summary>
        public void BeforeStartOrEditDialog()
        {
            blockedByStartOrEditDialog = true;
        }

        public void AfterStartOrEditDialog()
        {
            blockedByStartOrEditDialog = false;
            // Re-evaluates right away so that a change which arrived while blocked is not lost.
            rfidGuiModeChanged(this, null);
        }

        /// <summary>
        /// Last control flag read by rfidGuiModeChanged; AutoConfirm formats it into its text.
        /// </summary>
        int controlFlag;

        /// <summary>
        /// Works out from the control flag and the GUI mode whether the dialog shows, whether a
        /// measurement is running and whether tag removal applies. Example: mode 130 gives
        /// RemoveTagMode true and guiMode 2; with flag 5 and a drug event the dialog shows and the
        /// dose comes from the current tag.
        /// </summary>
        private void rfidGuiModeChanged(object sender, EventArgs args)
        {
            // Skips evaluation when there is no ongoing session, when the main window is hidden or
            // while blocked; Visible then keeps its old value.
            if (SessionManager.get().ongoingSessionExist() == false ||
                Application.Current.MainWindow.IsVisible == false ||
                blockedByStartOrEditDialog == true)
            {
                return;
            }

            controlFlag = rfidControlFlagDoc.paramValue;

            // Mode values of 128 and above set RemoveTagMode, and 128 is taken off to get the mode
            // itself: 129 gives mode 1 with removal, while 1 gives mode 1 without it.
            RemoveTagMode = rfidGuiModeDoc.paramValue < 128 ? false : true;
            int guiMode   = RemoveTagMode == false ? rfidGuiModeDoc.paramValue : rfidGuiModeDoc.paramValue - 128;

            Visible = guiMode == 0 ? false : true;

            // A negative flag, as written by every command, keeps the dialog hidden.
            if (controlFlag < 0)
            {
                Visible = false;
            }
            else
            {
                Visible = guiMode == 0 ? false : true;
            }

            IsMeasuring = guiMode == 1 ? true : false;

            // A flag of zero hides the dialog unless a measurement is running (mode 1): flag 0
            // with mode 1 shows it, flag 0 with mode 2 does not.
            if ((controlFlag == 0)
                && (!IsMeasuring))
            {
                Visible = false;
            }

            if (Visible && (SelectTabCallback != null))
            {
                SelectTabCallback();
            }

            // In mode 2 with a positive flag, a drug event takes its dose from the measured volume
            // of the current RFID tag, but only when the tag has a non-empty id.
            if (guiMode == 2 && ViewItem is ValueEvent_Drug_VM && controlFlag > 0)
            {
                NetRpcLib.PendingRFID rfid = NetClientManager.sGet().getCurrentRFIDTag();
                if (rfid.rfid != null && rfid.rfid.Length > 0)
                {
                    (ViewItem as ValueEvent_Drug_VM).SelectedRoute.SetDose(rfid.measuredVolume);
                    NotifyPropertyChanged<string>(() => EventValue);
                }
            }

            // Notified on every evaluation because controlFlag may have changed.
            NotifyPropertyChanged<string>(() => AutoConfirm);
        }

        /// <summary>
        /// A non-empty value is parsed. An empty one clears the event and hides both editing and
        /// the route.
        /// </summary>
        private void unifiedEventChanged(object sender, EventArgs args)
        {
            if (unifiedEventDoc.paramValue != "")
            {

                System.Console.WriteLine(unifiedEventDoc.paramValue);
                Parse(unifiedEventDoc.paramValue);
            }
            else
            {
                ViewItem = null;
                InRange = false;
                _EditVisibility = false;
                NotifyPropertyChanged<Visibility>(() => EditVisibility);
                NotifyPropertyChanged<Visibility>(() => RouteVisibility);
            }
        }

        #region Child Control helpers to be extended by VM
        //======================================================================
        //    Child Control Helpers
        //======================================================================
        private ValueEvent_VM _viewItem;
        /// <summary>
        /// The event shown by the dialog, or null when there is none or the XML could not be
        /// parsed; every text property returns an empty string for null.
        /// </summary>
        public ValueEvent_VM ViewItem
        {
            get { return _viewItem; }
            set
            {
                if (_viewItem != value)
                {
                    _viewItem = value;
                    NotifyPropertyChanged<ValueEvent_VM>(() => ViewItem);
                }
            }
        }
        #endregion //Child Control helpers


        // presentation properties
        private bool _EditVisibility;
        /// <summary>
        /// Collapsed unless Parse set the edit flag.
        /// </summary>
        public Visibility EditVisibility
        {
            get { return
                (_EditVisibility == false)
                ? Visibility.Collapsed
                :Visibility.Visible; }
        }
        /// <summary>
        /// The route is shown only for in-range events.
        /// </summary>
        public Visibility RouteVisibility
        {
            get { return
                (InRange == false)
                ? Visibility.Collapsed
                :Visibility.Visible; }
        }
        /// <summary>
        /// Picks a translated header by event kind (drug, oxygen, advanced airway or other) and by
        /// InRange; the drug type is checked before the Ids.
        /// </summary>
        public string EventHeader
        {
            get
            {
                if (ViewItem == null){
                    return "";
                }
                if(ViewItem is ValueEvent_Drug_VM)
                {
                    if ( InRange)
                    {
                        return Translator.gettextTranslate("RFID_DrugGiven");
                    }
                    else
                    {
                        return Translator.gettextTranslate("RFID_DrugRemoved");
                    }
                }
                if (ViewItem.Id == "Zalrevel.Event.Administer oxygen"
                    || ViewItem.Id == "Zalrevel.Event.Remove oxygen device")
                {
                    if (InRange)
                    {
                        return Translator.gettextTranslate("RFID_OxygenGiven");
                    }
                    else
                    {
                        return Translator.gettextTranslate("RFID_OxygenRemoved");
                    }
                }
                if (ViewItem.Id == "Zalrevel.Event.Insert advanced airway"
                    || ViewItem.Id == "Zalrevel.Event.Extubate")
                {
                    if (InRange)
                    {
                        return Translator.gettextTranslate("RFID_AdvancedAirwayGiven");
                    }
                    else
                    {
                        return Translator.gettextTranslate("RFID_AdvancedAirwayRemoved");
                    }
                }
                if (InRange)
                {
                    return Translator.gettextTranslate("RFID_InRange");
                }
                else
                {
                    return Translator.gettextTranslate("RFID_OutOfRange");
                }
            }
        }
        /// <summary>
        /// A drug in range shows its translated name, a comma and the route description. A drug out
        /// of range whose Id starts with the infusion stop prefix shows the name plus the
        /// translated stop description, and other drugs show the name alone. Oxygen shows the
        /// translated oxygen device value, or an empty string if there is no such sub-event.
        /// </summary>
        public string EventText
        {
            get
            {
                 if (ViewItem == null)
                {
                    return "";
                }
               if (ViewItem is ValueEvent_Drug_VM)
                {
                    string text = "";
                    SessionResources.Get().TranslateEvent(ViewItem.Id, ViewItem.Alias, out text);
                    if (InRange)
                    {
                        return text + ", " + (ViewItem as ValueEvent_Drug_VM).SelectedRoute.RouteDescription;
                    }
                    else if (ViewItem.Id.StartsWith("Zalrevel.InfusionStop.Drug."))
                    {
                        string stopDescString = "";
                        SessionResources.Get().TranslateDrug("Drug_StopInfusionDescription", ViewItem.Alias, out stopDescString);
                        return text + " " + stopDescString;
                    }
                    else
                    {
                        return text;
                    }
                }
                if (ViewItem.Id == "Zalrevel.Event.Administer oxygen")
                {
                    string text = "";
                    foreach (var sub in (ViewItem as ValueEvent_Composite_VM).SubEvents)
                    {
                        if (sub.Id == "Zalrevel.Event.Oxygen device")
                        {
                            SessionResources.Get().TranslateEventValue(sub.Id, (sub as ValueEvent_Enum_VM).Value, out text);
                            break;
                        }
                    }
                    return text;
                }
                if (ViewItem.Id == "Zalrevel.Event.Remove oxygen device")
                {
                    string text = "";
                    SessionResources.Get().TranslateEvent(ViewItem.Id, null, out text);
                    return text;
                }
                if (ViewItem.Id == "Zalrevel.Event.Insert advanced airway")
                {
                    string text = "";
                    // Airway insertion shows its translated enum value rather than the event name.
                    SessionResources.Get().TranslateEventValue((ViewItem as ValueEvent_Enum_VM).Id, (ViewItem as ValueEvent_Enum_VM).Value, out text);
                    return text;
                }
                {
                    string text = "";
                    SessionResources.Get().TranslateEvent(ViewItem.Id, ViewItem.Alias, out text);
                    return text;
                }
            }
        }
        /// <summary>
        /// Value of the first set-oxygen-rate sub-event with " l" appended, formatted in the
        /// current culture, so 2.5 becomes "2.5 l" or "2,5 l"; empty for any other event.
        /// </summary>
        public string OxygenRate
        {
            get
            {
                if (ViewItem == null)
                {
                    return "";
                }
                if (ViewItem.Id != "Zalrevel.Event.Administer oxygen")
                {
                    return "";
                }
                foreach (var sub in (ViewItem as ValueEvent_Composite_VM).SubEvents)
                {
                    if (sub.Id == "Zalrevel.Event.Set oxygen rate")
                    {
                        double val = (sub as ValueEvent_Numeric_VM).Value;
                        return val.ToString() + " l";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// Works like OxygenRate, but for the concentration sub-event and with " %" appended.
        /// </summary>
        public string Concentration
        {
            get
            {
                if (ViewItem == null)
                {
                    return "";
                }
                if (ViewItem.Id != "Zalrevel.Event.Administer oxygen")
                {
                    return "";
                }
                foreach (var sub in (ViewItem as ValueEvent_Composite_VM).SubEvents)
                {
                    if (sub.Id == "Zalrevel.Event.Set oxygen concentration")
                    {
                        double val = (sub as ValueEvent_Numeric_VM).Value;
                        return val.ToString() + " %";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// True only when Concentration yields text.
        /// </summary>
        public bool ConcentrationVisible
        {
            get
            {
                return Concentration.Length > 0;
            }
        }
        /// <summary>
        /// A drug dose is shown only when in range and while no measurement runs. Airway and oxygen
        /// events show nothing, enum events show their translated value, and all others show an
        /// empty string.
        /// </summary>
        public string EventValue
        {
            get
            {
                if (ViewItem == null)
                {
                    return "";
                }
                if (ViewItem is ValueEvent_Drug_VM)
                {
                    if ( InRange && !IsMeasuring)
                    {
                        var dose = "";
                        dose = (ViewItem as ValueEvent_Drug_VM).SelectedRoute.DoseAndUnitAsRegistered;
                        return dose;
                    }
                    else
                    {
                        return "";
                    }
                }
                if (ViewItem.Id == "Zalrevel.Event.Administer oxygen"
                    || ViewItem.Id == "Zalrevel.Event.Remove oxygen device")
                {
                    return "";
                }
                if (ViewItem.Id == "Zalrevel.Event.Insert advanced airway"
                    || ViewItem.Id == "Zalrevel.Event.Extubate")
                {
                    return "";
                }
                var ret = "";
                if (ViewItem is ValueEvent_Enum_VM)
                {
                    var val = ViewItem as ValueEvent_Enum_VM;
                    SessionResources.Get().TranslateEventValue(val.Id, val.Value, out ret);
                }
                return ret;
            }
        }
        /// <summary>
        /// Fills the "time" argument of the translated format with the last control flag read.
        /// </summary>
        public string AutoConfirm
        {
            get
            {
                var subs = new Dictionary<string, string>();
                subs["time"] = controlFlag.ToString();
                return UnifiedTranslation.Translator.FormatWithArgs(Translator.gettextTranslate("RFID_AutoConfirmFormat"), subs);
            }
        }

        private bool _visible;
        /// <summary>
        /// Raises ShowDialog or HideDialog only when the value actually changes, so repeated
        /// evaluations with the same result do not reopen or re-hide the dialog.
        /// </summary>
        public bool Visible
        {
            get{ return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;

                    if (_visible)
                    {
                        ShowDialog();
                    }
                    else
                    {
                        HideDialog();
                    }

                    NotifyPropertyChanged<bool>(() => Visible);
                }

            }
        }

        private bool _removeTagMode;
        public bool RemoveTagMode
        {
            get{ return _removeTagMode; }
            set
            {
                if (_removeTagMode != value)
                {
                    _removeTagMode = value;
                    NotifyPropertyChanged<bool>(() => RemoveTagMode);
                }
            }
        }

        private bool _isMeasuring;
        /// <summary>
        /// EventValue depends on this flag, so it is notified as well.
        /// </summary>
        public bool IsMeasuring
        {
            get { return _isMeasuring; }
            set
            {
                if (_isMeasuring != value)
                {
                    _isMeasuring = value;
                    NotifyPropertyChanged<bool>(() => IsMeasuring);
                    NotifyPropertyChanged<string>(() => EventValue);
                }
            }
        }

        // ICommand OK
        private ICommand _okCommand;
        public event Action HideDialog;
        public event Action ShowDialog;

        /// <summary>
        /// Writes -1 into the control flag and hides the dialog.
        /// </summary>
        private void ExecuteOK()
        {
            rfidControlFlagDoc.paramValue = -1;
            Visible = false;
        }

        public ICommand OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new RelayCommand
                    (o =>
                        {
                            ExecuteOK();
                        }
                    );
                }
                return _okCommand;
            }
        }

        // ICommand Edit
        private ICommand _editCommand;

        /// <summary>
        /// Virtual hook that allows editing in the base class; Parse consults it through
        /// EditCommand.
        /// </summary>
        protected virtual bool CanExecuteEdit()
        {
            return true;
        }
        /// <summary>
        /// Writes -3 before opening a modal dialog for the event. Afterwards it writes -4 and
        /// registers the event when the dialog result is true, or writes -5 otherwise, and hides
        /// the dialog in both cases. The RequestClose handler closes the dialog window, which lets
        /// ShowDialog return.
        /// </summary>
        private void ExecuteEdit()
        {
            rfidControlFlagDoc.paramValue = -3;
            var dlg     = WindowManager.CreateDialog(_viewItem);
            ViewItem.RequestClose += () =>
            {
                dlg.Close();
                return true;
            };
            dlg.ShowDialog();

            if (true == ViewItem.Result)
            {
                rfidControlFlagDoc.paramValue = -4;
                ViewItem.RegisterEvent();
            }
            else
            {
                rfidControlFlagDoc.paramValue = -5;
            }
            Visible = false;
        }
        public ICommand EditCommand
        {
            get
            {
                if (_editCommand == null)
                {
                    _editCommand = new RelayCommand
                    (o =>
                        {
                            ExecuteEdit();
                        },
                        o =>
                        {
                            return CanExecuteEdit();
                        }
                    );
                }
                return _editCommand;
            }
        }

        // ICommand Ignore
        private ICommand _ignoreCommand;
        /// <summary>
        /// Writes -2 into the control flag, then hides the dialog.
        /// </summary>
        private void ExecuteIgnore()
        {
            rfidControlFlagDoc.paramValue = -2;
            Visible = false;
        }

        public ICommand IgnoreCommand
        {
            get
            {
                if (_ignoreCommand == null)
                {
                    _ignoreCommand = new RelayCommand
                    (o =>
                        {
                            ExecuteIgnore();
                        }
                    );
                }
                return _ignoreCommand;
            }
        }

        // ICommand IgnoreInSession
        private ICommand _ignoreInSessionCommand;
        /// <summary>
        /// Writes -6 into the control flag, then hides the dialog.
        /// </summary>
        private void ExecuteIgnoreInSession()
        {
            rfidControlFlagDoc.paramValue = -6;
            Visible = false;
        }

        public ICommand IgnoreInSessionCommand
        {
            get
            {
                if (_ignoreInSessionCommand == null)
                {
                    _ignoreInSessionCommand = new RelayCommand
                    (o =>
                        {
                            ExecuteIgnoreInSession();
                        }
                    );
                }
                return _ignoreInSessionCommand;
            }
        }
    }
}
