/*
 * Window for the manual defibrillator panel, bound to a `ManualDefibViewModel` that is built from
 * the given manager and this window. Button clicks first go through `LocalClickEventHandler`, then
 * run a view-model command or open a context menu only when the view model's current mode or power
 * state allows it. Visibility changes are re-raised as the plain `VisibleChanged` event, and
 * `Startup` delegates parameter setup to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FensaRel.ManualDefib;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for ManualDefibWindow.xaml
    /// </summary>
    public partial class ManualDefibWindow : Lleap.Ui.Base.Bases.Windows.LleapBaseWindow
    {
        ManualDefibManager _theDefib;
        ManualDefibViewModel _viewModel;

        public event System.EventHandler VisibleChanged;

        public ManualDefibWindow(ManualDefibManager aDefib)
        {
            InitializeComponent();
            _theDefib = aDefib;

            _viewModel = new ManualDefibViewModel(aDefib, this);
            this.DataContext = _viewModel;
            // Visibility changes are forwarded through `VisibleChanged`, so listeners don't have
            // to handle dependency-property event args.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ManualDefibWindow_IsVisibleChanged);

            // Handle font size for the labels.
            if (SapsCommonResources.Translator.Locale == "zh" || SapsCommonResources.Translator.Locale == "ko" || SapsCommonResources.Translator.Locale == "ja")
                FontSize = 13; // smaller font 

            // Each time the window loses activation, it is brought back above other windows.
            this.Deactivated += new EventHandler(Window_Deactivated);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Setting `Topmost` to true and then false raises the window to the front once without
            // leaving it pinned on top.
            Window windows = (Window)sender;
            windows.Topmost = true;
            windows.Topmost = false;
        }

        public void Startup()
        {
            SetupParameters();
        }
        public void SetupParameters()
        {
            _viewModel.SetupParameters();
        }

        private void ManualDefibWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event is raised with null args, so handlers must not use them.
            if (VisibleChanged != null)
                VisibleChanged(this, null);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the window before the base key handling runs.
            if (e.Key == Key.Escape)
                this.Close();
            base.OnKeyDown(e);
        }

        private void SetValueButton_Click(object sender, RoutedEventArgs e)
        {
            // Runs for every click, even when the checks below then do nothing.
            LocalClickEventHandler(sender, e);
            // The value choices come from the clicked button's own context menu, which is placed
            // relative to that button.
            ContextMenu contextMenu = (sender as Button).ContextMenu;
            contextMenu.PlacementTarget = sender as Button;
            if (sender is Button && (sender as Button).Name == "EnergyButton")
            {
                // For the energy button, a charged device is disarmed first, and the view model
                // may then refuse any energy change, in which case no menu opens.
                _viewModel.DisarmIfCharged();
                if (!_viewModel.MayChangeEnergy)
                    return;
            }
            // The menu opens only while the device is powered on.
            if ((_viewModel.IsPowerOn)) //is enabled now determin if the button is allowed
                contextMenu.IsOpen = true;
        }

        public void EnableStatemachine(bool enable)
        {
            _viewModel.EnableStateMachine(enable);
        }
        private void AnalyzeButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Analyze runs only in manual mode.
            if (_viewModel.IsManualMode)
                _viewModel.AnalyzeButtonCommand.Execute(null);
        }
        private void PacerButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Pacing runs only when the view model reports that it is possible.
            if (_viewModel.IsPacingPossible)
                _viewModel.PacerButtonCommand.Execute(null);
        }
        private void ManualButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Switching to manual works only from analyze mode.
            if (_viewModel.IsAnalyzeMode)
                _viewModel.ManualButtonCommand.Execute(null);
        }

        private void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            // Sync, like Analyze, is only available in manual mode.
            if (_viewModel.IsManualMode)
                _viewModel.SyncButtonCommand.Execute(null);
        }
    }
}
