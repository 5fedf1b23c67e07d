/*
 * A WPF user control that shows what a scenario requires: equipment, manikins, roles and reporter
 * roles. Its ScenarioInfo and EditInSimDesignerCommand dependency properties each have a change
 * callback that sets the matching CLR property. That property forwards the value into the
 * RequirementsOutline_ViewModel held in model, where assigning ScenarioInfo rebuilds every
 * requirement list. The mouse-wheel handler hands scroll input from an inner list box to its
 * parent so the outer list can scroll.
 */
using System.Windows;

using System.Windows.Controls;



using System.Windows.Input;





using Zalrevel.ScenarioFileLib;

using Lleap.Ui.Base.Bases.UserControls;

 

namespace FensaRel.LoginManagers.ScenarioInformationControls

{
    /// <summary>

    /// Interaction logic for RequirementsOutline_View.xaml

    /// </summary>

    public partial class RequirementsOutline_View : LleapBaseSpecialIotUserControl

    {

        protected RequirementsOutline_ViewModel model = new RequirementsOutline_ViewModel();

 

 

        public RequirementsOutline_View()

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
        /// Typed as ICommand, so the property system rejects other values. ScenarioInfoProperty
        /// below is typed object and relies on the callback's as cast instead, which yields null
        /// for a non-ScenarioInfo value.
        /// </summary>
        public static readonly DependencyProperty EditInSimDesignerCommandProperty = DependencyProperty.Register("EditInSimDesignerCommand", typeof(System.Windows.Input.ICommand), typeof(RequirementsOutline_View),

new FrameworkPropertyMetadata(OnEditInSimDesignerCommandChanged));

 

 

        static void OnEditInSimDesignerCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        {

            (o as RequirementsOutline_View).EditInSimDesignerCommand = e.NewValue as System.Windows.Input.ICommand;

        }

 

        public static readonly DependencyProperty ScenarioInfoProperty = DependencyProperty.Register("ScenarioInfo", typeof(object), typeof(RequirementsOutline_View),

 new FrameworkPropertyMetadata(OnScenarioInfoChanged));
        static void OnScenarioInfoChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)

        {

            (o as RequirementsOutline_View).ScenarioInfo = e.NewValue as ScenarioInfo;

        }

 

        public RequirementsOutline_ViewModel Model
        {
            get { return model; }
        }

        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //This is done because a listview inside a listview won't bubble up the scroll in the inner listview
            if (sender is System.Windows.Controls.ListBox && e.Handled == false)
            {
                // Handling the original and raising a copy with the same delta on the logical
                // parent lets the enclosing list scroll. Raising the bubbling event directly does
                // not fire the preview event on this list box again.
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
