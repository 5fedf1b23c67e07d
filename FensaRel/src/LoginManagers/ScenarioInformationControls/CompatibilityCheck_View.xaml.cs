/*
 * A WPF user control that shows a compatibility warning with a header, an intro text and a
 * severity flag. Each of the four values is a dependency property. Its change callback copies the
 * new value into the CLR property of the same name, and that property writes it to the
 * CompatibilityCheck_ViewModel held in model. The CLR getters read back from that view model
 * rather than from the dependency property store, and Model exposes the same instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.LoginManagers.ScenarioInformationControls
{
    /// <summary>
    /// Interaction logic for CompatibilityCheck_View.xaml
    /// </summary>
    public partial class CompatibilityCheck_View : UserControl
    {
        // model

        protected CompatibilityCheck_ViewModel model = new CompatibilityCheck_ViewModel();

        public CompatibilityCheck_View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with type object, so the property system accepts any value. The callback
        /// narrows it with an as cast, so a non-string value reaches CompatibilityWarning as null.
        /// </summary>
        public static readonly DependencyProperty CompatibilityWarningProperty = DependencyProperty.Register("CompatibilityWarning", typeof(object), typeof(CompatibilityCheck_View),
       new FrameworkPropertyMetadata(OnCompatibilityWarningChanged));

        public string CompatibilityWarning
        {
            get => model.CompatibilityWarning;
            set
            {
                // Skips equal values; the view model setter compares again, so a repeated warning
                // raises no PropertyChanged.
                if (model.CompatibilityWarning == value) return;
                model.CompatibilityWarning = value;
            }
        }

        private static void OnCompatibilityWarningChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as CompatibilityCheck_View).CompatibilityWarning = e.NewValue as string;
        }

        public static readonly DependencyProperty IsSevereProperty = DependencyProperty.Register("IsSevere", typeof(object), typeof(CompatibilityCheck_View),
     new FrameworkPropertyMetadata(OnIsSevereChanged));

        public bool IsSevere
        {
            get => model.IsSevere;
            set
            {
                // The view model's IsSevere setter notifies on every write, so this check is what
                // keeps an unchanged flag from raising an event.
                if (model.IsSevere == value) return;
                model.IsSevere = value;
            }
        }

        private static void OnIsSevereChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as CompatibilityCheck_View).IsSevere = (bool)e.NewValue;
        }

        /// <summary>
        /// Header and Intro follow one pattern: the callback casts NewValue to string and the
        /// property skips equal values. Only a real change reaches the view model, whose setters
        /// notify without comparing.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(CompatibilityCheck_View),
new FrameworkPropertyMetadata(OnHeaderChanged));

        public string Header
        {
            get => model.Header;
            set
            {
                if (model.Header == value) return;
                model.Header = value;
            }
        }

        private static void OnHeaderChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as CompatibilityCheck_View).Header = (string)e.NewValue;
        }

        public static readonly DependencyProperty IntroProperty = DependencyProperty.Register("Intro", typeof(object), typeof(CompatibilityCheck_View),
new FrameworkPropertyMetadata(OnIntroChanged));

        public string Intro
        {
            get => model.Intro;
            set
            {
                if (model.Intro == value) return;
                model.Intro = value;
            }
        }

        private static void OnIntroChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as CompatibilityCheck_View).Intro = (string)e.NewValue;
        }

        /// <summary>
        /// Gives callers the same view model instance that the properties above write into.
        /// </summary>
        public CompatibilityCheck_ViewModel Model => model;
    }
}
