/*
 * Implements a WPF panel that mirrors and edits circulation, bleeding and miscellaneous patient
 * settings held by three simulator services: pulse strength per body site, bleeding ports and rate
 * factor, fontanelle, enlarged liver and capillary refill time. Inbound server events arrive in
 * the Instance_...FromServer handlers, which mostly write to the controls while settingFromServer
 * is true so that the control handlers do not send the same values straight back. Outbound user
 * edits go through SendPulseChanges, SendBleedingChanges or direct service setters.
 * UpdateGUIFromCapabilities must run for a manikin before values make sense, because it builds
 * slider ticks, ranges and pulse menus from that manikin's capabilities and only then asks the
 * services to replay their current state. Pulses are edited either with sliders or with drop-down
 * menus, depending on whether pulse rules are enabled.
 */
using FensaRel.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using NetDataLib;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.EventArgTypes;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System;
using Zalrevel.ManikinCapabilitiesHelper;
using ObsaVex;
using ManikinCapabilitiesHelperCsNet;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Properties;
using ManikinNameEnum = Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum;
using PlatformNameEnum = Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
    public partial class Circulation_Bleeding : LleapBaseUserControl, IBleedingViewBase
    {
        /// <summary>
        /// Obtains the three services, fixes the keyboard tab order of the pulse sliders and
        /// bleeding port controls, and subscribes to control events and service events. No values
        /// are requested from the services here; that happens at the end of
        /// UpdateGUIFromCapabilities.
        /// </summary>
        public Circulation_Bleeding()
        {
            this.InitializeComponent();

            // These three references are kept in protected fields and are used by every send and
            // every inbound event handler in this class.
            circulationService = SimulatorServiceFactory.Instance.GetService<CirculationService>();
            bleedingService = SimulatorServiceFactory.Instance.GetService<BleedingService>();
            miscService = SimulatorServiceFactory.Instance.GetService<MiscService>();

            // Lets the panel itself take keyboard focus in addition to its child controls.
            IsTabStop = true;

            // The rate-factor combo sends the hardware factor through its own service call,
            // separate from the port values that the other combos send.
            BleedingCombo.SelectionChanged += BleedingCombo_SelectionChanged;

            // Set tab order
            int tab = 0;
            // Tab order runs through the six pulse sliders first, then the upper port's checkbox,
            // unit combo and slider, then the same three for the lower port.
            this.sliderRightFoot.TabIndex = tab++;
            this.sliderRightHand.TabIndex = tab++;
            this.sliderTorso.TabIndex = tab++;
            this.sliderLeftHand.TabIndex = tab++;
            this.sliderLeftFoot.TabIndex = tab++;
            this.sliderUmbilical.TabIndex = tab++;
            this.upperPortCheck.TabIndex = tab++;
            this.upperPortCombo.TabIndex = tab++;
            this.upperPort.TabIndex = tab++;
            this.lowerPortCheck.TabIndex = tab++;
            this.lowerPortCombo.TabIndex = tab++;
            this.lowerPort.TabIndex = tab++;

            // Setup event handlers
            this.upperPort.ValueChanged += new RoutedPropertyChangedEventHandler<double>(upperPort_ValueChanged);
            // Port sliders, port checkboxes and unit combos all lead to SendBleedingChanges, each
            // guarded by settingFromServer so that server-applied values are not echoed back.
            this.lowerPort.ValueChanged += new RoutedPropertyChangedEventHandler<double>(lowerPort_ValueChanged);
            this.upperPortCheck.Checked += new RoutedEventHandler(upperPortCheck_Checked);
            this.lowerPortCheck.Checked += new RoutedEventHandler(lowerPortCheck_Checked);
            this.upperPortCheck.Unchecked += new RoutedEventHandler(upperPortCheck_Unchecked);
            this.lowerPortCheck.Unchecked += new RoutedEventHandler(lowerPortCheck_Unchecked);
            this.upperPortCombo.SelectionChanged += new SelectionChangedEventHandler(upperPortCombo_SelectionChanged);
            this.lowerPortCombo.SelectionChanged += new SelectionChangedEventHandler(lowerPortCombo_SelectionChanged);
            // Service events form the inbound path from the simulator into these controls.
            circulationService.SilencePulsesUpdate += Instance_SilencePulsesUpdate;
            circulationService.PulseRulesUpdate += Instance_PulseRulesUpdate;
            circulationService.PulsesChanged += Instance_PulsesChangedFromServer;
            bleedingService.BleedingChanged += Instance_BleedingChangedFromServer;
            bleedingService.BleedingRateFactorChanged += Instance_BleedingFactorChangedFromServer;
            miscService.FontanelleChanged += Instance_FontanellesChangedFromServer;
            miscService.EnlargedLiverChanged += Instance_EnlargedLiverChangedFromServer;
            circulationService.CapillaryRefillChanged += Instance_CapillaryRefillTimeChangedFromServer;

            // Mouse down and mouse up on a pulse slider bracket a drag so that only the released
            // position is sent; see _mouseDown.
            sliderRightFoot.PreviewMouseUp += slider_PreviewMouseUp;
            sliderRightHand.PreviewMouseUp += slider_PreviewMouseUp;
            sliderTorso.PreviewMouseUp += slider_PreviewMouseUp;
            sliderLeftHand.PreviewMouseUp += slider_PreviewMouseUp;
            sliderLeftFoot.PreviewMouseUp += slider_PreviewMouseUp;
            sliderUmbilical.PreviewMouseUp += slider_PreviewMouseUp;

            sliderRightFoot.PreviewMouseDown += slider_PreviewMouseDown;
            sliderRightHand.PreviewMouseDown += slider_PreviewMouseDown;
            sliderTorso.PreviewMouseDown += slider_PreviewMouseDown;
            sliderLeftHand.PreviewMouseDown += slider_PreviewMouseDown;
            sliderLeftFoot.PreviewMouseDown += slider_PreviewMouseDown;
            sliderUmbilical.PreviewMouseDown += slider_PreviewMouseDown;

            // ValueChanged covers keyboard changes too, which are sent at once because _mouseDown
            // is false then.
            sliderRightFoot.ValueChanged += slider_ValueChanged;
            sliderRightHand.ValueChanged += slider_ValueChanged;
            sliderTorso.ValueChanged += slider_ValueChanged;
            sliderLeftHand.ValueChanged += slider_ValueChanged;
            sliderLeftFoot.ValueChanged += slider_ValueChanged;
            sliderUmbilical.ValueChanged += slider_ValueChanged;

            // Checked and Unchecked share one handler, which reads IsChecked itself and so works
            // for both directions.
            Fontanelle.Checked += Fontanelle_Checked;
            Fontanelle.Unchecked += Fontanelle_Checked;
            EnlargedLiverCheck.Checked += EnlargedLiver_Checked;
            EnlargedLiverCheck.Unchecked += EnlargedLiver_Checked;

            // The two refill time controls report an int value; their handlers can also move the
            // other time when the two are linked.
            CapillarySternum_Seconds.ValueChanged += CapillaryRefillTimeSternum_ValueChanged;
            CapillaryLeftHand_Seconds.ValueChanged += CapillaryRefillTimeLeftHand_ValueChanged;

            EnableCapillaryRefillCheckbox.Checked += EnableCapillaryRefillCheckbox_Changed;
            EnableCapillaryRefillCheckbox.Unchecked += EnableCapillaryRefillCheckbox_Changed;
            this.CapillaryLinkButton.Click += CapillaryLinkButton_Changed;

            // Chinese, Korean and Japanese locales get a font size of 18 for the whole panel.
            if (Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                this.FontSize = 18;
            }
        }

        /// <summary>
        /// The controls are not filled here; they are brought up to date by GetAllServerValues at
        /// the end of UpdateGUIFromCapabilities.
        /// </summary>
        public void SetupParameters()
        {
            circulationService.Initialize();
            bleedingService.Initialize();
            miscService.Initialize();            
        }

        private void Instance_SilencePulsesUpdate(bool silencePulses)
        {
            SilencePulse.IsChecked = silencePulses;
        }

        /// <summary>
        /// Switches between the two pulse editors: with rules enabled the sliders are shown and
        /// refreshed, otherwise the menus are shown and refreshed. Hidden rather than Collapsed
        /// keeps the layout space of both editors reserved, so switching does not shift the
        /// surrounding controls.
        /// </summary>
        private void Instance_PulseRulesUpdate(bool rulesEnabled)
        {
            this.EnablePulseRules.IsChecked = rulesEnabled;
            if (rulesEnabled)
            {
                this.PulseSliders.Visibility = Visibility.Visible;
                this.PulseMenuHolder.Visibility = Visibility.Hidden;
                UpdatePulses();
            }
            else
            {
                this.PulseSliders.Visibility = Visibility.Hidden;
                this.PulseMenuHolder.Visibility = Visibility.Visible;
                UpdatePulsesMenu();
            }
        }

        /// <summary>
        /// True between PreviewMouseDown and PreviewMouseUp on any pulse slider. While it is set,
        /// slider_ValueChanged does not send, so dragging across several ticks sends one update
        /// instead of one per tick.
        /// </summary>
        private bool _mouseDown = false;

        private void slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = true;
        }

        /// <summary>
        /// Clears the drag flag before calling slider_ValueChanged; otherwise that call would
        /// return early and the released position would never be sent. Passing null event args
        /// works because slider_ValueChanged does not read them.
        /// </summary>
        private void slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            // A click on a slider therefore sends the full pulse set even when the position did
            // not change.
            slider_ValueChanged(sender, null);
        }

        /// <summary>
        /// Sends every pulse, not only this slider's, because SendPulseChanges rebuilds the
        /// complete PulseEventArgs from all sliders.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_mouseDown) { return; }

            // Skipped while UpdatePulses is writing server values into the sliders.
            if (!settingFromServer)
            {
                SendPulseChanges();
            }
        }

        /// <summary>
        /// Setting IsChecked raises Checked or Unchecked when the value differs, and
        /// Fontanelle_Checked then calls SetFontanelleIsFull with the same value.
        /// </summary>
        private void Instance_FontanellesChangedFromServer(bool fontanelleIsFull)
        {
            this.Fontanelle.IsChecked = fontanelleIsFull;
        }

        /// <summary>
        /// Handles both Checked and Unchecked; IsChecked.Value expects the checkbox never to be
        /// left indeterminate.
        /// </summary>
        private void Fontanelle_Checked(object sender, RoutedEventArgs e)
        {
            miscService.SetFontanelleIsFull(Fontanelle.IsChecked.Value);
        }

        /// <summary>
        /// As with the fontanelle, a changed value here reaches EnlargedLiver_Checked and is passed
        /// to SetEnlargedLiver.
        /// </summary>
        private void Instance_EnlargedLiverChangedFromServer(bool enlargedLiver)
        {
            this.EnlargedLiverCheck.IsChecked = enlargedLiver;
        }

        private void EnlargedLiver_Checked(object sender, RoutedEventArgs e)
        {
            miscService.SetEnlargedLiver(EnlargedLiverCheck.IsChecked.Value);
        }

        /// <summary>
        /// Whether editing one capillary refill time moves the other as well. It starts linked, and
        /// the link button toggles it.
        /// </summary>
        private bool linkedCapillaryRefill = true;
        /// <summary>
        /// Sternum minus left-hand refill time, captured when the link button is pressed; the
        /// linked handlers keep this gap. It stays 0 until the first press, so until then a linked
        /// edit gives both times the same value, within range.
        /// </summary>
        private double linkedCapillaryRefillDelta = 0;

        /// <summary>
        /// Rounds the server's refill times to whole seconds for the integer controls; Math.Round
        /// rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. settingFromServer stops the
        /// value and checkbox handlers from sending these values back.
        /// </summary>
        private void Instance_CapillaryRefillTimeChangedFromServer(object sender, CapillaryRefillTimeEventArgs e)
        {
            settingFromServer = true;
            CapillarySternum_Seconds.Value = (int)Math.Round(e.CapillaryRefillTimeSternum);
            CapillaryLeftHand_Seconds.Value = (int)Math.Round(e.CapillaryRefillTimeLeftHand);
            EnableCapillaryRefillCheckbox.IsChecked = e.IsEnabled;

            // The four refill controls are enabled only when refill is enabled; a null IsChecked
            // leaves their enabled state as it was.
            if (EnableCapillaryRefillCheckbox.IsChecked.HasValue)
            {
                CapillarySternum.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
                CapillarySternum_Seconds.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
                CapillaryLeftHand.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
                CapillaryLeftHand_Seconds.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
            }

            settingFromServer = false;
        }

        /// <summary>
        /// Toggles linking and records the current gap from the service's values rather than from
        /// the controls; for example, sternum 4 s and left hand 2 s give a delta of 2. The delta is
        /// recomputed when unlinking too, but the handlers only read it while linked.
        /// </summary>
        private void CapillaryLinkButton_Changed(object sender, RoutedEventArgs args)
        {
            try
            {
                // The toggle comes first; the delta below does not depend on it.
                linkedCapillaryRefill = !linkedCapillaryRefill;

                linkedCapillaryRefillDelta = circulationService.CapillaryRefillTimeSternum - circulationService.CapillaryRefillTimeLeftHand;

                // The open and closed link images live inside the button's template, so they are
                // found with FindName against the templated button rather than through named
                // fields. If either lookup returns null, setting its Visibility throws and the
                // catch below reports it.
                ControlTemplate ct_link = CapillaryLinkButton.Template;
                Image linkClosed = (Image)ct_link.FindName("CapillaryLinkImageClosed", CapillaryLinkButton);
                Image linkOpen = (Image)ct_link.FindName("CapillaryLinkImageOpen", CapillaryLinkButton);

                // Closed image means linked, open image means unlinked.
                linkClosed.Visibility = linkedCapillaryRefill ? Visibility.Visible : Visibility.Hidden;
                linkOpen.Visibility = linkedCapillaryRefill ? Visibility.Hidden : Visibility.Visible;

            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Sends the enable flag only for user changes, since server-driven changes set
        /// settingFromServer first. A null IsChecked sends nothing.
        /// </summary>
        private void EnableCapillaryRefillCheckbox_Changed(object sender, RoutedEventArgs args)
        {
            if (settingFromServer) return;
            try
            {
                if (EnableCapillaryRefillCheckbox.IsChecked.HasValue)
                {
                    circulationService.SetCapillaryRefillTimeEnabled(EnableCapillaryRefillCheckbox.IsChecked.Value);
                }
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// When linked, the left-hand time follows the sternum at the recorded gap, clamped to the
        /// left-hand control's range, and it is sent before the sternum time itself. Example with
        /// delta 2 and a left-hand range of 1 to 4: sternum 5 sets left hand to 3, while sternum 7
        /// would give 5, so delta becomes 4 - 7 = -3 and the left hand is set to 4.
        /// </summary>
        private void CapillaryRefillTimeSternum_ValueChanged(object sender, int value)
        {
            if (settingFromServer) return;
            try
            {
                if (linkedCapillaryRefill)
                {
                    double delta = -linkedCapillaryRefillDelta;

                    // Upper clamp: the follower may not exceed the left-hand control's maximum.
                    if (value + delta > CapillaryLeftHand_Seconds.Max)
                        delta = CapillaryLeftHand_Seconds.Max - value;

                    // Lower clamp, checked after the upper one; example with delta 2, sternum 2
                    // would give 0, below a minimum of 1, so delta becomes -1 and the left hand is
                    // set to 1.
                    if (value + delta < CapillaryLeftHand_Seconds.Min)
                        delta = CapillaryLeftHand_Seconds.Min - value;

                    circulationService.SetCapillaryRefillTimeLeftHand(value + delta);
                }
                circulationService.SetCapillaryRefillTimeSternum(value);
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Mirror of the sternum handler: the sternum time is set to the left-hand value plus the
        /// recorded gap, for example left hand 3 with delta 2 sets sternum to 5. Both clamps below
        /// use the left-hand control's Min and Max.
        /// </summary>
        private void CapillaryRefillTimeLeftHand_ValueChanged(object sender, int value)
        {
            if (settingFromServer) return;
            try
            {
                if (linkedCapillaryRefill)
                {
                    double delta = linkedCapillaryRefillDelta;

                    if (value + delta > CapillaryLeftHand_Seconds.Max)
                        delta = CapillaryLeftHand_Seconds.Max - value;

                    if (value + delta < CapillaryLeftHand_Seconds.Min)
                        delta = CapillaryLeftHand_Seconds.Min - value;

                    circulationService.SetCapillaryRefillTimeSternum(value + delta);
                }
                circulationService.SetCapillaryRefillTimeLeftHand(value);
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Acts only when exactly one item was added, which leaves out a cleared selection. The
        /// item's Tag holds the hardware factor as text; a Tag that does not parse is reported
        /// rather than thrown.
        /// </summary>
        private void BleedingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1)
            {
                ComboBoxItem cbi = (ComboBoxItem)BleedingCombo.SelectedItem;
                int index;
                try
                {
                    index = int.Parse(cbi.Tag.ToString());

                    // Selections made by Instance_BleedingFactorChangedFromServer are not sent
                    // back.
                    if (!settingFromServer)
                    {
                        bleedingService.SetBleedingRateHardwareFactor(index);
                    }
                }
                catch (Exception ep) {
                    NetDataLib.ClientWarningManager.get().reportException(ep);
                }
            }
        }

        /// <summary>
        /// Selects the combo item whose Tag equals the factor, with the long cast to int for the
        /// comparison. If no item matches, the selection is left unchanged.
        /// </summary>
        private void Instance_BleedingFactorChangedFromServer(object sender, long bleedingFactor)
        {
            settingFromServer = true;
            // Expects every entry to be a ComboBoxItem with a numeric Tag; a parse failure here is
            // not caught.
            foreach (ComboBoxItem cbi in BleedingCombo.Items)
            {
                if (int.Parse(cbi.Tag.ToString()) == (int)bleedingFactor)
                {
                    // Setting SelectedItem raises BleedingCombo_SelectionChanged, which skips
                    // sending because settingFromServer is set.
                    BleedingCombo.SelectedItem = cbi;
                    break;
                }
            }
            settingFromServer = false;
        }

        /// <summary>
        /// Sets the checkbox as a user click would, so Fontanelle_Checked runs and passes the value
        /// to the service whenever it changes.
        /// </summary>
        public void SimulateUserChangedFontanelle(bool b)
        {
            this.Fontanelle.IsChecked = b;
        }

        /// <summary>
        /// Applies a full bleeding update under settingFromServer, so the checkbox, combo and
        /// slider handlers triggered by these assignments do not send it back. Port values outside
        /// a slider's current range are ignored and the slider keeps its previous value; for
        /// example, with a range of 0 to 100 a value of 150 is dropped.
        /// </summary>
        private void Instance_BleedingChangedFromServer(object sender, BleedingEventArgs args)
        {
            settingFromServer = true;
            bleeding.Text = args.BloodFlow.ToString();

            // These property setters raise the port handlers, which refresh the port text but skip
            // sending.
            LowerPortEnabled = args.LowerPortEnabled;
            LowerPortIsVenous = args.LowerPortIsVenous;
            if (args.LowerPortValue >= lowerPort.Minimum && args.LowerPortValue <= lowerPort.Maximum)
                LowerPortValue = args.LowerPortValue;

            UpperPortEnabled = args.UpperPortEnabled;
            UpperPortIsVenous = args.UpperPortIsVenous;
            if (args.UpperPortValue >= upperPort.Minimum && args.UpperPortValue <= upperPort.Maximum)
                UpperPortValue = args.UpperPortValue;

            // Runs last so the bleeding controls' state reflects HasBleeding; the setter does
            // nothing when the flag is unchanged.
            EnableBleedingControls = args.HasBleeding;
            settingFromServer = false;
        }

        /// <summary>
        /// Chooses one value for a slider that stands for two pulse sites. Availability on
        /// currentManikin decides first: if only one site exists, its value is used whatever it is.
        /// Otherwise None on either side gives None, and else the greater enum value wins. Example:
        /// both available with int values 1 and 2 gives the second, shown on the slider at 4 - 2 =
        /// 2.
        /// </summary>
        protected PulseEnum calculatePulseSum(PulseEnum pulse1, AllResponsesEnum pulse1Type, PulseEnum pulse2, AllResponsesEnum pulse2Type)
        {
            //converts a value from two pulses that are not linked, but meant for the same slider
            //by setting the last one to the lowest value.
            //if only one is available on the manikin, that one is used

            bool pulse1available = ManikinCapabilitiesModel.get().HasFeature(pulse1Type, currentManikin);
            bool pulse2available = ManikinCapabilitiesModel.get().HasFeature(pulse2Type, currentManikin);

            if (pulse1available && !pulse2available)
                return pulse1;
            if (!pulse1available && pulse2available)
                return pulse2;
            // Reached when both sites or neither site is available.
            if (pulse1 == PulseEnum.None || pulse2 == PulseEnum.None)
                return PulseEnum.None;

            return (pulse1 <= pulse2) ? pulse2 : pulse1;
        }

        /// <summary>
        /// Stores the raw and adjusted pulse sets for UpdatePulses, UpdatePulsesMenu and
        /// GetCurrentPulsesFromUI, then refreshes whichever editor is active according to the
        /// service's PulseRulesEnabled.
        /// </summary>
        private void Instance_PulsesChangedFromServer(object sender, PulseEventArgs args, PulseEventArgs adjustedArgs)
        {
            this.currentPulses = args;
            this.currentAdjustedPulses = adjustedArgs;
            if (circulationService.PulseRulesEnabled)
            {
                UpdatePulses();
            }
            else
            {
                UpdatePulsesMenu();
            }
        }

        /// <summary>
        /// Rebuilds each top-level menu header from its Tag, which SetupPulsesMenu set to the
        /// untranslated response name: translated site name, " : ", translated current value. Child
        /// items are then enabled except the one whose header equals that current value, the same
        /// rule SetupPulsesMenu uses when creating them.
        /// </summary>
        private void UpdatePulsesMenu()
        {
            //Sets the state and header of the pulse menus by going through the existing
            //values as they would appear in a slider, and translates the state of two
            //pulses to a shared "revised" state.
            foreach (MenuItem obj in this.PulseMenuTop.Items)
            {
                var responseEnum = AllResponsesEnumFromString(obj.Tag as string);
                var responseState = SapsCommonResources.Translator.responseTranslate(obj.Tag as string);

                // The header text is rebuilt from scratch, so the previous value text is replaced
                // rather than appended to.
                obj.Header = responseState;
                var currentState = currentPulses.getPulse(responseEnum);
                string currentStateString = PulseEnumToString(currentState);
                var currentValue = SapsCommonResources.Translator.responseValueTranslate(obj.Tag as string, currentStateString);
                obj.Header += " : " + currentValue;

                foreach (MenuItem item in obj.Items)
                {
                    //Disable the currently active option.
                    item.IsEnabled = (item.Header as string) != currentValue;
                }
            }
        }

        /// <summary>
        /// Writes server pulses into the sliders with settingFromServer set, so slider_ValueChanged
        /// does not send them back. Each limb slider combines an upper and a lower site through
        /// calculatePulseSum; the torso passes the central pulse on both sides of that call, so it
        /// always shows PulseCentral; the umbilical slider takes its pulse directly.
        /// </summary>
        private void UpdatePulses()
        {
            settingFromServer = true;

            // WPF coerces Slider.Value into the Minimum to Maximum range that UpdateSliderGUI set
            // for the current manikin.
            sliderRightFoot.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseRightLeg, AllResponsesEnum.PulseRightLeg_GroupPulses, currentPulses.PulseRightFoot, AllResponsesEnum.PulseRightFoot_GroupPulses));
            sliderRightHand.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseRightArm, AllResponsesEnum.PulseRightArm_GroupPulses, currentPulses.PulseRightHand, AllResponsesEnum.PulseRightHand_GroupPulses));
            sliderLeftFoot.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseLeftLeg, AllResponsesEnum.PulseLeftLeg_GroupPulses, currentPulses.PulseLeftFoot, AllResponsesEnum.PulseLeftFoot_GroupPulses));
            sliderLeftHand.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseLeftArm, AllResponsesEnum.PulseLeftArm_GroupPulses, currentPulses.PulseLeftHand, AllResponsesEnum.PulseLeftHand_GroupPulses));
            sliderTorso.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseCentral, AllResponsesEnum.PulseCentral_GroupPulses, currentPulses.PulseCentral, AllResponsesEnum.PulseCentral_GroupPulses));
            sliderUmbilical.Value = convertFromPulseToSlider(currentPulses.PulseUmbilical);
            
            // The adjusted pulse set, converted the same way, is written to each slider's
            // MinHeight rather than to its value.
            sliderRightFoot.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseRightLeg, AllResponsesEnum.PulseRightLeg_GroupPulses, currentAdjustedPulses.PulseRightFoot, AllResponsesEnum.PulseRightFoot_GroupPulses));
            sliderRightHand.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseRightArm, AllResponsesEnum.PulseRightArm_GroupPulses, currentAdjustedPulses.PulseRightHand, AllResponsesEnum.PulseRightHand_GroupPulses));
            sliderLeftFoot.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseLeftLeg, AllResponsesEnum.PulseLeftLeg_GroupPulses, currentAdjustedPulses.PulseLeftFoot, AllResponsesEnum.PulseLeftFoot_GroupPulses));
            sliderLeftHand.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseLeftArm, AllResponsesEnum.PulseLeftArm_GroupPulses, currentAdjustedPulses.PulseLeftHand, AllResponsesEnum.PulseLeftHand_GroupPulses));
            sliderTorso.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseCentral, AllResponsesEnum.PulseCentral_GroupPulses, currentAdjustedPulses.PulseCentral, AllResponsesEnum.PulseCentral_GroupPulses));
            sliderUmbilical.MinHeight = convertFromPulseToSlider(currentAdjustedPulses.PulseUmbilical);

            settingFromServer = false;
        }

        /// <summary>
        /// The slider value is truncated to int when read.
        /// </summary>
        public int UpperPortValue
        {
            get
            {
                // Setting Value raises the slider's ValueChanged only when the value actually
                // changes; the explicit call below refreshes upperPortText even when it does not.
                // During server updates settingFromServer keeps that call from sending.
                return (int)upperPort.Value;
            }
            set
            {
                this.upperPort.Value = value;
                upperPort_ValueChanged(null, null);
            }
        }

        public bool UpperPortEnabled
        {
            get
            {
                // IsChecked.Value expects the checkbox never to be left indeterminate; the same
                // holds for the lower port.
                return upperPortCheck.IsChecked.Value;
            }
            set
            {
                upperPortCheck.IsChecked = value;
            }
        }

        /// <summary>
        /// Same as UpperPortValue, except the explicit refresh is skipped while the mouse is
        /// captured inside the lower slider, so a server update arriving mid-drag does not rewrite
        /// the text through this call.
        /// </summary>
        public int LowerPortValue
        {
            get
            {
                return (int)lowerPort.Value;
            }
            set
            {
                this.lowerPort.Value = value;
                if (!lowerPort.IsMouseCaptureWithin)
                    lowerPort_ValueChanged(null, null);
            }
        }

        public bool LowerPortEnabled
        {
            get
            {
                return lowerPortCheck.IsChecked.Value;
            }
            set
            {
                lowerPortCheck.IsChecked = value;
            }
        }

        /// <summary>
        /// Index 0 of the unit combo reads as venous and any other index as not venous; the setter
        /// picks index 0 or 1.
        /// </summary>
        public bool LowerPortIsVenous
        {
            get
            {
                return lowerPortCombo.SelectedIndex == 0;
            }
            set
            {
                lowerPortCombo.SelectedIndex = (value) ? 0 : 1;
            }
        }

        public bool UpperPortIsVenous
        {
            get
            {
                return upperPortCombo.SelectedIndex == 0;
            }
            set
            {
                upperPortCombo.SelectedIndex = (value) ? 0 : 1;
            }
        }

        /// <summary>
        /// Only a real change updates BleedingControlsVisibleState, to Active when enabled and
        /// Hidden when disabled.
        /// </summary>
        private bool EnableBleedingControls
        {
            get
            {
                return this.enableBleedingControls;
            }
            set
            {
                if (value != this.enableBleedingControls)
                {
                    this.enableBleedingControls = value;
                    this.BleedingControlsVisibleState = this.enableBleedingControls ? ControlVisibleState.Active : ControlVisibleState.Hidden;
                }
            }
        }

        /// <summary>
        /// While EnableBleedingControls is true any assigned state is forced to Active, so Hidden
        /// or Inactive only take effect once bleeding is disabled. Because enableBleedingControls
        /// starts true, the Hidden that UpdateGUIFromCapabilities sets for a manikin without
        /// bleeding becomes Active until a server update reports no bleeding.
        /// </summary>
        public ControlVisibleState BleedingControlsVisibleState
        {
            get { return bleedingControlsVisibleState; }
            set
            {
                if (this.EnableBleedingControls)
                {
                    value = ControlVisibleState.Active;
                }
                bleedingControlsVisibleState = value;

                // Hidden collapses the three borders so they give up their layout space; Active
                // and Inactive keep them visible.
                Visibility hiddenState = Visibility.Visible;
                if (bleedingControlsVisibleState == ControlVisibleState.Hidden)
                {
                    hiddenState = Visibility.Collapsed;
                }

                BleedingFlowBorder.Visibility = hiddenState;
                BleedingUpperBorder.Visibility = hiddenState;
                BleedingLowerBorder.Visibility = hiddenState;

                // Enablement, opacity and tooltips change only for Active and Inactive; Hidden
                // leaves them as they were.
                if (bleedingControlsVisibleState == ControlVisibleState.Inactive ||
                    bleedingControlsVisibleState == ControlVisibleState.Active)
                {
                    bool enable = bleedingControlsVisibleState != ControlVisibleState.Inactive;
                    this.upperPortCheck.IsEnabled = enable;
                    this.lowerPortCheck.IsEnabled = enable;
                    this.lowerPortCombo.IsEnabled = enable;
                    this.upperPortCombo.IsEnabled = enable;
                    this.upperPortText.IsEnabled = enable;
                    this.lowerPortText.IsEnabled = enable;
                    this.BleedingCombo.IsEnabled = enable;
                    this.upperBleedingUnitLabel.IsEnabled = enable;
                    this.lowerBleedingUnitLabel.IsEnabled = enable;
                    this.bleeding.IsEnabled = enable;
                    // Decorative elements are dimmed to 70% opacity instead of being disabled.
                    this.Path_Copy.Opacity = enable ? 1 : 0.7;
                    this.FlowLabel.IsEnabled = enable;
                    this.BleedingRateIcon.Opacity = enable ? 1 : 0.7;
                    this.BleedingFlowBorder.Opacity = enable ? 1 : 0.7;
                    this.BleedingUpperBorder.Opacity = enable ? 1 : 0.7;
                    this.BleedingLowerBorder.Opacity = enable ? 1 : 0.7;

                    // Disabled controls get the unavailable notice added to their tooltips;
                    // switching back to Active does not remove it.
                    if (!enable)
                    {
                        addDisabledTextToToolTip(this.upperPortCheck);
                        addDisabledTextToToolTip(this.lowerPortCheck);
                        addDisabledTextToToolTip(this.upperPortCombo);
                        addDisabledTextToToolTip(this.lowerPortCombo);
                        addDisabledTextToToolTip(this.upperPortText);
                        addDisabledTextToToolTip(this.lowerPortText);
                        addDisabledTextToToolTip(this.upperBleedingUnitLabel);
                        addDisabledTextToToolTip(this.lowerBleedingUnitLabel);
                        addDisabledTextToToolTip(this.UpperBleedingSliderBackground);
                        addDisabledTextToToolTip(this.LowerBleedingSliderBackground);
                        addDisabledTextToToolTip(this.BleedingCombo);
                        addDisabledTextToToolTip(this.bleeding);
                        addDisabledTextToToolTip(this.FlowLabel);
                    }
                }
            }
        }

        void addDisabledTextToToolTip(FrameworkElement fe)
        {
            // WPF does not show tooltips on disabled elements unless ShowOnDisabled is set, so
            // without this the notice would never appear. A string tooltip gets the notice on a
            // new line unless it already ends with it, and a missing or non-string tooltip is
            // replaced by the notice alone; for example "Flow" gains one notice line, and a second
            // call leaves it unchanged.
            ToolTipService.SetShowOnDisabled(fe, true);
            string text = fe.ToolTip as string;
            if (text != null && !text.EndsWith("Not available on current manikin"))
            {
                text = text + "\n" + "Not available on current manikin";
                fe.ToolTip = text;
            }
            else if (text == null)
            {
                fe.ToolTip = "Not available on current manikin";
            }
        }

        /// <summary>
        /// Backing store; it starts Hidden, but the setter turns any value into Active while
        /// bleeding is enabled.
        /// </summary>
        private ControlVisibleState bleedingControlsVisibleState = ControlVisibleState.Hidden;

        /// <summary>
        /// Only Active shows the fontanelle checkbox; Inactive and Hidden both collapse it.
        /// </summary>
        public ControlVisibleState FontanellesControlsVisibleState
        {
            get { return fontanellesControlsVisibleState; }
            set
            {
                // Stored before the early return, so the getter reports the last value set
                // whichever branch runs.
                fontanellesControlsVisibleState = value;
                if (value == ControlVisibleState.Active)
                {
                    this.Fontanelle.Visibility = Visibility.Visible;
                    return;
                }
                this.Fontanelle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Backing store for FontanellesControlsVisibleState; being a public field, it can be
        /// assigned without changing the checkbox's visibility.
        /// </summary>
        public ControlVisibleState fontanellesControlsVisibleState = ControlVisibleState.Hidden;

        /// <summary>
        /// The unit combos and port checkboxes each send the full bleeding state of both ports on
        /// user changes.
        /// </summary>
        private void lowerPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        private void upperPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        private void lowerPortCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        private void lowerPortCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        private void upperPortCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        private void upperPortCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!settingFromServer)
            {
                SendBleedingChanges();
            }
        }

        /// <summary>
        /// Keeps the text box in step with the slider on every change, including server updates,
        /// but sends only when neither a server update nor a thumb drag is in progress.
        /// </summary>
        private void lowerPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> r)
        {
            this.lowerPortText.Text = this.lowerPort.Value.ToString();
            if (!settingFromServer && !isDraggingLowerPort)
            {
                SendBleedingChanges();
            }
        }

        /// <summary>
        /// Set between the thumb's DragStarted and DragCompleted so that a drag sends once, on
        /// completion.
        /// </summary>
        private bool isDraggingLowerPort = false;

        private void lowerPort_DragStarted(object sender, DragStartedEventArgs e)
        {
            isDraggingLowerPort = true;
        }

        /// <summary>
        /// Clears the drag flag and sends the final position once.
        /// </summary>
        private void lowerPort_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            isDraggingLowerPort = false;
            SendBleedingChanges();
        }

        /// <summary>
        /// Upper-port counterpart of lowerPort_ValueChanged, with its own drag flag.
        /// </summary>
        private void upperPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> r)
        {
            this.upperPortText.Text = this.upperPort.Value.ToString();
            if (!settingFromServer && !isDraggingUpperPort)
            {
                SendBleedingChanges();
            }
        }

        /// <summary>
        /// Set between the upper thumb's DragStarted and DragCompleted, as for the lower port.
        /// </summary>
        private bool isDraggingUpperPort = false;

        private void upperPort_DragStarted(object sender, DragStartedEventArgs e)
        {
            isDraggingUpperPort = true;
        }

        private void upperPort_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            isDraggingUpperPort = false;
            SendBleedingChanges();
        }

        /// <summary>
        /// Starts true, which keeps BleedingControlsVisibleState at Active until a server update
        /// reports no bleeding.
        /// </summary>
        private bool enableBleedingControls = true;
        /// <summary>
        /// Set by UpdateGUIFromCapabilities(manikin); capability lookups for sliders, menus and
        /// pulse conversions use it.
        /// </summary>
        protected ManikinNameEnum currentManikin;
        /// <summary>
        /// Base of the pulse-to-slider arithmetic in convertFromPulseToSlider and
        /// convertFromSliderToPulse.
        /// </summary>
        private const int binaryPulse = 3;

        // These variables are to keep in sync with the server trough events sent from the server
        protected CirculationService circulationService;
        /// <summary>
        /// The services are only read after the constructor assigns them.
        /// </summary>
        protected BleedingService bleedingService;
        protected MiscService miscService;
        /// <summary>
        /// True only while a server event is being written into controls; control handlers check it
        /// so that the value is not sent straight back.
        /// </summary>
        private bool settingFromServer = false;

        /// <summary>
        /// Default sets, so menus and sliders can be built before the first PulsesChanged event
        /// arrives.
        /// </summary>
        protected PulseEventArgs currentPulses = PulseEventArgs.CreateDefaultPulseEventArgs();
        protected PulseEventArgs currentAdjustedPulses = PulseEventArgs.CreateDefaultPulseEventArgs();
        private bool isUpdatingFromCapabilities = false;

        /// <summary>
        /// Maps a pulse to a slider position as 4 minus its int value, so larger enum values sit
        /// lower on the slider: int 1 gives 3, int 3 gives 1, int 0 gives 4.
        /// </summary>
        protected int convertFromPulseToSlider(PulseEnum pulseValue)
        {
            return binaryPulse - (int)pulseValue + 1;
        }

        /// <summary>
        /// Inverse of convertFromPulseToSlider: position val maps back to the enum with int value 4
        /// - val, so position 3 gives int 1. The result is kept only if its name is among the
        /// manikin's choices for that response; otherwise the fallback is returned, which callers
        /// pass as the current server value.
        /// </summary>
        protected PulseEnum convertFromSliderToPulse(int val, PulseEnum fallback, AllResponsesEnum pulse)
        {
            // When GetChoices returns null, the null-conditional test yields false and the
            // fallback is used.
            var choices = ManikinCapabilitiesModel.get().GetChoices(pulse, currentManikin);
            PulseEnum result = (PulseEnum)((binaryPulse + 1) - val);
            return choices?.Contains(result.ToString()) == true ? result : fallback;
        }

        /// <summary>
        /// Sends every pulse at once, built from all sliders, so a single slider change is never
        /// sent on its own.
        /// </summary>
        private void SendPulseChanges()
        {
            try
            {
                circulationService.SetAllPulses(GetCurrentPulsesFromUI());
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Sends both ports' complete state as read from the controls; the remaining arguments are
        /// passed as null.
        /// </summary>
        private void SendBleedingChanges()
        {
            try
            {
                // EnableBleedingControls, the last bleeding flag reported by the server, is sent
                // along with the port values.
                bleedingService.SetBleedingValues(LowerPortEnabled, UpperPortEnabled, LowerPortValue, UpperPortValue, LowerPortIsVenous, UpperPortIsVenous, null, EnableBleedingControls, null, null, null, null);
            }
            catch (Exception e)
            {
                NetDataLib.ClientWarningManager.get().reportException(e);
            }
        }

        #region IBaseView implementation
        /// <summary>
        /// Pausing disables the whole panel and fades it to 30% opacity.
        /// </summary>
        public void SetPaused(bool paused)
        {
            this.IsEnabled = !paused;
            this.Opacity = paused ? 0.3 : 1.0;
        }

        /// <summary>
        /// Sets the bleeding and fontanelle states from the session's manikin type, then runs the
        /// full per-manikin rebuild. That rebuild sets the upper, lower and flow border visibility
        /// again, overriding what the bleeding state setter did to those borders.
        /// </summary>
        public void UpdateGUIFromCapabilities()
        {
            // Bleeding counts as supported if either the flow rate or the lower-port rate exists.
            BleedingControlsVisibleState =
                (this.IsParameterSupported(AllResponsesEnum.BleedingFlow_UnitsPerMinute) || this.IsParameterSupported(AllResponsesEnum.BleedingLowerPort_UnitsPerMinute)) ?
                ControlVisibleState.Active : ControlVisibleState.Hidden;
            FontanellesControlsVisibleState = IsParameterSupported(AllResponsesEnum.MandibularFontanelle_FullFlag) ? ControlVisibleState.Active : ControlVisibleState.Hidden;
            this.UpdateGUIFromCapabilities(SessionManager.get().ManikinType);
        }

        /// <summary>
        /// Uses the session's manikin type rather than currentManikin.
        /// </summary>
        private bool IsParameterSupported(AllResponsesEnum responseId)
        {
            return ManikinCapabilitiesModel.get().HasFeature(responseId, SessionManager.get().ManikinType);
        }
        #endregion

        #region ICapabilitiesBase implementation

        /// <summary>
        /// Adds one top-level menu entry for a pulse site: its header reads "translated site :
        /// translated current value", and its Tag keeps the untranslated response name that
        /// UpdatePulsesMenu and PulseMenuItem_Clicked parse back. Each allowed value becomes a
        /// child item tagged with the untranslated value and disabled when it is the current one.
        /// </summary>
        protected void SetupPulsesMenu(AllResponsesEnum pulse, List<string> pulseValues)
        {
            var header = new MenuItem();
            var cap = AllResponsesEnumToString(pulse);
            var responseState = SapsCommonResources.Translator.responseTranslate(cap);
            header.Header = responseState;
            var currentState = currentPulses.getPulse(pulse);
            var currentStateString = PulseEnumToString(currentState);
            var currentValue = SapsCommonResources.Translator.responseValueTranslate(cap, currentStateString);
            header.Header += " : " + currentValue;
            header.Tag = cap;
            foreach (var v in pulseValues)
            {
                var htmp = new MenuItem();
                // When the style resource is missing, the cast yields null and the item uses the
                // default style.
                htmp.Style = this.Resources["MenuItemStylePulse"] as Style;
                htmp.Header = SapsCommonResources.Translator.responseValueTranslate(cap, v);
                //Disable the current option to prevent cases where nothing happens when clicking
                htmp.IsEnabled = currentStateString != v;
                htmp.Tag = v;
                htmp.Click += PulseMenuItem_Clicked;
                header.Items.Add(htmp);
            }
            PulseMenuTop.Items.Add(header);
            // The arrow glyph is appended to the top menu's header only when it is not already the
            // last character, so repeated calls add it once.
            if ((PulseMenuTop.Header as string).LastIndexOf('⯆') != (PulseMenuTop.Header as string).Length - 1)
            {
                PulseMenuTop.Header += " ⯆";
            }
        }

        /// <summary>
        /// Sends one site's value directly from the clicked child: the parent's Tag names the
        /// response and the child's Tag names the pulse value. Clicks on items without a MenuItem
        /// parent are ignored.
        /// </summary>
        private void PulseMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem value)
            {
                if (value.Parent is MenuItem parent)
                {
                    circulationService.SetPulseVariable(AllResponsesEnumFromString(parent.Tag as string), PulseEnumFromString(value.Tag as string));
                }
            }
        }

        /// <summary>
        /// Update the slider GUI based on selected manikin
        /// </summary>
        /// <param name="slider">The slider GUI to update</param>
        /// <param name="pulse1">The response ID of this pulse</param>
        /// <param name="pulse2">The response ID of the second pulse, if we're checking for which one is active</param>
        protected void UpdateSliderGUI(Slider slider, AllResponsesEnum pulse1, AllResponsesEnum pulse2)
        {
            // Configures one slider for up to two pulse sites: visible if either site exists on
            // currentManikin, with ticks, range and snapping taken from both sites' allowed values
            // combined, and one menu entry per available site.
            var manageModel = ManikinCapabilitiesModel.get();

            var firstPulseAvailable = manageModel.HasFeature(pulse1, currentManikin);
            var secondPulseAvailable = manageModel.HasFeature(pulse2, currentManikin);

            //We set the visibility of the full pulse grouping, as any difference in inviisblity will prevent the_
            //other parts of the pulse from being completely vconfigured. Plus, that's just how it works.
            slider.Visibility = (firstPulseAvailable || secondPulseAvailable) ? Visibility.Visible : Visibility.Collapsed;

            List<string> pulseValues = new List<string>();
            //We need to track the full set of pulses between both pulses, but if the first is not
            //available then there will be no choices for the manikin
            if (firstPulseAvailable)
            {
                List<string> firstValues = manageModel.GetChoices(pulse1, currentManikin);
                pulseValues.AddRange(firstValues);
                // Menu entries use each site's own choices, while the slider ticks use both lists
                // combined.
                SetupPulsesMenu(pulse1, firstValues);
            }
            if (secondPulseAvailable)
            {
                List<string> secondValues = manageModel.GetChoices(pulse2, currentManikin);
                pulseValues.AddRange(secondValues);
                //If the two pulses are the same, then we do not need to add more
                //menu entries than previously.
                if (pulse2 != pulse1)
                {
                    SetupPulsesMenu(pulse2, secondValues);
                }
            }

            //We use all values here becuase we add all values to the menua s well. This should show
            //all the various ticks that will show up in the pulse. Basically 3 unless otherwise constrained.
            List<double> allValues = new List<double>();
            // Duplicate positions are dropped and the rest sorted; for example, choices converting
            // to 3, 1, 3 and 2 give ticks 1, 2 and 3, a minimum of 1 and a maximum of 3.
            foreach (var val in pulseValues)
            {
                var enumVal = PulseEnumFromString(val);
                var sliderValue = convertFromPulseToSlider(enumVal);
                if (!allValues.Contains(sliderValue))
                {
                    allValues.Add(sliderValue);
                }
            }
            allValues.Sort();

            // Old ticks are cleared so that reconfiguring for another manikin does not keep
            // positions from the previous one.
            slider.Ticks.Clear();
            foreach (int val in allValues)
            {
                slider.Ticks.Add(val);
            }
            // With no choices at all the ticks end up empty while the previous minimum and maximum
            // stay in place.
            if (allValues.Count > 0)
            {
                slider.Minimum = allValues[0];
                slider.Maximum = allValues[allValues.Count - 1];
            }

            // Snapping keeps the value on a tick, so convertFromSliderToPulse receives whole
            // positions.
            slider.IsSnapToTickEnabled = true;
            slider.TickPlacement = TickPlacement.TopLeft;
        }

        /// <summary>
        /// Rebuilds the panel for a manikin. The pulse menu is cleared first so that the
        /// SetupPulsesMenu calls inside UpdateSliderGUI do not duplicate entries; then each slider
        /// and its body image are configured, followed by the bleeding, liver, capillary refill and
        /// silence controls, and server values are requested only at the very end.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            isUpdatingFromCapabilities = true;

            currentManikin = manikin;
            var manageModel = ManikinCapabilitiesModel.get();

            PulseMenuTop.Items.Clear();

            // Each body image follows its slider's visibility, so an unsupported site hides both.
            UpdateSliderGUI(sliderRightFoot, AllResponsesEnum.PulseRightLeg_GroupPulses, AllResponsesEnum.PulseRightFoot_GroupPulses);
            RightFootImage.Visibility = sliderRightFoot.Visibility;

            UpdateSliderGUI(sliderLeftFoot, AllResponsesEnum.PulseLeftLeg_GroupPulses, AllResponsesEnum.PulseLeftFoot_GroupPulses);
            LeftFootImage.Visibility = sliderLeftFoot.Visibility;

            UpdateSliderGUI(sliderRightHand, AllResponsesEnum.PulseRightArm_GroupPulses, AllResponsesEnum.PulseRightHand_GroupPulses);
            RightHandImage.Visibility = sliderRightHand.Visibility;

            UpdateSliderGUI(sliderLeftHand, AllResponsesEnum.PulseLeftArm_GroupPulses, AllResponsesEnum.PulseLeftHand_GroupPulses);
            LeftHandImage.Visibility = sliderLeftHand.Visibility;

            // The torso slider's ticks come from the neck and femoral sites, while UpdatePulses
            // shows the central pulse on it and GetCurrentPulsesFromUI writes its position to
            // central, neck and femoral.
            UpdateSliderGUI(sliderTorso, AllResponsesEnum.PulseNeck_GroupPulses, AllResponsesEnum.PulseFemoral_GroupPulses);
            TorsoImage.Visibility = sliderTorso.Visibility;

            // For this manikin the torso slider is configured a second time from the right-arm
            // site, replacing its ticks, range and visibility; menu entries added by the first
            // call remain.
            if (currentManikin == ManikinNameEnum.Resusci_Baby)
            {
                //Resusci Baby only has a torso, rather than the two torso slots.
                UpdateSliderGUI(sliderTorso, AllResponsesEnum.PulseRightArm_GroupPulses, AllResponsesEnum.PulseRightArm_GroupPulses);
                TorsoImage.Visibility = sliderTorso.Visibility;
            }

            UpdateSliderGUI(sliderUmbilical, AllResponsesEnum.PulseUmbilicalVein_GroupPulses, AllResponsesEnum.PulseUmbilicalVein_GroupPulses);
            UmbilicalImage.Visibility = sliderUmbilical.Visibility;

            bool upperPortFlowSupported = manageModel.HasFeature(AllResponsesEnum.BleedingFlow_UnitsPerMinute, currentManikin);
            bool upperPortUnitSupported = manageModel.HasFeature(AllResponsesEnum.BleedingFlowUpperPortUnit, currentManikin);
            bool upperPortCheckboxVisible = manageModel.HasFeature(AllResponsesEnum.BleedingUpperPortEnabled, currentManikin);
            // Port slider ranges come from the capability range, truncated to int; without flow
            // support the slider keeps its old range.
            if (upperPortFlowSupported)
            {
                var rangeValue = manageModel.GetRange(AllResponsesEnum.BleedingFlow_UnitsPerMinute, PlatformNameEnum.ALL, currentManikin);
                this.upperPort.Minimum = (int)rangeValue.Min;
                this.upperPort.Maximum = (int)rangeValue.Max;
            }
            UpperBleedingSliderBackground.Visibility = (upperPortFlowSupported) ? Visibility.Visible : Visibility.Collapsed;
            this.upperPortCombo.Visibility = upperPortUnitSupported ? Visibility.Visible : Visibility.Collapsed;
            this.upperPortCheck.Visibility = upperPortCheckboxVisible ? Visibility.Visible : Visibility.Collapsed;
            // Each port's border is shown when any of its checkbox, unit or flow features exists.
            this.BleedingUpperBorder.Visibility = (upperPortCheckboxVisible || upperPortUnitSupported || upperPortFlowSupported) ? Visibility.Visible : Visibility.Collapsed;

            bool lowerPortFlowSupported = manageModel.HasFeature(AllResponsesEnum.BleedingLowerPort_UnitsPerMinute, currentManikin);
            bool lowerPortUnitSupported = manageModel.HasFeature(AllResponsesEnum.BleedingFlowLowerPortUnit, currentManikin);
            bool lowerPortCheckboxVisible = manageModel.HasFeature(AllResponsesEnum.BleedingLowerPortEnabled, currentManikin);
            if (lowerPortFlowSupported)
            {
                var lowerPortRange = manageModel.GetRange(AllResponsesEnum.BleedingLowerPort_UnitsPerMinute, PlatformNameEnum.ALL, currentManikin);
                this.lowerPort.Minimum = (int)lowerPortRange.Min;
                this.lowerPort.Maximum = (int)lowerPortRange.Max;
            }
            LowerBleedingSliderBackground.Visibility = (lowerPortFlowSupported) ? Visibility.Visible : Visibility.Collapsed;
            this.lowerPortCombo.Visibility = lowerPortUnitSupported ? Visibility.Visible : Visibility.Collapsed;
            this.lowerPortCheck.Visibility = lowerPortCheckboxVisible ? Visibility.Visible : Visibility.Collapsed;

            if (currentManikin == ManikinNameEnum.Susie || currentManikin == ManikinNameEnum.Suzy || currentManikin == ManikinNameEnum.ResusciSkillers)
            {
                //Nasty hack to fix wrong UI listings.
                this.lowerPortCheck.Content = FensaRel.Properties.Resources.UterusBleedingText;
                this.lowerPortCheck.ToolTip = FensaRel.Properties.Resources.UterusBleedingTooltip;
            }
            this.BleedingLowerBorder.Visibility = (lowerPortCheckboxVisible || lowerPortUnitSupported || lowerPortFlowSupported) ? Visibility.Visible : Visibility.Collapsed;

            // The flow border depends on a fixed set of manikin names, including the enum's
            // default value, rather than on a capability lookup, and it is hidden in on-the-fly
            // sessions.
            bool bleedingFlowSupported = currentManikin == default(ManikinNameEnum) ||
 currentManikin == ManikinNameEnum.Baby ||
 currentManikin == ManikinNameEnum.Infant ||
                                          currentManikin == ManikinNameEnum.Newborn;
            this.BleedingFlowBorder.Visibility = (bleedingFlowSupported && !SessionManager.get().IsOnTheFly) ? Visibility.Visible : Visibility.Collapsed;

            // The outer bleeding border is shown if either port shows anything.
            this.BleedingBorder.Visibility = (upperPortCheckboxVisible || upperPortUnitSupported || upperPortFlowSupported ||
                                          lowerPortCheckboxVisible || lowerPortUnitSupported || lowerPortFlowSupported) ? Visibility.Visible : Visibility.Collapsed;

            // The liver border follows its own feature flag.
            bool liverSupported = manageModel.HasFeature(AllResponsesEnum.LiverEnlarged_Flag, currentManikin);
            LiverBorder.Visibility = (liverSupported) ? Visibility.Visible : Visibility.Collapsed;

            // The link button, enable checkbox and sternum border all follow sternum refill
            // support; the left-hand border has its own feature check.
            bool capillaryLinkSupported = manageModel.HasFeature(AllResponsesEnum.CapillaryRefillTimeSternum_Seconds, currentManikin);
            CapillaryLink.Visibility = (capillaryLinkSupported) ? Visibility.Visible : Visibility.Collapsed;
            EnableCapillaryRefillCheckbox.Visibility = (capillaryLinkSupported) ? Visibility.Visible : Visibility.Collapsed;
            CapillaryRefillSternumBorder.Visibility = (capillaryLinkSupported) ? Visibility.Visible : Visibility.Collapsed;

            bool leftHandCapillaryRefillSupported = manageModel.HasFeature(AllResponsesEnum.CapillaryRefillTimeLeftHand_Seconds, currentManikin);
            CapillaryRefillLeftHandBorder.Visibility = (leftHandCapillaryRefillSupported) ? Visibility.Visible : Visibility.Collapsed;

            // Both refill ranges are applied whatever the support checks returned, truncated to
            // int, with whole-second steps. The left-hand bounds are the ones both linked refill
            // handlers clamp against.
            var capRefillTime = manageModel.GetRange(AllResponsesEnum.CapillaryRefillTimeSternum_Seconds, default(PlatformNameEnum), manikin);
            this.CapillarySternum_Seconds.Min = (int)capRefillTime.Min;
            this.CapillarySternum_Seconds.Max = (int)capRefillTime.Max;
            this.CapillarySternum_Seconds.Step = 1;

            var capRefillTime2 = manageModel.GetRange(AllResponsesEnum.CapillaryRefillTimeLeftHand_Seconds, default(PlatformNameEnum), manikin);
            this.CapillaryLeftHand_Seconds.Min = (int)capRefillTime2.Min;
            this.CapillaryLeftHand_Seconds.Max = (int)capRefillTime2.Max;
            this.CapillaryLeftHand_Seconds.Step = 1;

            bool silentPulsesSupported = manageModel.HasFeature(AllResponsesEnum.SilentPulses, currentManikin);
            this.SilencePulse.Visibility = (silentPulsesSupported) ? Visibility.Visible : Visibility.Collapsed;

            // Server values are requested only after ranges, ticks and menus exist;
            // Instance_BleedingChangedFromServer, for instance, drops port values outside the
            // ranges set above.
            isUpdatingFromCapabilities = false;

            //AFTER this has completely finished, query all the services parameters and update the UI
            GetAllServerValues();
        }

        /// <summary>
        /// Asks each service to raise its events with the current state, which then flows back
        /// through the inbound handlers.
        /// </summary>
        private void GetAllServerValues()
        {
            circulationService.TriggerEventsWithInitialState();
            bleedingService.TriggerEventsWithInitialState();
            miscService.TriggerEventsWithInitialState();
        }
        #endregion

        #region ICapabilitiesBase implementation

        /// <summary>
        /// The silence and pulse-rule checkboxes send straight to the service without a
        /// settingFromServer check; the pulse-rule state is shown through Instance_PulseRulesUpdate
        /// when the service raises PulseRulesUpdate.
        /// </summary>
        private void SilencePulse_Checked(object sender, RoutedEventArgs e)
        {
            circulationService.SetSilencePulses(true);
        }

        private void SilencePulse_Unchecked(object sender, RoutedEventArgs e)
        {
            circulationService.SetSilencePulses(false);
        }

        /// <summary>
        /// Turning pulse rules on or off decides, through Instance_PulseRulesUpdate, whether
        /// sliders or menus are shown.
        /// </summary>
        private void EnablePulseRules_Checked(object sender, RoutedEventArgs e)
        {
            circulationService.SetPulseRulesEnabled(true);
        }

        private void EnablePulseRules_Unchecked(object sender, RoutedEventArgs e)
        {
            circulationService.SetPulseRulesEnabled(false);
        }

        public void UpdateGUIDueToFeatureChange()
        {
        }
        #endregion

        #region Checks and change method

        /// <summary>
        /// Builds a full pulse set from the slider positions. A slider that stands for several
        /// sites writes the same position to each, and each site checks it against its own allowed
        /// values, keeping the current server value when the position is not allowed there; for
        /// example, the hand slider at a position allowed for the arm but not the hand changes only
        /// the arm pulse.
        /// </summary>
        private PulseEventArgs GetCurrentPulsesFromUI()
        {
            // Retrieve values from UI
            PulseEnum pulseCentral = convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseCentral, AllResponsesEnum.PulseCentral_GroupPulses);
            // Neck and femoral are derived from the same torso position as the central pulse.
            PulseEnum pulseNeck = convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseNeck, AllResponsesEnum.PulseNeck_GroupPulses);
            PulseEnum pulseFemoral = convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseFemoral, AllResponsesEnum.PulseFemoral_GroupPulses);

            PulseEnum pulseLeftLeg = convertFromSliderToPulse((int)sliderLeftFoot.Value, currentPulses.PulseLeftLeg, AllResponsesEnum.PulseLeftLeg_GroupPulses);
            PulseEnum pulseRightLeg = convertFromSliderToPulse((int)sliderRightFoot.Value, currentPulses.PulseRightLeg, AllResponsesEnum.PulseRightLeg_GroupPulses);
            PulseEnum pulseLeftFoot = convertFromSliderToPulse((int)sliderLeftFoot.Value, currentPulses.PulseLeftFoot, AllResponsesEnum.PulseLeftFoot_GroupPulses);
            PulseEnum pulseRightFoot = convertFromSliderToPulse((int)sliderRightFoot.Value, currentPulses.PulseRightFoot, AllResponsesEnum.PulseRightFoot_GroupPulses);
            PulseEnum pulseLeftArm = convertFromSliderToPulse((int)sliderLeftHand.Value, currentPulses.PulseLeftArm, AllResponsesEnum.PulseLeftArm_GroupPulses);
            PulseEnum pulseRightArm = convertFromSliderToPulse((int)sliderRightHand.Value, currentPulses.PulseRightArm, AllResponsesEnum.PulseRightArm_GroupPulses);
            PulseEnum pulseLeftHand = convertFromSliderToPulse((int)sliderLeftHand.Value, currentPulses.PulseLeftHand, AllResponsesEnum.PulseLeftHand_GroupPulses);
            PulseEnum pulseRightHand = convertFromSliderToPulse((int)sliderRightHand.Value, currentPulses.PulseRightHand, AllResponsesEnum.PulseRightHand_GroupPulses);

            // The umbilical slider maps to a single site, validated against the umbilical vein
            // choices.
            PulseEnum pulseUmbilical = convertFromSliderToPulse((int)sliderUmbilical.Value, currentPulses.PulseUmbilical, AllResponsesEnum.PulseUmbilicalVein_GroupPulses);

            // The PulseEventArgs constructor is positional, so the twelve values must stay in this
            // order.
            return new PulseEventArgs(pulseCentral, pulseNeck, pulseFemoral, pulseLeftLeg, pulseRightLeg,
                                      pulseLeftFoot, pulseRightFoot, pulseLeftArm, pulseRightArm,
                                      pulseLeftHand, pulseRightHand, pulseUmbilical);
        }
        #endregion
    }
}
