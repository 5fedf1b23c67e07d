/*
 * Wraps arbitrary content and flags when the control has less room than the content's measured
 * size. The content presenter's SizeChanged records the content size, and the control's own
 * SizeChanged triggers a recheck. Update compares the two sizes to set the right, down and
 * combined warning flags, each raising PropertyChanged for bindings. The edit-layout button passes
 * the current available size and content size to the callback given at construction.
 */
using FensaRel.Controls;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FensaRel.Controls
{
	public partial class SizeConstraintsAlerter : ContentControl, INotifyPropertyChanged
	{
		private bool _showWarning;

		private bool _showWarningRight;

		private bool _showWarningDown;

		/// <summary>
		/// Last size reported by the inner content presenter; it stays (0,0) until the first
		/// SizeChanged, so no warning can show before then.
		/// </summary>
		private Size _contentSize;

		public bool ShowWarning
		{
			get
			{
				return this._showWarning;
			}
			set
			{
				this._showWarning = value;
				this.OnPropertyChanged("ShowWarning");
			}
		}

		public bool ShowWarningRight
		{
			get
			{
				return this._showWarningRight;
			}
			set
			{
				this._showWarningRight = value;
				this.OnPropertyChanged("ShowWarningRight");
			}
		}

		public bool ShowWarningDown
		{
			get
			{
				return this._showWarningDown;
			}
			set
			{
				this._showWarningDown = value;
				this.OnPropertyChanged("ShowWarningDown");
			}
		}

		public Size ContentSize
		{
			get
			{
				return this._contentSize;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public SizeConstraintsAlerter(object content, Action<Size, Size> sizeConstraintsAction)
        {
			base.Content = content;
			this.SizeConstrainstAction = sizeConstraintsAction;
			this.InitializeComponent();
			// Left/top alignment keeps the content from being stretched to fill the control, so
			// the presenter's size reflects what the content itself asks for.
			base.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			base.VerticalContentAlignment = System.Windows.VerticalAlignment.Top;
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		public Action<Size, Size> SizeConstrainstAction
		{
			get
			{
				return (Action<Size, Size>)base.GetValue(SizeConstraintsAlerter.ClickProperty);
			}
			set
			{
				base.SetValue(SizeConstraintsAlerter.ClickProperty, value);
			}
		}

		private void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.Update();
		}

		private void ContentControl_LayoutUpdated(object sender, EventArgs e)
		{
		}

		private void Update()
		{
			double actualWidth = base.ActualWidth;
			double actualHeight = base.ActualHeight;
			// Strict comparison, so equal sizes raise no warning; e.g. width 300 with content 320
			// sets ShowWarningRight, but 320 with 320 does not.
			this.ShowWarningRight = (actualWidth < this._contentSize.Width);
			this.ShowWarningDown = (actualHeight < this._contentSize.Height);
			this.ShowWarning = (this.ShowWarningRight || this.ShowWarningDown);
		}

		private void EditLayoutButton_Click(object sender, RoutedEventArgs e)
		{
			Action<Size, Size> sizeConstrainstAction = this.SizeConstrainstAction;
			if (sizeConstrainstAction == null)
			{
				return;
			}
			// Arguments are passed as (available size, content size).
			sizeConstrainstAction(new Size(base.ActualWidth, base.ActualHeight), this._contentSize);
		}

		private void ContentPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this._contentSize = e.NewSize;
			this.Update();
		}

		/// <summary>
		/// Backing store for SizeConstrainstAction, defaulting to null, in which case the edit
		/// button does nothing.
		/// </summary>
		public static readonly DependencyProperty ClickProperty = DependencyProperty.Register("SizeConstrainstAction", typeof(Action<Size, Size>), typeof(SizeConstraintsAlerter), new UIPropertyMetadata(null));
	}
}
