/*
 * Hosts the pulse sliders and relays data between bound dependency properties and the
 * PulseControlViewModel created in the constructor. PulseData updates each pulse's current value
 * and PulseTargets each pulse's target, after which the affected groups recompute their
 * aggregates. A Manikin change rebuilds the groups from manikin capabilities. Two boolean flags
 * are mirrored both ways between dependency properties and view model. Releasing a slider turns
 * its position into a pulse level and sends it to every supported pulse of that slider's group.
 */
using FensaRel.Controls;
using Lleap.Ui.Base.Bases.UserControls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using UnifiedTranslation;
using SimulatorService.EventArgTypes;
using Lleap.Ui.Base.Bases;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.CirculationAndFluidsStandardMode.Pulses
{
    /// <summary>
    /// Interaction logic for PulseControlView.xaml
    /// </summary>
    public partial class PulseControlView : LleapBaseSpecialIotUserControl
    {
        #region private fields
        PulseControlViewModel _viewModel;
        #endregion

        /// <summary>
        /// View with filtered access to model.
        /// </summary>
        public PulseControlViewModel ViewModel => _viewModel;

        public PulseControlView()
        {
            // Created and subscribed before InitializeComponent, so ViewModel is not null while
            // the XAML loads.
            _viewModel = new PulseControlViewModel();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            InitializeComponent();
        }

        #region Dependency Properties
        public static readonly DependencyProperty CirculationServiceProperty = DependencyProperty.Register
        (
            "CirculationService",
            typeof(SimulatorService.CirculationService),
            typeof(PulseControlView)
        );
        /// <summary>
        /// No change callback is registered here, so this must already be set when Manikin changes
        /// for the capabilities update to run.
        /// </summary>
        public SimulatorService.CirculationService CirculationService
        {
            get { return (SimulatorService.CirculationService)GetValue(CirculationServiceProperty); }
            set { SetValue(CirculationServiceProperty, value); }
        }

        public static readonly DependencyProperty PulseDataProperty = DependencyProperty.Register
        (
            "PulseData",
            typeof(PulseEventArgs),
            typeof(PulseControlView),
            new UIPropertyMetadata(null, PulseData_Changed)
        );
        private static void PulseData_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // limited: true sends the new data to the pulses' current values, not their targets.
            UpdatePulsesFromArgs((sender as PulseControlView).ViewModel, (args.NewValue as PulseEventArgs), limited: true);
        }
        public PulseEventArgs PulseData
        {
            get { return (PulseEventArgs)GetValue(PulseDataProperty); }
            set { SetValue(PulseDataProperty, value); }
        }

        public static readonly DependencyProperty PulseTargetsProperty = DependencyProperty.Register
        (
            "PulseTargets",
            typeof(PulseEventArgs),
            typeof(PulseControlView),
            new UIPropertyMetadata(null, PulseTargets_Changed)
        );
        private static void PulseTargets_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Same path as PulseData, but limited: false updates targets instead.
            UpdatePulsesFromArgs((sender as PulseControlView).ViewModel, (args.NewValue as PulseEventArgs), limited: false);
        }
        public PulseEventArgs PulseTargets
        {
            get { return (PulseEventArgs)GetValue(PulseTargetsProperty); }
            set { SetValue(PulseTargetsProperty, value); }
        }

        /// <summary>
        /// The default ManikinNameEnum.Default is treated by UpdateGUIFromCapabilities as no
        /// manikin yet.
        /// </summary>
        public static readonly DependencyProperty ManikinProperty = DependencyProperty.Register
        (
            "Manikin",
            typeof(ManikinNameEnum),
            typeof(PulseControlView),
            new UIPropertyMetadata(ManikinNameEnum.Default, Manikin_Changed)
        );
        private static void Manikin_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as PulseControlView).UpdateGUIFromCapabilities();
        }

        public ManikinNameEnum Manikin
        {
            get { return (ManikinNameEnum)GetValue(ManikinProperty); }
            set { SetValue(ManikinProperty, value); }
        }

        public static readonly DependencyProperty SilencePulsesEnabledProperty = DependencyProperty.Register
        (
            "SilencePulsesEnabled",
            typeof(bool),
            typeof(PulseControlView),
            new UIPropertyMetadata(false, SilencePulsesEnabledChanged)
        );

        /// <summary>
        /// Pushes the bound value into the view model, while ViewModel_PropertyChanged copies view
        /// model changes back. WPF calls this callback only when the value actually changes, which
        /// stops the two paths from calling each other without end.
        /// </summary>
        private static void SilencePulsesEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((PulseControlView)sender)._viewModel.SilencePulsesEnabled = (bool)args.NewValue;
        }

        public bool SilencePulsesEnabled
        {
            get { return (bool)GetValue(SilencePulsesEnabledProperty); }
            set { SetValue(SilencePulsesEnabledProperty, value); }
        }

        public static readonly DependencyProperty PulseRulesEnabledProperty = DependencyProperty.Register
        (
            "PulseRulesEnabled",
            typeof(bool),
            typeof(PulseControlView),
            new UIPropertyMetadata(false, PulseRulesEnabledChanged)
        );

        private static void PulseRulesEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((PulseControlView)sender)._viewModel.PulseRulesEnabled = (bool)args.NewValue;
        }

        public bool PulseRulesEnabled
        {
            get { return (bool)GetValue(PulseRulesEnabledProperty); }
            set { SetValue(PulseRulesEnabledProperty, value); }
        }

        #endregion

        /// <summary>
        /// Copies the two flags from the view model into the dependency properties so bindings on
        /// this control see changes made through the view model.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SilencePulsesEnabled")
            {
                SilencePulsesEnabled = _viewModel.SilencePulsesEnabled;
            }
            if (e.PropertyName == "PulseRulesEnabled")
            {
                PulseRulesEnabled = _viewModel.PulseRulesEnabled;
            }
        }

        private void UpdateGUIFromCapabilities()
        {
            // Needs both a real manikin and the service; until then the call does nothing, and
            // only a later Manikin change retries it.
            if (Manikin == ManikinNameEnum.Default || CirculationService == null)
                return;
            Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel capabilities = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get();
            // The lambda lets the view model look up resources by key in this control's resource
            // scope.
            _viewModel.UpdateGUIFromCapabilities(capabilities, CirculationService, Manikin, key => this.FindResource(key));           
        }

        private static void UpdatePulsesFromArgs(PulseControlViewModel vm, PulseEventArgs args, bool limited)
        {
            // Member pulses are updated first because each group's aggregate is computed from
            // them; unsupported pulses and groups keep their old state.
            foreach (var _pulseGroup in vm.Pulses)
            {
                foreach (var _pulse in _pulseGroup.Pulses)
                    if (_pulse.IsSupported)
                        if (!limited)
                            _pulse.UpdateTargetFromArgs(args);
                        else
                            _pulse.UpdateValueFromArgs(args);
                if (_pulseGroup.IsSupported)
                {
                    if (!limited)
                        _pulseGroup.UpdateTarget();
                    else
                        _pulseGroup.UpdateValue();
                }
            }
        }

        private void SliderPreviewLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The slider value is truncated, e.g. 2.7 becomes 2.
                int sliderVal = (int)((Slider)sender).Value;
                // The group view model travels in the slider's Tag.
                PulseControlGroupViewModel pulseGroupVM = (sender as Slider).Tag as PulseControlGroupViewModel;
                var manikin = ObsaVex.SessionManager.get().ManikinType;
                foreach (PulseViewModel pulseVM in pulseGroupVM.Pulses)
                {
                    if (pulseVM.IsSupported)
                    {
                        // Converted per pulse because each pulse's TargetResponse may list
                        // different choices, so one pulse can get the new level while another gets
                        // the group's current Pulse as fallback.
                        PulseEnum newValue = PulseControlGroupViewModel.ConvertFromSliderToPulse(manikin, sliderVal, pulseGroupVM.Pulse, pulseVM.TargetResponse);
                        pulseVM.SendChange(newValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a slider without a group in its Tag, is reported instead
                // of escaping the mouse handler.
                NetDataLib.ClientWarningManager.get().reportException(ex);
            }
        }
    }
}
