/*
 * Sizes, centres and locks the dialog that hosts a value-event view, and makes its video or sound
 * element toggle play and pause on load and on click. It also provides attached behaviours that
 * scroll a list box to newly changed items, declare a Grid's rows and columns by count with chosen
 * star-sized indexes, and fade a named overlay when a button is clicked. UserControl_Loaded walks
 * up to the enclosing DialogView, grows the passed-in width and height estimates from item counts,
 * text lengths and media size, then clamps them to the owner window's screen. The static isPlaying
 * flag is shared by every media element this helper wires.
 */
using Lleap.Ui.Base.Bases;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using FensaRel.Framework.Internal;
using System.Windows.Interop;
using System.Linq;

namespace FensaRel.EventViews
{
    public partial class ValueEvent_Resources : LleapBaseResourceDictionary
    {
        public ValueEvent_Resources()
        {
        }
    }

	public class ValueEvent_View_Helper
	{
		/// <summary>
		/// One play/pause flag for all media elements wired here, not one per element; the Loaded,
		/// Ended and click handlers all read or flip it.
		/// </summary>
		private static bool isPlaying = false;

		public static void UserControl_Loaded(UserControl uc, double wantedHeight, double wantedWidth)
		{
			ValueEvent_VM contextModel = uc.DataContext as ValueEvent_VM;
			if (((uc.DataContext is ValueEvent_Enum_VM) || (uc.DataContext is ValueEvent_Composite_VM)) ||
				((contextModel.ImageMedia != null) || (contextModel.BrowserMedia != null) || (contextModel.VideoSoundMedia != null)))
			{
				DialogView dialog = null;
				// The dialog is found by walking logical Parent links upward; if no DialogView
				// ancestor exists, nothing is resized.
				if (uc.Parent != null)
				{
					FrameworkElement parent = uc.Parent as FrameworkElement;
					while ((parent != null) && !(parent is DialogView)) { parent = parent.Parent as FrameworkElement; }

					if ((parent != null) && (parent is DialogView))
						dialog = parent as DialogView;
				}

				if (dialog != null)
				{
					if (uc.DataContext is ValueEvent_Enum_VM)
					{
						int itemAmount = ((ValueEvent_Enum_VM)uc.DataContext).Values.Count;
						// The first four rows fit the base height; each extra row adds 48. With 7
						// values, 3 × 48 = 144 is added to both the dialog and the estimate.
						if (itemAmount > 4)
						{
							// A height of each item: 48px
							dialog.Height += (itemAmount - 4) * 48;
							wantedHeight += (itemAmount - 4) * 48;
							// MinHeight is raised so the new height is not shrunk back; the final
							// size is fixed again further down.
							dialog.MinHeight = dialog.Height;
						}
					}
					else if (uc.DataContext is ValueEvent_Composite_VM)
					{
						int compositeSubItemAmount = ((ValueEvent_Composite_VM)uc.DataContext).SubEvents.Count;
						if (compositeSubItemAmount > 4)
						{
							// A height of each item: 48px
							dialog.Height += (compositeSubItemAmount - 4) * 48;
							wantedHeight += (compositeSubItemAmount - 4) * 48;
							dialog.MinHeight = dialog.Height;
						}
					}

					// A long Id or explanation widens the estimate by 160, applied once even if
					// both are long.
					if ((contextModel.Id.Length > 30) || ((contextModel.Explanation != null) && (contextModel.Explanation.Length > 60)))
						wantedWidth += 160;

					// Estimate what space from Id
					if (contextModel.Id.Length > 50)
						wantedHeight += (35 * (int)(contextModel.Id.Length / 50));

					// Estimate what space from explanation
					if ((contextModel.Explanation != null) && (contextModel.Explanation.Length > 60))
						wantedHeight += (24 * (int)(contextModel.Explanation.Length / 60));

					if ((contextModel.ImageMedia != null) || (contextModel.BrowserMedia != null) || (contextModel.VideoSoundMedia != null))
					{
						// A 20 px margin is kept on each side of the media. With wantedWidth 500
						// and MediaWidth 480, 480 > 460, so the width becomes 520.
						if (contextModel.MediaWidth > wantedWidth - 40)
							wantedWidth = contextModel.MediaWidth + 40;

						wantedHeight += contextModel.MediaHeight;
					}

					// The screen is taken from the owner window's handle, so the clamp uses the
					// monitor the owner is on.
					var dialogScreen = System.Windows.Forms.Screen.FromHandle((new System.Windows.Interop.WindowInteropHelper(dialog.Owner)).Handle);
					wantedWidth = Math.Min(wantedWidth, dialogScreen.Bounds.Width);
					wantedHeight = Math.Min(wantedHeight, dialogScreen.Bounds.Height);
					// Setting Min, Max and the value to the same number fixes the size, so the
					// user cannot resize the dialog.
					dialog.Width = dialog.MinWidth = dialog.MaxWidth = wantedWidth;
					dialog.Height = dialog.MinHeight = dialog.MaxHeight = wantedHeight;

					if (dialog.ResizeMode != System.Windows.ResizeMode.NoResize)
						dialog.ResizeMode = System.Windows.ResizeMode.NoResize;

					if (contextModel.VideoSoundMedia != null)
					{
						// The "mediaHolder" element is located by a depth-first search of the
						// visual tree, matching on exact type and name.
						System.Windows.Controls.MediaElement me = FindControl<System.Windows.Controls.MediaElement>(uc, typeof(System.Windows.Controls.MediaElement), "mediaHolder");
						// Handlers are removed before being added so that running Loaded again
						// leaves exactly one subscription of each.
						me.Loaded -= MediaHolder_Loaded;
						me.MediaEnded -= MediaHolder_Ended;
						me.MouseLeftButtonUp -= MediaHolder_MouseLeftButtonUp;
						me.MediaFailed -= MediaHolder_Failed;

						me.Loaded += MediaHolder_Loaded;
						me.MediaEnded += MediaHolder_Ended;
						me.MouseLeftButtonUp += MediaHolder_MouseLeftButtonUp;
						me.MediaFailed += MediaHolder_Failed;
					}

					if (!dialog.AllowsTransparency)
					{
						// Only opaque dialogs are recentred. The position comes from the screen's
						// bounds size alone: with a height of 1080 and a dialog of 600, Top
						// becomes 240.
						if (dialog.Top != ((dialogScreen.Bounds.Height - dialog.Height) / 2))
							dialog.Top = (dialogScreen.Bounds.Height - dialog.Height) / 2;

						if (dialog.Left != (dialogScreen.Bounds.Width - dialog.Width) / 2)
							dialog.Left = (dialogScreen.Bounds.Width - dialog.Width) / 2;
					}
				}
			}
		}

