using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using NetDataLib;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.EventArgTypes;
using Properties = FensaRel.Properties;
using UrineFlowEnum = Zalrevel.ScenarioFileLib.Enumerations.UrineFlowEnum;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using FensaRel.CirculationAndFluidsStandardMode.FluidsControls;

namespace FensaRel
{
    public partial class FluidsControl : LleapBaseUserControl
    {
        public delegate void SecretionsChangeHandler(object sender, SecretionsEventArgs args);

        #region Properties
        public bool SecretionEyesEnabled
        {
            get { return this.eyes.IsChecked.Value; }
            set { this.eyes.IsChecked = value; }
        }
        public bool SecretionSweatEnabled
        {
            get { return this.sweat.IsChecked.Value; }
            set { this.sweat.IsChecked = value; }
        }
        public bool SecretionEarsEnabled
        {
            get { return this.ears.IsChecked.Value; }
            set { this.ears.IsChecked = value; }
        }
        public bool SecretionNoseEnabled
        {
            get
            {
                return false;
            }
        }
        public bool SecretionMouthEnabled
        {
            get { return this.mouth.IsChecked.Value; }
            set { this.mouth.IsChecked = value; }
        }
        public bool SecretionFrothEnabled
        {
            get { return this.froth.IsChecked.Value; }
            set { this.froth.IsChecked = value; }
        }
        /// <summary>
        /// Maps the combo box to a level: unchecked gives 0, Normal (index 0) gives 50 and Heavy
        /// (index 1) gives 75. An empty combo box (index -1) also gives 0.
        /// </summary>
        public int SweatAmount
        {
            get
            {
                if (!this.sweat.IsChecked.Value)
                {
                    return 0;
                }

                switch (this.sweatCombo.SelectedIndex)
                {
                    case 0: // Normal
                        return 50;
                    case 1: // Heavy
                        return 75;
                    default:
                        return 0;
                }
            }
            // Only sets the combo box and never the sweat checkbox; the caller sets the checkbox
            // on its own. Values 1 to 50 pick Normal and 51 to 99 pick Heavy. Values of 100 or
            // more leave the selection as it is, so a priming level of 100 still shows Heavy or
            // Normal.
            set
            {
                // A value of 0 never clears the combo box. If nothing is selected it falls through
                // and selects Normal, so the box always shows a level.
                if (value == 0)
                {
                    if (this.sweatCombo.SelectedIndex != -1)
                    {
                        return;
                    }

                    // When nothing is selected in the "Sweating" combo box - we don't want to use set SelectedItem property. Because we don't want to trigger the "selection changed" event.
                    // According to "http://msdn.microsoft.com/en-us/library/system.windows.controls.primitives.selector.selectedindex.aspx", we should
                    // use "BeginInit()" and "EndInit()", so as to modify the "Sweating" combo box's properties without triggering the "selection changed" event
                    this.sweatCombo.BeginInit();
                    this.sweatCombo.SelectedIndex = 0;
                    this.sweatCombo.EndInit();
                }

                // This also runs after the 0 case above, which selects index 0 a second time, this
                // time outside BeginInit/EndInit.
                if (value <= 50)
                {
                    this.sweatCombo.SelectedIndex = 0;
                }
                else if (value < 100)
                {
                    this.sweatCombo.SelectedIndex = 1;
                }
            }
        }
        /// <summary>
        /// The value is the item's Tag, which is the enum string from the capability map and not
        /// the translated text shown to the user. When nothing is selected the None string is
        /// returned.
        /// </summary>
        public string UrineFlowType
        {
            get
            {
                var enumValue = this.urineCombo.SelectedItem as ComboBoxItem;

                if (enumValue != null)
                {
                    return (string)enumValue.Tag;
                }
                return Zalrevel.ScenarioFileLib.Enumerations.UrineFlowEnumToString(UrineFlowEnum.None);
            }

            // Matches the value against each item's Tag. An unknown value leaves the current
            // selection unchanged. An item whose Tag is null would throw here.
            set
            {
                foreach (ComboBoxItem combo in this.urineCombo.Items)
                {
                    if (combo.Tag.ToString() == value)
                    {
                        this.urineCombo.SelectedItem = combo;
                        break;
                    }
                }
            }
        }
        #endregion

        private bool enableSecretionControls = true;
        /// <summary>
        /// The control state is set only when the value actually changes, so repeated server events
        /// with the same HasFluids value do not rewrite tooltips or enabled states.
        /// </summary>
        private bool EnableSecretionControls
        {
            get { return this.enableSecretionControls; }
            set
            {
                if (value != this.enableSecretionControls)
                {
                    this.enableSecretionControls = value;
                    this.SecretionControlsVisibleState = this.enableSecretionControls ? ControlVisibleState.VisibleActive : ControlVisibleState.Inactive;
                }
            }
        }

