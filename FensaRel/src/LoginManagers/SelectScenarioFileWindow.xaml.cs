/*
 * Code-behind for the picker window. It builds a SelectScenarioFileViewModel from its own list and
 * info controls, and through ISelectScenarioFileWindow it exposes the selected item, whether a
 * file was browsed and the converter path. Closing raises WindowClosed after the base handling.
 */
using ObsaVex;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Bases.Windows;
using System.Windows;
using System.Windows.Input;

namespace FensaRel.LoginManagers
{
    /// <summary>
    /// Interaction logic for SelectScenarioFileWindow.xaml
    /// </summary>
    public partial class SelectScenarioFileWindow : LleapBaseWindow, ISelectScenarioFileWindow
    {
        private SelectScenarioFileViewModel viewModel;

        /// <summary>
        /// Leaves viewModel null, so SelectedItem, BrowsedForFile, ForcedConverterPath and
        /// SetAutoSelection need the other constructor.
        /// </summary>
        public SelectScenarioFileWindow()
        {
            InitializeComponent();
        }

        public SelectScenarioFileWindow(Window owner, bool isScenarioMode, bool isForcedScenarioMode, LleapEventHubHandlerService lleapEventHubHandlerService) : base(lleapEventHubHandlerService)
        {
            // Title is set first because the view model copies it when built. The view model must
            // be created after InitializeComponent, which creates ScenarioList and ScenarioInfo.
            this.Title = isScenarioMode ? Properties.Resources.Title_SelectScenario : Properties.Resources.Title_SelectTheme;
            this.Owner = owner;
            this.InitializeComponent();
            // The close action passed in is the only way the view model's commands close this
            // window.
            this.viewModel = new SelectScenarioFileViewModel(this.Title, this, this.ScenarioList, this.ScenarioInfo, isScenarioMode, isForcedScenarioMode, () => { this.Close(); });
            this.DataContext = this.viewModel;
        }

        public ScenarioFileItem SelectedItem
        {
            get
            {
                return this.viewModel.SelectedItem;
            }
            set
            {
                this.viewModel.SelectedItem = value;
            }
        }

        public bool BrowsedForFile
        {
            get { return string.IsNullOrEmpty(this.viewModel.BrowsedFile) == false; }
        }

        public string ForcedConverterPath
        {
            get { return this.viewModel.ForcedConverterPath; }
        }

        public event System.Action WindowClosed;

        public void SetAutoSelection(bool autoSelect)
        {
            this.viewModel.AutoSelect = autoSelect;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            if (this.WindowClosed != null)
            {
                this.WindowClosed.Invoke();
            }
        }

        private void StartDragMove(object sender, MouseButtonEventArgs e)
        {
            var targetElement = e.MouseDevice.Target;
            // Dragging starts only when the mouse target is a Border, Grid or TextBlock, so clicks
            // on other controls keep their behavior.
            if (targetElement is System.Windows.Controls.Border || targetElement is System.Windows.Controls.Grid || targetElement is System.Windows.Controls.TextBlock)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Explicit interface members forward to the base window methods.
        /// </summary>
        void ISelectScenarioFileWindow.Close()
        {
            base.Close();
        }

        void ISelectScenarioFileWindow.Show()
        {
            base.Show();
        }
    }
}
