/*
 * Attached properties for ListBoxItem that move selection from mouse press to mouse release, so a
 * press followed by a drag does not select. Setting SelectOnRelease to true hooks the item's
 * preview press and release handlers. The press records the pointer position relative to the
 * item's parent in StartPoint. The release compares against that position using SelectAreaLimit,
 * and AllowDeselect decides whether a click on a selected item clears it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

namespace FensaRel.EventViews
{
	public static class SelectBehaviour
	{
		public static readonly DependencyProperty SelectOnReleaseProperty =
			DependencyProperty.RegisterAttached( "SelectOnRelease", typeof( bool ), typeof( SelectBehaviour ), new UIPropertyMetadata( false, SelectOnReleasePropertyChanged ) );
		public static bool GetSelectOnRelease( DependencyObject obj )
		{
			return (bool)obj.GetValue( SelectOnReleaseProperty );
		}
		public static void SetSelectOnRelease( DependencyObject obj, bool value )
		{
			obj.SetValue( SelectOnReleaseProperty, value );
		}

		public static readonly DependencyProperty AllowDeselectProperty =
			DependencyProperty.RegisterAttached( "AllowDeselect", typeof( bool ), typeof( SelectBehaviour ), new UIPropertyMetadata( false ) );
		public static bool GetAllowDeselect( DependencyObject obj )
		{
			return (bool)obj.GetValue( AllowDeselectProperty );
		}
		public static void SetAllowDeselect( DependencyObject obj, bool value )
		{
			obj.SetValue( AllowDeselectProperty, value );
		}

		public static readonly DependencyProperty StartPointProperty =
			DependencyProperty.RegisterAttached( "StartPoint", typeof( Point ), typeof( DragBehavior ), new UIPropertyMetadata( new Point() ) );
		private static Point GetStartPoint( DependencyObject obj )
		{
			return (Point)obj.GetValue( StartPointProperty );
		}
		private static void SetStartPoint( DependencyObject obj, Point value )
		{
			obj.SetValue( StartPointProperty, value );
		}

		public static readonly DependencyProperty SelectAreaLimitProperty =
			DependencyProperty.RegisterAttached( "SelectAreaLimit", typeof( int ), typeof( DragBehavior ), new UIPropertyMetadata( 15 ) );
		private static int GetSelectAreaLimit( DependencyObject obj )
		{
			return (int)obj.GetValue( SelectAreaLimitProperty );
		}

		private static void SelectOnReleasePropertyChanged( DependencyObject dpo, DependencyPropertyChangedEventArgs args )
		{
			var item = dpo as ListBoxItem;
			// Handlers are attached only on a ListBoxItem and only when the new value is true.
			if( item != null && (bool)args.NewValue )
			{
				item.PreviewMouseLeftButtonDown += item_PreviewMouseLeftButtonDown;
				item.PreviewMouseLeftButtonUp += item_PreviewMouseLeftButtonUp;
			}
		}

		private static void item_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			var item = sender as ListBoxItem;
			var allowDeselect = GetAllowDeselect( sender as DependencyObject );
			var startPoint = GetStartPoint( sender as DependencyObject );
			var point = e.GetPosition( item.Parent as UIElement );
			var selectAreaLimit = GetSelectAreaLimit( sender as DependencyObject );

			// Both axes must move less than the limit: from (10,10) to (20,30) the Y change of 20
			// is not under 15, so the release is taken as a drag and the selection is left alone.
			if( Math.Abs( startPoint.X - point.X ) < selectAreaLimit && Math.Abs( startPoint.Y - point.Y ) < selectAreaLimit )
			{
				if( item.IsSelected )
				{
					if( allowDeselect )
					{
						item.IsSelected = false;
					}
					else
					{
						// Without AllowDeselect, a click on a selected item keeps it selected.
						item.IsSelected = true;
					}
				}
				else
				{
					item.IsSelected = true;
				}
			}
		}

		private static void item_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			var item = sender as ListBoxItem;
			SetStartPoint( sender as DependencyObject, e.GetPosition( item.Parent as UIElement ) );
			// Marking the press handled stops the ListBox from selecting the item on press, so
			// selection depends on the release check alone.
			e.Handled = true;
		}
	}
}