        private bool settingFromServer = false;
        private bool isUpdatingFromCapabilities = false;
        protected ManikinNameEnum currentManikin;
        protected readonly SecretionService secretionService;
        private FillPrimeFluidsWizardWindow primeFuildsWzrd;
        public FluidsControl() // NOSONAR
        {
            this.InitializeComponent();
            this.IsTabStop = true;
            this.SetupTabIndices();

            this.secretionService = SimulatorServiceFactory.Instance.GetService<SecretionService>();
            this.urinarySystemControl.SecretionService = this.secretionService;

            this.SubscribeToEvents();
        }

        public void SetupParameters()
        {
            this.secretionService.Initialize();
        }

        private void SetupTabIndices()
        {
            var tabIndex = 0;
            this.sweat.TabIndex = tabIndex++;
            this.ears.TabIndex = tabIndex++;
            this.eyes.TabIndex = tabIndex++;
            this.mouth.TabIndex = tabIndex++;
            this.froth.TabIndex = tabIndex++;
            this.sweatCombo.TabIndex = tabIndex++;
            this.urineCombo.TabIndex = tabIndex++;
        }

        private void SubscribeToEvents()
        {
            this.eyes.Checked += this.standardSecretions_CheckedChanged;
            this.eyes.Unchecked += this.standardSecretions_CheckedChanged;

            this.sweat.Checked += this.standardSecretions_CheckedChanged;
            this.sweat.Unchecked += this.standardSecretions_CheckedChanged;

            this.ears.Checked += this.standardSecretions_CheckedChanged;
            this.ears.Unchecked += this.standardSecretions_CheckedChanged;

            this.mouth.Checked += this.standardSecretions_CheckedChanged;
            this.mouth.Unchecked += this.standardSecretions_CheckedChanged;

            this.froth.Checked += this.standardSecretions_CheckedChanged;
            this.froth.Unchecked += this.standardSecretions_CheckedChanged;

            this.urineCombo.SelectionChanged += this.standardSecretions_CheckedChanged;

            this.sweatCombo.SelectionChanged += this.sweatComboChanged;

            this.secretionService.SecretionsChanged += this.Instance_SecretionsChangeFromServer;
        }

        /// <summary>
        /// The flag stops the visibility changes from being sent to the simulator as user edits.
        /// </summary>
        public void UpdateGUIDueToFeatureChange(ManikinNameEnum manikin)
        {
            this.isUpdatingFromCapabilities = true;
            this.currentManikin = manikin;
            this.UpdateReplaceableFaceFeatures();
            this.isUpdatingFromCapabilities = false;
        }

        /// <summary>
        /// A manikin with the ReplaceableFace feature group shows the sweat level and the fluid
        /// setup button, and froth is always hidden. Other manikins show froth only when they have
        /// SecretionsEnableDisable.
        /// </summary>
        private void UpdateReplaceableFaceFeatures()
        {
            var isAdultPediatricManikin = ManikinCapabilitiesModel.get().HasHwFeatureGroup(SimulatorFeaturesEnum.ReplaceableFace);
            this.sweatLabel.Visibility = isAdultPediatricManikin ? Visibility.Visible : Visibility.Collapsed;
            this.sweatCombo.Visibility = sweatLabel.Visibility;
            this.startFluidSetupButton.Visibility = sweatLabel.Visibility;

            var capabilities = ManikinCapabilitiesModel.get();
            // This overrides the froth visibility that UpdateGUIFromCapabilities set just before,
            // so the last caller decides.
            this.froth.Visibility = isAdultPediatricManikin
                ? Visibility.Collapsed
                : capabilities.HasFeature(AllResponsesEnum.SecretionsEnableDisable, this.currentManikin)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            this.FrothGroup.Visibility = this.froth.Visibility;
        }

        /// <summary>
        /// Rebuilds both combo boxes, then asks the server for its current state. The flag is
        /// cleared before that request, because the server's reply is guarded by settingFromServer
        /// instead.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            this.isUpdatingFromCapabilities = true;
            this.currentManikin = manikin;
            var capabilities = ManikinCapabilitiesModel.get();
            /* Manual says this:
             *          Simulating sweating.
                        The Sweating setting is used to simulate sweating on the manikin. Sweating has three settings: Off, Normal and Heavy.
             * */
            this.sweat.Visibility = capabilities.HasFeature(AllResponsesEnum.SweatingEnableDisable, manikin)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;