		//On media ended, reset position and pause
		private static void MediaHolder_Ended(object sender, RoutedEventArgs e)
		{
			((MediaElement)sender).Position = TimeSpan.FromSeconds(0);
			((MediaElement)sender).Pause();
			isPlaying = false;
		}

		/// <summary>
		/// Clearing the flag and then toggling means the media always starts playing as soon as it
		/// loads.
		/// </summary>
		private static void MediaHolder_Loaded(object sender, RoutedEventArgs e)
		{
			isPlaying = false;
			MediaHolder_MouseLeftButtonUp(sender, null);
		}

		/// <summary>
		/// Failures are caught here and ignored, so a broken media source leaves the dialog open
		/// without playback.
		/// </summary>
		private static void MediaHolder_Failed(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Each click flips between play and pause according to the shared flag, not the element's
		/// actual state.
		/// </summary>
		private static void MediaHolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			MediaElement me = sender as MediaElement;
			if (isPlaying)
				me.Pause();
			else
				me.Play();

			isPlaying = !isPlaying;
		}

		/// <summary>
		/// Returns the first element in depth-first order whose runtime type equals targetType
		/// exactly (subclasses do not match) and whose Name equals ControlName. T must be
		/// assignable from targetType for the cast to succeed.
		/// </summary>
		public static T FindControl<T>(UIElement parent, System.Type targetType, string ControlName) where T : FrameworkElement
		{
			if (parent == null)
				return null;

			if (parent.GetType() == targetType && ((T)parent).Name == ControlName)
				return (T)parent;

			T result = null;
			int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < count; i++)
			{
				// Each visual child is cast to UIElement before recursing; the search stops at the
				// first non-null result.
				result = FindControl<T>((UIElement)System.Windows.Media.VisualTreeHelper.GetChild(parent, i), targetType, ControlName);
				if (result != null)
					break;
			}
			return result;
		}
	}

	#region Auto scrolling list

	/// <summary>
	/// Solution to:
	/// http://stackoverflow.com/questions/1252396/how-do-i-scroll-a-wpf-listview-to-its-bottom-automatically
	/// </summary>
	class AutoScrollBehaviour : DependencyObject
	{
		/// <summary>
		/// Attached bool that, when it changes, subscribes or unsubscribes a scroll handler on the
		/// list box's source collection.
		/// </summary>
		public static readonly DependencyProperty ScrollToLastProperty =
			DependencyProperty.RegisterAttached("ScrollToLast", typeof(bool), typeof(AutoScrollBehaviour), new UIPropertyMetadata(false, OnIsAutoscrollChanged));

		/// <summary>
		/// Private attached slot that holds the exact delegate that was subscribed, so disabling
		/// can remove that same instance.
		/// </summary>
		private static readonly DependencyProperty ScrollHandlerProperty =
			DependencyProperty.RegisterAttached("ScrollHandler", typeof(NotifyCollectionChangedEventHandler), typeof(AutoScrollBehaviour), new UIPropertyMetadata(null));


		public static bool GetScrollToLast(DependencyObject obj)
		{
			return (bool)obj.GetValue(ScrollToLastProperty);
		}

		public static void SetScrollToLast(DependencyObject obj, bool value)
		{
			obj.SetValue(ScrollToLastProperty, value);
		}

		/// <summary>
		/// The change callback casts the target to ListBox, so this property is meant only for list
		/// boxes whose source collection raises change notifications.
		/// </summary>
		public static void OnIsAutoscrollChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
		{
			bool enabled = (bool)e.NewValue;

			ListBox lb = dpo as ListBox;
			ItemCollection ic = lb.Items;

			// Notifications are taken from the underlying source collection, not from the
			// ItemCollection view.
			INotifyCollectionChanged cc = ic.SourceCollection as INotifyCollectionChanged;

			// A new lambda is built on every change; it captures the list box and its items so
			// later collection events can pick an item and scroll to it.
			NotifyCollectionChangedEventHandler ch = (s1, e1) =>
						{
							object item = null;

							// Determine what the new item is, if any.
							switch (e1.Action)
							{
								case NotifyCollectionChangedAction.Add:
								case NotifyCollectionChangedAction.Move:
									// For Add and Move, the last item in NewItems is the scroll
									// target.
									item = e1.NewItems[e1.NewItems.Count - 1];
									break;
								case NotifyCollectionChangedAction.Remove:
									if (ic.Count < e1.OldStartingIndex)
										item = ic[e1.OldStartingIndex - 1]; // last item was deleted
									else if (ic.Count > 0)
										item = ic[0];
									break;
								case NotifyCollectionChangedAction.Reset:
									// After a Reset, the first remaining item, if any, becomes the
									// target; an empty list yields no target and no scroll.
									if (ic.Count > 0)
										item = ic[0];
									break;
							}

							bool atBottom = true;
							// When OnlyKeepScrollAtBottom is set, scrolling happens only if the
							// ScrollViewer's vertical offset equals its scrollable height at the
							// moment of the event.
							if (GetOnlyKeepScrollAtBottom(dpo))
							{
								var scrollViewer = GetVisualChild<ScrollViewer>(lb);
								if (scrollViewer != null)
								{
									atBottom = (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight);
								}
							}

							if (item != null)
							{
								// With DontScrollIfSelected set, a list with a selected item is
								// left where it is.
								if (GetDontScrollIfSelected(dpo))
								{
									if (lb.SelectedItem == null && atBottom)
									{
										// The current item is moved first, then the item is
										// brought into view, and the layout is forced to update so
										// the scroll takes effect immediately.
										ic.MoveCurrentTo(item);
										lb.ScrollIntoView(item);
										lb.UpdateLayout();
									}
								}
								else
								if (atBottom)
								{
									ic.MoveCurrentTo(item);
									lb.ScrollIntoView(item);
									lb.UpdateLayout();
								}
							}
						};

			if (enabled)
			{
				cc.CollectionChanged += ch;
				lb.SetValue(ScrollHandlerProperty, ch);
			}
			else
			{
				// Removing uses the stored delegate, because the lambda built in this call is a
				// different instance from the one that was subscribed.
				NotifyCollectionChangedEventHandler old = lb.GetValue(ScrollHandlerProperty) as NotifyCollectionChangedEventHandler;
				if (old != null)
				{
					cc.CollectionChanged -= old;
					lb.ClearValue(ScrollHandlerProperty);
				}
			}
		}

		#region DontScrollIfSelected Attached Property

		public static readonly DependencyProperty DontScrollIfSelectedProperty =
			DependencyProperty.RegisterAttached("DontScrollIfSelected", typeof(bool), typeof(AutoScrollBehaviour), new UIPropertyMetadata(false));

		/// <summary>
		/// Aktiverar funktionen att inte automatiskt rulla listan om någon rad
		/// redan är vald 
		/// </summary>
		public static bool GetDontScrollIfSelected(DependencyObject obj)
		{
			return (bool)obj.GetValue(DontScrollIfSelectedProperty);
		}

		public static void SetDontScrollIfSelected(DependencyObject obj, bool value)
		{
			obj.SetValue(DontScrollIfSelectedProperty, value);
		}

		#endregion
		#region OnlyKeepScrollAtBottom Attached Property

		public static readonly DependencyProperty OnlyKeepScrollAtBottomProperty =
			DependencyProperty.RegisterAttached("OnlyKeepScrollAtBottom", typeof(bool), typeof(AutoScrollBehaviour), new UIPropertyMetadata(false));

		/// <summary>
		/// Aktiverar funktionen att endast flytta scrollningen till botten om
		/// den redan är där
		/// </summary>
		public static bool GetOnlyKeepScrollAtBottom(DependencyObject obj)
		{
			return (bool)obj.GetValue(OnlyKeepScrollAtBottomProperty);
		}

		public static void SetOnlyKeepScrollAtBottom(DependencyObject obj, bool value)
		{
			obj.SetValue(OnlyKeepScrollAtBottomProperty, value);
		}

		#endregion

		/// <summary>
		/// Depth-first search that returns the first descendant of type T, or null when there is
		/// none.
		/// </summary>
		private static T GetVisualChild<T>(UIElement parent) where T : UIElement
		{
			T child = default(T);

			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < numVisuals; i++)
			{
				UIElement v = (UIElement)VisualTreeHelper.GetChild(parent, i);
				child = v as T;
				if (child == null)
				{
					child = GetVisualChild<T>(v);
				}
				if (child != null)
				{
					break;
				}
			}

			return child;
		}
	}

	#endregion

	/// <summary>
	/// Lets WPF XAML developers define the number of rows and columns in a Grid.
	/// Rows get automatic height; rows and columns listed by index in StarRows
	/// or StarColumns (comma separated) get star-sizing.
	/// </summary>
	public class GridHelpers
	{
		#region "Dependency Properties"
		/// <summary>
		/// A default of -1 means unset; the change callback ignores negative counts.
		/// </summary>
		public static readonly DependencyProperty RowCountProperty =
	 DependencyProperty.RegisterAttached("RowCount", typeof(int), typeof(GridHelpers), new PropertyMetadata(-1, RowCountChanged));

		/// <summary>
		/// Read only while columns are being built, so it must be set before ColumnCount to take
		/// effect; later changes do not rebuild the columns.
		/// </summary>
		public static readonly DependencyProperty MinWidthProperty =
	 DependencyProperty.RegisterAttached("MinWidth", typeof(int), typeof(GridHelpers), new PropertyMetadata(-1));

		public static readonly DependencyProperty ColumnCountProperty =
	 DependencyProperty.RegisterAttached("ColumnCount", typeof(int), typeof(GridHelpers), new PropertyMetadata(-1, ColumnCountChanged));

		public static readonly DependencyProperty StarRowsProperty =
DependencyProperty.RegisterAttached("StarRows", typeof(string), typeof(GridHelpers), new PropertyMetadata(string.Empty, StarRowsChanged));

		public static readonly DependencyProperty StarColumnsProperty =
DependencyProperty.RegisterAttached("StarColumns", typeof(string), typeof(GridHelpers), new PropertyMetadata(string.Empty, StarColumnsChanged));
		#endregion

		#region "Get Set Accessors"
		public static int GetRowCount(DependencyObject obj)
		{
			return (int)obj.GetValue(RowCountProperty);
		}

		public static void SetRowCount(DependencyObject obj, int value)
		{
			obj.SetValue(RowCountProperty, value);
		}
		#endregion

		public static void RowCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			// Existing rows are discarded and rebuilt as Auto rows, so star sizing has to be
			// reapplied after every rebuild.
			if (!(obj is Grid) || (int)e.NewValue < 0) return;

			var grid = (Grid)obj;

			grid.RowDefinitions.Clear();

			for (int i = 0; i < (int)e.NewValue; i++)
				grid.RowDefinitions.Add(
						new RowDefinition { Height = GridLength.Auto });

			// StarRows is applied again because Clear dropped any star heights set earlier; this
			// makes the order in which StarRows and RowCount are set irrelevant.
			SetStarRows(grid);
		}

		public static int GetMinWidth(DependencyObject obj)
		{
			return (int)obj.GetValue(MinWidthProperty);
		}

		public static void SetMinWidth(DependencyObject obj, int value)
		{
			obj.SetValue(MinWidthProperty, value);
		}

		public static int GetColumnCount(DependencyObject obj)
		{
			return (int)obj.GetValue(ColumnCountProperty);
		}

		public static void SetColumnCount(DependencyObject obj, int value)
		{
			obj.SetValue(ColumnCountProperty, value);
		}

		public static void ColumnCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (!(obj is Grid) || (int)e.NewValue < 0) return;

			// Every new column gets this MinWidth; with the default of -1 unchanged, -1 is
			// assigned as each column's MinWidth.
			int minWidth = GetMinWidth(obj);

			var grid = (Grid)obj;

			grid.ColumnDefinitions.Clear();

			for (int i = 0; i < (int)e.NewValue; i++)
				grid.ColumnDefinitions.Add(
						new ColumnDefinition { MinWidth = minWidth });

			SetStarColumns(grid);
		}

		#region Star rows and columns
		public static string GetStarRows(DependencyObject obj)
		{
			return (string)obj.GetValue(StarRowsProperty);
		}

		public static void SetStarRows(DependencyObject obj, string value)
		{
			obj.SetValue(StarRowsProperty, value);
		}

		public static void StarRowsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			// An empty value returns early, so clearing StarRows does not turn rows that are
			// already star-sized back to Auto.
			if (!(obj is Grid) || string.IsNullOrEmpty(e.NewValue.ToString())) return;

			SetStarRows((Grid)obj);
		}

		public static string GetStarColumns(DependencyObject obj)
		{
			return (string)obj.GetValue(StarColumnsProperty);
		}

		public static void SetStarColumns(DependencyObject obj, string value)
		{
			obj.SetValue(StarColumnsProperty, value);
		}

		public static void StarColumnsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (!(obj is Grid) || string.IsNullOrEmpty(e.NewValue.ToString())) return;

			SetStarColumns((Grid)obj);
		}

		private static void SetStarColumns(Grid grid)
		{
			// Entries are compared as exact strings against each index: "0,2" on three columns
			// makes columns 0 and 2 star-sized, while " 2" with a space would match nothing.
			// Indexes beyond the current count are ignored.
			var items = GetStarColumns(grid).Split(',');
			for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
				if (items.Contains(i.ToString()))
					grid.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
		}

		private static void SetStarRows(Grid grid)
		{
			// Same matching as for columns. With "1" on three Auto rows, only row 1 takes the
			// remaining height.
			var items = GetStarRows(grid).Split(',');
			for (int i = 0; i < grid.RowDefinitions.Count; i++)
				if (items.Contains(i.ToString()))
					grid.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
		}
		#endregion
	}

	public class HighlightBehavior : Behavior<Button>
	{
		public static readonly DependencyProperty HighlighterProperty =
			DependencyProperty.Register("Highlighter", typeof(string), typeof(HighlightBehavior), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Optional wait handle that is reset when a fade starts and set when it finishes, so other
		/// code can wait for the fade to end.
		/// </summary>
		public static readonly DependencyProperty IdleHandleProperty =
			DependencyProperty.Register("IdleHandle", typeof(System.Threading.EventWaitHandle), typeof(HighlightBehavior), new FrameworkPropertyMetadata());

		/// <summary>
		/// Eleven opacity steps, one per 20 ms tick, fade the overlay from 0.8 to 0 over about 220
		/// ms; each pass through the table is one cycle.
		/// </summary>
		private static readonly double[] opacityMap = new[] { 0.8, 0.8, 0.8, 0.7, 0.6, 0.5, 0.4, 0.3, 0.2, 0.1, 0 };
		private static readonly int opacityCyclesMax = 1;

		private FrameworkElement me;
		private FrameworkElement overlay;
		private DispatcherTimer timer;
		private int opacityIndex;
		private int opacityCycle;

		public HighlightBehavior()
		{
			// This DispatcherTimer constructor starts the timer immediately, so it is stopped at
			// once and started only by a click.
			this.timer = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Send, animationTick, this.Dispatcher);
			this.timer.Stop();
		}

		public string Highlighter
		{
			get { return (string)GetValue(HighlighterProperty); }
			set { SetValue(HighlighterProperty, value); }
		}

		public System.Threading.EventWaitHandle IdleHandle
		{
			get { return (System.Threading.EventWaitHandle)GetValue(IdleHandleProperty); }
			set { SetValue(IdleHandleProperty, value); }
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			this.AssociatedObject.Loaded += AssociatedObject_Loaded;
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			// The Loaded handler removes itself, so the Click subscription is added once even if
			// the button loads again.
			this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;
			this.me = sender as FrameworkElement;

			if (this.me is Button)
				(this.me as Button).Click += this.Button_Click;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Clicks are ignored while DragBehavior reports clicks as disabled.
			if (!DragBehavior.ClickEnabled) return;

			if (overlay == null && !string.IsNullOrEmpty(Highlighter))
			{
				// The overlay is looked up by name on the first click that finds one, then cached
				// for later clicks.
				this.overlay = SearchDownVisualTree(me, Highlighter).FirstOrDefault();
			}

			if (this.overlay != null)
			{
				if (this.IdleHandle != null)
					this.IdleHandle.Reset();

				this.timer.Start();
			}
		}

		protected override void OnDetaching()
		{
			(this.me as Button).Click -= Button_Click;

			base.OnDetaching();
		}

		void animationTick(object sender, EventArgs e)
		{
			ObsaVex.Profiler.Report("HighlightBehavior");

			// Tracing one cycle: ticks 1–11 apply 0.8 down to 0. On tick 12 the index reaches 11,
			// so it wraps and the cycle count becomes 1, which is not below the maximum of 1.
			if (opacityIndex >= opacityMap.Count())
			{
				opacityIndex = 0;
				opacityCycle++;
			}

			if (opacityCycle < opacityCyclesMax)
			{
				overlay.Opacity = opacityMap[opacityIndex];
				opacityIndex++;
			}
			else
			{
				// At the end of the fade, the counters reset for the next click, the overlay is
				// left at opacity 0, and any waiter is released.
				timer.Stop();
				opacityCycle = 0;
				opacityIndex = 0;
				if (this.IdleHandle != null)
					this.IdleHandle.Set();
			}
		}

		private IEnumerable<FrameworkElement> SearchDownVisualTree(DependencyObject root, string name)
		{
			// An empty name matches every element, and each named match is yielded before its
			// descendants, giving a pre-order, lazily evaluated walk.
			if (string.IsNullOrEmpty(name) || ((root as FrameworkElement).Name == name))
				yield return root as FrameworkElement;

			if (root != null)
			{
				var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
				for (var idx = 0; idx < count; ++idx)
					foreach (var child in SearchDownVisualTree(System.Windows.Media.VisualTreeHelper.GetChild(root, idx), name))
						yield return child;
			}
		}
	}
}
