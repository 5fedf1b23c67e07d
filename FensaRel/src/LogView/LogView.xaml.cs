using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SapsCommonResources;
using System.Windows.Data;
using System.Windows.Media;

namespace FensaRel.LogView
{
    public class LogEventTranslation_CV : IMultiValueConverter
    {

        /// <summary>
        /// values[0] is the SessionResources, values[1] is the text id, and values[2] holds
        /// optional arguments. A missing resource or id yields null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SessionResources resources = values[0] as SessionResources;

            string msg = null;
            if (values[1] != null)
            {
                msg = values[1].ToString();
            }

            if ((resources == null) ||
                (msg == null))
            {
                return null;
            }

            string textId = msg;
            string arguments = null;

            if (values.Length > 2)
            {
                arguments = values[2] as string;
            }

            string translation = "";
            if (resources.Translate(textId, arguments, out translation))
            {
                return translation;
            }
            // If no translation is found, the raw text id is shown instead of nothing.
            return msg;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: nothing is converted back.
            return null;
        }
    }

    /// <summary>
    /// Shows event from training log by utilizing LogItem_TS, Grid and ListBox
    /// </summary>
    public partial class LogView : Lleap.Ui.Base.Bases.UserControls.LleapBaseUserControl
    {
        LogElements_VM vm;
        public LogView(LogElements_VM viewModel)
        {
            InitializeComponent();

            vm = viewModel;

            // Lets the view model request a scroll to the newest entry.
            vm.ScrollToBottomEvent += () =>
            {
                scrollListBoxToBottom(listbox);
            };
        }

        /// <summary>
		/// SelectionChanged event that scrolls the listbox to the selected item - if in overflow.
        /// </summary>
        private void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listbox.ScrollIntoView(listbox.SelectedItem);
        }

        /// <summary>
        /// SourceUpdated event that scrolls the listbox to bottom.
        /// </summary>
        private void listbox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            scrollListBoxToBottom(sender);
        }

        /// <summary>
		/// Loaded event that scrolls the listbox to the bottom.
        /// </summary>
        private void listbox_Loaded(object sender, RoutedEventArgs e)
        {
            scrollListBoxToBottom(sender);
        }

        /// <summary>
        /// Mouse up event that open the composite if the polyline have been clicked.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click on the polyline toggles the composite open or closed. A click elsewhere on a
            // gradeable item opens the grading menu.
            if (sender is Grid &&
                (sender as Grid).DataContext is LogElementBase_VM)
            {
                if (e.OriginalSource is System.Windows.Shapes.Polyline)
                {
                    LogElementBase_VM logEventComposite = ((sender as Grid).DataContext as LogElementBase_VM);
                    logEventComposite.IsOpen = !logEventComposite.IsOpen;
                }
                else if (((sender as Grid).DataContext as LogElementBase_VM).IsGradeable)
                {
                    // Workaround fix for the problem with lost focus when on touch screen
                    (sender as Grid).ContextMenu.DataContext = (sender as Grid).DataContext as LogElementBase_VM;
                    (sender as Grid).ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Touch up event that opens the context menu of a gradeable item.
        /// </summary>
        private void Grid_TouchUp(object sender, TouchEventArgs e)
        {
            // Matches the mouse handler for gradeable items; a touch on the polyline does not open
            // the menu.
            if (sender is Grid &&
                (sender as Grid).DataContext is LogElementBase_VM &&
                ((sender as Grid).DataContext as LogElementBase_VM).IsGradeable &&
                !(e.OriginalSource is System.Windows.Shapes.Polyline))
            {
                // Workaround fix for the problem with lost focus when on touch screen
                (sender as Grid).ContextMenu.DataContext = (sender as Grid).DataContext as LogElementBase_VM;
                (sender as Grid).ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Method that scrolls the listbox to the bottom. This methohid is called when the listbox have
        /// been updated.
        /// </summary>
        private void scrollListBoxToBottom(object sender)
        {
            // Non-ListBox senders give null here, so no scroll happens.
            var scrollViewer = FindScrollViewer(sender as ListBox);

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToEnd();
            }
        }

        /// <summary>
        /// A breadth-first search of the visual tree that returns the ScrollViewer nearest to root,
        /// or null if there is none or the template has not been applied yet.
        /// </summary>
        private static ScrollViewer FindScrollViewer(DependencyObject root)
        {
            var toVisit = new Queue<DependencyObject>(new[] { root });
            while (toVisit.Count > 0)
            {
                var current = toVisit.Dequeue();
                var scrollViewer = current as ScrollViewer;

                if (scrollViewer != null)
                {
                    return scrollViewer;
                }

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    toVisit.Enqueue(VisualTreeHelper.GetChild(current, i));
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Handles how the items are viewed in the Training Log.
    /// </summary>
    public class LogItem_TS : System.Windows.Controls.DataTemplateSelector
    {
        /// <summary>
        /// Picks the template for each log entry type; any other type, or no container, gets null
        /// and therefore the default template.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null)
            {
                // The first matching type wins, so a subclass of an earlier type gets that earlier
                // template.
                if (item is LogElementEvent_VM)
                {
                    return element.FindResource("LogItemEvent_DT") as DataTemplate;
                }
                if (item is LogElementParameters_VM)
                {
                    return element.FindResource("LogItemParameters_DT") as DataTemplate;
                }
                if (item is LogElementComposite_VM)
                {
                    return element.FindResource("LogItemComposite_DT") as DataTemplate;
                }
                if (item is LogElementDrug_VM)
                {
                    return element.FindResource("LogItemDrugEvent_DT") as DataTemplate;
                }
                if (item is LogElementComment_VM)
                {
                    return element.FindResource("LogItemComment_DT") as DataTemplate;
                }
                if (item is LogElementInstructorFeedback_VM)
                {
                    return element.FindResource("LogItemInstructorFeedback_DT") as DataTemplate;
                }
            }
            return null;
        }
    }
}
