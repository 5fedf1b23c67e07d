/*
 * Code-behind for the events view, tying the layout to its EventsView_VM. When the data context
 * changes it moves its RequestBringEventIntoView subscription to the new view model, which then
 * selects an event's category, highlights the event and scrolls its button into view once the UI
 * is idle. After each layout pass it looks up the category scroller, category list and down arrow
 * by name in the visual tree, re-hooking their handlers so each stays attached once. It then
 * slides the arrow under the selected category and turns mouse-wheel motion over the list into
 * horizontal scrolling. AddCommentMessage is a small holder for comment text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zalrevel.ScenarioFileLib;
using FensaRel.ViewModels;
using SapsCommonResources;
using Lleap.Ui.Base.Bases.UserControls;
using ObsaVex;

namespace FensaRel.EventViews
{
    public class AddCommentMessage
    {
        public string Comment { get; set; }

        public AddCommentMessage()
        {
            
        }
    }

    public partial class EventsView_View : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Both fields are null until a layout pass finds the named elements, and the arrow handler
        /// does nothing while either is missing.
        /// </summary>
        private FrameworkElement downArrowGrid;
        private ListBox categoryList;

        public EventsView_View()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            LayoutUpdated += new EventHandler(EventsView_View_LayoutUpdated);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous view model so it can no longer drive this view; the cast
            // throws if the context is not an EventsView_VM.
            if (e.OldValue != null)
            {
                ((EventsView_VM)e.OldValue).RequestBringEventIntoView -= RequestBringEventIntoView;
            }

            // Removing before adding keeps a single subscription even if the same view model is
            // assigned again.
            if (e.NewValue != null)
            {
                ((EventsView_VM)e.NewValue).RequestBringEventIntoView -= RequestBringEventIntoView;
                ((EventsView_VM)e.NewValue).RequestBringEventIntoView += RequestBringEventIntoView;
            }
        }

        /// <summary>
        /// Layout updates fire often, so the named elements are looked up again each time, and each
        /// handler is removed before being added so repeated passes never stack duplicates.
        /// </summary>
        void EventsView_View_LayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                ScrollViewer scroll = GetDescendantFromName(this, "categoryScroller") as ScrollViewer;
                categoryList = GetDescendantFromName(this, "categoryList") as ListBox;

                downArrowGrid = GetDescendantFromName(this, "downArrow");

                if (scroll != null)
                {
                    try
                    {
                        scroll.ScrollChanged -= this.categoryScroller_ScrollChanged;
                    }
                    catch { }
                    scroll.ScrollChanged += this.categoryScroller_ScrollChanged;
                }
                if (categoryList != null)
                {
                    try
                    {
                        categoryList.SelectionChanged -= this.categoryList_SelectionChanged;
                    }
                    catch { }
                    categoryList.SelectionChanged += this.categoryList_SelectionChanged;

                    try
                    {
                        categoryList.LayoutUpdated -= this.categoryList_LayoutChanged;
                    }
                    catch { }
                    categoryList.LayoutUpdated += this.categoryList_LayoutChanged;
                }
                
            }
            catch{}
        }

        private void categoryList_LayoutChanged(object sender, EventArgs e)
        {
            // The arrow handler ignores its event arguments, so null is passed.
            categoryScroller_ScrollChanged(sender, null);
        }

        private void categoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            categoryScroller_ScrollChanged(sender, null);
        }

        private void categoryScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (downArrowGrid != null && categoryList != null)
                {
                    // A container that has not been generated, for example one that is virtualized
                    // away, yields null, and the arrow stays where it is.
                    FrameworkElement selectedContainer = categoryList.ItemContainerGenerator.ContainerFromItem(categoryList.SelectedItem) as FrameworkElement;
                    if(selectedContainer != null && categoryList.IsVisible)
                    {
                        Point categoryPoint = categoryList.PointToScreen(new Point(0, 0));
                        Point selectedPoint = selectedContainer.PointToScreen(new Point(0, 0));

                        // The arrow's left margin is the selected item's horizontal distance from
                        // the list's left edge: a list at screen x 100 and an item at x 340 give a
                        // margin of 240.
                        downArrowGrid.Margin = new Thickness(selectedPoint.X - categoryPoint.X, 0, 0, 0);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Depth-first search that checks each child's name before descending into it and returns
        /// the first match; children that are not FrameworkElements are skipped along with their
        /// subtrees.
        /// </summary>
        public static FrameworkElement GetDescendantFromName(DependencyObject parent, string name)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count < 1)
            {
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                FrameworkElement frameworkElement = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (frameworkElement != null)
                {
                    if (frameworkElement.Name == name)
                    {
                        return frameworkElement;
                    }

                    frameworkElement = GetDescendantFromName(frameworkElement, name);
                    if (frameworkElement != null)
                    {
                        return frameworkElement;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Remembers the last highlighted event so that only one event is highlighted at a time.
        /// </summary>
        private Event_VM previousHighlighted;

        private void RequestBringEventIntoView(EventsView_VM.SearchEvent evnt)
        {
            // A null request only clears the current highlight.
            if (evnt == null)
            {
                if (previousHighlighted != null)
                {
                    previousHighlighted.IsHighlighted = false;
                    previousHighlighted = null;
                }
                return;
            }

            // The category is selected first so that its events get rendered before the button is
            // searched for.
            if (evnt.Category != null)
            {
                evnt.Category.IsSelected = true;
                ((EventsView_VM)DataContext).Categories.SelectedCategory = evnt.Category;
            }

            // Deferring to ApplicationIdle lets pending layout and rendering finish, so the
            // event's button exists by the time the search runs.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // If no button has the event as its data context, nothing changes and the earlier
                // highlight stays.
                Button button = FensaRel.Tools.FindChildWithDataContext<Button>(this, evnt.Event);
                if (button != null)
                {
                    if (previousHighlighted != null)
                    {
                        previousHighlighted.IsHighlighted = false;
                    }
                    previousHighlighted = evnt.Event;
                    evnt.Event.IsHighlighted = true;
                    button.BringIntoView();
                    Keyboard.Focus(button);
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void categoryList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ListBox categories = sender as ListBox;
            if (categories == null) { return; } // Safety
            // Expects the ListBox template's first child to be a border whose first child is the
            // ScrollViewer; any other shape leaves the wheel unhandled here.
            DependencyObject border = VisualTreeHelper.GetChild(categories, 0);
            if (border == null) { return; } // Safety
            DependencyObject scrollViewer = VisualTreeHelper.GetChild(border, 0);
            if (scrollViewer == null) { return; } // Safety
            ScrollViewer sv = scrollViewer as ScrollViewer;
            if (sv == null) { return; } // Safety

            // Wheel up (positive Delta) scrolls left and wheel down scrolls right; a Delta of 120
            // moves the offset back by 120.
            var offset = -e.Delta;

            if (offset < 0)
            {
                // Clamps at the left end when the step would reach or pass zero.
                if (sv.HorizontalOffset + offset > 0)
                {
                    sv.ScrollToHorizontalOffset(sv.HorizontalOffset + offset);
                }
                else
                {
                    sv.ScrollToLeftEnd();
                }
            }
            else
            {
                // Clamps at the right end once the step would reach the extent width.
                if (sv.ExtentWidth > sv.HorizontalOffset + offset)
                {
                    sv.ScrollToHorizontalOffset(sv.HorizontalOffset + offset);
                }
                else
                {
                    sv.ScrollToRightEnd();
                }
            }
        }
    }
}
