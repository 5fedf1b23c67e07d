/*
 * Keeps a urine-enabled flag in the view model and the urine flow setting of the secretion service
 * in step, in both directions. Service events set the flag with _settingFromServer raised, so the
 * view model's change handler does not send the same value straight back. A change from the user
 * is turned into a flow-type string and sent through SetSecretionValues. Replacing the
 * SecretionService property moves the event subscription from the old service to the new one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ElteNoPublic.Tools;
using Lleap.Ui.Base.Bases.UserControls;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Properties;
using SapsCommonResources;
using SimulatorService;
using SimulatorService.EventArgTypes;

namespace FensaRel.CirculationAndFluidsStandardMode.FluidsControls
{
    public partial class UrinarySystem : LleapBaseUserControl
    {
        /// <summary>
        /// Created in the constructor before InitializeComponent, so the view model already exists
        /// when the XAML is loaded.
        /// </summary>
        private readonly UrinarySystemViewModel _viewModel;
        /// <summary>
        /// True only while OnSecretionsChanged is writing the flag; ViewModel_PropertyChanged
        /// checks it to tell server updates from user edits.
        /// </summary>
        private bool _settingFromServer;

        /// <summary>
        /// Defaults to null, so nothing is subscribed or sent until a service is assigned;
        /// OnSecretionServiceChanged runs on each change of value.
        /// </summary>
        public static readonly DependencyProperty SecretionServiceProperty =
            DependencyProperty.Register(nameof(SecretionService), typeof(SecretionService), typeof(UrinarySystem), new PropertyMetadata(null, OnSecretionServiceChanged));

        public UrinarySystemViewModel ViewModel => _viewModel;

        public UrinarySystem()
        {
            _viewModel = new UrinarySystemViewModel();
            // Subscribed once for the control's lifetime; every IsUrineEnabled change, from the
            // user or from the server, passes through ViewModel_PropertyChanged.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            InitializeComponent();
        }

        public SecretionService SecretionService
        {
            get { return (SecretionService)GetValue(SecretionServiceProperty); }
            set { SetValue(SecretionServiceProperty, value); }
        }

        private static void OnSecretionServiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UrinarySystem control))
            {
                return;
            }

            // Unsubscribing from the replaced service keeps it from calling a control that has
            // moved on to another service.
            if (e.OldValue is SecretionService oldService)
            {
                oldService.SecretionsChanged -= control.OnSecretionsChanged;
            }

            if (e.NewValue is SecretionService newService)
            {
                newService.SecretionsChanged += control.OnSecretionsChanged;
            }
        }

        private void OnSecretionsChanged(SecretionsEventArgs args)
        {
            try
            {
                _settingFromServer = true;

                // UrineFlowEnum.ENABLED = 1
                // UrineFlowEnum.DISABLED = 0
                var disabledValue = UrineFlowEnum.DISABLED.UrineFlowEnumToString();
                // Any flow type other than the disabled string counts as enabled, and case is
                // ignored; a null UrineFlowType does not equal disabledValue, so it gives true.
                var isEnabled = !string.Equals(args.UrineFlowType, disabledValue, StringComparison.OrdinalIgnoreCase);

                // The setter raises PropertyChanged synchronously, so ViewModel_PropertyChanged
                // runs here while _settingFromServer is still true and returns at once.
                _viewModel.IsUrineEnabled = isEnabled;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so one bad event does not stop later
                // ones.
                Log.Error(ex, "Error in OnSecretionsChanged");
            }
            finally
            {
                // Reset in finally so that a failure above cannot leave later user changes
                // blocked.
                _settingFromServer = false;
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model also raises StatusText changes; only IsUrineEnabled leads to a send.
            if (e.PropertyName != nameof(_viewModel.IsUrineEnabled))
            {
                return;
            }

            if (_settingFromServer)
            {
                return;
            }

            try
            {
                // With no service assigned, the change stays local to the view model.
                if (SecretionService == null)
                {
                    return;
                }

                var urineFlowType = (
                    _viewModel.IsUrineEnabled ?
                        UrineFlowEnum.ENABLED :
                        UrineFlowEnum.DISABLED).UrineFlowEnumToString();

                // Only urineFlowType gets a value; every other field is passed as null.
                SecretionService.SetSecretionValues(
                    oralLiquidContent: null,
                    airwayLiquidContent: null,
                    regurgitateEnabled: null,
                    voiding: null,
                    vaginalLiquids: null,
                    urineFlowType: urineFlowType,
                    intraVesicaVolume: null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in ViewModel_PropertyChanged");
            }
        }
    }

    /// <summary>
    /// Holds the urine flag and a status text derived from it.
    /// </summary>
    public class UrinarySystemViewModel : INotifyPropertyChanged
    {
        private bool _isUrineEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsUrineEnabled
        {
            get => _isUrineEnabled;
            set
            {
                // Notifying only on a real change means a server event that repeats the current
                // value raises nothing.
                if (_isUrineEnabled != value)
                {
                    _isUrineEnabled = value;

                    // Notify both property changes
                    OnPropertyChanged(nameof(IsUrineEnabled));
                    // StatusText is computed and has no setter, so bindings learn of its change
                    // only through this call.
                    OnPropertyChanged(nameof(StatusText));
                }
            }
        }

        public string StatusText => _isUrineEnabled ? Resources.UrinarySystem_Pressurising : Resources.UrinarySystem_PressureOff;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
