/*
 * A WPF user control that shows a scenario's learner brief and learning objectives. Three
 * dependency properties, ScenarioInfo, ScenarioPatient and EditInSimDesignerCommand, each have a
 * change callback that assigns the new value to the matching CLR property. That property forwards
 * it into the LearnerOutline_ViewModel in model, where assigning either scenario object rebuilds
 * the displayed values. A preview mouse-wheel handler passes scroll input from an inner list box
 * up to its parent.
 */
using System.Windows;

using System.Windows.Controls;



using System.Windows.Input;





using Zalrevel.ScenarioFileLib;

using Lleap.Ui.Base.Bases.UserControls;

 

namespace FensaRel.LoginManagers.ScenarioInformationControls

{
    /// <summary>

    /// Interaction logic for LearnerOutline_View.xaml

    /// </summary>

    public partial class LearnerOutline_View : LleapBaseSpecialIotUserControl

    {
        /// <summary>
        /// Created together with the control; Model returns this same instance, and every CLR
        /// property here reads and writes through it.
        /// </summary>
        protected LearnerOutline_ViewModel model = new LearnerOutline_ViewModel();
        public LearnerOutline_View()

        {
            InitializeComponent();
        }



        public ScenarioInfo ScenarioInfo

        {

            get => model.ScenarioInfo;

            set => model.ScenarioInfo = value;

        }


        public System.Windows.Input.ICommand EditInSimDesignerCommand
        {

            get => model.EditInSimDesignerCommand;
            set => model.EditInSimDesignerCommand = value;

        }

        

        /// <summary>
        /// Typed as object, so the callback's as cast turns anything that is not a ScenarioInfo
        /// into null before it reaches the view model.
        /// </summary>
        public static readonly DependencyProperty ScenarioInfoProperty = DependencyProperty.Register("ScenarioInfo", typeof(object), typeof(LearnerOutline_View),

 new FrameworkPropertyMetadata(OnScenarioInfoChanged));

        public static readonly DependencyProperty EditInSimDesignerCommandProperty = DependencyProperty.Register("EditInSimDesignerCommand", typeof(System.Windows.Input.ICommand), typeof(LearnerOutline_View),

new FrameworkPropertyMetadata(OnEditInSimDesignerCommandChanged));

        static void OnScenarioInfoChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        {

            (o as LearnerOutline_View).ScenarioInfo = e.NewValue as ScenarioInfo;

        }

        static void OnEditInSimDesignerCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        {

            (o as LearnerOutline_View).EditInSimDesignerCommand = e.NewValue as System.Windows.Input.ICommand;

        }

        public ScenarioPatient ScenarioPatient
        {

            get => model.ScenarioPatient;

            set => model.ScenarioPatient = value;

        }

        public static readonly DependencyProperty ScenarioPatientProperty = DependencyProperty.Register("ScenarioPatient", typeof(object), typeof(LearnerOutline_View),

 new FrameworkPropertyMetadata(OnScenarioPatientChanged));

        static void OnScenarioPatientChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        {

            (o as LearnerOutline_View).ScenarioPatient = e.NewValue as ScenarioPatient;

        }

        public LearnerOutline_ViewModel Model
        {
            get { return model; }
        }

        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //This is done because a listview inside a listview won't bubble up the scroll in the inner listview
            if (sender is System.Windows.Controls.ListBox && e.Handled == false)
            {
                // Marking the original handled stops the inner list box from consuming the wheel.
                // A copy with the same device, timestamp and delta (for example 120 for one notch
                // up) is then raised on the logical parent so the outer list scrolls. Raising
                // MouseWheelEvent directly fires only the bubbling event, from the parent upward,
                // so this preview handler does not see it again.
                e.Handled = true;
                MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

    }

}
