/*
 * Exposes the inputs of a scenario summary view as WPF dependency properties and forwards each one
 * into a ScenarioOutline_ViewModel instance held by the control. A binding sets a dependency
 * property, and its static change callback casts the new value and assigns the matching CLR
 * property. That wrapper writes straight into the view model, whose setters raise change
 * notifications and, for the scenario and the patient, rebuild the displayed values.
 */
namespace FensaRel.LoginManagers.ScenarioInformationControls
{
    using CefSharp;
    using Zalrevel.ScenarioFileLib;
    using Lleap.Ui.Base.Bases.UserControls;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Class ScenarioOutline_View.
    /// </summary>
    public partial class ScenarioOutline_View : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// The new modifier hides an inherited member named model. Every wrapper below and the
        /// Model accessor use this one instance, which is created once per control.
        /// </summary>
        protected new ScenarioOutline_ViewModel model = new ScenarioOutline_ViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioOutline_View" /> class.
        /// </summary>
        public ScenarioOutline_View()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// The CLR wrappers read and write the view model rather than calling GetValue or SetValue.
        /// A value assigned in code therefore goes straight to the view model and bypasses the
        /// dependency property and its callback.
        /// </summary>
        public ScenarioInfo ScenarioInfo
        {
            get { return model.ScenarioInfo; }
            set { model.ScenarioInfo = value; }
        }

        /// <summary>
        /// Registered with type object, so the callback's as cast turns any value that is not a
        /// ScenarioInfo into null. The view model then skips its refresh for a null scenario.
        /// </summary>
        public static readonly DependencyProperty ScenarioInfoProperty = DependencyProperty.Register("ScenarioInfo", typeof(object), typeof(ScenarioOutline_View), new FrameworkPropertyMetadata(OnScenarioInfoChanged));

        private static void OnScenarioInfoChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ScenarioOutline_View).ScenarioInfo = e.NewValue as ScenarioInfo;
        }

        public ICommand EditInSimDesignerCommand
        {
            get { return model.EditInSimDesignerCommand; }
            set { model.EditInSimDesignerCommand = value; }
        }

        public static readonly DependencyProperty EditInSimDesignerCommandProperty = DependencyProperty.Register("EditInSimDesignerCommand", typeof(ICommand), typeof(ScenarioOutline_View), new FrameworkPropertyMetadata(OnEditInSimDesignerCommandChanged));

        private static void OnEditInSimDesignerCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ScenarioOutline_View).EditInSimDesignerCommand = e.NewValue as ICommand;
        }

        public bool IsTheme
        {
            get { return model.IsTheme; }
            set { model.IsTheme = value; }
        }

        /// <summary>
        /// Registered as bool, so the unboxing cast in the callback always receives a bool.
        /// </summary>
        public static readonly DependencyProperty IsThemeProperty = DependencyProperty.Register("IsTheme", typeof(bool), typeof(ScenarioOutline_View), new FrameworkPropertyMetadata(OnIsThemeChanged));

        private static void OnIsThemeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ScenarioOutline_View).IsTheme = (bool)e.NewValue;
        }

        public BitmapImage PatientImage
        {
            get { return model.PatientImage; }
            set { model.PatientImage = value; }
        }

        /// <summary>
        /// Registered with type object, so a value that is not a BitmapImage reaches the view model
        /// as null, which collapses the image.
        /// </summary>
        public static readonly DependencyProperty PatientImageProperty = DependencyProperty.Register("PatientImage", typeof(object), typeof(ScenarioOutline_View), new FrameworkPropertyMetadata(OnScenarioPatientImageChanged));

        private static void OnScenarioPatientImageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ScenarioOutline_View).PatientImage = e.NewValue as BitmapImage;
        }

        public ScenarioPatient ScenarioPatient
        {
            get { return model.ScenarioPatient; }
            set { model.ScenarioPatient = value; }
        }

        public static readonly DependencyProperty ScenarioPatientProperty = DependencyProperty.Register("ScenarioPatient", typeof(object), typeof(ScenarioOutline_View), new FrameworkPropertyMetadata(OnScenarioPatientChanged));

        private static void OnScenarioPatientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ScenarioOutline_View).ScenarioPatient = e.NewValue as ScenarioPatient;
        }

        /// <summary>
        /// Gives callers the same view model instance that the dependency properties write into.
        /// </summary>
        public ScenarioOutline_ViewModel Model => model;

        #endregion
    }
}
