/*
 * Shows a modal alert that reports a blood-loss volume and ends with an OK or Cancel result. The
 * window builds its view model with two callbacks: OK sets DialogResult to true and closes, Cancel
 * sets it to false and closes. The view model exposes these callbacks as commands for the markup
 * to bind. Callers pass the volume through ShowDialog(int), which stores it on the view model and
 * then blocks in the base ShowDialog.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.Windows;
using Lleap.Ui.Base.Tools;


namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for BloodLossAlertWindow.xaml
    /// </summary>
    public partial class BloodLossAlertWindow : LleapBaseWindow
    {
        private BloodLossAlertWindowViewModel _viewModel;

        public BloodLossAlertWindowViewModel ViewModel => _viewModel;

        public BloodLossAlertWindow() : base()
        {
            // The view model is created before InitializeComponent, so ViewModel is already
            // non-null when the markup loads.
            _viewModel = new BloodLossAlertWindowViewModel(okAction: () =>
                                                           {
                                                               // The true result reaches the caller through
                                                               // ShowDialog. BloodLossViewModel reopens its
                                                               // settings dialog only on a false result.
                                                               DialogResult = true;
                                                               Close();
                                                           },
                                                           cancelAction: () =>
                                                                         {
                                                                             DialogResult = false;
                                                                             Close();
                                                                         });
            InitializeComponent();
        }

        /// <summary>
        /// Stores the volume first, so the bound text already shows it when the dialog opens.
        /// </summary>
        public bool? ShowDialog(int alertValue)
        {
            _viewModel.AlertVolumeMl = alertValue;
            return ShowDialog();
        }
    }

    /// <summary>
    /// Holds the displayed alert volume and turns the window's two callbacks into bindable
    /// commands.
    /// </summary>
    public class BloodLossAlertWindowViewModel : PropertyChangedBase
    {
        private int _alertVolumeMl;
        public int AlertVolumeMl
        {
            set
            {
                _alertVolumeMl = value;
                NotifyPropertyChanged("AlertVolumeMl");
            }
            get => _alertVolumeMl;
        }

        private System.Action _okAction;
        private System.Action _cancelAction;

        /// <summary>
        /// Each read of the property builds a new RelayCommand. The command ignores its parameter
        /// and runs the stored callback.
        /// </summary>
        public ICommand OKCommand => new RelayCommand((o) => _okAction());
        public ICommand CancelCommand => new RelayCommand((o) => _cancelAction());

        public BloodLossAlertWindowViewModel(System.Action okAction, System.Action cancelAction)
        {
            _okAction = okAction;
            _cancelAction = cancelAction;
        }
    }
}
