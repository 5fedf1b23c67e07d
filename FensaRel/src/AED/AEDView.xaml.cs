/*
 * Hosts the AED view model in a window and turns the on-screen area reserved for the ECG into a
 * rectangle in window-relative screen pixels for that view model. The constructor creates the view
 * model from the given defib manager and this window and makes it the data context. Layout updates
 * are handled only while the ECG cover is visible. F1 opens external help through a lazily created
 * singleton that finds the viewer's program path in the local machine registry.
 */
using Microsoft.Win32;
using Lleap.Ui.Base.Bases.Windows;
using NetParamLibCS;
using FensaRel.Properties;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace FensaRel.AED
{
    /// <summary>
    /// Interaction logic for AEDView.xaml
    /// </summary>
    public partial class AEDView : LleapBaseWindow
    {

        AEDViewModel _viewModel;

        public AEDView(AEDDefibManager aDefib, 
            LleapEventHubHandlerService lleapEventHubHandlerService
        ) : base(lleapEventHubHandlerService)
        {
            InitializeComponent();
            _viewModel = new AEDViewModel(aDefib, this);
            this.DataContext = _viewModel;
            // Chinese, Korean and Japanese locales get a font size of 13.
            if(Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                this.FontSize = 13;
            }
      
        }

        public void Startup()
        {
            SetupParameters();
        }

        public void SetupParameters()
        {
            _viewModel.SetupParameters();
        }

        public void EnableStatemachine(bool enable)
        {
            _viewModel.EnableStatemachine(enable);
        }


        /// <summary>
        /// Example with both scales at 1, a 400 by 200 pixel cover and the cover 100, 50 pixels
        /// from the window origin: the rectangle starts at x = 100 − 260 = −160 and y = 50 + 0.6 ×
        /// 200 = 170, with width 260 + 400 = 660 and height 200 − 40 = 160. If the stretch box has
        /// no container child, or its transform is not a ScaleTransform, the exception is swallowed
        /// and no layout is sent.
        /// </summary>
        private void ECGCover_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                var aedStretchBoxScale = (VisualTreeHelper.GetChild(aedStretchBox, 0) as ContainerVisual).Transform as ScaleTransform;
                Vector panelSize = ECGCover.PointToScreen(new System.Windows.Point(ECGCover.ActualWidth, ECGCover.ActualHeight)) - ECGCover.PointToScreen(new System.Windows.Point(0, 0));
                double w = panelSize.X;
                double h = panelSize.Y;                
                int Diff = (int)(40 * aedStretchBoxScale.ScaleY);
                int hh = (int)(h * 0.60f);
                int ww = (int)(260 * aedStretchBoxScale.ScaleX);
                System.Windows.Point pt = this.PointToScreen(new System.Windows.Point(0.0d, 0.0d));
                System.Windows.Point PointToScreenpt = ECGCover.PointToScreen(new System.Windows.Point(0.0d, 0.0d));
                _viewModel.LayoutChanged((int)(PointToScreenpt.X - pt.X) - ww, (int)(PointToScreenpt.Y - pt.Y) + hh, ww + (int)w, (int)h - Diff);
            }
            catch
            {

            }
        }

        /// <summary>
        /// The layout handler is attached only while the cover is visible, so a hidden cover sends
        /// no rectangles, and it is detached when the cover hides.
        /// </summary>
        private void ECGCover_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ECGCover.IsVisible)
                ECGCover.LayoutUpdated += ECGCover_LayoutUpdated;
            else
                ECGCover.LayoutUpdated -= ECGCover_LayoutUpdated;
        }

        private void HelpFile_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                try
                {
                    // Errors from either registry lookup or from starting the process end up in
                    // the catch below.
                    ShowHelpPM.GetInstance.ShowHelp();
                }
                catch (Exception)
                {
                    // The documentation viewer is not available; there is nothing to open.
                }
            }
        }
    }

    /// <summary>
    /// Singleton that opens the documentation viewer help.
    /// </summary>
    public sealed class ShowHelpPM
    {
        private static ShowHelpPM instance;
        /// <summary>
        /// Creates the instance on first access and returns that same instance afterwards.
        /// </summary>
        public static ShowHelpPM GetInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShowHelpPM();
                }

                return instance;
            }
        }

        private ShowHelpPM()
        {
        }

        /// <summary>
        /// Opens the documentation viewer at the patient monitor help.
        /// </summary>
        public void ShowHelp()
        {
            string anchor = "patientMonitorHelp";
            string applicationPath = "";
            
            try
            {
                // The LaunchPath value is tried first; if reading it throws, the viewer's install
                // Path is joined with the program name instead, and a failure there propagates to
                // the caller.
                applicationPath = Lleap.Common.Abstractions.RegistryAccessor.LocalMachine.OpenSubKey("Software\\Zalrevel Medical\\Zalrevel Documentation Viewer", false).GetValue("LaunchPath").ToString();
            }
            catch
            {
                applicationPath = System.IO.Path.Combine(Lleap.Common.Abstractions.RegistryAccessor.LocalMachine.OpenSubKey("Software\\Zalrevel Medical\\Zalrevel Documentation Viewer", false).GetValue("Path").ToString(), "DocumentationViewer.exe");
            }
          

            // The viewer receives a single argument, doc=patientMonitorHelp.
            string command = "doc=" + anchor;

            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = applicationPath,
                Arguments = command
            };
            System.Diagnostics.Process.Start(si);

        }

    }
}
