/*
 * Hosts the uterus tone and massage response controls. Dependency properties supplied by the
 * parent feed a view model owned by this control, and slider and combo box input is written back
 * to the UterusService. A Manikin change triggers a capability refresh, which hands the view model
 * the capability model, manikin, service and a resource lookup. UterusData changes go to the view
 * model's UpdateFromArgs. UterusService should be set before Manikin, because only Manikin has a
 * change callback and the refresh returns early while the service is null. Errors in callbacks and
 * handlers are logged rather than thrown.
 */
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using static Zalrevel.ScenarioFileLib.Enumerations;
using ElteNoPublic.Tools;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.UserControls;
using SapsCommonResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FensaRel.CirculationAndFluidsStandardMode.Uterus
{
    /// <summary>
    /// Pairs a massage response value string with its display Title, and both are fixed at
    /// construction.
    /// </summary>
    public class UterusMassageResponseChoice
    {
        public string Title { get; private set; }
        public string Value { get; private set; }

        public UterusMassageResponseChoice(string value, string title)
        {
            Value = value;
            Title = title;
        }
    }

    /// <summary>
    /// Pairs a tone value with its display title, and both are set only in the constructor.
    /// </summary>
    public class UterusToneChoice: PropertyChangedBase
    {
        public string Title { get; private set; }
        public int Value { get; private set; }

        public UterusToneChoice(int value, string title)
        {
            Value = value;
            Title = title;
        }
    }

    public partial class UterusToneView : LleapBaseSpecialIotUserControl
    {
        private UterusToneViewModel _viewModel;

        public UterusToneViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public UterusToneView()
        {
            // Created before InitializeComponent, so ViewModel already returns an instance when
            // the markup loads.
            _viewModel = new UterusToneViewModel();

            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to true. Each change is copied to the view model's ShowFeedback.
        /// </summary>
        public static readonly DependencyProperty ShowFeedbackProperty = DependencyProperty.Register(
            "ShowFeedback",
            typeof(bool),
            typeof(UterusToneView),
            new UIPropertyMetadata(true, (sender, args) => {
                try
                {
                    (sender as UterusToneView)._viewModel.ShowFeedback = (bool) args.NewValue;
                } catch (Exception err)
                {
                    Log.Error(err, "Error on show feedback value change");
                }
            }));

        public bool ShowFeedback {
            get => (bool)GetValue(ShowFeedbackProperty);
            set => SetValue(ShowFeedbackProperty, value);
        }

        /// <summary>
        /// Defaults to Unknown, which UpdateGUIFromCapabilities treats as nothing to load. Every
        /// change reruns the capability refresh.
        /// </summary>
        public static readonly DependencyProperty ManikinProperty = DependencyProperty.Register(
            "Manikin",
            typeof(ManikinNameEnum),
            typeof(UterusToneView),
            new UIPropertyMetadata(ManikinNameEnum.Unknown, (sender, args) => (sender as UterusToneView)?.UpdateGUIFromCapabilities()));

        public ManikinNameEnum Manikin
        {
            get => (ManikinNameEnum)GetValue(ManikinProperty);
            set => SetValue(ManikinProperty, value);
        }

        /// <summary>
        /// A null value, or any value that is not a UterusEventArgs, reaches UpdateFromArgs as
        /// null.
        /// </summary>
        public static readonly DependencyProperty UterusDataProperty = DependencyProperty.Register(
            "UterusData",
            typeof(UterusEventArgs),
            typeof(UterusToneView),
            new UIPropertyMetadata(null, (sender, args) => {
                try
                {
                    (sender as UterusToneView)._viewModel.UpdateFromArgs(
                        args.NewValue as UterusEventArgs);
                } catch (Exception err)
                {
                    Log.Error(err, "Error on uterus data change");
                }
            }));

        public UterusEventArgs UterusData
        {
            get => (UterusEventArgs)GetValue(UterusDataProperty);
            set => SetValue(UterusDataProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so changing this alone does not refresh capabilities.
        /// </summary>
        public static readonly DependencyProperty UterusServiceProperty = DependencyProperty.Register(
            "UterusService",
            typeof(SimulatorService.UterusService),
            typeof(UterusToneView));

        public SimulatorService.UterusService UterusService
        {
            get => (SimulatorService.UterusService)GetValue(UterusServiceProperty);
            set => SetValue(UterusServiceProperty, value);
        }

        #region Private Methods
        private void UpdateGUIFromCapabilities()
        {
            try
            {
                if (Manikin == ManikinNameEnum.Unknown || UterusService == null)
                    return;

                // Capabilities come from the shared model's @get. FindResource is passed as a
                // delegate so the view model can resolve resources through this control.
                var capabilities = Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.@get();
                _viewModel.UpdateGUIFromCapabilities(capabilities, Manikin, UterusService, key => FindResource(key));
            } catch(Exception err)
            {
                Log.Error(err, "Error in UpdateGUIFromCapabilities");
            }
        }
        #endregion

        #region UI Event Handlers
        /// <summary>
        /// Sending on key-up and on left mouse release means the tone goes out once the user
        /// finishes an adjustment, not on every intermediate drag step.
        /// </summary>
        private void UterusToneSlider_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            SendCurrentUterusSliderValue(sender as Controls.HorizontalSlider);
        }

        private void UterusToneSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendCurrentUterusSliderValue(sender as Controls.HorizontalSlider);
        }

        /// <summary>
        /// Does nothing without a service. The slider is inverted, so a FeedbackValue of 30 sends
        /// tone 70. The set call is skipped when the service already holds that tone, which avoids
        /// repeat sends on a release with no change.
        /// </summary>
        private void SendCurrentUterusSliderValue(Controls.HorizontalSlider sender)
        {
            try
            {
                if (UterusService == null)
                    return;

                // Slider is visually inverted
                var toneToSend = 100 - sender.FeedbackValue;

                if (UterusService.PregnantUterusTone != toneToSend)
                    UterusService.SetUterusTone(toneToSend);
            } catch (Exception err)
            {
                Log.Error(err, "Error in SendCurrentUterusSliderValue");
            }
        }

        private void MassageResponseCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (UterusService == null)
                    return;

                // Sends only when SelectedValue is a string that parses to a
                // UterusMassageResponseEnum different from the service's current response.
                // Otherwise nothing is sent.
                if (Enum.TryParse((sender as ComboBox).SelectedValue as string, out UterusMassageResponseEnum response) &&
                    UterusService.UterusMassageResponse != response)
                {
                    UterusService.SetUterusMassageResponse(response);
                }
            } catch (Exception err)
            {
                Log.Error(err, "Error in MassageResponseCombo_SelectionChanged");
            }

        }

        private void UterusSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the slider's rendered width to the view model each time its size changes.
            _viewModel.UterusSliderWidth = UterusSlider.ActualWidth;
        }
        #endregion
    }
}
