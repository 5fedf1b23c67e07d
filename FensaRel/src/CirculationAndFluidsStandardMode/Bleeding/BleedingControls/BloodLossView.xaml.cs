/*
 * A user control that copies bleeding figures set from outside into a private BloodLossViewModel.
 * Each dependency property registers a change callback that casts the sender back to BloodLossView
 * and writes the new value to the matching view-model property. The view model therefore holds
 * whatever was last assigned to the control. Change callbacks fire only when a value changes, so
 * the registered defaults (false, 0, null) are never pushed. They agree with the view model's own
 * initial values, so both sides match from the start. The Alert property hands the view model the
 * callback it runs when the blood-loss threshold is reached.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.UserControls;
using NetClientLib;
using NetRpcLib;
using static SapsCommonResources.Translator;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    /// <summary>
    /// Interaction logic for BloodLossView.xaml
    /// </summary>
    public partial class BloodLossView : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Created in the constructor. Every change callback below reads it, and ViewModel exposes
        /// it to the markup.
        /// </summary>
        private BloodLossViewModel _viewModel;

        public BloodLossViewModel ViewModel => _viewModel;

        /// <summary>
        /// The default of false is never copied across, which is harmless because the view model
        /// also starts with false. Only a change to true, or back again, reaches it.
        /// </summary>
        public static readonly DependencyProperty ShowBleedingRateProperty =
            DependencyProperty.Register("ShowBleedingRate",
                                        typeof(Boolean),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(false, (sender, args) =>
                                                                      {
                                                                          ((sender as BloodLossView)._viewModel
                                                                            .ShowBleedingRate) = (Boolean)(args
                                                                                .NewValue);
                                                                      }));

        public bool ShowBleedingRate
        {
            get => (bool)GetValue(ShowBleedingRateProperty);
            set => SetValue(ShowBleedingRateProperty, value);
        }

        /// <summary>
        /// A value lower than the view model's current loss disarms its alert and hides its
        /// estimate, as its BloodLossMl setter shows. Pushing a replenished figure through this
        /// property therefore switches the alert off.
        /// </summary>
        public static readonly DependencyProperty BloodLossMlProperty =
            DependencyProperty.Register("BloodLossMl",
                                        typeof(int),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(0, (sender, args) =>
                                                                  {
                                                                      ((sender as BloodLossView)._viewModel
                                                                        .BloodLossMl) = (int)(args.NewValue);
                                                                  }));

        public int BloodLossMl
        {
            get => (int)GetValue(BloodLossMlProperty);
            set => SetValue(BloodLossMlProperty, value);
        }

        /// <summary>
        /// The view model passes this value on to the alert settings window when that window is
        /// opened.
        /// </summary>
        public static readonly DependencyProperty BloodTankLossMlProperty =
            DependencyProperty.Register("BloodTankLossMl",
                                        typeof(int),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(0, (sender, args) =>
                                                                  {
                                                                      ((sender as BloodLossView)._viewModel
                                                                        .BloodTankLossMl) = (int)(args.NewValue);
                                                                  }));

        public int BloodTankLossMl
        {
            get => (int)GetValue(BloodTankLossMlProperty);
            set => SetValue(BloodTankLossMlProperty, value);
        }

        /// <summary>
        /// The view model uses this rate for its countdown. A rate of zero or below yields an
        /// estimate of 0 and hides it.
        /// </summary>
        public static readonly DependencyProperty BleedingRateMlPerMinProperty =
            DependencyProperty.Register("BleedingRateMlPerMin",
                                        typeof(int),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(0, (sender, args) =>
                                                                  {
                                                                      ((sender as BloodLossView)._viewModel
                                                                        .BleedingRateMlPerMin) =
                                                                          (int)(args.NewValue);
                                                                  }));

        public int BleedingRateMlPerMin
        {
            get => (int)GetValue(BleedingRateMlPerMinProperty);
            set => SetValue(BleedingRateMlPerMinProperty, value);
        }

        /// <summary>
        /// Despite the different name, this value is written to the view model's
        /// FilledBloodVolumeMl, which also feeds the settings window.
        /// </summary>
        public static readonly DependencyProperty BloodTankFilledVolumeMlProperty =
            DependencyProperty.Register("BloodTankFilledVolumeMl",
                                        typeof(int),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(0, (sender, args) =>
                                                                  {
                                                                      ((sender as BloodLossView)._viewModel
                                                                            .FilledBloodVolumeMl) =
                                                                          (int)(args.NewValue);
                                                                  }));

        public int BloodTankFilledVolumeMl
        {
            get => (int)GetValue(BloodTankFilledVolumeMlProperty);
            set => SetValue(BloodTankFilledVolumeMlProperty, value);
        }

        /// <summary>
        /// The assigned delegate becomes BloodLossAlertAction. The view model invokes it from its
        /// timer callback on a thread-pool thread, not the UI thread, once per arming of the alert.
        /// </summary>
        public static readonly DependencyProperty AlertProperty =
            DependencyProperty.Register("Alert",
                                        typeof(Action),
                                        typeof(BloodLossView),
                                        new UIPropertyMetadata(null, (sender, args) =>
                                                                    {
                                                                        ((sender as BloodLossView)._viewModel
                                                                          .BloodLossAlertAction) =
                                                                            ((Action)(args.NewValue));
                                                                    }));

        public Action Alert
        {
            get => (Action)GetValue(AlertProperty);
            set => SetValue(AlertProperty, value);
        }

        /// <summary>
        /// The view model must exist before InitializeComponent. The change callbacks dereference
        /// _viewModel, so a property value applied while the markup loads would otherwise hit a
        /// null.
        /// </summary>
        public BloodLossView() : base()
        {
            _viewModel = new BloodLossViewModel();
            InitializeComponent();
        }

    }
}
