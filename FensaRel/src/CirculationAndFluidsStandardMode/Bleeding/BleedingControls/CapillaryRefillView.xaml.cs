/*
 * Connects a bindable CapillaryRefillData value to a view model that holds central and peripheral
 * capillary refill times plus an enabled flag. Incoming data is copied into the view model with
 * the link held off, while changes made in the view model are packed into a new args object and
 * written back only when a field differs, which keeps the two directions from feeding each other.
 * While linked, setting either time moves the other by the gap captured when the link was last
 * switched, clamped to 0–100.
 */
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using SimulatorService.EventArgTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for CapillaryRefillView.xaml
    /// </summary>
    public partial class CapillaryRefillView : LleapBaseSpecialIotUserControl
    {
        CapillaryRefillViewModel _viewModel;
        public CapillaryRefillViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public CapillaryRefillView()
        {
            _viewModel = new CapillaryRefillViewModel();
            // Subscribes before InitializeComponent, so changes raised while the XAML loads are
            // pushed to CapillaryRefillData as well.
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            InitializeComponent();
        }

        public static readonly DependencyProperty CapillaryRefillDataProperty = DependencyProperty.Register(
            "CapillaryRefillData", typeof(CapillaryRefillTimeEventArgs), typeof(CapillaryRefillView),
            new UIPropertyMetadata(null,
                (sender, args) =>
                {
                    var vm = (sender as CapillaryRefillView)._viewModel;
                    var newValue = args.NewValue as CapillaryRefillTimeEventArgs;

                    // The link is held off while incoming values are loaded, without recapturing
                    // the gap, so one loaded time does not move the other.
                    var wasLinked = vm.IsLinked;
                    vm.IsNotLinked = true;

                    if (vm.CentralCapillaryRefillTime != newValue.CapillaryRefillTimeSternum)
                        vm.CentralCapillaryRefillTime = newValue.CapillaryRefillTimeSternum;

                    // The link is off here, so setting the central time above has not moved the
                    // peripheral time.
                    if (vm.PeripheralCapillaryRefillTime != newValue.CapillaryRefillTimeLeftHand)
                        vm.PeripheralCapillaryRefillTime = newValue.CapillaryRefillTimeLeftHand;

                    if (vm.CapillaryRefillEnabled != newValue.IsEnabled)
                        vm.CapillaryRefillEnabled = newValue.IsEnabled;

                    // Restoring through IsNotLinked keeps the old gap, so later linked edits still
                    // use the gap from before the load.
                    vm.IsNotLinked = !wasLinked;
                }));

        public CapillaryRefillTimeEventArgs CapillaryRefillData
        {
            get { return (CapillaryRefillTimeEventArgs)GetValue(CapillaryRefillDataProperty); }
            set { SetValue(CapillaryRefillDataProperty, value); }
        }

        void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the two times and the enabled flag are pushed out; link changes stay inside the
            // view model.
            if (e.PropertyName == "CentralCapillaryRefillTime" ||
                e.PropertyName == "PeripheralCapillaryRefillTime" ||
                e.PropertyName == "CapillaryRefillEnabled")
            {
                var newData = new CapillaryRefillTimeEventArgs(
                    _viewModel.CapillaryRefillEnabled,
                    _viewModel.CentralCapillaryRefillTime,
                    _viewModel.PeripheralCapillaryRefillTime);

                // With no current data the new object is always stored; otherwise it is stored
                // only when some field differs, which stops a loop through the property callback.
                if (CapillaryRefillData == null ||
                    newData.IsEnabled != CapillaryRefillData.IsEnabled ||
                    newData.CapillaryRefillTimeSternum != CapillaryRefillData.CapillaryRefillTimeSternum ||
                    newData.CapillaryRefillTimeLeftHand != CapillaryRefillData.CapillaryRefillTimeLeftHand)
                {
                    CapillaryRefillData = newData;
                }
            }
        }
    }

    public class CapillaryRefillViewModel : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        /// <summary>
        /// The link starts on with a gap of 0, so the two times move together until the link is
        /// toggled.
        /// </summary>
        bool _isLinked = true;
        double _linkedDelta;

        public System.Windows.Input.ICommand LinkCommand
        {
            get
            {
                // Each read of LinkCommand returns a new command object that flips IsLinked.
                return new RelayCommand((o) =>
                {
                    IsLinked = !IsLinked;
                });
            }
        }

        bool _capillaryRefillEnabled;
        public bool CapillaryRefillEnabled
        {
            get { return _capillaryRefillEnabled; }
            set
            {
                _capillaryRefillEnabled = value;
                this.NotifyPropertyChanged("CapillaryRefillEnabled");
            }
        }


        double _centralCapillaryRefillTime;
        public double CentralCapillaryRefillTime
        {
            get { return _centralCapillaryRefillTime; }
            set
            {
                // Example: with a gap of 20 captured from 60 and 40, setting central to 30 moves
                // peripheral to 10, and setting central to 10 gives −10, which is clamped to 0.
                // The clamp applies only to the partner time, not to the value being set.
                if (_isLinked)
                {
                    var newValue = value - _linkedDelta;

                    if (newValue < 0)
                    {
                        newValue = 0;
                    }
                    else if (newValue > 100)
                    {
                        newValue = 100;
                    }

                    if (_peripheralCapillaryRefillTime != newValue)
                    {
                        _peripheralCapillaryRefillTime = newValue;
                        this.NotifyPropertyChanged("PeripheralCapillaryRefillTime");
                    }
                }

                this._centralCapillaryRefillTime = value;
                // Unlike the peripheral setter, this one notifies even when the value is
                // unchanged.
                this.NotifyPropertyChanged("CentralCapillaryRefillTime");
            }
        }


        double _peripheralCapillaryRefillTime;
        public double PeripheralCapillaryRefillTime
        {
            get { return _peripheralCapillaryRefillTime; }
            set
            {
                if (_isLinked)
                {
                    // Example with a gap of 20: setting peripheral to 90 gives 110 for central,
                    // which is clamped to 100.
                    var newValue = value + _linkedDelta;

                    if (newValue < 0)
                    {
                        newValue = 0;
                    }
                    else if (newValue > 100)
                    {
                        newValue = 100;
                    }

                    if (_centralCapillaryRefillTime != newValue)
                    {
                        _centralCapillaryRefillTime = newValue;
                        this.NotifyPropertyChanged("CentralCapillaryRefillTime");
                    }
                }

                if (_peripheralCapillaryRefillTime != value)
                {
                    this._peripheralCapillaryRefillTime = value;
                    this.NotifyPropertyChanged("PeripheralCapillaryRefillTime");
                }
            }
        }

        public bool IsLinked
        {
            get { return _isLinked; }
            set
            {
                if (_isLinked != value)
                {
                    _isLinked = value;
                    this.NotifyPropertyChanged("IsLinked");
                    this.NotifyPropertyChanged("IsNotLinked");
                    // The gap is central minus peripheral at the moment the link changes, and it
                    // is recaptured whether the link is being switched on or off.
                    _linkedDelta = _centralCapillaryRefillTime - _peripheralCapillaryRefillTime;
                }
            }
        }

        public bool IsNotLinked
        {
            get { return !_isLinked; }
            set
            {
                // Notifies every time, even when unchanged, and leaves the stored gap as it is.
                _isLinked = !value;
                this.NotifyPropertyChanged("IsLinked");
                this.NotifyPropertyChanged("IsNotLinked");
            }
        }

    }

}
