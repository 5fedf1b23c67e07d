/*
 * Code-behind for the dynamic events view. It follows its view model's requests to bring an event
 * into view: it highlights the event, expands the containing category when needed, and scrolls to
 * and focuses the event's button once the dispatcher is idle. Clicks on a category border toggle
 * that category's expansion, and size changes set the view model's column count.
 */
using Lleap.Ui.Base.Bases.UserControls;
using System;
using System.Linq;
using System.Windows.Controls;
using ObsaVex;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Interaction logic for DynamicEventsView_View.xaml
	/// </summary>
	public partial class DynamicEventsView_View : LleapBaseSpecialIotUserControl
	{
		/// <summary>
		/// The event this view last highlighted, kept so the next request can clear it; null when
		/// none is highlighted.
		/// </summary>
		private Event_VM previousHighlighted;

		public DynamicEventsView_View()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue != null) {
        (e.OldValue as EventsView_VM).RequestBringEventIntoView -= RequestBringEventIntoView;
      }
      if (e.NewValue != null) {
        (e.NewValue as EventsView_VM).RequestBringEventIntoView -= RequestBringEventIntoView;
        (e.NewValue as EventsView_VM).RequestBringEventIntoView += RequestBringEventIntoView;
      }
		}

    /// <summary>
    /// A null request only clears the current highlight. Events inside dynamic categories get their
    /// category expanded and are highlighted right away, then focused once layout has settled. Other
    /// events are located only after layout has settled.
    /// </summary>
    void RequestBringEventIntoView(EventsView_VM.SearchEvent evnt) {
      if (evnt == null) {
        if (previousHighlighted != null) {
          previousHighlighted.IsHighlighted = false;
          previousHighlighted = null;
        }
        return;
      }

      if (evnt.DynamicCategories != null) {
        foreach (Categories_VM cat in evnt.DynamicCategories) {
          foreach (Category_VM category in cat.Categories) {
            foreach (SubCategory_VM subcategory in category.SubCategories) {
              // Only the first subcategory holding the event is used, since the return below ends
              // the search; if none holds it, nothing is highlighted or scrolled.
              if (subcategory != null && subcategory.Events.Contains(evnt.Event)) {
                category.Expanded = true;

                if (previousHighlighted != null) {
                  previousHighlighted.IsHighlighted = false;
                }
                evnt.Event.IsHighlighted = true;
                previousHighlighted = evnt.Event;

                // Deferred to ApplicationIdle so the expanded category has built its buttons
                // before the lookup; if no button is found, the highlight stays but nothing gets
                // focus.
                Dispatcher.BeginInvoke(
                  new Action(() => {
                    var button = Tools.FindChildWithDataContext<Button>(this, evnt.Event);
                    if (button != null) {
                      button.BringIntoView();
                      Keyboard.Focus(button);
                    }
                  }),
                  DispatcherPriority.ApplicationIdle);
                return;
              }
            }
          }
        }
      }
      else {
        Dispatcher.BeginInvoke(
          new Action(() => {
            var button = Tools.FindChildWithDataContext<Button>(this, evnt.Event);
            // In this branch the highlight moves only when a button is found, so a missed lookup
            // keeps the previous highlight.
            if (button != null) {
              if (previousHighlighted != null) {
                previousHighlighted.IsHighlighted = false;
              }
              previousHighlighted = evnt.Event;
              evnt.Event.IsHighlighted = true;
              button.BringIntoView();
              Keyboard.Focus(button);
            }
          }),
          DispatcherPriority.ApplicationIdle);
      }
    }

    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			LocalClickEventHandler(sender, e);
			FrameworkElement borderClicked = sender as FrameworkElement;
			(borderClicked.DataContext as Category_VM).Expanded = !(borderClicked.DataContext as Category_VM).Expanded;
		}

    private void CheckColumnCount(object sender, SizeChangedEventArgs e)
    {
      var eventsViewVm = (sender as FrameworkElement).DataContext as EventsView_VM;

      // Each column needs 241 units of width, clamped to 1..7: a width of 1000 gives 4 columns,
      // 200 gives 0 raised to 1, and 2000 gives 8 cut to 7.
      var columns = (int)Math.Floor(e.NewSize.Width / 241);
      if (columns < 1)
      {
        columns = 1;
      }
      else if (columns > 7)
      {
        columns = 7;
      }

      eventsViewVm.SetDynamicColumns(columns, false);
    }
  }
}
