/*
 * Opens a support-material window for one scenario: the constructor builds a view model from the
 * scenario path and makes it the DataContext, and each button click is handled by the window's
 * LocalClickEventHandler and then passed to the matching view-model method. Window_Loaded records
 * the primary screen size. WebBrowserHelper adds an attached Body property that lets a WebBrowser
 * show an HTML string by writing it to a temporary file and navigating to that file.
 */
using SapsCommonResources;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Zalrevel.ScenarioFile;
using ElteNoPublic.Resources;
using ElteNoPublic.Tools;
using FensaRel;
using Lleap.EventHub.Handler;
using Lleap.Ui.Base.Bases.Windows;
using LLEAP.ScenarioCloud;

namespace FensaRel.SimStore2020SupportMaterial
{
    /// <summary>
    /// Interaction logic for Simstore2020_SupportMaterial.xaml
    /// </summary>
    public partial class SimStore2020_SupportMaterial : LleapBaseWindow
    {                
        public SimStore2020SupportMaterial_ViewModel _viewModel;

        private int _windowWidth;
        public int WindowWidth
        {
            get { return _windowWidth; }
            set { _windowWidth = value; }
        }

        private int _windowHeight;
        public int WindowHeight
        {
            get { return _windowHeight; }
            set { _windowHeight = value; }
        }

        public SimStore2020_SupportMaterial(string scenarioPath)
        {
            InitializeComponent();
            // The click handlers below reach the view model through _viewModel, so it must be set
            // here before any click can arrive.
            _viewModel = new SimStore2020SupportMaterial_ViewModel(scenarioPath);
            DataContext = _viewModel;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The screen size is a double; any fraction is dropped when it is cast to whole units.
            _windowWidth = (int)SystemParameters.PrimaryScreenWidth;
            _windowHeight = (int)SystemParameters.PrimaryScreenHeight;
        }

        #region Data Binding Methods
        /// <summary>
        /// Every handler keeps one order: the window's own click handling runs first, then the view
        /// model's matching method with the same sender and args.
        /// </summary>
        private void AddSimEquipment_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            _viewModel.AddSimEquipment_Click(sender, e);
        }

        private void SimDevices_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            _viewModel.SimDevices_Click(sender, e);
        }

        private void guidedAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            _viewModel.GuidedAttachement_Click(sender, e);
        }

        private void scenarioProgressionAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            _viewModel.ScenarioProgressionAttachement_Click(sender, e);
        }

        private void SimModes_Click(object sender, RoutedEventArgs e)
        {
            LocalClickEventHandler(sender, e);
            _viewModel.SimModes_Click(sender, e);
        }
    }
    #endregion
    public static class WebBrowserHelper
    {
        /// <summary>
        /// Attached so XAML can bind an HTML string to a WebBrowser; OnBodyChanged runs each time
        /// the value changes.
        /// </summary>
        public static readonly DependencyProperty BodyProperty =
            DependencyProperty.RegisterAttached("Body", typeof(string), typeof(WebBrowserHelper), new UIPropertyMetadata(OnBodyChanged));

        public static string GetBody(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(BodyProperty);
        }

        public static void SetBody(DependencyObject dependencyObject, string body)
        {
            dependencyObject.SetValue(BodyProperty, body);
        }

        private static void OnBodyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Files go under the user's temp folder in ZalrevelScenarioCloud\BrowserData; the
            // folder is created on first use.
            string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ZalrevelScenarioCloud", "BrowserData");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            
            string name = (string)d.GetValue(FrameworkElement.NameProperty);
            
            // The file name comes from the element's Name, e.g. a browser named guide writes
            // tmpSupportMaterial-guide.html; browsers sharing a Name write to the same file.
            string inputFilePath = System.IO.Path.Combine(tempPath, "tmpSupportMaterial-" + name + ".html");

            // The property is only meant for WebBrowser elements; attaching it to any other
            // element makes this cast throw.
            WebBrowser browser = (WebBrowser)d;
            
            string htmlBody = (string)e.NewValue;
            // A null or empty body writes nothing and leaves the browser on its current page.
            if (!String.IsNullOrEmpty(htmlBody))
            {
                // Overwrites any earlier file for this browser, then loads it through a file URI.
                File.WriteAllText(inputFilePath, htmlBody);
                browser.Navigate("file://" + inputFilePath);
            }
        }
    }
}
