/*
 * Lets the user reorder the states list by dragging one item onto another. The constructor hooks
 * mouse-move on the list and extends the item container style so that each item accepts drops,
 * records the press point on left-button down, and handles drops. Mouse-move starts a drag once
 * the pointer has moved past the system drag threshold from that press point, carrying the item's
 * data context. The drop handler turns the source and target items into list indexes and passes
 * them to the view model's DragDropStatesEx.
 */
using System.Windows.Controls;
using System.Windows.Media;
using FensaRel.ThemeView.ViewModels;
using Lleap.Ui.Base.Bases.UserControls;
using System.Windows.Input;
using System.Windows;
using System;

namespace FensaRel.ThemeView
{
    public partial class StatesView_View : LleapBaseSpecialIotUserControl
    {
        private Point _dragStartPoint;

        public StatesView_View()
        {
            InitializeComponent();
            StatesList.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(this.StatesListBox_PreviewMouseMove);
            var currentStyle = StatesList.ItemContainerStyle;
            // Setting AllowDrop through the container style makes every generated ListBoxItem a
            // drop target, which the Drop event setter below depends on.
            currentStyle.Setters.Add(new Setter(AllowDropProperty, true));
            currentStyle.Setters.Add(
                new EventSetter(PreviewMouseLeftButtonDownEvent,
                    new MouseButtonEventHandler(StatesListBoxItem_PreviewMouseLeftButtonDown)));
            currentStyle.Setters.Add(new EventSetter(DropEvent, new DragEventHandler(StatesListBoxItem_Drop)));
            StatesList.ItemContainerStyle = currentStyle;
        }

        /// <summary>
        /// A value of -1 means no index; the fields are reset to -1 after a completed move.
        /// </summary>
        private int dragIndex = -1;
        private int dropIndex = -1;

        private void StatesListBoxItem_Drop(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                ThemeStateInfo_VM sourceItem = e.Data.GetData(typeof(ThemeStateInfo_VM)) as ThemeStateInfo_VM;
                ThemeStateInfo_VM target = ((ListBoxItem)(sender)).DataContext as ThemeStateInfo_VM;

                // IndexOf gives -1 when the dragged data is not a ThemeStateInfo_VM (the as-cast
                // yields null) or is not in this list, so the check below ignores such drops as
                // well as drops onto the same item.
                dragIndex = StatesList.Items.IndexOf(sourceItem);
                dropIndex = StatesList.Items.IndexOf(target);

                if (dropIndex >= 0 && dragIndex >= 0 && dragIndex != dropIndex)
                {
                    (DataContext as ThemeView_VM).DragDropStatesEx(dragIndex, dropIndex);
                    dragIndex = -1;
                    dropIndex = -1;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree recursively until it meets an element of type T, returning null
        /// at the root; a press on a TextBlock inside an item therefore resolves to that item's
        /// ListBoxItem.
        /// </summary>
        private T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {

            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            if (parentObject is T parent)
            {
                return parent;
            }

            return FindVisualParent<T>(parentObject);
        }

        private void StatesListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _dragStartPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The drag starts only past the system minimum drag distance on either axis; if
                // that distance were 4, a move of 5 horizontally would start it and a move of 3
                // would not.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Get the dragged ListViewItem
                    ListBoxItem listViewItem = FindVisualParent<ListBoxItem>((DependencyObject)e.OriginalSource);

                    if (listViewItem != null)
                    {
                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(listViewItem, listViewItem.DataContext, DragDropEffects.Move);
                    }
                }
            }
        }

        private void StatesListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press point in the same coordinate space that mouse-move uses, so the
            // distance check measures movement from where the button went down.
            _dragStartPoint = e.GetPosition(null);
        }
    }
}
