/*
 * A WPF user control that edits the simulator's airway settings and mirrors them back from the
 * AirwayService. User actions on the compliance and resistance sliders, the CO2, airway-closed,
 * stomach, lung-recruitment and insert-tube checkboxes, and the chest-rise, breathing-pattern and
 * preset combo boxes are written to AirwayService properties or trigger methods. Service events
 * subscribed in the constructor push new values back into the same controls. The guard flags
 * setFromServer, ignoreInsertTubeCheckboxChange and ignoreNextReleaseAirClick stop some of those
 * programmatic changes from being sent straight back to the service. UpdateGUIFromCapabilities
 * must run for the current manikin to rebuild the shared static range lists on AirwayService, fill
 * the combo boxes and show or hide each control.
 */
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using ElteNoPublic;
using FensaRel.LogView;
using ObsaVex;
using SapsCommonResources;
using SimulatorApi;
using SimulatorService;
using SimulatorService.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;


namespace FensaRel
{
    /// <summary>
    /// Interaction logic for SlidersAndControls.xaml
    /// </summary>
    public partial class SlidersAndControls : Lleap.Ui.Base.Bases.UserControls.LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// True only while Instance_CO2ExhalationChange is setting ExhaleCO2, so co2_Checked and
        /// co2_Unchecked do not write a server-supplied value back as CO2ExhalationParam.
        /// </summary>
        private bool setFromServer;
        /// <summary>
        /// Raised around programmatic changes of insertTubeCheckbox in LogEventNotify and
        /// Instance_PrepareForNewSession, so insertTubeCheckbox_Checked does not raise
        /// InsertTubeCheckboxChange for them.
        /// </summary>
        private bool ignoreInsertTubeCheckboxChange = false;
        /// <summary>
        /// Set from the Feature_FillAir capability in UpdateGUIFromCapabilities; it stays false
        /// until that call. While false, stomach_Checked and stomach_Unchecked leave the fill-air
        /// button alone.
        /// </summary>
        private bool stomachFillAirButtonSupported;
        /// <summary>
        /// Set when the service itself asks for a release, so the synthetic button click skips
        /// calling StomachReleaseAir again; releaseAir_Clicked clears it after every click.
        /// </summary>
        private bool ignoreNextReleaseAirClick;
        /// <summary>
        /// While true, fillAir_Clicked skips the service call; the handler clears it after every
        /// click.
        /// </summary>
        private bool ignoreNextFillAirClick;
        /// <summary>
        /// Refreshed by UpdateGUIDueToFeatureChange and sent as the second argument of
        /// InsertTubeCheckboxChange.
        /// </summary>
        private bool hasTracheostomyOpening;

