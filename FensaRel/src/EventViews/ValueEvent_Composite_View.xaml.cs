/*
 * Code-behind for the composite value event view. A preview mouse handler selects the event and
 * runs its edit command when an element named EventEditClicker or val is clicked, and loading
 * passes the control with 400 and 600 to ValueEvent_View_Helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for ValueEvent_Composite_View.xaml
	/// </summary>
	public partial class ValueEvent_Composite_View : LleapBaseUserControl
	{
		public ValueEvent_Composite_View()
		{
			InitializeComponent();
		}

		private void ContentControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;

			if (frameworkElement != null)
			{
				if (frameworkElement.Name.Equals("EventEditClicker") || frameworkElement.Name.Equals("val"))
				{
					Object dataContext = frameworkElement.DataContext;
					if (dataContext != null && dataContext is ValueEvent_VM)
					{
						(dataContext as ValueEvent_VM).IsSelected = true;
						(dataContext as ValueEvent_VM).EditValueCommand.Execute(null);

						// Clearing and restoring DataContext makes the element's bindings re-read
						// the edited view model; marking the event handled stops the click from
						// going further.
						Object tempDataContext = frameworkElement.DataContext;
						frameworkElement.DataContext = null;
						frameworkElement.DataContext = tempDataContext;
						e.Handled = true;
					}
				}
			}

		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			ValueEvent_View_Helper.UserControl_Loaded(this, 400, 600);
		}
	}
}