            /* Manual says this:
             *          Simulating bleeding from nose and ears.
                        The Nose and ears setting is used to simulate fluid movement from the patients nose or ears. When enabled fluid flows from
                        the nostrils on the manikin and also from the ear passages on both sides of the manikin.
             * */
            this.ears.Visibility = capabilities.HasFeature(AllResponsesEnum.NoseAndEarsEnableDisable, manikin)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;

            /* Manual says this:
             *         There is a latex bladder in the eyes of the manikin. The bladder is filled with room temperature water and can be used to simulate
                       the movement of tear fluid.
             * */
            this.eyes.Visibility = capabilities.HasFeature(AllResponsesEnum.EyesEnableDisable, manikin)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;

            /* Manual says this:
             *          The Oral setting is used to simulate fluid movement from the patients mouth. When enabled fluid flows from the mouth on the manikin.
             * */
            this.mouth.Visibility = capabilities.HasFeature(AllResponsesEnum.OralEnableDisable, manikin)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;

            /* Manual says this:
             *          The Froth setting is used to simulate frothing at the mouth or nose.
             * */
            this.froth.Visibility = capabilities.HasFeature(AllResponsesEnum.FroghJuiceGeneratesFrothEnableDisable, manikin)
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;
            this.FrothGroup.Visibility = this.froth.Visibility;

            /* From manual:
             * To get good urine flow after gas delivery, air trapped in the right ureter needs to be purged. After this
             * procedure the right ureter will purge intermittently.
             * You purge the ureter of trapped air by inflating the urinary bladder. After a period wait, deflate the bladder
             * and the ureter will have been purged of all trapped air.
             */

            var newbornsBackActive = this.currentManikin == ManikinNameEnum.Simnewb_G_LF07091U_Back;
            //if "Urine flow" is available, but eyes are not => no urine divider shall be shown
            this.urineDivider.Visibility = !newbornsBackActive &&
                                          capabilities.HasFeature(AllResponsesEnum.UrineFlowNoneNormalHigh, manikin) &&
                                          capabilities.HasFeature(AllResponsesEnum.EyesEnableDisable, manikin)
                                        ? Visibility.Visible
                                        : Visibility.Collapsed;

            bool showUrineFlow = capabilities.HasFeature(AllResponsesEnum.UrineFlowNoneNormalHigh, this.currentManikin);
            this.urine.Visibility = showUrineFlow && !newbornsBackActive ? Visibility.Visible : Visibility.Collapsed;
            this.urineCombo.Visibility = showUrineFlow && !newbornsBackActive ? Visibility.Visible : Visibility.Collapsed;
            this.urinarySystemControl.Visibility = newbornsBackActive ? Visibility.Visible : Visibility.Collapsed;

            // for Urine FLow:
            this.urineCombo.Items.Clear();
            var feature = AllResponsesEnum.UrineFlowNoneNormalHigh;
            string translation = "";
            var enumMap = capabilities.GetEnumMap(feature, out translation, manikin);
            List<string> choices = capabilities.GetChoices(feature, manikin, null);
            if (choices != null)
            {
                foreach (string item in choices)
                {
                    ComboBoxItem entry = new ComboBoxItem();
                    // The user sees the translated text, while the Tag keeps the value that is
                    // sent to the simulator.
                    entry.Content = TranslateResponse(item, feature);
                    entry.Tag = enumMap.LookUp(item);
                    this.urineCombo.Items.Add(entry);
                }
            }

            // for Sweat
            this.sweatCombo.Items.Clear();
            this.sweatCombo.Items.Add(Properties.Resources.SweatLevel_Normal);
            this.sweatCombo.Items.Add(Properties.Resources.SweatLevel_Heavy);

            // This runs after the froth line above, so the replaceable-face rule for froth wins
            // over it.
            this.UpdateReplaceableFaceFeatures();

            // This is set to visible as long as any of the properties it covers are visible, so that it doesn't cover newly visible items.
            // This fixes a bug where the urine flow combobox would be obstructed by the label
            this.SecretionsGrid.Visibility = capabilities.HasFeature(AllResponsesEnum.SecretionsEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.NoseAndEarsEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.EyesEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.BreachSkullEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.OralEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.FroghJuiceGeneratesFrothEnableDisable, manikin) ||
                                             capabilities.HasFeature(AllResponsesEnum.UrineFlowNoneNormalHigh, manikin)
                                                ? Visibility.Visible
                                                : Visibility.Collapsed;