        /// <summary>
        /// Write-only. It changes co2.IsChecked only when the new value differs, so repeating the
        /// current value raises no Checked or Unchecked event. An indeterminate (null) checkbox
        /// matches neither branch and is left as it is.
        /// </summary>
        public bool ExhaleCO2
        {
            set
            {
                if ((co2.IsChecked == true) && value == false) {
                    co2.IsChecked = false;
                }
                else if ((co2.IsChecked == false) && value == true) {
                    co2.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// Exposes the airway-closed checkbox so callers outside the control can reach it.
        /// </summary>
        public CheckBox getTongueFallbackCheckbox()
        {
            return airwayClosed;
        }

        /// <summary>
        /// Exposes the preset combo box so callers outside the control can reach it.
        /// </summary>
        public ComboBox getPresetComboBox()
        {
            return presetCombo;
        }

        /// <summary>
        /// Wires two directions. Control events write to AirwayService, and AirwayService events
        /// update the controls. Every service subscription goes through the factory's shared
        /// AirwayService instance.
        /// </summary>
        public SlidersAndControls()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(SlidersAndControls_Loaded);

            co2.Checked += new RoutedEventHandler(co2_Checked);
            co2.Unchecked += new RoutedEventHandler(co2_Unchecked);
            airwayClosed.Checked += new RoutedEventHandler(airwayClosed_Checked);
            airwayClosed.Unchecked += new RoutedEventHandler(airwayClosed_Unchecked);
            presetCombo.SelectionChanged += new SelectionChangedEventHandler(presetCombo_SelectionChanged);

            BreathingPatternBox.SelectionChanged += new SelectionChangedEventHandler(BreathingPatternBox_SelectionChanged);
            ChestRiseBox.SelectionChanged += new SelectionChangedEventHandler(ChestRiseBox_SelectionChanged);
            
            stomachCheckBox.Checked += new RoutedEventHandler(stomach_Checked);
            stomachCheckBox.Unchecked += new RoutedEventHandler(stomach_Unchecked);

            stomachReleaseAirButton.Click += new RoutedEventHandler(releaseAir_Clicked);
            stomachFillAirButton.Click += new RoutedEventHandler(fillAir_Clicked);
            // Service-to-UI path: each of these handlers copies a changed service value into a
            // control.
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ResistanceComplianceChange += new SimulatorService.Events.EventListener<int, int, int>(Instance_ResistanceComplianceChange);
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().CO2ExhalationChange += new SimulatorService.Events.EventListener<bool>(Instance_CO2ExhalationChange);
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ResetAllDocFired += new SimulatorService.Events.EventListener(Instance_ResetAllDocFired);


            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().BreathingPatternChange += new SimulatorService.Events.EventListener(Instance_BreathingPatternChange);
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ChestRiseChange += new SimulatorService.Events.EventListener(Instance_ChestRiseChange);

            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().stomachDistentionEnabledChangedEvent += new SimulatorService.Events.EventListener<bool>(Instance_stomachDistentionEnabledChangedEvent);
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().stomachDistentionReleaseAirEvent += new SimulatorService.Events.EventListener(Instance_stomachDistentionReleaseAirEvent);

            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentFlagChange += new SimulatorService.Events.EventListener<bool>(Instance_LungRecruitmentFlagChange);

            // The sliders report an index on commit, and the handlers convert it to a parameter
            // value before writing it to the service.
            resistance.SliderLeftCommited += new SimulatorService.Events.EventListener<int>(resistance_SliderLeftCommited);
            resistance.SliderRightCommited += new SimulatorService.Events.EventListener<int>(resistance_SliderRightCommited);
            compliance.SliderCommited += new SimulatorService.Events.EventListener<int>(compliance_SliderCommited);
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().PrepareForNewSessionChangedEvent += new SimulatorService.Events.EventListener(Instance_PrepareForNewSession);

            // Log events drive the insert-tube checkbox; see LogEventNotify.
            Messenger.Subscribe<LogEventNotification>(LogEventNotify);
        }

        /// <summary>
        /// Raised with the checkbox state and hasTracheostomyOpening, but only for changes the
        /// guard flag does not suppress.
        /// </summary>
        public event SimulatorService.Events.EventListener<bool, bool> InsertTubeCheckboxChange;

        /// <summary>
        /// There is no guard flag here. If IsChecked actually changes, airwayClosed_Checked or
        /// airwayClosed_Unchecked runs and calls setAirwayClosed with the same value.
        /// </summary>
        public void TongueFallbackChanged(bool val)
        {
            if (airwayClosed != null) {
                airwayClosed.IsChecked = val;
            }
        }

        /// <summary>
        /// Copies the service's lung-recruitment flag into the checkbox, then re-syncs the
        /// selection container's visibility and index.
        /// </summary>
        void Instance_LungRecruitmentFlagChange(bool obj)
        {
            lungRecruitmentCheckbox.IsChecked = obj;
            UpdateLungRecruitmentContainer();
        }

        /// <summary>
        /// Starts from the current checkbox state and walks the batch in order, so the last insert
        /// or extubate event wins. For example, [insert, extubate] ends false, and a batch with
        /// neither leaves the state unchanged. Events of other kinds, and null entries, are
        /// ignored.
        /// </summary>
        private void LogEventNotify(LogEventNotification list)
        {
            bool value = insertTubeCheckbox.IsChecked ?? false;
            foreach (var item in list.Events)
            {
                if (item != null && item is LogElementEvent_VM leev)
                {
                    switch (leev.EventId)
                    {
                        case "Zalrevel.Event.Insert advanced airway": value = true; break;
                        case "Zalrevel.Event.Extubate": value = false; break;
                    }
                }
            }
            // The checkbox is written only on a real change, and inside the guard, so no
            // InsertTubeCheckboxChange is raised for log-driven updates.
            if (insertTubeCheckbox.IsChecked != value)
            {
                ignoreInsertTubeCheckboxChange = true;
                insertTubeCheckbox.IsChecked = value;
                ignoreInsertTubeCheckboxChange = false;
            }
        }

        /// <summary>
        /// A new session always starts with the tube unchecked, and this change is also kept from
        /// raising InsertTubeCheckboxChange.
        /// </summary>
        private void Instance_PrepareForNewSession()
        {
            ignoreInsertTubeCheckboxChange = true;
            insertTubeCheckbox.IsChecked = false;
            ignoreInsertTubeCheckboxChange = false;
        }

        /// <summary>
        /// If this changes IsChecked, stomach_Checked or stomach_Unchecked runs, writes
        /// EnableStomachDistention back and sets the button visibility.
        /// </summary>
        private void Instance_stomachDistentionEnabledChangedEvent(bool val)
        {
            stomachCheckBox.IsChecked = val;
        }

        /// <summary>
        /// Service-initiated release. The flag is set before raising a Click, so releaseAir_Clicked
        /// skips StomachReleaseAir and clears the flag. RaiseEvent runs the handler synchronously.
        /// If the flag is already set, the request is dropped.
        /// </summary>
        private void Instance_stomachDistentionReleaseAirEvent()
        {
            if (ignoreNextReleaseAirClick == false) {
                ignoreNextReleaseAirClick = true;
                stomachReleaseAirButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Turns stomach distention off in the service and hides the air buttons. The fill button
        /// is touched only when the manikin supports it.
        /// </summary>
        private void stomach_Unchecked(object sender, RoutedEventArgs e)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().EnableStomachDistention = false;
            stomachReleaseAirButton.Visibility = Visibility.Collapsed;

            if (stomachFillAirButtonSupported) {
                stomachFillAirButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Turns stomach distention on and shows the release button, plus the fill button when it
        /// is supported. Visibility here depends only on the checkbox, not on the
        /// Feature_ReleaseAir capability.
        /// </summary>
        private void stomach_Checked(object sender, RoutedEventArgs e)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().EnableStomachDistention = true;
            stomachReleaseAirButton.Visibility = Visibility.Visible;

            if (stomachFillAirButtonSupported) {
                stomachFillAirButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A user click calls StomachReleaseAir. A click raised by
        /// Instance_stomachDistentionReleaseAirEvent is skipped. The flag is cleared in both cases.
        /// </summary>
        private void releaseAir_Clicked(object sender, RoutedEventArgs e)
        {
            if (ignoreNextReleaseAirClick == false) {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().StomachReleaseAir();
            }
            ignoreNextReleaseAirClick = false;
        }

        /// <summary>
        /// Calls StomachFillAir unless ignoreNextFillAirClick is set, then clears that flag.
        /// </summary>
        private void fillAir_Clicked(object sender, RoutedEventArgs e)
        {
            if (ignoreNextFillAirClick == false) {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().StomachFillAir();
            }
            ignoreNextFillAirClick = false;
        }
        
        /// <summary>
        /// Sends the selected item's Tag, the untranslated capability choice, to the service. A
        /// null selection, as when Items.Clear empties the box, sends nothing. A selection made by
        /// Instance_ChestRiseChange writes the same value back. Any exception is swallowed.
        /// </summary>
        private void ChestRiseBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                ComboBoxItem selectedItem = ChestRiseBox.SelectedItem as ComboBoxItem;

                if (selectedItem != null)
                {
                    string resourceTag = selectedItem.Tag as string;
                    SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ChestRise = resourceTag;
                }
            }
            catch { 
            }
        }

        /// <summary>
        /// Same flow as the chest-rise handler: the raw Tag string goes to
        /// AirwayService.BreathingPattern, a null selection is ignored, and exceptions are
        /// swallowed.
        /// </summary>
        private void BreathingPatternBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                ComboBoxItem selectedItem = BreathingPatternBox.SelectedItem as ComboBoxItem;

                if (selectedItem != null)
                {
                    string resourceTag = selectedItem.Tag as string;
                    SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().BreathingPattern = resourceTag;
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Rebuilds the control for one manikin. It refills the static compliance and resistance
        /// ranges, fills both combo boxes and the preset list, and sets each control's visibility
        /// from the capability model. It then reselects the service's current values and finishes
        /// with UpdateGUIDueToFeatureChange.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            //Update the complianceRange, in Lung, that will be used to fill this 
            List<string> ranges = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.RespComp, manikin);
            // complianceRange is a static list on AirwayService, so clearing it affects every user
            // of that list. Int32.Parse throws on a non-numeric choice, which ends this method
            // before the remaining controls are updated.
            AirwayService.complianceRange.Clear();
            if (ranges != null) {
                foreach (string item in ranges) {
                    AirwayService.complianceRange.Add(Int32.Parse(item));
                }
            }
            // The instructor sends down the compliance values, which we store in 
            //Lung.getComplianceRange(), in a random order - so we do some sorting on the values here.
            AirwayService.complianceRange.Sort();
            // A slider needs at least two values to choose between. With zero or one choice, the
            // slider and its label are collapsed. Choices "30", "10", "20" sort to [10, 20, 30], a
            // three-step slider whose index 0 is 10.
            compliance.Visibility = AirwayService.complianceRange.Count < 2 ? Visibility.Collapsed : Visibility.Visible;
            ComplianceLabel.Visibility = compliance.Visibility;
            // The compliance slider is sized by count, while the resistance slider below receives
            // the whole list.
            compliance.SetSliderRange(AirwayService.complianceRange.Count);

            //Do the same as above but for the resistance values
            ranges = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.AirwayResistance, manikin);
            // Same rebuild for the static resistanceRange list, with the same parse behaviour.
            AirwayService.resistanceRange.Clear();
            if (ranges != null) {
                foreach (string item in ranges) {
                    AirwayService.resistanceRange.Add(Int32.Parse(item));
                }
            }
            AirwayService.resistanceRange.Sort();
            resistance.Visibility = AirwayService.resistanceRange.Count < 2 ? Visibility.Collapsed : Visibility.Visible;
            ResistanceLabel.Visibility = resistance.Visibility;

            // The label and tooltips use manikin-dependent translations, so they are reset on
            // every capability update.
            ResistanceLabel.Text = Translator.gettextTranslateManikinDependent("AirwayResistanceLabel");
            resistance.SetSliderRange(AirwayService.resistanceRange);
            resistance.ToolTip = Translator.gettextTranslateManikinDependent("AirwayResistanceToolTip");
            resistance.SetToolTips(
                Translator.gettextTranslateManikinDependent("AirwayResistanceToolTipLeft"),
                Translator.gettextTranslateManikinDependent("AirwayResistanceToolTipRight"));

            // Each feature control is shown only if the manikin has that feature; Collapsed frees
            // its layout space.
            co2.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespCO2Exhalation, manikin) ? Visibility.Visible : Visibility.Collapsed;
            airwayClosed.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Feature_AirwayClosed, manikin) ? Visibility.Visible : Visibility.Collapsed;
            ChestRiseBox.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespChestRiseFeedback, manikin) ? Visibility.Visible : Visibility.Collapsed;
            ChestRiseLabel.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespChestRiseFeedback, manikin) ? Visibility.Visible : Visibility.Collapsed;
            //Fill the chest rise box
            #region chestRise
            ChestRiseBox.Items.Clear();
            ranges = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.RespChestRiseFeedback, manikin);
            if (ranges != null) {
                foreach (string item in ranges) {
                    ComboBoxItem chestrisedpItem = new ComboBoxItem();

                    // Content holds the translated text, while Tag keeps the raw choice string
                    // that the selection handler sends to the service.
                    chestrisedpItem.Content = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.RespChestRiseFeedback), item, null);
                    chestrisedpItem.Tag = item;
                    ChestRiseBox.Items.Add(chestrisedpItem);
                }
            }
            // Refilling cleared the selection, so the item matching the service's current
            // chest-rise value is reselected. If nothing matches, nothing is selected.
            Instance_ChestRiseChange();
            ChestRiseLabel.Text = Translator.responseTranslate(AllResponsesEnumToString(AllResponsesEnum.RespChestRiseFeedback), null) + ": ";
            #endregion

            BreathingPatternBox.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespBreathingPattern, manikin) ? Visibility.Visible : Visibility.Collapsed;
            BreathingPatternLabel.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespBreathingPattern, manikin) ? Visibility.Visible : Visibility.Collapsed;
            //Fill the breathing pattern box
            #region breathing pattern
            BreathingPatternBox.Items.Clear();
            ranges = ManikinCapabilitiesModel.get().GetChoices(AllResponsesEnum.RespBreathingPattern, manikin);
            if (ranges != null) {
                foreach (string item in ranges) {
                    ComboBoxItem breathingdpItem = new ComboBoxItem();

                    breathingdpItem.Content = Translator.responseValueTranslate(AllResponsesEnumToString(AllResponsesEnum.RespBreathingPattern), item, null);
                    breathingdpItem.Tag = item;
                    BreathingPatternBox.Items.Add(breathingdpItem);
                }
            }
            // Reselects the service's current breathing pattern in the refilled list, in the same
            // way as for chest rise.
            Instance_BreathingPatternChange();
            #endregion

            bool stomachDistentionIsAvaialble = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Feature_ResusciAnneStomach, manikin);
            stomachCheckBox.Visibility = stomachDistentionIsAvaialble ? Visibility.Visible : Visibility.Collapsed;

            // The release button needs both the Feature_ReleaseAir capability and distention
            // currently enabled in the service.
            stomachReleaseAirButton.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Feature_ReleaseAir, manikin) && SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().EnableStomachDistention ? Visibility.Visible : Visibility.Collapsed;

            stomachFillAirButtonSupported = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Feature_FillAir, manikin);
            stomachFillAirButton.Visibility = stomachFillAirButtonSupported && SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().EnableStomachDistention ? Visibility.Visible : Visibility.Collapsed;

            // The whole stomach panel follows the checkbox's capability-based visibility.
            stomachPanel.Visibility = stomachCheckBox.Visibility;
            // Pushes the service's current distention flag into the checkbox. If that changes
            // IsChecked, the stomach handlers run again and reset the button visibility from the
            // checkbox state.
            Instance_stomachDistentionEnabledChangedEvent(SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().EnableStomachDistention);

            // stomach checkbox visibility is the only shown the stomach checkbox , the release air button and fill air button are visible when the stomach distention is activated 



            //Fill the presets
            #region presets
            presetCombo.Items.Clear();
            // The selection is cleared explicitly, so no previous manikin's preset stays selected.
            // presetCombo_SelectionChanged returns at once for a null selection.
            presetCombo.SelectedItem = null;
            // The disabled custom entry is always first. The user cannot pick it, but
            // selectAirwayPreset falls back to index 0 when no preset matches.
            presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_None, Content = FensaRel.Properties.Resources.AirwayPreset_Custom, IsEnabled=false});
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_Healthy, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_Healthy, Content = FensaRel.Properties.Resources.AirwayPreset_Normal });
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_CantIntubate, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_CantIntubate, Content = FensaRel.Properties.Resources.AirwayPreset_CannotIntubate });
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_CantVentilate, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_CantVentilate, Content = FensaRel.Properties.Resources.AirwayPreset_CannotIntubateOrVentilate });
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistance, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistance, Content = FensaRel.Properties.Resources.AirwayPreset_PneumothoraxWithResistance });
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceLeft, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceLeft, Content = FensaRel.Properties.Resources.AirwayPreset_PneumothoraxWithResistanceLeft });
            if (AirwayService.IsAirwayPresetSupported(AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceRight, manikin)) presetCombo.Items.Add(new ComboBoxItem() { Tag = AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceRight, Content = FensaRel.Properties.Resources.AirwayPreset_PneumothoraxWithResistanceRight });

            // More than two items means the custom entry plus at least two supported presets. With
            // only Healthy supported the count is 2, and the panel is hidden while still keeping
            // its layout space.
            presetStackPanel.Visibility = (presetCombo.Items.Count > 2) ? Visibility.Visible : Visibility.Hidden;
            #endregion

            // Hidden rather than Collapsed keeps the checkbox's space in the layout.
            lungRecruitmentCheckbox.Visibility = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.RespLungRecruitment, manikin) ? Visibility.Visible : Visibility.Hidden;
            UpdateLungRecruitmentContainer();

            // The insert-tube checkbox appears if the manikin is compatible, on the Mobile
            // platform, with either of the two head-tilt sensors.
            insertTubeCheckbox.Visibility = ManikinCapabilitiesModel.get().IsSensorCompatible("Zalrevel.Sensor.HeadTiltHyperflex", PlatformNameEnum.Mobile, manikin) ||
                                            ManikinCapabilitiesModel.get().IsSensorCompatible("Zalrevel.Sensor.HeadTiltHyperextended", PlatformNameEnum.Mobile, manikin) ? 
                                            Visibility.Visible : Visibility.Collapsed;

            UpdateGUIDueToFeatureChange(manikin);
        }

        /// <summary>
        /// Can be called on its own when features change; it only refreshes the tracheostomy flag
        /// that is sent with InsertTubeCheckboxChange.
        /// </summary>
        public void UpdateGUIDueToFeatureChange(ManikinNameEnum manikin)
        {
            hasTracheostomyOpening = ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.Feature_TracheostomyOpening, manikin);
        }

        /// <summary>
        /// The selection container is visible only while the checkbox is checked. The service value
        /// maps CaseSpecific to index 0 and Permanent to index 1. Any other value, such as Off,
        /// leaves the current index unchanged.
        /// </summary>
        private void UpdateLungRecruitmentContainer()
        {
            lungRecruitmentSelectionContainer.Visibility = (lungRecruitmentCheckbox.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;

            var dopId = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam;
            if (dopId == (int)LungRecruitmentEnum.CaseSpecific)
            {
                lungRecruitmentSelection.SelectedIndex = 0;
            }
            else if (dopId == (int)LungRecruitmentEnum.Permanent)
            {
                lungRecruitmentSelection.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Every change of IsChecked, whether from the user, TongueFallbackChanged or
        /// SimulateUserChangeCheckboxes, reaches setAirwayClosed.
        /// </summary>
        private void airwayClosed_Unchecked(object sender, RoutedEventArgs e)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().setAirwayClosed(false);
        }

        private void airwayClosed_Checked(object sender, RoutedEventArgs e)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().setAirwayClosed(true);
        }

        /// <summary>
        /// Writes CO2ExhalationParam only for changes that did not come from the service event.
        /// </summary>
        private void co2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!setFromServer) {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().CO2ExhalationParam = false;
            }
        }

        /// <summary>
        /// Counterpart of co2_Unchecked for the checked state, with the same setFromServer guard.
        /// </summary>
        private void co2_Checked(object sender, RoutedEventArgs e)
        {
            if (!setFromServer) {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().CO2ExhalationParam = true;
            }
        }

        /// <summary>
        /// The Checked and Unchecked handlers run synchronously inside the setter, so they see
        /// setFromServer as true and do not echo the value back.
        /// </summary>
        private void Instance_CO2ExhalationChange(bool co2Exhalation)
        {
            setFromServer = true;

            ExhaleCO2 = co2Exhalation;
            setFromServer = false;
        }

        /// <summary>
        /// A reset from the service selects the Healthy preset in the combo box, or the custom
        /// entry if the manikin lacks it.
        /// </summary>
        private void Instance_ResetAllDocFired()
        {
            selectAirwayPreset(AirwayService.AirwayPresetEnum.Preset_Healthy);
        }

        /// <summary>
        /// Selects the first item whose Tag equals the service's current pattern. If nothing
        /// matches, the selection is left unchanged. Selecting an item runs
        /// BreathingPatternBox_SelectionChanged, which writes the same value back. An exception
        /// while checking one item shows a message box and the loop continues with the next item.
        /// </summary>
        private void Instance_BreathingPatternChange()
        {
            // Find the combo box entry with matching resource
            foreach (ComboBoxItem item in BreathingPatternBox.Items) {
                try {
                    string tag = item.Tag as string;
                    if (tag == SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().BreathingPattern) {
                        BreathingPatternBox.SelectedItem = item;
                        return;
                    }
                }
                catch {
                    System.Windows.Forms.MessageBox.Show("Missing lookup for breathing pattern " + SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().BreathingPattern);
                }
            }
        }

        /// <summary>
        /// Same lookup for chest rise: the first matching Tag is selected, and when nothing matches
        /// the selection stays as it was.
        /// </summary>
        private void Instance_ChestRiseChange()
        {
            // Find the combo box entry with matching resource
            foreach (ComboBoxItem item in ChestRiseBox.Items) {
                try {
                    string tag = item.Tag as string;
                    if (tag == SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ChestRise) {
                        ChestRiseBox.SelectedItem = item;
                        return;
                    }
                }
                catch {
                    System.Windows.Forms.MessageBox.Show("Missing lookup for chest rise " + SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ChestRise);
                }
            }
        }

        /// <summary>
        /// The service reports raw parameter values, which its converters turn into slider indexes.
        /// Both resistance sides are set independently.
        /// </summary>
        private void Instance_ResistanceComplianceChange(int complianceParamValue, int resistanceLeftParamValue, int resistanceRightParamValue)
        {
            resistance.SliderLeftValue = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().resistanceValueToIndexConverter(resistanceLeftParamValue);
            resistance.SliderRightValue = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().resistanceValueToIndexConverter(resistanceRightParamValue);
            compliance.SliderValue = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().complianceValueToIndexConverter(complianceParamValue);
        }

        private void SlidersAndControls_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Converts the committed slider index back to a compliance value before writing it to the
        /// service.
        /// </summary>
        private void compliance_SliderCommited(int value)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ComplianceParam = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().complianceIndexToValueConverter(value);
        }

        /// <summary>
        /// Right-side resistance commit: the slider index is converted to a resistance value.
        /// </summary>
        private void resistance_SliderRightCommited(int value)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ResistanceRightParam = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().resistanceIndexToValueConverter(value);
        }
        /// <summary>
        /// Left-side resistance commit, using the same conversion as the right side.
        /// </summary>
        private void resistance_SliderLeftCommited(int value)
        {
            SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().ResistanceLeftParam = SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().resistanceIndexToValueConverter(value);
        }

        /// <summary>
        /// Each Tag is unboxed as AirwayPresetEnum, which holds for every item added in
        /// UpdateGUIFromCapabilities. SelectedItem is assigned only when it differs, so an
        /// already-selected preset raises no SelectionChanged.
        /// </summary>
        public void selectAirwayPreset(SimulatorService.AirwayService.AirwayPresetEnum preset)
        {
            // Find the listbox entry for this resource
            foreach (ComboBoxItem item in presetCombo.Items) {
                if ((AirwayService.AirwayPresetEnum)item.Tag == preset) {
                    if (item != presetCombo.SelectedItem) {
                        presetCombo.SelectedItem = item;
                    }
                    return;
                }
            }
            
            // No preset registered as selected, revert to custom
            if (presetCombo.Items.Count > 0)
            {
                // Reached when the preset is not in the list for this manikin. For example,
                // CantVentilate on a manikin without it shows the custom entry. An empty list is
                // left untouched.
                presetCombo.SelectedItem = presetCombo.Items[0];
            }
        }

        /// <summary>Shows the custom entry: the airway no longer matches a named preset.</summary>
        public void clearPresetSelection()
        {
            // Preset_None is the Tag of the custom entry at index 0, so the search finds it
            // directly.
            selectAirwayPreset(AirwayService.AirwayPresetEnum.Preset_None);
        }

        void presetCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing until the control, the service and the SAPS preset-selection parameter
            // are all available.
            if (presetCombo == null || 
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>() == null ||
                SimulatorApi.SimulatorApi.Parameters.IsNull(ParameterName.SAPSPresetSelection)) {
                return;
            }

            if (presetCombo.SelectedItem == null) {
                return;
            }

            // This is a hack to prevent the preset combo box changing back and forth each time a new value is received while the preset button is hard pressed.
            if ((int)((ComboBoxItem)presetCombo.SelectedItem).Tag ==
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().PresetSelectionDoc) {
                return;
            }

            // Only a single newly added item triggers an action. Preset_None has no case, so
            // landing on the custom entry sends nothing, and Healthy maps to triggerResetAll.
            if (e.AddedItems.Count == 1) {
                switch ((AirwayService.AirwayPresetEnum)((ComboBoxItem)presetCombo.SelectedItem).Tag) {
                    case AirwayService.AirwayPresetEnum.Preset_Healthy:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerResetAll();
                        break;
                    case AirwayService.AirwayPresetEnum.Preset_CantIntubate:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerCantIntubate();
                        break;
                    case AirwayService.AirwayPresetEnum.Preset_CantVentilate:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerCantVentilate();
                        break;
                    case AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistance:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerPneumothoraxWithResistance();
                        break;
                    case AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceLeft:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerPneumothoraxWithResistanceLeft();
                        break;
                    case AirwayService.AirwayPresetEnum.Preset_PneumothoraxWithResistanceRight:
                        SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().triggerPneumothoraxWithResistanceRight();
                        break;
                }
            }
        }

        /// <summary>
        /// Used by test to change the breathing pattern and chest rise without sending true value to GUI first.
        /// </summary>
        /// <param name="chestRiseIndex"></param>
        /// <param name="breathingPatternIndex"></param>
        /// <param name="stomachIndex"></param>
        public void SimulateUserChangedBreathing(int chestRiseIndex, int breathingPatternIndex, int stomachIndex)
        {
            // Setting SelectedIndex runs the same SelectionChanged handlers as a user pick, so the
            // chosen Tags are written to the service. An index of -1 gives a null selection, which
            // is skipped.
            ChestRiseBox.SelectedIndex = chestRiseIndex;
            BreathingPatternBox.SelectedIndex = breathingPatternIndex;
        }

        
        /// <summary>
        /// Used by test to change the checkboxes without sending true value to GUI first.
        /// </summary>
        /// <param name="exhaleCO2"></param>
        /// <param name="tongueFallback"></param>
        public void SimulateUserChangeCheckboxes(bool exhaleCO2, bool tongueFallback)
        {
            // setFromServer is false here, so a CO2 change flows through co2_Checked or
            // co2_Unchecked to the service. An airway-closed change reaches setAirwayClosed.
            ExhaleCO2 =exhaleCO2;
            airwayClosed.IsChecked = tongueFallback;
        }

        /// <summary>
        /// Reports the checkbox's current state rather than assuming it is checked, so one handler
        /// can serve both checking and unchecking. Changes made under the guard flag are
        /// suppressed.
        /// </summary>
        private void insertTubeCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ignoreInsertTubeCheckboxChange) return;
            InsertTubeCheckboxChange?.Invoke(insertTubeCheckbox.IsChecked ?? false, hasTracheostomyOpening);
        }

        /// <summary>
        /// Unchecking sets the parameter to Off and the second parameter to BagCompliance. Checking
        /// sets CaseSpecific unless that is already the value, which avoids a redundant write. An
        /// indeterminate state writes nothing.
        /// </summary>
        private void lungRecruitmentCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (lungRecruitmentCheckbox.IsChecked == false)
            {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam = (int) LungRecruitmentEnum.Off;
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam2 = (int) LungRecruitmentEnum.BagCompliance;
            }
            else if (lungRecruitmentCheckbox.IsChecked == true  && SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam != (int) LungRecruitmentEnum.CaseSpecific)
            {
                SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam = (int) LungRecruitmentEnum.CaseSpecific;
            }

        }

        /// <summary>
        /// The selected item's Tag is parsed as the integer lung-recruitment value. A missing or
        /// non-numeric Tag throws, is swallowed, and leaves the service unchanged.
        /// </summary>
        private void lungRecruitmentSelection_Selected(object sender, RoutedEventArgs e)
        {
            try {
                ComboBoxItem selectedItem = sender as ComboBoxItem;

                if (selectedItem != null)
                {
                    int value = int.Parse(selectedItem.Tag as string);

                    SimulatorService.SimulatorServiceFactory.Instance.GetService<AirwayService>().LungRecruitmentParam = value;
                }
            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// Passes the click straight to the base control's handler.
        /// </summary>
        void LocalClickEventHandler(object sender, MouseButtonEventArgs e)
        {
            base.LocalClickEventHandler(sender, e);
        }
    }
}
