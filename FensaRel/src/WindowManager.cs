/*
 * Maps a view model to its WPF view by a type-name convention, then wraps that view in a dialog
 * window or a Windows Forms ElementHost; it also shows message boxes owned by the active window.
 * Every creator goes through LocateView, which on first use scans two assemblies by reflection
 * into a static list and then creates a new view instance on each call. Depending on the creator,
 * the view model becomes the DataContext of either the window or the view itself. CreateDialog
 * also derives the window's minimum size from the measured view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Controls;
using FensaRel.Ctg;
using FensaRel.Framework.Internal;
using NetParamLibCS;
using ManikinCapabilitiesHelperCsNet;

namespace FensaRel
{
	public static class WindowManager
	{
		/// <summary>
		/// These suffixes form the naming rule: a view model named X_VM or X_ViewModel pairs with a
		/// view named X_View or XView.
		/// </summary>
		private const string ViewModelEnding1 = "_VM";
		private const string ViewModelEnding2 = "_ViewModel";
		private const string ViewEnding = "_View";

		/// <summary>
		/// Cache of candidate view types, null until the first LocateView call fills it, so
		/// assemblies loaded after that are never scanned.
		/// </summary>
		private static List<Type> viewTypes;

		public static MessageBoxResult MessageBox(string message, string caption, MessageBoxButton button)
		{
			// The owner comes from GetActiveWindow and is null when no WPF Application exists; the
			// button and result values are converted between this file's types and the WPF enums
			// by cast.
			return (MessageBoxResult)System.Windows.MessageBox.Show(GetActiveWindow(), message, caption, (System.Windows.MessageBoxButton)button);
		}

		public static MessageBoxResult MessageBox(string message, string caption)
		{
			return MessageBox(message, caption, MessageBoxButton.OK);
		}

		public static MessageBoxResult MessageBox(string message)
		{
			return MessageBox(message, null, MessageBoxButton.OK);
		}

		/// <summary>
		/// Returns the first window that reports IsActive, falling back to MainWindow when none is
		/// active, for example while the application is in the background.
		/// </summary>
		private static Window GetActiveWindow()
		{
			if (System.Windows.Application.Current == null)
				return null;

			foreach (var window in System.Windows.Application.Current.Windows)
			{
				if (((Window)window).IsActive)
				{
					return (Window)window;
				}
			}

			return System.Windows.Application.Current.MainWindow;
		}

		/// <summary>
		/// The type cache is built on the first call only; after that, each call just searches the
		/// list and returns a fresh instance through the type's parameterless constructor.
		/// </summary>
		private static object LocateView(object viewModel)
		{
			if (viewTypes == null)
			{
				viewTypes = new List<Type>();
				var assemblies = new List<Assembly>();
				assemblies.Add(Assembly.GetExecutingAssembly());
				assemblies.Add(typeof(CtgPattern_VM).Assembly);

				foreach (var assembly in assemblies)
				{
					var types = assembly.GetTypes();
					// Any type whose name ends with "View" is kept, whatever its base type (most views
					// are X_View; CtgOptions_VM's is CtgOptionsView).
					viewTypes.AddRange(types.Where(type => type.Name.EndsWith("View") && !viewTypes.Contains(type)));
				}
			}

			var viewModelName = viewModel.GetType().Name;

			// For example, CtgPattern_VM and CtgPattern_ViewModel both give CtgPattern_View. The
			// name is cut at the first occurrence of the suffix, so A_VMB_VM gives A_View.
			bool endsOnVM = viewModelName.EndsWith(ViewModelEnding1);
			bool endsOnVM2 = viewModelName.EndsWith(ViewModelEnding2);
			if (!endsOnVM && !endsOnVM2)
			{
				throw new ArgumentOutOfRangeException(
					String.Format("The viewModel must be a class with a name ending on {0} or {1}", ViewModelEnding1, ViewModelEnding2));
			}

			// ControlModel > Control_View
			var expectedViewName = (endsOnVM ? viewModelName.Substring(0, viewModelName.IndexOf(ViewModelEnding1)) : viewModelName.Substring(0, viewModelName.IndexOf(ViewModelEnding2))) + ViewEnding;

			foreach (var viewType in viewTypes)
			{
				// Matching uses the full type name, so the view must sit inside a namespace. The
				// second test drops the underscore, so CtgOptions_View also accepts a type named
				// CtgOptionsView. The first matching type in list order wins.
				if (viewType.ToString().EndsWith("." + expectedViewName) || viewType.ToString().EndsWith("." + expectedViewName.Replace(ViewEnding, "View")))
				{
					return Activator.CreateInstance(viewType);
				}
			}

			// Reached when no cached type matches either form of the expected name.
			throw new ApplicationException(String.Format("Unable to find view named {0} for viewmodel of type {1}.", expectedViewName, viewModelName));
		}

		/// <summary>
		/// Position and size are applied only when greater than zero, so passing 0 keeps the
		/// OldStyleDialogView defaults. The view model is set on the window, so the view can
		/// inherit it through DataContext.
		/// </summary>
		public static IDialog CreateCustomDialog(object viewModel, string title, double left, double top, double width, double height,
			WindowStyle windowStyle = WindowStyle.SingleBorderWindow,
			WindowState windowState = WindowState.Normal,
			WindowStartupLocation windowStartupLocation = WindowStartupLocation.Manual,
			ResizeMode resizeMode = ResizeMode.CanResize,
			bool topMost = false)
		{
			var content = (LocateView(viewModel) as FrameworkElement);
			if (content == null)
			{
				throw new ArgumentOutOfRangeException(String.Format("The view {0} is not a FrameworkElement and can therefore not be shown as a dialog", content));
			}

			var dialog = new OldStyleDialogView();
			dialog.Title = title;

			if (left > 0)
				dialog.Left = left;

			if (top > 0)
				dialog.Top = top;

			if (width > 0)
				dialog.Width = width;

			if (height > 0)
				dialog.Height = height;

			dialog.WindowStyle = windowStyle;

			dialog.WindowState = windowState;

			dialog.ResizeMode = resizeMode;

			dialog.WindowStartupLocation = windowStartupLocation;

			dialog.Topmost = topMost;

			dialog.content.Children.Add(content);

			dialog.DataContext = viewModel;

			return dialog;
		}

		/// <summary>
		/// When an owner is given, the dialog is also centered on it. A false topMost or a true
		/// windowControls leaves the window's own setting untouched.
		/// </summary>
		public static IDialog CreateOldStyleDialog(object viewModel, bool asMaximized = true, bool topMost = false, int? width = null, int? height = null, bool windowControls = true, Window owner = null)
		{
			var content = (LocateView(viewModel) as FrameworkElement);
			if (content == null)
			{
				throw new ArgumentOutOfRangeException(String.Format("The view {0} is not a FrameworkElement and can therefore not be shown as a dialog", content));
			}

			var dialog = new OldStyleDialogView();
			dialog.content.Children.Add(content);

			if (owner != null)
			{
				dialog.Owner = owner;
				dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			// When not maximized and either width or height is missing, the window sizes to its
			// content in both directions. With both given, only the width follows the content, and
			// the two values become minimums; for example, 800 and 600 give MinWidth 800 and
			// MinHeight 600.
			if (!asMaximized)
			{
				if (width == null || height == null)
				{
					dialog.SizeToContent = SizeToContent.WidthAndHeight;
				}
				else
				{
					dialog.SizeToContent = SizeToContent.Width;
					dialog.MinWidth = (double)width;
					dialog.MinHeight = (double)height;
				}

				dialog.WindowState = WindowState.Normal;
			}

			if (topMost)
				dialog.Topmost = true;

			if (!windowControls)
				dialog.WindowStyle = WindowStyle.ToolWindow;

			dialog.DataContext = null; // This is a work around to force earlier viewmodel to be released following resend notification to system support manager
			dialog.DataContext = viewModel;

			return dialog;
		}


		/// <summary>
		/// Unlike the other dialog creators, this one puts the view model on the view itself, and
		/// the window's minimum size comes from the view.
		/// </summary>
		public static IDialog CreateDialog(object viewModel)
		{
			var content = LocateView(viewModel) as FrameworkElement;
			if (content == null)
			{
				throw new ArgumentOutOfRangeException(
					String.Format(
						"The view {0} is not a FrameworkElement and can therefore not be shown as a dialog", content));
			}

			var dialog = new DialogView() { content = { Children = { content } } };
			content.DataContext = viewModel;

			/*
             * Auto size.
             */
			content.Measure(new System.Windows.Size(Double.MaxValue, Double.MaxValue));
			// The view is measured with unbounded space, so DesiredSize is its natural size. Each
			// dimension is the largest of 1, that desired size, MinWidth or MinHeight, and an
			// explicit Width or Height, skipping NaN. For example, desired 300 with Width NaN
			// gives 300, while Width 400 gives 400. The floor of 1 keeps the minimum from being
			// zero.
			double contentWidth = 1.0;
			{
				if (!double.IsNaN(content.DesiredSize.Width))
				{
					if (content.DesiredSize.Width > contentWidth)
					{
						contentWidth = content.DesiredSize.Width;
					}
				}
			}
			if (!double.IsNaN(content.MinWidth) && content.MinWidth > contentWidth)
				contentWidth = content.MinWidth;
			if (!double.IsNaN(content.Width) && content.Width > contentWidth)
				contentWidth = content.Width;

			double contentHeight = 1.0;
			{
				if (!double.IsNaN(content.DesiredSize.Height))
				{
					if (content.DesiredSize.Height > contentHeight)
					{
						contentHeight = content.DesiredSize.Height;
					}
				}
			}
			if (!double.IsNaN(content.MinHeight) && content.MinHeight > contentHeight)
				contentHeight = content.MinHeight;
			if (!double.IsNaN(content.Height) && content.Height > contentHeight)
				contentHeight = content.Height;

			System.Windows.Size contentSize = new System.Windows.Size(contentWidth, contentHeight);
			// The same size becomes the minimum for the canvas, the window and the content panel,
			// so the window can grow but never shrink below the view.
			dialog.canvas.MinWidth = contentSize.Width;
			dialog.canvas.MinHeight = contentSize.Height;
			dialog.MinWidth = contentSize.Width;
			dialog.MinHeight = contentSize.Height;
			dialog.content.MinWidth = contentSize.Width;
			dialog.content.MinHeight = contentSize.Height;
			/*
             * Auto size end.
             */
			return dialog;
		}

		/// <summary>
		/// Wraps the view for a Windows Forms parent: the host fills its container, has a
		/// transparent back color, and the view gets the view model directly as its DataContext.
		/// </summary>
		public static System.Windows.Forms.Control CreateElementHost(object viewModel)
		{
			var content = LocateView(viewModel) as FrameworkElement;
			if (content == null)
			{
				throw new ArgumentOutOfRangeException(String.Format("The view {0} is not a FrameworkElement and can therefore not be put into an ElementHost", content));
			}

			content.DataContext = viewModel;

			var host = new ElementHost();
			host.Dock = DockStyle.Fill;
			host.BackColor = Color.Transparent;
			host.Child = content;

			return host;
		}
	}
}