            // This is set to visible as long as any of the conditions it is dependant on are visible, so that it doesn't exist without any items in it.
            // This fixes a bug where the empty label for Secretions would be shown even without any items.
            var visibilityOfSecretionsLabel =
                    capabilities.HasFeature(AllResponsesEnum.SecretionsEnableDisable, manikin) ||
                    capabilities.HasFeature(AllResponsesEnum.NoseAndEarsEnableDisable, manikin) ||
                    capabilities.HasFeature(AllResponsesEnum.EyesEnableDisable, manikin) ||
                    capabilities.HasFeature(AllResponsesEnum.BreachSkullEnableDisable, manikin) ||
                    capabilities.HasFeature(AllResponsesEnum.OralEnableDisable, manikin) ||
                    capabilities.HasFeature(AllResponsesEnum.FroghJuiceGeneratesFrothEnableDisable, manikin)
                        ? Visibility.Visible
                        : Visibility.Collapsed;

            this.SecretionsLabel.Visibility = visibilityOfSecretionsLabel;
            // With no secretion items, the first two columns shrink to zero and the urine combo
            // box gets a fixed width of 150 so it does not stretch across the panel.
            if (this.SecretionsLabel.Visibility == Visibility.Collapsed)
            {
                this.SecretionsGrid.ColumnDefinitions[0].Width = new GridLength(0);
                this.SecretionsGrid.ColumnDefinitions[1].Width = new GridLength(0);
                this.urineCombo.Width = 150;
                this.urineCombo.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                this.SecretionsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                this.SecretionsGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                this.urineCombo.HorizontalAlignment = HorizontalAlignment.Stretch;
            }

            this.isUpdatingFromCapabilities = false;

            this.GetAllServerValues();
        }

        private void sweatComboChanged(object sender, RoutedEventArgs e)
        {
            // Both flags are checked so that filling the combo box or mirroring a server update
            // does not echo a sweat level back to the simulator.
            if (!this.settingFromServer && !this.isUpdatingFromCapabilities)
            {
                this.SendSweatAmountChanges();
            }
        }

        private void SendSweatAmountChanges()
        {
            this.secretionService.SetSecretionValues(sweatAmount: this.SweatAmount);
        }

