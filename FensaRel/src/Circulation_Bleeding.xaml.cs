/*
 * Holds the WPF control for circulation settings: pulse strength per body site, two bleeding ports
 * with a flow readout, capillary refill times, fontanelle, enlarged liver, boggy uterus and pulse
 * silencing. User edits go out in one of two ways: through the PulsesChanged and BleedingChanged
 * events, or by writing properties of the Circulation_FluidsManager singleton. Server changes
 * arrive as that manager's events and are written back into the controls, with settingFromServer
 * raised so the handlers they fire do not echo values back. UpdateGUIFromCapabilities sets
 * currentManikin, which every feature check and pulse conversion reads. It also rebuilds slider
 * ticks, pulse menus, port ranges and combo lists, then asks the manager to resend its server
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ElteNoPublic;
using ElteNoPublic.Base;
using ObsaVex;
using NetDataLib;
using ElteNoPublic.Base.UserControls;
using FensaRel.Controls;
using FensaRel.ConfigWizard;
using ManikinCapabilitiesHelperCsNet;
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using SapsCommonResources;
using FensaRel.Properties;
using Zalrevel.ManikinCapabilitiesLib;

namespace FensaRel
{
    public partial class Circulation_Bleeding : LleapBaseUserControl
    {

        // flag if holding the mouse button down, so as to not send changes every value change, only on mouseup
        bool _mouseDown = false;

        /// <summary>
        /// When true, editing one capillary refill time also moves the other one by
        /// linkedCapillaryRefillDelta, clamped to the other control's range.
        /// </summary>
        bool linkedCapillaryRefill = true; // default to CMS preferred mode
        /// <summary>
        /// Sternum time minus left-hand time, captured each time the link button is clicked. Until
        /// the first click it keeps its default of 0, so linked edits give both sites the same
        /// value.
        /// </summary>
        double linkedCapillaryRefillDelta;

        // flag to avoid recursive call of events when setting value from server
        bool settingFromServer = false;

        bool isUpdatingFromCapabilities = false;

        /// <summary>
        /// Set only by UpdateGUIFromCapabilities. Every HasFeature and GetChoices call in this
        /// control passes it, so pulse conversion and slider setup depend on it being current.
        /// </summary>
        protected ManikinNameEnum currentManikin;

        // pulser
        
        protected PulseEventArgs currentPulses = new PulseEventArgs(PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None);
        /// <summary>
        /// Both pulse sets start with all twelve sites at None. currentPulses is the state that the
        /// sliders and the menu edit and publish. currentAdjustedPulses is replaced only by server
        /// pulse events and feeds the sliders' MinHeight in UpdatePulses.
        /// </summary>
        protected PulseEventArgs currentAdjustedPulses = new PulseEventArgs(PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None, PulseEnum.None);

        /// <summary>
        /// Builds the control, fixes the keyboard order of the sliders and bleeding port controls,
        /// and wires UI handlers and manager events. For the zh, ko and ja locales it raises the
        /// font size to 18.
        /// </summary>
        public Circulation_Bleeding()
        {
            InitializeComponent();
            IsTabStop = true;

            // BleedingCombo is wired here, but its handler only pushes a value to the manager when
            // settingFromServer is false.
            BleedingCombo.SelectionChanged += BleedingCombo_SelectionChanged;

            // tab order of the interactive controls
            int tabIndex = 0;
            // Tab order runs from the five body sliders and the umbilical slider, then the upper
            // port's check, combo and slider, then the same three for the lower port.
            sliderRightFoot.TabIndex = tabIndex++;
            sliderRightHand.TabIndex = tabIndex++;
            sliderTorso.TabIndex = tabIndex++;
            sliderLeftHand.TabIndex = tabIndex++;
            sliderLeftFoot.TabIndex = tabIndex++;
            sliderUmbilical.TabIndex = tabIndex++;
            upperPortCheck.TabIndex = tabIndex++;
            upperPortCombo.TabIndex = tabIndex++;
            upperPort.TabIndex = tabIndex++;
            lowerPortCheck.TabIndex = tabIndex++;
            lowerPortCombo.TabIndex = tabIndex++;
            lowerPort.TabIndex = tabIndex++;

            // All eight port handlers funnel into onBleedingChanged, each guarded by
            // settingFromServer. The value handlers are also guarded by the drag flags.
            upperPort.ValueChanged += upperPort_ValueChanged;
            lowerPort.ValueChanged += lowerPort_ValueChanged;
            upperPortCheck.Checked += upperPortCheck_Checked;
            lowerPortCheck.Checked += lowerPortCheck_Checked;
            upperPortCheck.Unchecked += upperPortCheck_Unchecked;
            lowerPortCheck.Unchecked += lowerPortCheck_Unchecked;
            upperPortCombo.SelectionChanged += upperPortCombo_SelectionChanged;
            lowerPortCombo.SelectionChanged += lowerPortCombo_SelectionChanged;

            // Both uterus combos share one handler, which always writes both selected tags to the
            // manager.
            BoggyUterus_ModeCombo.SelectionChanged += BoggyUterus_SelectionChanged;
            UterusPressure_PercentCombo.SelectionChanged += BoggyUterus_SelectionChanged;

            // changes from the server
            Circulation_FluidsManager.Instance.SilencePulsesUpdate += Instance_SilencePulsesUpdate;
            // When pulse rules are toggled, the control switches between the slider view and the
            // per-site pulse menu.
            Circulation_FluidsManager.Instance.PulseRulesUpdate += Instance_PulseRulesUpdate;
            Circulation_FluidsManager.Instance.PulsesChangedFromServer += Instance_PulsesChangedFromServer;
            Circulation_FluidsManager.Instance.BleedingChangedFromServer += Instance_BleedingChangedFromServer;
            Circulation_FluidsManager.Instance.BleedingFactorChangedFromServer += Instance_BleedingFactorChangedFromServer;
            Circulation_FluidsManager.Instance.FontanellesChangedFromServer += Instance_FontanellesChangedFromServer;
            Circulation_FluidsManager.Instance.EnlargedLiverChangedFromServer += Instance_EnlargedLiverChangedFromServer;
            // The lambda ignores the event's own arguments and rebuilds BoggyUterusEventArgs from
            // the manager's current boggy uterus and uterus pressure values.
            Circulation_FluidsManager.Instance.BoggyUterusChangedFromServer += (s, a) => Instance_BoggyUterusChangedFromServer(s,
                new BoggyUterusEventArgs(Circulation_FluidsManager.Instance.CurrentBoggyUterusValue, Circulation_FluidsManager.Instance.CurrentUterusPressureValue));
            Circulation_FluidsManager.Instance.CapillaryRefillTimeChangedFromServer += Instance_CapillaryRefillTimeChangedFromServer;

            // Mouse down and mouse up on every pulse slider bracket a drag. Changes during the
            // drag are held back, and the release sends a single update.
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

            sliderRightFoot.ValueChanged += slider_ValueChanged;
            sliderRightHand.ValueChanged += slider_ValueChanged;
            sliderTorso.ValueChanged += slider_ValueChanged;
            sliderLeftHand.ValueChanged += slider_ValueChanged;
            sliderLeftFoot.ValueChanged += slider_ValueChanged;
            sliderUmbilical.ValueChanged += slider_ValueChanged;

            // Checked and Unchecked share one handler, which copies the current check state to the
            // manager.
            Fontanelle.Checked += Fontanelle_Checked;
            Fontanelle.Unchecked += Fontanelle_Checked;
            EnlargedLiverCheck.Checked += EnlargedLiver_Checked;
            EnlargedLiverCheck.Unchecked += EnlargedLiver_Checked;

            // Both capillary spinners report integer seconds. Each handler may also move the other
            // site when linking is on.
            CapillarySternum_Seconds.ValueChanged += CapillaryRefillTimeSternum_ValueChanged;
            CapillaryLeftHand_Seconds.ValueChanged += CapillaryRefillTimeLeftHand_ValueChanged;
            EnableCapillaryRefillCheckbox.Checked += EnableCapillaryRefillCheckbox_Changed;
            EnableCapillaryRefillCheckbox.Unchecked += EnableCapillaryRefillCheckbox_Changed;
            CapillaryLinkButton.Click += CapillaryLinkButton_Changed;

            if (Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                FontSize = 18;
            }
        }

        /// <summary>
        /// Mirrors the manager's silence flag into the checkbox. No settingFromServer guard is used
        /// here.
        /// </summary>
        void Instance_SilencePulsesUpdate(bool SilencePulses)
        {
            SilencePulse.IsChecked = SilencePulses;
        }

        /// <summary>
        /// Only one pulse editor is shown at a time. With rules enabled, the sliders are refreshed
        /// from currentPulses. With rules disabled, the menu headers are refreshed instead.
        /// </summary>
        void Instance_PulseRulesUpdate(bool rulesEnabled)
        {
            EnablePulseRules.IsChecked = rulesEnabled;
            if (rulesEnabled)
            {
                PulseSliders.Visibility = Visibility.Visible;
                PulseMenuHolder.Visibility = Visibility.Collapsed;
                UpdatePulses();
            }
            else
            {
                PulseSliders.Visibility = Visibility.Collapsed;
                PulseMenuHolder.Visibility = Visibility.Visible;
                UpdatePulsesMenu();
            }
        }

        void slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = true;
        }

        /// <summary>
        /// Clears the drag flag first, so that the forced call to slider_ValueChanged gets past its
        /// _mouseDown check and publishes the final slider positions. The null argument is fine
        /// because that handler never reads it.
        /// </summary>
        void slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
            slider_ValueChanged(sender, null);
        }

        /// <summary>
        /// Rebuilds all twelve pulse sites from the six sliders and raises PulsesChanged. It does
        /// nothing while dragging, while applying server values, or when nobody subscribes.
        /// </summary>
        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_mouseDown)
            {
                return;
            }
            if (PulsesChanged != null && !settingFromServer)
            {
                try
                {
                    // The torso slider drives the central, neck and femoral pulses. Each foot
                    // slider drives its popliteal and pedal pulses, and each hand slider drives
                    // its brachial and radial pulses. Any slider position that is not a valid
                    // choice for a site keeps that site's previous value, through the fallback
                    // argument.
                    currentPulses = new PulseEventArgs(
                        convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseCentral, AllResponsesEnum.PULSE_QUALITY_CENTRAL),
                        convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseNeck, AllResponsesEnum.PULSE_QUALITY_NECK),
                        convertFromSliderToPulse((int)sliderTorso.Value, currentPulses.PulseFemoral, AllResponsesEnum.PULSE_QUALITY_FEMORAL),
                        convertFromSliderToPulse((int)sliderLeftFoot.Value, currentPulses.PulseLeftLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_LEFT),
                        convertFromSliderToPulse((int)sliderRightFoot.Value, currentPulses.PulseRightLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_RIGHT),
                        convertFromSliderToPulse((int)sliderLeftFoot.Value, currentPulses.PulseLeftFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_LEFT),
                        convertFromSliderToPulse((int)sliderRightFoot.Value, currentPulses.PulseRightFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_RIGHT),
                        convertFromSliderToPulse((int)sliderLeftHand.Value, currentPulses.PulseLeftArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_LEFT),
                        convertFromSliderToPulse((int)sliderRightHand.Value, currentPulses.PulseRightArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT),
                        convertFromSliderToPulse((int)sliderLeftHand.Value, currentPulses.PulseLeftHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_LEFT),
                        convertFromSliderToPulse((int)sliderRightHand.Value, currentPulses.PulseRightHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_RIGHT),
                        convertFromSliderToPulse((int)sliderUmbilical.Value, currentPulses.PulseUmbilical, AllResponsesEnum.PULSE_QUALITY_UMBILICAL_CORD));
                    PulsesChanged(this, currentPulses);
                    // Re-reading the new pulses into the sliders snaps each slider back to what
                    // the sites accepted. UpdatePulses raises settingFromServer, so this does not
                    // re-enter slider_ValueChanged.
                    UpdatePulses();
                }
                catch (Exception excep)
                {
                    ClientWarningManager.Instance.reportException(excep);
                }
            }
        }

        void Instance_FontanellesChangedFromServer(object sender, EventArgs e)
        {
            // Changing IsChecked raises Checked or Unchecked, which runs Fontanelle_Checked. That
            // handler writes the same value back to the manager.
            Fontanelle.IsChecked = Circulation_FluidsManager.Instance.Fontanelles;
        }

        void Fontanelle_Checked(object sender, RoutedEventArgs e)
        {
            // The cast assumes the checkbox never holds an indeterminate (null) state.
            Circulation_FluidsManager.Instance.Fontanelles = (Boolean)Fontanelle.IsChecked;
        }

        private void OnFontanelleChanged(bool check)
        {
            Fontanelle.IsChecked = check;
        }

        // This handles changes received from the server
        void Instance_EnlargedLiverChangedFromServer(object sender, EventArgs e)
        {
            // As with fontanelles, changing the check state here re-enters EnlargedLiver_Checked,
            // which writes the same value back to the manager.
            EnlargedLiverCheck.IsChecked = Circulation_FluidsManager.Instance.EnlargedLiver;
        }

        void EnlargedLiver_Checked(object sender, RoutedEventArgs e)
        {
            Circulation_FluidsManager.Instance.EnlargedLiver = (Boolean)EnlargedLiverCheck.IsChecked;
        }

        // This handles changes received from the server
        void Instance_CapillaryRefillTimeChangedFromServer(object sender, CapillaryRefillTimeEventArgs e)
        {
            // The flag stops the two spinner handlers and the enable checkbox handler from sending
            // these server values straight back, and from applying the linked delta to them.
            settingFromServer = true;
            // Server times are doubles, so they are rounded to whole seconds for the spinners. For
            // example, 2.5 rounds to 2 under the default banker's rounding of Math.Round.
            CapillarySternum_Seconds.Value = (int)Math.Round(e.CapillaryRefillTimeSternum);
            CapillaryLeftHand_Seconds.Value = (int)Math.Round(e.CapillaryRefillTimeLeftHand);
            EnableCapillaryRefillCheckbox.IsChecked = e.IsEnabled;

            // The enabled state of both refill rows follows the checkbox only when it holds a
            // definite true or false.
            if (EnableCapillaryRefillCheckbox.IsChecked.HasValue)
            {
                CapillarySternum.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
                CapillarySternum_Seconds.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;

                CapillaryLeftHand.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
                CapillaryLeftHand_Seconds.IsEnabled = EnableCapillaryRefillCheckbox.IsChecked.Value;
            }
            settingFromServer = false;
        }

        // Handles click on the link
        private void CapillaryLinkButton_Changed(object sender, RoutedEventArgs args)
        {
            try
            {
                // Toggles linking and, whatever the new state, re-captures the current
                // sternum-minus-left-hand gap from the manager. For example, sternum 4 and left
                // hand 2 give a delta of 2.
                linkedCapillaryRefill = !linkedCapillaryRefill;
                linkedCapillaryRefillDelta = Circulation_FluidsManager.Instance.CapillaryRefillTimeSternum - Circulation_FluidsManager.Instance.CapillaryRefillTimeLeftHand;

                // set the correct image according to state of the link
                ControlTemplate ct = CapillaryLinkButton.Template;
                // The two link images are found by name inside the button's template, so this
                // depends on the template being applied and containing both names. Any failure is
                // reported, not thrown.
                Image imageClosed = (Image)ct.FindName("CapillaryLinkImageClosed", CapillaryLinkButton);
                Image imageOpen = (Image)ct.FindName("CapillaryLinkImageOpen", CapillaryLinkButton);
                imageClosed.Visibility = linkedCapillaryRefill ? Visibility.Visible : Visibility.Hidden;
                imageOpen.Visibility = linkedCapillaryRefill ? Visibility.Hidden : Visibility.Visible;
            }
            catch (Exception e)
            {
                ClientWarningManager.Instance.reportException(e);
            }
        }

        // Handles click on the checkbox
        private void EnableCapillaryRefillCheckbox_Changed(object sender, RoutedEventArgs args)
        {
            // Ignores the Checked and Unchecked events caused by the server handler setting
            // IsChecked.
            if (settingFromServer)
            {
                return;
            }
            try
            {
                if (EnableCapillaryRefillCheckbox.IsChecked.HasValue)
                {
                    Circulation_FluidsManager.Instance.EnableCapillaryRefill = EnableCapillaryRefillCheckbox.IsChecked.Value;
                }
            }
            catch (Exception e)
            {
                ClientWarningManager.Instance.reportException(e);
            }
        }

        // Capillary refill time for sternum has changed on UI
        private void CapillaryRefillTimeSternum_ValueChanged(object sender, int value)
        {
            if (settingFromServer)
            {
                return;
            }

            try
            {
                // When linked, the left hand follows the sternum at the stored gap. For example,
                // with a delta of 2, setting sternum to 6 gives left hand 4. If left hand Max is 5
                // and sternum goes to 8, then 8 - 2 = 6 is too high, so delta becomes 5 - 8 = -3
                // and left hand is set to 5.
                if (linkedCapillaryRefill)
                {
                    // calculate delta for other control also
                    double delta = -linkedCapillaryRefillDelta;
                    // if delta will put the controls out-of-bounds of the control, constrain
                    if (value + delta > CapillaryLeftHand_Seconds.Max)
                    {
                        delta = CapillaryLeftHand_Seconds.Max - value;
                    }
                    if (value + delta < CapillaryLeftHand_Seconds.Min)
                    {
                        delta = CapillaryLeftHand_Seconds.Min - value;
                    }
                    // update other control, which will send update afterwards
                    Circulation_FluidsManager.Instance.CapillaryRefillTimeLeftHand = (value + delta);
                }
                // send update to the server
                Circulation_FluidsManager.Instance.CapillaryRefillTimeSternum = value;
            }
            catch (Exception e)
            {
                ClientWarningManager.Instance.reportException(e);
            }
        }

        // Capillary refill time for left hand has changed on UI
        private void CapillaryRefillTimeLeftHand_ValueChanged(object sender, int value)
        {
            if (settingFromServer)
            {
                return;
            }
            try
            {
                // This mirrors the sternum handler with the gap added rather than subtracted. For
                // example, with a delta of 2, setting left hand to 3 gives sternum 5, clamped to
                // the sternum spinner's Min and Max.
                if (linkedCapillaryRefill)
                {
                    // calculate delta for other control also
                    double delta = linkedCapillaryRefillDelta;

                    // if delta will put the controls out-of-bounds of the control, constrain
                    if (value + delta > CapillarySternum_Seconds.Max)
                    {
                        delta = CapillarySternum_Seconds.Max - value;
                    }
                    if (value + delta < CapillarySternum_Seconds.Min)
                    {
                        delta = CapillarySternum_Seconds.Min - value;
                    }
                    // update other control, which will send update afterwards
                    Circulation_FluidsManager.Instance.CapillaryRefillTimeSternum = (value + delta);
                }

                // send update to the server
                Circulation_FluidsManager.Instance.CapillaryRefillTimeLeftHand = value;
            }
            catch (Exception e)
            {
                ClientWarningManager.Instance.reportException(e);
            }
        }

        // This handles changes to bleeding selection from the GUI
        void BleedingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts only to a single newly selected item, which skips events that only clear the
            // selection.
            if (e.AddedItems.Count == 1)
            {
                int val;
                ComboBoxItem item = (ComboBoxItem)BleedingCombo.SelectedItem;
                try
                {
                    // Each item's Tag must hold an integer factor. A missing or non-numeric tag
                    // throws and is reported. Parsing still happens during server updates, but the
                    // value is only sent when the change came from the user.
                    val = Int32.Parse(item.Tag.ToString());
                    if (!settingFromServer)
                    {
                        Circulation_FluidsManager.Instance.BleedingRateFactor = val;
                    }
                }
                catch (Exception excep)
                {
                    ClientWarningManager.Instance.reportException(excep);
                }
            }
        }

        // This handles changes from the server
        void Instance_BleedingFactorChangedFromServer(object sender, long bleedingFactor)
        {
            // Selects the first item whose integer Tag equals the server factor. If no tag
            // matches, the previous selection stays. The flag keeps BleedingCombo_SelectionChanged
            // from echoing the value.
            settingFromServer = true;
            foreach (ComboBoxItem cbItem in BleedingCombo.Items)
            {
                if (Int32.Parse(cbItem.Tag.ToString()) == (int)bleedingFactor)
                {
                    BleedingCombo.SelectedItem = cbItem;
                    break;
                }
            }
            settingFromServer = false;
        }

        // This handles changes from the server
        void Instance_BoggyUterusChangedFromServer(object sender, BoggyUterusEventArgs args)
        {
            // Tags are compared as strings with the server values, and the first match in each
            // combo is selected. A value with no matching tag leaves that combo's selection
            // unchanged.
            settingFromServer = true;

            // BoggyUterus_SelectionChanged does not check settingFromServer. A selection made here
            // therefore still writes both combos' tags back to the manager.
            foreach (ComboBoxItem cbItem in BoggyUterus_ModeCombo.Items)
            {
                if (cbItem.Tag.ToString() == args.BoggyUterusValue)
                {
                    BoggyUterus_ModeCombo.SelectedItem = cbItem;
                    break;
                }
            }

            foreach (ComboBoxItem cbItem in UterusPressure_PercentCombo.Items)
            {
                if (cbItem.Tag.ToString() == args.UterusPressureValue)
                {
                    UterusPressure_PercentCombo.SelectedItem = cbItem;
                    break;
                }
            }

            settingFromServer = false;
        }

        void BoggyUterus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each time, both combos are read, so a change in either one republishes the mode and
            // the pressure together. A combo with no selection is skipped rather than sending
            // null.
            if (e.AddedItems.Count == 1)
            {
                try
                {
                    ComboBoxItem item = (ComboBoxItem)BoggyUterus_ModeCombo.SelectedItem;
                    if (item != null)
                    {
                        Circulation_FluidsManager.Instance.CurrentBoggyUterusValue = item.Tag.ToString();
                    }

                    item = (ComboBoxItem)UterusPressure_PercentCombo.SelectedItem;
                    if (item != null)
                    {
                        Circulation_FluidsManager.Instance.CurrentUterusPressureValue = item.Tag.ToString();
                    }
                }
                catch (Exception excep)
                {
                    ClientWarningManager.Instance.reportException(excep);
                }
            }
        }



        /// <summary>
        /// This is a public method for external sources to request a 
        /// fontanelle change.
        /// </summary>
        /// <param name="b"></param>
        public void SimulateUserChangedFontanelle(bool b)
        {
            // Setting IsChecked goes through Fontanelle_Checked, so this path updates the manager
            // exactly like a user click.
            Fontanelle.IsChecked = b;
        }

        // This handles changes from the server
        void Instance_BleedingChangedFromServer(object sender, BleedingEventArgs args )
        {
            // Every setter below fires a check, combo or value handler, and the flag keeps each of
            // them from raising BleedingChanged back to the server.
            settingFromServer = true;

            // handle bleeding value changes
            bleeding.Text = args.BloodFlow.ToString();
        
            LowerPortEnabled = args.LowerPortEnabled;
            LowerPortIsVenous = args.LowerPortIsVenous;
            // A port value outside the slider's current Minimum to Maximum range is dropped, and
            // the slider keeps its old value. Enabled and venous flags are still applied.
            if (args.LowerPortValue >= lowerPort.Minimum && args.LowerPortValue <= lowerPort.Maximum)
            {
                LowerPortValue = args.LowerPortValue;
            }
            
            UpperPortEnabled = args.UpperPortEnabled;
            UpperPortIsVenous = args.UpperPortIsVenous;
            if (args.UpperPortValue >= upperPort.Minimum && args.UpperPortValue <= upperPort.Maximum)
            {
                UpperPortValue = args.UpperPortValue;
            }

            // EnableBleedingControls reacts only when this differs from its current value. It then
            // switches the port controls between active and inactive.
            EnableBleedingControls = args.HasBleeding;

            settingFromServer = false;
        }

        //The max of the two pulses
        protected PulseEnum calculatePulseSum(PulseEnum pulse1, AllResponsesEnum pulse1Type, PulseEnum pulse2, AllResponsesEnum pulse2Type)
        {
            // Picks the single pulse to show for a slider covering two sites. If only one site
            // exists on the manikin, its value is returned as is. Otherwise a None on either site
            // gives None, and if neither is None the larger enum value wins. When neither site
            // exists, the result follows the same rules as when both do.
            bool b1 = ManikinCapabilitiesModel.Instance.HasFeature(pulse1Type, currentManikin);
            bool b2 = ManikinCapabilitiesModel.Instance.HasFeature(pulse2Type, currentManikin);

            if (b1 && !b2)
            {
                return pulse1;
            }
            if (b2 && !b1)
            {
                return pulse2;
            }
            if (pulse1 == PulseEnum.None || pulse2 == PulseEnum.None)
            {
                return PulseEnum.None;
            }

            return (pulse1 > pulse2) ? pulse1 : pulse2;

        }

        void Instance_PulsesChangedFromServer(object sender, PulseEventArgs args, PulseEventArgs adjustedPulseArgs)
        {
            // The adjusted pulses are stored even when the menu view is active, so they are ready
            // when pulse rules are turned back on.
            currentPulses = args;
            currentAdjustedPulses = adjustedPulseArgs;

            if (Circulation_FluidsManager.Instance.enablePulseRules.paramValue)
            {
                UpdatePulses();
            }
            else
            {
                UpdatePulsesMenu();
            }
        }

        /// <summary>
        /// Refreshes every root item built by SetupPulsesMenu. Each root's Tag holds the response
        /// name, which is used to read the site's current value and rebuild the header as
        /// translated name, " : " and translated value.
        /// </summary>
        private void UpdatePulsesMenu()
        {
            foreach (MenuItem pulseMenuRoot in PulseMenuTop.Items)
            {
                string pulseStr = pulseMenuRoot.Tag as string;
                AllResponsesEnum pulse = AllResponsesEnumFromString(pulseStr);
                pulseMenuRoot.Header = Translator.responseTranslate(pulseStr);
                string pulseValueStr = PulseEnumToString(currentPulses.getPulse(pulse));
                string translatedPulseValueStr = Translator.responseValueTranslate(pulseStr, pulseValueStr);
                pulseMenuRoot.Header = pulseMenuRoot.Header + " : " + translatedPulseValueStr;
                foreach (MenuItem pulseMenu in pulseMenuRoot.Items)
                {
                    // The child whose translated header equals the current translated value is
                    // disabled, so only a different value can be picked. SetupPulsesMenu makes the
                    // same comparison on raw values instead.
                    pulseMenu.IsEnabled = (pulseMenu.Header as string) != translatedPulseValueStr;
                }
            }
        }

        private void UpdatePulses()
        {
            // The flag makes the ValueChanged events raised by these assignments return without
            // publishing pulses.
            settingFromServer = true;

            sliderRightFoot.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseRightLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_RIGHT, currentPulses.PulseRightFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_RIGHT));
            sliderRightHand.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseRightArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT, currentPulses.PulseRightHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_RIGHT));
            sliderLeftFoot.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseLeftLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_LEFT, currentPulses.PulseLeftFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_LEFT));
            sliderLeftHand.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseLeftArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_LEFT, currentPulses.PulseLeftHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_LEFT));
            // The torso slider passes the central pulse twice. The result is therefore that value
            // whenever the manikin has PULSE_QUALITY_CENTRAL, and None or the same value
            // otherwise.
            sliderTorso.Value = convertFromPulseToSlider(calculatePulseSum(currentPulses.PulseCentral, AllResponsesEnum.PULSE_QUALITY_CENTRAL, currentPulses.PulseCentral, AllResponsesEnum.PULSE_QUALITY_CENTRAL));
            // The umbilical slider has one site, so it skips calculatePulseSum and converts the
            // pulse directly.
            sliderUmbilical.Value = convertFromPulseToSlider(currentPulses.PulseUmbilical);

            // The same conversions applied to the server-adjusted pulses are stored in each
            // slider's MinHeight.
            sliderRightFoot.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseRightLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_RIGHT, currentAdjustedPulses.PulseRightFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_RIGHT));
            sliderRightHand.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseRightArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT, currentAdjustedPulses.PulseRightHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_RIGHT));
            sliderLeftFoot.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseLeftLeg, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_LEFT, currentAdjustedPulses.PulseLeftFoot, AllResponsesEnum.PULSE_QUALITY_PEDAL_LEFT));
            sliderLeftHand.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseLeftArm, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_LEFT, currentAdjustedPulses.PulseLeftHand, AllResponsesEnum.PULSE_QUALITY_RADIAL_LEFT));
            sliderTorso.MinHeight = convertFromPulseToSlider(calculatePulseSum(currentAdjustedPulses.PulseCentral, AllResponsesEnum.PULSE_QUALITY_CENTRAL, currentAdjustedPulses.PulseCentral, AllResponsesEnum.PULSE_QUALITY_CENTRAL));
            sliderUmbilical.MinHeight = convertFromPulseToSlider(currentAdjustedPulses.PulseUmbilical);

            settingFromServer = false;
        }

        /// <summary>
        /// Raised with the whole currentPulses set after a slider release or a pulse menu click. It
        /// is not raised for server updates.
        /// </summary>
        public event Circulation_Fluids.PulseChangeHandler PulsesChanged;

        /// <summary>
        /// Raised by onBleedingChanged with a snapshot of both ports and the manager's volume
        /// figures.
        /// </summary>
        public event Circulation_Fluids.BleedingChangeHandler BleedingChanged;


        /// <summary>
        /// Adds one root entry to PulseMenuTop for a pulse site, with a child entry for each
        /// allowed value. The child whose raw value equals the site's current value starts
        /// disabled.
        /// </summary>
        protected void SetupPulsesMenu(AllResponsesEnum pulse, List<string> pulseValues)
        {
            MenuItem pulseMenuRoot = new MenuItem();
            string pulseStr = AllResponsesEnumToString(pulse);
            pulseMenuRoot.Header = Translator.responseTranslate(pulseStr);
            string pulseValueStr = PulseEnumToString(currentPulses.getPulse(pulse));
            string translatedPulseValueStr = Translator.responseValueTranslate(pulseStr, pulseValueStr);
            pulseMenuRoot.Header = pulseMenuRoot.Header.ToString() + " : " + translatedPulseValueStr;
            pulseMenuRoot.Tag = pulseStr;
            foreach (string value in pulseValues)
            {
                MenuItem pulseMenu = new MenuItem();
                pulseMenu.Style = this.Resources["MenuItemStylePulse"] as Style;
                pulseMenu.Header = Translator.responseValueTranslate(pulseStr, value);
                pulseMenu.IsEnabled = (pulseValueStr != value);
                // store the pulse and the value of the menu item in the tag field so it can be used when selected
                pulseMenu.Tag = value;
                pulseMenu.Click += PulseMenuItem_Clicked;
                pulseMenuRoot.Items.Add(pulseMenu);
            }
            PulseMenuTop.Items.Add(pulseMenuRoot);
            // Appends the " ⯆" marker to the top header only when it is not already the last
            // character. Repeated calls therefore add it just once.
            if ((PulseMenuTop.Header as string).LastIndexOf('⯆') != (PulseMenuTop.Header as string).Length - 1)
            {
                PulseMenuTop.Header += " ⯆";
            }
        }

        private void PulseMenuItem_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // get the parent menu item
            if (menuItem != null)
            {
                // Only children placed under a root built by SetupPulsesMenu have a MenuItem
                // parent with a response-name Tag. Other senders are ignored.
                MenuItem parentItem = menuItem.Parent as MenuItem;
                if (parentItem != null)
                {
                    // This writes into currentPulses, raises PulsesChanged and refreshes the menu.
                    currentPulses.setPulseVariable((AllResponsesEnum)(AllResponsesEnumFromString(parentItem.Tag as string)), PulseEnumFromString(menuItem.Tag as string));
                    if (PulsesChanged != null)
                    {
                        PulsesChanged(this, currentPulses);
                    }
                    UpdatePulsesMenu();
                }
            }
        }

        /// <summary>
        /// Configures one slider for up to two pulse sites. The slider shows if either site exists,
        /// each existing site gets a menu entry, and the ticks are the distinct slider positions of
        /// all their allowed values, sorted. Snapping to ticks then limits the slider to valid
        /// positions.
        /// </summary>
        protected void UpdateSliderGUI(Slider slider, AllResponsesEnum pulse1, AllResponsesEnum pulse2)
        {
            bool p1 = ManikinCapabilitiesModel.Instance.HasFeature(pulse1, currentManikin);
            bool p2 = ManikinCapabilitiesModel.Instance.HasFeature(pulse2, currentManikin);

            slider.Visibility = (p1 || p2) ? Visibility.Visible : Visibility.Collapsed;

            List<string> pulseValueStrings = new List<string>();
            if (p1)
            {
                List<string> strings = ManikinCapabilitiesModel.Instance.GetChoices(pulse1, currentManikin);
                pulseValueStrings.AddRange(strings);
                SetupPulsesMenu(pulse1, strings);
            }
            if (p2)
            {
                List<string> strings = ManikinCapabilitiesModel.Instance.GetChoices(pulse2, currentManikin);
                pulseValueStrings.AddRange(strings);
                // When both arguments name the same site, its choices are still merged, but only
                // one menu entry is added.
                if (pulse1 != pulse2)
                {
                    SetupPulsesMenu(pulse2, strings);
                }
            }

            // Duplicates are removed after conversion. For example, if each site allows values
            // whose enums are 1 and 3, the ticks become 1 and 3 rather than four entries.
            List<double> choices = new List<double>();
            foreach (string str in pulseValueStrings)
            {
                PulseEnum pulseValue = PulseEnumFromString(str);
                int valueOfPulse = convertFromPulseToSlider(pulseValue);
                if (!choices.Contains(valueOfPulse))
                {
                    choices.Add(valueOfPulse);
                }
            }
            choices.Sort();
            slider.Ticks.Clear();
            foreach (double val in choices)
            {
                slider.Ticks.Add(val);
            }
            // With no choices at all, the ticks are cleared, but Minimum and Maximum keep whatever
            // they held before.
            if (choices.Count > 0)
            {
                slider.Minimum = choices[0];
                slider.Maximum = choices[choices.Count - 1];
            }
            slider.IsSnapToTickEnabled = true;
            slider.TickPlacement = System.Windows.Controls.Primitives.TickPlacement.TopLeft;


        }

      
        /// <summary>
        /// Rebuilds the whole control for a manikin: slider ticks and pulse menus, bleeding port
        /// ranges and visibility, capillary ranges, and the uterus combo lists. It ends by asking
        /// the manager to resend its server changes, so the rebuilt controls are filled with
        /// current values.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            isUpdatingFromCapabilities = true;

            currentManikin = manikin;

            ManikinCapabilitiesModel capabilities = ManikinCapabilitiesModel.Instance;

            // The menu is cleared first, because every UpdateSliderGUI call below adds root
            // entries for the sites it finds.
            PulseMenuTop.Items.Clear();

            //If these sliders are disabled, but the relevant images exist on the picture of the manikin,
            //then make sure those images are deleted from view if the corresponding slider is not active
            UpdateSliderGUI(sliderRightFoot, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_RIGHT, AllResponsesEnum.PULSE_QUALITY_PEDAL_RIGHT);
            // Each body image takes its slider's visibility, so a site with no pulse feature hides
            // both the slider and the picture.
            RightFootImage.Visibility = sliderRightFoot.Visibility;

            UpdateSliderGUI(sliderLeftFoot, AllResponsesEnum.PULSE_QUALITY_POPLITEAL_LEFT, AllResponsesEnum.PULSE_QUALITY_PEDAL_LEFT);
            LeftFootImage.Visibility = sliderLeftFoot.Visibility;

            UpdateSliderGUI(sliderRightHand, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT, AllResponsesEnum.PULSE_QUALITY_RADIAL_RIGHT);
            RightHandImage.Visibility = sliderRightHand.Visibility;

            UpdateSliderGUI(sliderLeftHand, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_LEFT, AllResponsesEnum.PULSE_QUALITY_RADIAL_LEFT);
            LeftHandImage.Visibility = sliderLeftHand.Visibility;

            UpdateSliderGUI(sliderTorso, AllResponsesEnum.PULSE_QUALITY_NECK, AllResponsesEnum.PULSE_QUALITY_FEMORAL);
            TorsoImage.Visibility = sliderTorso.Visibility;
            // For SimBaby, the torso slider is set up a second time from the right brachial pulse,
            // which replaces its ticks and visibility. The menu entries added by the neck and
            // femoral call remain.
            if (currentManikin == ManikinNameEnum.SimBaby)
            {
                UpdateSliderGUI(sliderTorso, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT, AllResponsesEnum.PULSE_QUALITY_BRACHIAL_RIGHT);
                TorsoImage.Visibility = sliderTorso.Visibility;
            }

            UpdateSliderGUI(sliderUmbilical, AllResponsesEnum.PULSE_QUALITY_UMBILICAL_CORD, AllResponsesEnum.PULSE_QUALITY_UMBILICAL_CORD);
            UmbilicalImage.Visibility = sliderUmbilical.Visibility;

            //bleeding
            bool upper = capabilities.HasFeature(AllResponsesEnum.BLEEDING_FACTOR_FOUR, currentManikin);
            bool upperCombo = capabilities.HasFeature(AllResponsesEnum.BLEEDING_LOCATION_FOUR, currentManikin);
            bool upperCheck = capabilities.HasFeature(AllResponsesEnum.BLEEDING_ENABLED_FOUR, currentManikin);
            if (upper)
            {
                ResponseRange range = capabilities.GetRange(AllResponsesEnum.BLEEDING_FACTOR_FOUR, PlatformNameEnum.None, currentManikin);
                upperPort.Minimum = (int)range.Min;
                upperPort.Maximum = (int)range.Max;
            }

            UpperBleedingSliderBackground.Visibility = upper ? Visibility.Visible : Visibility.Collapsed;
            upperPortCombo.Visibility = upperCombo ? Visibility.Visible : Visibility.Collapsed;
            upperPortCheck.Visibility = upperCheck ? Visibility.Visible : Visibility.Collapsed;
            // The upper group's border shows if any one of its three parts is available.
            BleedingUpperBorder.Visibility = (upperCheck || upperCombo || upper) ? Visibility.Visible : Visibility.Collapsed;

            bool lower = capabilities.HasFeature(AllResponsesEnum.BLEEDING_FACTOR_TWO, currentManikin);
            bool lowerCombo = capabilities.HasFeature(AllResponsesEnum.BLEEDING_LOCATION_TWO, currentManikin);
            bool lowerCheck = capabilities.HasFeature(AllResponsesEnum.BLEEDING_ENABLED_TWO, currentManikin);
            if (lower)
            {
                ResponseRange range = capabilities.GetRange(AllResponsesEnum.BLEEDING_FACTOR_TWO, PlatformNameEnum.None, currentManikin);
                lowerPort.Minimum = (int)range.Min;
                lowerPort.Maximum = (int)range.Max;
            }

            LowerBleedingSliderBackground.Visibility = lower ? Visibility.Visible : Visibility.Collapsed;
            lowerPortCombo.Visibility = lowerCombo ? Visibility.Visible : Visibility.Collapsed;
            lowerPortCheck.Visibility = lowerCheck ? Visibility.Visible : Visibility.Collapsed;
            // On these two manikins the lower port check uses the uterus bleeding text and
            // tooltip.
            if (currentManikin == ManikinNameEnum.SimMom || currentManikin == ManikinNameEnum.CASUM)
            {
                lowerPortCheck.Content = Properties.Resources.UterusBleedingText;
                lowerPortCheck.ToolTip = Properties.Resources.UterusBleedingTooltip;
            }

            BleedingLowerBorder.Visibility = (lowerCheck || lowerCombo || lower) ? Visibility.Visible : Visibility.Collapsed;

            // the bleeding flow is shown for specific manikins only, and not when running on the fly
            bool showBleedingFlow = ((currentManikin == ManikinNameEnum.CASE_2015 || currentManikin == ManikinNameEnum.CASE_2015_GERIATRIC_PELVIC_FLOOR) || 
                                     (currentManikin == ManikinNameEnum.SmartSimpleAdult || currentManikin == ManikinNameEnum.SmartSimpleNewbornE5)) && !ObsaVex.SessionManager.Instance.IsOnTheFly;
            BleedingFlowBorder.Visibility = showBleedingFlow ? Visibility.Visible : Visibility.Collapsed;

            BleedingBorder.Visibility = upperCheck || upperCombo || upper ||
                                        lowerCheck || lowerCombo || lower
                                        ? Visibility.Visible : Visibility.Collapsed;

            // liver
            LiverBorder.Visibility = (capabilities.HasFeature(AllResponsesEnum.ENLARGED_LIVER, currentManikin) ? Visibility.Visible : Visibility.Collapsed);

            // Capillary refill
            CapillaryLink.Visibility = (capabilities.HasFeature(AllResponsesEnum.CAPILLARY_REFILL_COMBINED, currentManikin) ? Visibility.Visible : Visibility.Collapsed);

            EnableCapillaryRefillCheckbox.Visibility = (capabilities.HasFeature(AllResponsesEnum.CAPILLARY_REFILL_COMBINED, currentManikin) ? Visibility.Visible : Visibility.Collapsed);

            CapillaryRefillSternumBorder.Visibility = (capabilities.HasFeature(AllResponsesEnum.CAPILLARY_REFILL_COMBINED, currentManikin) ? Visibility.Visible : Visibility.Collapsed);
            CapillaryRefillLeftHandBorder.Visibility = (capabilities.HasFeature(AllResponsesEnum.CAPILLARY_REFILL_LEFT_HAND, currentManikin) ? Visibility.Visible : Visibility.Collapsed);
            
            // Both capillary ranges are read and applied whether or not the feature exists. The
            // step is fixed at one second.
            ResponseRange capilaryRange = capabilities.GetRange(AllResponsesEnum.CAPILLARY_REFILL_COMBINED, default(PlatformNameEnum), manikin);
            {
                CapillarySternum_Seconds.Min = (int)capilaryRange.Min;
                CapillarySternum_Seconds.Max = (int)capilaryRange.Max;
                CapillarySternum_Seconds.Step = 1;
            }

            ResponseRange capilaryRangeLeftHand = capabilities.GetRange(AllResponsesEnum.CAPILLARY_REFILL_LEFT_HAND, default(PlatformNameEnum), manikin);
            {
                CapillaryLeftHand_Seconds.Min = (int)capilaryRangeLeftHand.Min;
                CapillaryLeftHand_Seconds.Max = (int)capilaryRangeLeftHand.Max;
                CapillaryLeftHand_Seconds.Step = 1;
            }

            #region Boggy Uterus
            // Boggy uterus combo
            BoggyUterus_ModeCombo.Items.Clear();
            AllResponsesEnum allResponses = AllResponsesEnum.BOGGY_UTERUS_ENABLED;
            string typeName;
            // The enum map turns each allowed choice into the Tag stored on its item.
            // Instance_BoggyUterusChangedFromServer later matches server values against that Tag's
            // string form, while the visible text is the translated choice.
            IEnumMap hashMap = capabilities.GetEnumMap(allResponses, out typeName, manikin);

            List<string> allValues = capabilities.GetChoices(allResponses, manikin);
            if (allValues != null)
            {
                foreach (string val in allValues)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = TranslateResponse(val, allResponses);
                    item.Tag = hashMap.LookUp(val);

                    BoggyUterus_ModeCombo.Items.Add(item);
                }
            }

            // Uterus pressure combo
            UterusPressure_PercentCombo.Items.Clear();
            allResponses = AllResponsesEnum.UTERINE_PRESSURE_ENABLED;
            hashMap = capabilities.GetEnumMap(allResponses, out typeName, manikin);

            allValues = capabilities.GetChoices(allResponses, manikin);
            if (allValues != null)
            {
                foreach (string val in allValues)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = TranslateResponse(val, allResponses);
                    item.Tag = hashMap.LookUp(val);

                    UterusPressure_PercentCombo.Items.Add(item);
                }
            }


            // Update combos with current settings
            try
            {
                // The server handler is reused to select the manager's current values in the
                // freshly filled combos.
                Instance_BoggyUterusChangedFromServer(null,
                    new BoggyUterusEventArgs(Circulation_FluidsManager.Instance.CurrentBoggyUterusValue,
                    Circulation_FluidsManager.Instance.CurrentUterusPressureValue));

                // When no tag matches, the first item is selected. Because the uterus handler has
                // no server guard, this also writes that first item's tag to the manager. Any
                // exception in this block is swallowed silently.
                if (BoggyUterus_ModeCombo.SelectedIndex == -1)
                {
                    BoggyUterus_ModeCombo.SelectedIndex = 0;
                }

                if (UterusPressure_PercentCombo.SelectedIndex == -1)
                {
                    UterusPressure_PercentCombo.SelectedIndex = 0;
                }
            }
            catch (Exception )
            {
            }
            bool boggyUterusAvailable = capabilities.HasFeature(AllResponsesEnum.BOGGY_UTERUS_ENABLED, currentManikin);
            BoggyUterusBorder.Visibility = boggyUterusAvailable ? Visibility.Visible : Visibility.Collapsed ;
            #endregion

            bool silencePulsesAvailable = capabilities.HasFeature(AllResponsesEnum ._HIDDEN_MUTED_VAL, currentManikin);
            SilencePulse.Visibility = silencePulsesAvailable ? Visibility.Visible : Visibility.Collapsed;

            isUpdatingFromCapabilities = false;

            // This is called last, after every range, tick set and combo list has been rebuilt for
            // the new manikin.
            Circulation_FluidsManager.Instance.ResendServerChanges();
        }


        /// <summary>
        /// Translates a raw response value, using the response's string name as the translation
        /// key.
        /// </summary>
        private static string TranslateResponse(string value, AllResponsesEnum id)
        {
            string key = AllResponsesEnumToString(id);
            return Translator.responseValueTranslate(key, value);
        }

        /// <summary>
        /// The silence and pulse-rules handlers only set the manager's parameter flags. The
        /// manager's update events then drive the checkboxes and the view switch.
        /// </summary>
        private void SilencePulse_Checked(object sender, RoutedEventArgs e)
        {
            Circulation_FluidsManager.Instance.silencePulses.paramValue = true;
        }

        private void SilencePulse_Unchecked(object sender, RoutedEventArgs e)
        {
            Circulation_FluidsManager.Instance.silencePulses.paramValue = false;
        }

        private void EnablePulseRules_Checked(object sender, RoutedEventArgs e)
        {
            Circulation_FluidsManager.Instance.enablePulseRules.paramValue = true;
        }

        private void EnablePulseRules_Unchecked(object sender, RoutedEventArgs e)
        {
            Circulation_FluidsManager.Instance.enablePulseRules.paramValue = false;
        }

        /// <summary>
        /// Setting the value also calls the value handler directly, so the text box refreshes even
        /// when the slider value does not change. That handler sends nothing while
        /// settingFromServer or a drag is active.
        /// </summary>
        public int UpperPortValue
        {
            get { return (int)upperPort.Value; }
            set
            {
                upperPort.Value = value;
                upperPort_ValueChanged(this, null);
            }
        }
        
        public bool UpperPortEnabled
        {
            // The cast assumes the checkbox never holds an indeterminate (null) state.
            get { return (bool)upperPortCheck.IsChecked; }
            set { upperPortCheck.IsChecked = value; }
        }

        /// <summary>
        /// Unlike UpperPortValue, the handler is skipped while the mouse is captured within the
        /// slider, so the text is not refreshed during a drag.
        /// </summary>
        public int LowerPortValue
        {
            get { return (int)lowerPort.Value; }
            set 
            {
                lowerPort.Value = value;
                // If the user is dragging the value of the port around then they can set the value of the
                // port through the interface.  The value of the 'lowerPort.Value' is used to control the value 
                // of the UberusTwo in the CASEs, and there are side effects to changing it, like a pulse 
                // being set if the value of UberusTwo is zero. Since the 'value' is coming from the server,
                // and the server is sending it back, if the 'lowerPort.Value' is set here the UserGuide will 
                // not take action, in the case of RSI 133 a pulse would go away.  So when the user is
                // dragging the slider the user doesn't expect the underlying value to change anyway
                // because the whole point of dragging is to make the value change..
                if (!lowerPort.IsMouseCaptureWithin)
                {
                    lowerPort_ValueChanged(this, null);
                }
            }
        }
        
        public bool LowerPortEnabled
        {
            get { return (bool)lowerPortCheck.IsChecked; }
            set { lowerPortCheck.IsChecked = value; }
        }
        
        public bool LowerPortIsVenous
        {
            // Combo index 0 means venous and any other index means not venous. The setter only
            // ever picks index 0 or 1.
            get { return (lowerPortCombo.SelectedIndex == 0); }
            set { lowerPortCombo.SelectedIndex = value ? 0 : 1; }
        }
        
        public bool UpperPortIsVenous
        {
            get { return (upperPortCombo.SelectedIndex == 0); }
            set { upperPortCombo.SelectedIndex = value ? 0 : 1; }
        }

        // operator to simplify checking the state of EnableBleedingControls
        private bool EnableBleedingControls
        {
            get { return this.enableBleedingControls; }
            set
            {
                if (value != this.enableBleedingControls)
                {
                    this.enableBleedingControls = value;

                    // set the state according to this value
                    this.BleedingControlsVisibleState = this.enableBleedingControls ? ControlVisibleState.Active : ControlVisibleState.Inactive;
                }
            }
        }
        /// <summary>
        /// Starts true, so the first server message with HasBleeding true changes nothing, and the
        /// first false switches the controls to Inactive.
        /// </summary>
        private bool enableBleedingControls = true;

        private bool isDraggingLowerPort = false;
        private bool isDraggingUpperPort = false;

        /// <summary>
        /// During a drag, lowerPort_ValueChanged only updates the text. Completing the drag sends
        /// one BleedingChanged with the final value.
        /// </summary>
        private void lowerPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.isDraggingLowerPort = true;
        }

        private void lowerPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.isDraggingLowerPort = false;
            this.onBleedingChanged();
        }

        private void upperPort_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.isDraggingUpperPort = true;
        }

        /// <summary>
        /// This is the same pattern as the lower port: one update when the drag ends instead of one
        /// per value step.
        /// </summary>
        private void upperPort_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.isDraggingUpperPort = false;
            this.onBleedingChanged();
        }

        /// <summary>
        /// Shows, greys out or hides the bleeding port controls. While EnableBleedingControls is
        /// true, any requested state is replaced by Active.
        /// </summary>
        public ControlVisibleState BleedingControlsVisibleState
        {
            get { return this.bleedingControlsVisibleState; }
            set
            {
                // while the bleeding controls are enabled they are always active
                if (this.EnableBleedingControls)
                {
                    value = ControlVisibleState.Active;
                }

                this.bleedingControlsVisibleState = value;

                Visibility visibility = Visibility.Visible;
                if (this.bleedingControlsVisibleState == ControlVisibleState.Hidden)
                {
                    visibility = Visibility.Collapsed;
                }

                // Whenever the state is not Hidden, the three borders are set Visible. This
                // overrides the capability-based visibility chosen in UpdateGUIFromCapabilities.
                this.BleedingFlowBorder.Visibility = visibility;
                this.BleedingUpperBorder.Visibility = visibility;
                this.BleedingLowerBorder.Visibility = visibility;

                // if we're not hidden (active or inactive) we want to set the enabled state
                if (this.bleedingControlsVisibleState == ControlVisibleState.Inactive ||
                    this.bleedingControlsVisibleState == ControlVisibleState.Active)
                {
                    
                    // this controls is "enabled" if active
                    bool isEnabled = (this.bleedingControlsVisibleState != ControlVisibleState.Inactive);

                    this.upperPortCheck.IsEnabled = isEnabled;
                    this.lowerPortCheck.IsEnabled = isEnabled;
                    this.lowerPortCombo.IsEnabled = isEnabled;
                    this.upperPortCombo.IsEnabled = isEnabled;
                    this.upperPortText.IsEnabled = isEnabled;
                    this.lowerPortText.IsEnabled = isEnabled;
                    this.BleedingCombo.IsEnabled = isEnabled;
                    this.upperBleedingUnitLabel.IsEnabled = isEnabled;
                    this.lowerBleedingUnitLabel.IsEnabled = isEnabled;
                    this.bleeding.IsEnabled = isEnabled;
                    // Inactive controls are disabled where they accept input, and shapes and
                    // borders are dimmed to 70% opacity instead.
                    this.Path_Copy.Opacity = isEnabled ? 1.0 : 0.7;
                    this.FlowLabel.IsEnabled = isEnabled;
                    this.BleedingRateIcon.Opacity = isEnabled ? 1.0 : 0.7;
                    this.BleedingFlowBorder.Opacity = isEnabled ? 1.0 : 0.7;
                    this.BleedingUpperBorder.Opacity = isEnabled ? 1.0 : 0.7;
                    this.BleedingLowerBorder.Opacity = isEnabled ? 1.0 : 0.7;

                    // add extra tooltip text if not enabled
                    if (!isEnabled)
                    {
                        this.addDisabledTextToToolTip(this.upperPortCheck);
                        this.addDisabledTextToToolTip(this.lowerPortCheck);
                        this.addDisabledTextToToolTip(this.upperPortCombo);
                        this.addDisabledTextToToolTip(this.lowerPortCombo);
                        this.addDisabledTextToToolTip(this.upperPortText);
                        this.addDisabledTextToToolTip(this.lowerPortText);
                        this.addDisabledTextToToolTip(this.upperBleedingUnitLabel);
                        this.addDisabledTextToToolTip(this.lowerBleedingUnitLabel);
                        this.addDisabledTextToToolTip(this.UpperBleedingSliderBackground);
                        this.addDisabledTextToToolTip(this.LowerBleedingSliderBackground);
                        this.addDisabledTextToToolTip(this.BleedingCombo);
                        this.addDisabledTextToToolTip(this.bleeding);
                        this.addDisabledTextToToolTip(this.FlowLabel);
                    }
                }
            }
        }
        /// <summary>
        /// Backing field for BleedingControlsVisibleState. Every write goes through the property,
        /// which reapplies visibility and enabled state.
        /// </summary>
        ControlVisibleState bleedingControlsVisibleState;

        /// <summary>
        /// Appends the "Not available on current manikin" note once: a string tooltip already
        /// ending with it is left as is. A missing tooltip, or one that is not a string, is
        /// replaced by the note alone.
        /// </summary>
        private void addDisabledTextToToolTip(FrameworkElement fe)
        {
            ToolTipService.SetShowOnDisabled(fe, true);
            string currentToolTip = fe.ToolTip as string;
            if (currentToolTip != null && !currentToolTip.EndsWith("Not available on current manikin"))
            {
                currentToolTip = currentToolTip + "\nNot available on current manikin";
                fe.ToolTip = currentToolTip;
            }
            else if (currentToolTip == null)
            {
                fe.ToolTip = "Not available on current manikin";
            }

        }

        /// <summary>
        /// Only Active shows the fontanelle checkbox. Both Inactive and Hidden collapse it.
        /// </summary>
        public ControlVisibleState FontanellesControlsVisibleState
        {
            get { return this.fontanellesControlsVisibleState; }
            set
            {
                this.fontanellesControlsVisibleState = value;

                if (value == ControlVisibleState.Active)
                {
                    this.Fontanelle.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Fontanelle.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Starts Hidden, but the checkbox's visibility is only changed when the property setter
        /// runs.
        /// </summary>
        public ControlVisibleState fontanellesControlsVisibleState = ControlVisibleState.Hidden;

        void lowerPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Port type changes are published only when they come from the user.
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void upperPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void lowerPortCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void lowerPortCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void upperPortCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void upperPortCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.settingFromServer)
            {
                this.onBleedingChanged();
            }
        }

        void lowerPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> r )
        {
            // The text always follows the slider, even for server values and during drags. Only
            // the outgoing update is suppressed in those cases.
            lowerPortText.Text = lowerPort.Value.ToString();

            if (!this.settingFromServer && !this.isDraggingLowerPort)
            {
                this.onBleedingChanged();
            }
        }

        void upperPort_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> r)
        {
            upperPortText.Text = upperPort.Value.ToString();

            if (!this.settingFromServer && !this.isDraggingUpperPort)
            {
                this.onBleedingChanged();
            }
        }

        /// <summary>
        /// Maps a pulse enum to a slider position as 4 minus its integer value. An enum value of 1
        /// gives 3, and a value of 4 gives 0.
        /// </summary>
        protected int convertFromPulseToSlider(PulseEnum pulseValue)
        {
            // so sliders have a min of 0 then max is 4 but the moment
            return 3 + 1 - (int)pulseValue;
        }

        /// <summary>
        /// This is the inverse of convertFromPulseToSlider. Slider 3 gives enum value 1, which is
        /// kept only if its name is among the manikin's allowed choices for that site. Otherwise,
        /// or when no choices come back, the fallback is returned.
        /// </summary>
        protected PulseEnum convertFromSliderToPulse(int val, PulseEnum fallback, AllResponsesEnum pulse)
        {
            List<string> values = ManikinCapabilitiesModel.Instance.GetChoices(pulse, currentManikin);
            PulseEnum newVal = (PulseEnum)(4 - val);
            bool choiceFound = ((values != null) && (values.Contains(newVal.ToString())));
            return choiceFound ? newVal : fallback;
        }

        /// <summary>
        /// Publishes a full snapshot of both ports, along with the manager's uterus bleeding rate,
        /// blood loss and tank volumes, to any BleedingChanged subscriber. A handler exception is
        /// reported rather than thrown.
        /// </summary>
        private void onBleedingChanged()
        {
            if (this.BleedingChanged != null)
            {
                try
                {
                    this.BleedingChanged(this, new BleedingEventArgs(this.LowerPortEnabled,
                                                                      this.UpperPortEnabled,
                                                                      this.LowerPortValue,
                                                                      this.UpperPortValue,
                                                                      this.LowerPortIsVenous,
                                                                      this.UpperPortIsVenous,
                                                                      0,
                                                                     this.EnableBleedingControls,
                                                                     Circulation_FluidsManager.Instance.UterusBleedingMlPerMin,
                                                                     Circulation_FluidsManager.Instance.BloodLossMl,
                                                                     Circulation_FluidsManager.Instance.BloodTankLossMl,
                                                                     Circulation_FluidsManager.Instance.BloodTankStartVolumeMl));
                }
                catch (Exception excep)
                {
                    ClientWarningManager.Instance.reportException(excep);
                }
            }
        }
    }
}