        private void standardSecretions_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The same guard as the sweat handler: only clicks and selections made by the user
            // reach the service, which keeps the control and the simulator from bouncing values
            // between them.
            if (!this.settingFromServer && !this.isUpdatingFromCapabilities)
            {
                this.SendSecretionsChanges();
            }
        }

        private void SendSecretionsChanges()
        {
            try
            {
                // The nose value is always passed as null, and every other flag is re-read from
                // the controls, so one change sends the whole current state, not just the box that
                // was clicked.
                this.secretionService.SetSecretionValues(this.SecretionEyesEnabled, this.SecretionEarsEnabled, null,
                        this.SecretionMouthEnabled, this.SecretionFrothEnabled, this.UrineFlowType, this.SweatAmount);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        private static string TranslateResponse(string value, AllResponsesEnum id)
        {
            return Translator.responseValueTranslate(AllResponsesEnumToString(id), value);
        }

        /// <summary>
        /// settingFromServer is raised so that the checkbox and combo box changes below do not
        /// trigger sends. An exception in between would leave it set, and later user edits would
        /// then be ignored.
        /// </summary>
        private void Instance_SecretionsChangeFromServer(SecretionsEventArgs args)
        {
            settingFromServer = true;

            this.EnableSecretionControls = args.HasFluids;

            // While froth is on, the other secretions and urine are forced off here, whatever the
            // server reported for them.
            if (args.SecretionFrothEnabled)
            {
                if (this.enableSecretionControls)
                {
                    // FROTH DISABLES THE SWEAT AND EAR CONTROLS
                    this.sweat.IsEnabled = this.ears.IsEnabled = this.eyes.IsEnabled = this.mouth.IsEnabled = this.urine.IsEnabled = this.urineCombo.IsEnabled = false;
                }

                // WE NEED TO UPDATE THE FROTH CHECKBOX ONLY - THE OTHERS CAN NOT BE UPDATED
                // WITH NON-OFF VALUES WHEN THIS IS THE CASE
                this.SecretionEyesEnabled = this.SecretionSweatEnabled = this.SecretionMouthEnabled = false;

                this.SecretionEarsEnabled = false;

                this.UrineFlowType = Zalrevel.ScenarioFileLib.Enumerations.UrineFlowEnumToString(UrineFlowEnum.None);
            }
            else
            {
                if (this.enableSecretionControls)
                {
                    // WITHOUT FROTH THE SWEAT AND EAR CONTROLS ARE ENABLED
                    this.sweat.IsEnabled = this.ears.IsEnabled = this.eyes.IsEnabled = this.mouth.IsEnabled = this.urine.IsEnabled = this.urineCombo.IsEnabled = true;
                }

                this.SecretionEarsEnabled = args.SecretionEarsEnabled;
                this.SecretionEyesEnabled = args.SecretionEyesEnabled;
                this.SecretionMouthEnabled = args.SecretionMouthEnabled;
                this.SecretionSweatEnabled = args.SecretionSweatEnabled;
                this.UrineFlowType = args.UrineFlowType;
            }

            // Froth and the sweat level are applied last, in both branches.
            this.SecretionFrothEnabled = args.SecretionFrothEnabled;

            this.SweatAmount = args.SweatAmount;

            this.settingFromServer = false;
        }

        private ControlVisibleState secretionControlsVisibleState;
        public ControlVisibleState SecretionControlsVisibleState
        {
            get
            {
                return this.secretionControlsVisibleState;
            }
            set
            {
                this.secretionControlsVisibleState = value;

                var visibility = Visibility.Visible;

                if (secretionControlsVisibleState == ControlVisibleState.Hidden)
                {
                    visibility = Visibility.Collapsed;
                }

                SecretionsGrid.Visibility = visibility;

                // Hidden only collapses the grid and leaves the enabled states as they were.
                if (secretionControlsVisibleState == ControlVisibleState.Inactive || secretionControlsVisibleState == ControlVisibleState.VisibleActive)
                {
                    var controlsEnabled = secretionControlsVisibleState != ControlVisibleState.Inactive;
                    this.SecretionsLabel.IsEnabled = controlsEnabled;
                    // While froth is on and the controls are active, only froth is enabled, so the
                    // lock-out of the other controls set from the server stays in place.
                    if (controlsEnabled && this.SecretionFrothEnabled)
                    {
                        // ITS A SPECIAL CONDITION IN MANIKIN CAPABILITIES
                        // INSTEAD OF CHANCING CAPABILITIES WE SET THE SAME PROPERTIES HERE
                        this.froth.IsEnabled = controlsEnabled;
                    }
                    else
                    {
                        this.eyes.IsEnabled = this.sweat.IsEnabled = this.ears.IsEnabled = this.mouth.IsEnabled = this.froth.IsEnabled = this.urineCombo.IsEnabled = this.sweatCombo.IsEnabled = controlsEnabled;
                    }

                    if (!controlsEnabled)
                    {
                        this.addDisabledTextToToolTip(this.eyes);
                        this.addDisabledTextToToolTip(this.sweat);
                        this.addDisabledTextToToolTip(this.ears);
                        this.addDisabledTextToToolTip(this.mouth);
                        this.addDisabledTextToToolTip(this.froth);
                        this.addDisabledTextToToolTip(this.urineCombo);
                        this.addDisabledTextToToolTip(this.sweatCombo);
                    }
                }
            }
        }

        /// <summary>
        /// The check on the ending keeps repeated calls from adding the note again.
        /// SetShowOnDisabled is needed because WPF does not show tooltips on disabled elements by
        /// default.
        /// </summary>
        private void addDisabledTextToToolTip(FrameworkElement fe)
        {
            ToolTipService.SetShowOnDisabled(fe, true);
            var str = fe.ToolTip as string;
            if (str != null)
            {
                if (!str.EndsWith("Not available on current manikin"))
                {
                    str += "\nNot available on current manikin";
                    fe.ToolTip = str;
                }
            }
            else
            {
                fe.ToolTip = "Not available on current manikin";
            }
        }

        private void startFluidSetupButton_Click(object sender, RoutedEventArgs e)
        {
            this.LocalClickEventHandler(sender, e);

            // The wizard window is created only for ReplaceableFace manikins. Otherwise it stays
            // as it was, and it is null if it was never created.
            if (ManikinCapabilitiesModel.get().HasHwFeatureGroup(SimulatorFeaturesEnum.ReplaceableFace))
            {
                this.primeFuildsWzrd = new FillPrimeFluidsWizardWindow();
            }

            this.primeFuildsWzrd.ShowDialog();
        }

        private void GetAllServerValues()
        {
            // The service's reply arrives through Instance_SecretionsChangeFromServer.
            this.secretionService?.TriggerEventsWithInitialState();
        }
    }
}
