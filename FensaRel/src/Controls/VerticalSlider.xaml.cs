/*
 * Implements a WPF vertical slider that maps a numeric Value between Minimum and Maximum to the
 * position of a draggable handle, and draws labelled marks at each LargeTick on a scale panel.
 * Changes to the tick and range properties redraw the scale through UpdateScale. Changes to Value
 * move the handle only while the mouse is not captured. Pressing the handle captures the mouse and
 * starts a hint timer; moves after that either drag the handle, show a zoom hint when the pointer
 * rests, or open the zoom when the pointer goes left. Release settles the value on SmallTick, and
 * static helpers choose tick sizes for a range.
 */
using ObsaVex;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

#pragma warning disable 0649
#pragma warning disable 1591

namespace FensaRel.Controls
{
	/// <summary>
	/// Tick
	/// =====
	/// SmallTick - the value is rounded to this tick when dragging ends
	/// MediumTick - the value is rounded to this tick while dragging
	/// LargeTick - scale labels; the value is rounded to this tick when clicking the track
   /// </summary>
	public partial class VerticalSlider : UserControl
	{
		// Used by a static unit test:
		private static bool test_CalculateTicks = true;

		/// <summary>
		/// The NaN default makes UpdateScale return false without drawing until all three ticks and
		/// both range bounds have been given numbers.
		/// </summary>
		public static readonly DependencyProperty SmallTickProperty = DependencyProperty.Register(
			"SmallTick",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnSmallTickChanged));
		public double SmallTick
		{
			get { return (double)GetValue(SmallTickProperty); }
			set
			{
				// NaN compares false against zero, so it passes this check and leaves the scale
				// undrawn.
				if (value <= 0) throw new ArgumentOutOfRangeException("SmallTick must be larger than zero");
				SetValue(SmallTickProperty, value);
			}
		}
		/// <summary>
		/// Any change of a tick or range bound redraws the labels, so setting several of them in
		/// turn redraws once per change.
		/// </summary>
		private static void OnSmallTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			vs.UpdateScale();
		}


		public static readonly DependencyProperty MediumTickProperty = DependencyProperty.Register(
			"MediumTick",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnMediumTickChanged));
		public double MediumTick
		{
			get { return (double)GetValue(MediumTickProperty); }
			set
			{
				if (value <= 0) throw new ArgumentOutOfRangeException("MediumTick must be larger than zero");
				SetValue(MediumTickProperty, value);
			}
		}
		private static void OnMediumTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			vs.UpdateScale();
		}


		public static readonly DependencyProperty LargeTickProperty = DependencyProperty.Register(
			"LargeTick",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnLargeTickChanged));
		public double LargeTick
		{
			get { return (double)GetValue(LargeTickProperty); }
			set
			{
				if (value <= 0) throw new ArgumentOutOfRangeException("LargeTick must be larger than zero");
				SetValue(LargeTickProperty, value);
			}
		}
		private static void OnLargeTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			vs.UpdateScale();
		}


		/// <summary>
		/// Minimum and Maximum take any value here; their order is checked only when UpdateScale
		/// runs.
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			"Minimum",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnMinimumChanged));
		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set
			{
				SetValue(MinimumProperty, value);
			}
		}
		private static void OnMinimumChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			vs.UpdateScale();
		}

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			"Maximum",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnMaximumChanged));
		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set
			{
				SetValue(MaximumProperty, value);
			}
		}
		private static void OnMaximumChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			vs.UpdateScale();
		}


		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value",
			typeof(double),
			typeof(VerticalSlider),
			new PropertyMetadata(double.NaN, OnValueChanged));
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set
			{
				Tools.ThrowIfNotValid(value);
				SetValue(ValueProperty, value);
			}
		}
		/// <summary>
		/// The handle follows Value only when no drag holds the mouse, so a value pushed in from
		/// outside cannot move the handle away from the user's pointer.
		/// </summary>
		private static void OnValueChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			Tools.ThrowIfNotValid((double)args.NewValue);

			// Don't change positon if we are dragging the handle ourselves:
			var vs = property as VerticalSlider;
			if (vs == null) return;
			vs.SetHandlePositionFromValueIfNotDragging();
		}

		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command",
			typeof(ICommand),
			typeof(VerticalSlider));
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// UpdateScale draws nothing when more than this many LargeTick steps follow the first
		/// label, so the scale shows at most 31 labels.
		/// </summary>
		public const int MaximumAllowedLargeTicks = 30;	  // The maximum allowed ticks is this value + 1
		public const int DefaultMaximumLargeTicks = 11;
		public const int DefaultSmallToMediumTickFactor = 5;

		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
			"Color",
			typeof(string),
			typeof(VerticalSlider),
			new PropertyMetadata(OnColorChanged));

		/// <summary>
		/// The string must parse as a SliderColor name; null or an unknown name throws instead of
		/// keeping the old images.
		/// </summary>
		private static void OnColorChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
		{
			var vs = property as VerticalSlider;
			if (vs == null) return;

			SliderColor color;
			if (Enum.TryParse(args.NewValue as string, out color))
			{
				vs.UpdateColor(color);
				return;
			}
			throw new ApplicationException(string.Format("VerticalSlider cannot have color '{0}'. See the SliderColor enum for valid values.", args.NewValue));
		}

		/// <summary>
		/// Replaces the two resource entries with images whose file name ends in the enum name, so
		/// elements that use these resource keys show the new colour.
		/// </summary>
		private void UpdateColor(SliderColor color)
		{
			Resources["LowerImageSource"] =
				new BitmapImage(new Uri(
					string.Format("/FensaRel;component/Controls/Resources/Medium_Scroll_{0}.png", color),
					UriKind.Relative)
					);

			Resources["BottomImageSource"] =
				new BitmapImage(new Uri(
					string.Format("/FensaRel;component/Controls/Resources/Medium_Scroll_Bottom_{0}.png", color),
					UriKind.Relative));
		}

		public string Color
		{
			get { return (string)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}


		/// <summary>
		/// CalculateTicks divides the range by this count to find the size of the small tick.
		/// </summary>
		private const Double MinimumStepsOnSlider = 50;
		private Point mouseDownPosition = new Point(0, 0);
		private DispatcherTimer zoomHintTimer = null;
		private readonly TimeSpan ZoomHintTimeout = TimeSpan.FromMilliseconds(500);
		/// <summary>
		/// Holds pointer offsets from mouseDownPosition that still count as standing still: X from
		/// -24 to 8 and Y from -2 to 2.
		/// </summary>
		private readonly Rect MinimumChangePosition = new Rect(-24, -2, 32, 4) ;
		private bool zoomWasShown = false;
		private bool mouseMovedSignificantly;

		/// <summary>
		/// The Preview handler on the whole control runs the Command before the handle or track
		/// handlers see the press; the four track parts make a click jump the handle.
		/// </summary>
		public VerticalSlider()
		{

			InitializeComponent();
		
			handle.MouseLeftButtonDown += handle_MouseDown;
			this.PreviewMouseLeftButtonDown += control_MouseLeftButtonDown;
			this.MouseLeftButtonUp += control_MouseLeftButtonUp;
			this.MouseMove += control_MouseMove;
			this.SizeChanged += control_SizeChanged;

			upper.MouseLeftButtonDown += MoveHandle;
			top.MouseLeftButtonDown += MoveHandle;
			lower.MouseLeftButtonDown += MoveHandle;
			bottom.MouseLeftButtonDown += MoveHandle;

			zoomHintTimer = new DispatcherTimer();
			zoomHintTimer.Tick += zoomHintTimer_Tick;
			zoomHintTimer.Interval = ZoomHintTimeout;
		}

		/// <summary>
		/// The handle first goes to the raw click point. Setting Value then rounds to LargeTick,
		/// and because the mouse is not captured, OnValueChanged moves the handle again onto the
		/// rounded value.
		/// </summary>
		private void MoveHandle(object sender, MouseButtonEventArgs e)
		{
			var position = e.GetPosition(slider);
			var y = position.Y;
			SetHandlePosition(y);
			Value = GetValueFromHandlePosition(y, LargeTick);
		}

		/// <summary>
		/// Runs every 500 ms while a drag holds the mouse. A pointer still inside
		/// MinimumChangePosition stops the timer, becomes the new origin and gets the zoom hint; a
		/// pointer outside leaves the timer running.
		/// </summary>
		private void zoomHintTimer_Tick(object sender, EventArgs e)
		{
			Profiler.Report("VerticalSliderZoom");
			if (this.IsMouseCaptured)
			{
				Point p = Mouse.GetPosition(this);
				Double xx = p.X - this.mouseDownPosition.X;
				Double yy = p.Y - this.mouseDownPosition.Y;
				if (!this.MinimumChangePosition.Contains(new Point(xx, yy)))
				{
					return;
				}
				zoomHintTimer.Stop();
				this.mouseDownPosition = p;
				ShowZoom(p.Y, true);
			}
			else
			{
				zoomHintTimer.Stop();
			}
		}

		/// <summary>
		/// Handle and label positions are in pixels that depend on ActualHeight, so both are
		/// recomputed after a resize; nothing happens while Value is NaN.
		/// </summary>
		private void control_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!double.IsNaN(Value))
			{
				double newPosition = GetHandlePositionFromValue(Value);
				SetHandlePosition(newPosition);
				UpdateScale();
			}
		}


		/// <summary>
		/// Returns false when an input is NaN or there would be too many labels, and true after
		/// drawing. Equal bounds are widened by a quarter SmallTick on each side, e.g. 10 and 10
		/// with SmallTick 1 become 9.75 to 10.25. Each of these assignments re-enters UpdateScale
		/// through its change callback, and this call then finishes with the final values.
		/// </summary>
		public bool UpdateScale()
		{
			if (double.IsNaN(this.Minimum) || double.IsNaN(this.Maximum) || double.IsNaN(this.SmallTick) || double.IsNaN(this.MediumTick) || double.IsNaN(this.LargeTick)) return false;
			if (Minimum == Maximum)
			{
				double Value = Minimum;
				Minimum = Value - SmallTick / 4;
				Maximum = Value + SmallTick / 4;
				MediumTick = SmallTick;
				LargeTick = SmallTick;
			}
			else if (Maximum < Minimum)
			{
				throw new ApplicationException("VerticalSlider: Maximum must be larger than or equal to Minimum");
			}

			double sliderHeight = slider.ActualHeight;
			const double lineWidth = 6;
			const double lineHeight = 1.5;

			// Measures a sample label so that each label can be centred on its line by moving it
			// up by half this height.
			TextBlock textBlock = new TextBlock { Text = "1.234" };
			textBlock.Measure(new Size(100, 100));
			double textHeight = textBlock.DesiredSize.Height;

			double topOffset = Canvas.GetTop(top) + top.Height;
			double bottomOffset = Canvas.GetBottom(bottom) + bottom.Height;

			const double topMargin = 3.00;

			// Pixels per value unit over the usable height. For example, height 200, offsets 20
			// and 20 and a margin of 3 leave 157 px, so a range of 0 to 10 gives 15.7 px per unit.
			double scale = (sliderHeight - topOffset - bottomOffset - topMargin) / (Maximum - Minimum);

			this.scale.Children.Clear();

			// The first label is the smallest multiple of LargeTick that is not below Minimum,
			// e.g. 30 for Minimum 29 and LargeTick 10. The limit check comes after Clear, so a
			// rejected range leaves the scale empty.
			double tick = Math.Ceiling(Minimum / LargeTick) * LargeTick;
			if ((Maximum - tick) / LargeTick > MaximumAllowedLargeTicks) return false;
			for (double value = tick; value <= Maximum; value += LargeTick)
			{
				// Measures upward from the bottom offset, so larger values sit higher on the
				// slider.
				double y = sliderHeight - bottomOffset - (value - Minimum) * scale - topMargin;

				Grid grid =
					new Grid
						{
							Background = Foreground,
							Margin = new Thickness(0, y, 0, 0),
							Height = lineHeight,
							Width = lineWidth,
							VerticalAlignment = VerticalAlignment.Top,
							HorizontalAlignment = HorizontalAlignment.Left
						};
				this.scale.Children.Add(grid);

				TextBlock text =
					new TextBlock
						{
							Text = value.ToString(),	// ToString must not be changes because of protocol values
							Margin = new Thickness(lineWidth + 3, y - textHeight / 2, 0, 0),
							VerticalAlignment = VerticalAlignment.Top,
							HorizontalAlignment = HorizontalAlignment.Left
						};

				this.scale.Children.Add(text);
			}
			return true;
		}

		/// <summary>
		/// Runs the Command with a null parameter on every left press anywhere on the control,
		/// whether on the handle or the track.
		/// </summary>
		private void control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ICommand command = Command;
			if (command != null && command.CanExecute(null))
			{
				command.Execute(null);
			}
		}

		/// <summary>
		/// Rounds only after a real drag that never opened the full zoom: the value goes to
		/// SmallTick, is clamped into range and the handle is placed on it. Capture is released
		/// first.
		/// </summary>
		private void control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (zoom.Visibility != Visibility.Hidden)
			{
				zoom.Visibility = Visibility.Hidden;
			}

			this.ReleaseMouseCapture();

			if (!zoomWasShown && mouseMovedSignificantly)
			{
				var value = Value.RoundTo(0, SmallTick);
				if (value < Minimum)
				{
					value = Minimum;
				}
				else if (value > Maximum)
				{
					value = Maximum;
				}
				Value = value;
				double newPosition = GetHandlePositionFromValue(value);
				SetHandlePosition(newPosition);
			}
		}

		/// <summary>
		/// Records the drag origin in slider coordinates and clears both drag flags. It captures
		/// the mouse so that moves and the release reach this control even outside its bounds.
		/// </summary>
		private void handle_MouseDown(object sender, MouseButtonEventArgs e)
		{
			mouseDownPosition = e.GetPosition(slider);
			this.mouseMovedSignificantly = false;
			this.zoomWasShown = false;
			this.CaptureMouse();
			zoomHintTimer.Start();
		}

		private void HideZoom()
		{
			if (zoom.Visibility != Visibility.Hidden)
			{
				zoom.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// No zoom is shown when SmallTick is not finer than LargeTick. The zoom is centred
		/// vertically on the pointer, 145 px to the left. The full zoom releases capture, which
		/// ends the drag, and sets zoomWasShown so that mouse-up does not round the value.
		/// </summary>
		private void ShowZoom(double position, bool hintOnly)
		{
			if (this.SmallTick.GreaterThanOrEqualTo(this.LargeTick)) return;

			double y = position - zoom.ActualHeight / 2;

			zoom.Margin = new Thickness(-145, y, 0, 0);

			if (hintOnly)
			{
				zoom.ShowZoom(true);
				zoom.UpdateScale(Value);
			}
			else
			{
				// Show zoom window
				zoom.Opacity = 1;

				this.ReleaseMouseCapture();

				this.zoomWasShown = true;

				zoom.ShowZoom(false);


			}
		}

		/// <summary>
		/// Acts only during a captured drag. Going left of X 8 opens the full zoom. Small jitter
		/// restarts the hint timer. A larger move leaves hint mode, puts the handle exactly under
		/// the pointer and rounds Value to MediumTick; because capture blocks OnValueChanged, the
		/// handle does not snap to the rounded value.
		/// </summary>
		private void control_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.IsMouseCaptured)
			{
				var position = e.GetPosition(slider);

				if (position.X < 8)
				{
					ShowZoom(position.Y, false);
				}
				else // x > 8
				{
					var xx = position.X - mouseDownPosition.X;
					var yy = position.Y - mouseDownPosition.Y;

					if (MinimumChangePosition.Contains(new Point(xx, yy)))
					{
						if (!zoomHintTimer.IsEnabled)
						{
							zoomHintTimer.Start();
						}
					}
					else
					{
						zoomHintTimer.Stop();
						this.mouseMovedSignificantly = true;
						mouseDownPosition = position;
						HideZoom();
						var y = position.Y;
						SetHandlePosition(y);

						double roundToSmallTick = MediumTick;
						Value = GetValueFromHandlePosition(y, roundToSmallTick);
					}
				}
			}
		}

		#region Tick and format
		/// <summary>
		/// Uses Math.Round with its default to-even rule: 37 with tick 5 gives 7.4, which rounds to
		/// 7, so 35; 12.5 gives 2.5, which rounds to 2, so 10.
		/// </summary>
		public static double RoundToTick(double val, double tick)
		{
			return Math.Round(val / tick) * tick;
		}
		/// <summary>
		/// Returns the largest power of ten not above val, e.g. 0.3 gives 10^floor(-0.52) = 0.1.
		/// </summary>
		public static double RoundToLowestPowerOf10(double val)
		{
			return Math.Pow(10, Math.Floor(Math.Log10(val)));
		}

		/// <summary>
		/// Candidates for the large tick grow as 1, 2 and 5 times smallTick·10^k, and the first one
		/// whose count of labels fits is kept. For 29 to 130: 101/50 = 2.02 gives smallTick 1;
		/// candidates 1, 2 and 5 give 102, 51 and 21 labels; 10 gives labels 30 to 130, which is 11
		/// labels, so largeTick is 10.
		/// </summary>
		public static void CalculateTicks(uint maximumLargeTicks, double minimum, double maximum, out double smallTick, out double largeTick)
		{
			if (maximum < minimum) throw new ArgumentOutOfRangeException("Maximum must not be less than minimum");

			// Find the largest power of 10 that is not above the difference divided by the minimum number of steps
			double somethingSmall = (maximum - minimum) / MinimumStepsOnSlider;
			smallTick = RoundToLowestPowerOf10(somethingSmall);	  // 1 -> 1, 0.3 -> 0.1, 0.01 -> 0.01, 0.004 -> 0.001

			largeTick = smallTick;
			int shifting = 0;
			// Start with increasing the small tick with factor 10
			while (true)
			{
				double smallerTick1 = smallTick * Math.Pow(10, shifting);
				double[] factors = new double[] { 1, 2, 5 }; // Should only allow 1 or a number that can be divided by previous round tick
				foreach (double f in factors)
				{
					// Calculate a larger divider confortable to the user:
					double largerTickCandidate = f * smallerTick1;
					double largeTickCandidate = Math.Ceiling(minimum / largerTickCandidate) * largerTickCandidate;
					double steps = Math.Floor(maximum / largerTickCandidate) * largerTickCandidate - largeTickCandidate;
					// The label count is the number of candidate multiples between the first and
					// last inside the range, plus one.
					if ((int)(steps / largerTickCandidate) + 1 <= maximumLargeTicks)
					{
						largeTick = largerTickCandidate;
						return;
					}
				}
				// Continue testing with next factor 10 of small tick
				shifting++;
			}
		}
		// Unit test:
		private static void Test_CalculateTicks()
		{
			// The flag lets the check run at most once per process.
			if (test_CalculateTicks == false) return;
			test_CalculateTicks = false;

			double smallTick, largeTick;
			// Checks every integer Maximum from 29 to 130 with Minimum 29, after rounding both
			// bounds to the small tick, and throws if any range would produce more than
			// DefaultMaximumLargeTicks labels.
			for (int test = 29; test <= 130; test++)
			{
				double minimum = 29;
				double maximum = test;
				CalculateTicks(DefaultMaximumLargeTicks, minimum, maximum, out smallTick, out largeTick);

				minimum = RoundToTick(minimum, smallTick);
				maximum = RoundToTick(maximum, smallTick);

				if (Test_GetLabels(minimum, maximum, largeTick).Count > DefaultMaximumLargeTicks) throw new ApplicationException("TestCalculateTicks unit test failed");
			}
		}

		/// <summary>
		/// Uses the same first-label and step rule as UpdateScale, but compares with the library's
		/// LessThanOrEqualTo and formats values passed through RoundToEpsilon.
		/// </summary>
		private static List<string> Test_GetLabels(double Minimum, double Maximum, double LargeTick)
		{
			List<string> list = new List<string>();
			double tick = Math.Ceiling(Minimum / LargeTick) * LargeTick;
			for (double value = tick; value.LessThanOrEqualTo(Maximum); value += LargeTick)
			{
				double roundToEpsilonValue = value.RoundToEpsilon();
				list.Add(roundToEpsilonValue.ToString());
			}
			return list;
		}
		#endregion


		// Sets position of the handle from value without capturing the mouse
		private void SetHandlePositionFromValueIfNotDragging()
		{
			// Returns at once during a drag so that the pointer, not Value, decides the handle
			// position.
			if (IsMouseCaptured) return;
			double newPosition = GetHandlePositionFromValue(Value);
			SetHandlePosition(newPosition);
		}

		// Sets the handle position in pixel unit relative to top of the slider, e.g. a value of 10 gives handle center placed 10 pixel from the top
		// The function makes sure that the handle is within the slider. Extreme pixel values are allowed
		// In:
		//    position - vertical position of the handle center relative to the slider top
		// Out:
		//    setting position of the slider, side effect!
		private void SetHandlePosition(double position)
		{
			Tools.ThrowIfNotValid(position);

			double sliderHeight = slider.ActualHeight;
			double handleHeight = handle.ActualHeight;
			// Gives the top edge of the handle, clamped to between 0 and sliderHeight -
			// handleHeight. With a slider of 200 and a handle of 20, position 5 gives 0, and
			// position 250 gives 240, which is clamped to 180.
			double from = position - handleHeight / 2;
			const double x0 = 0;
			const double x1 = 0;
			double x2 = sliderHeight - handleHeight;
			if (from < x0)
			{
				from = x0;
			}
			else if (from > x2)
			{
				from = x2;
			}

			handle.Margin = new Thickness(0, from, 0, 0);

			// The upper part reaches down to the handle centre and the lower part runs from there
			// to the bottom cap. Math.Max keeps both heights from going negative, because WPF
			// rejects a negative Height.
			double height = Math.Max((from + handleHeight / 2 - Canvas.GetTop(upper)) - x1, 0);
			upper.Height = height;
			double upperHeight = height;

			height = Math.Max((sliderHeight - from - handleHeight / 2 - bottom.Height) - x1, 0);
			lower.Height = height;
			lower.Margin = new Thickness(0, upperHeight, 0, 0);
		}

		// Calculates a position in pixel unit relative to the slider top for a particular value
		// In:
		//    val - the value to show
		// Out:
		//    Center of the handle in pixels from the slider top
		private double GetHandlePositionFromValue(double val)
		{
			double sliderHeight = slider.ActualHeight;
			double handleHeight = handle.ActualHeight;

			double position = 0;

			// An empty, inverted or unset range puts the handle centre at the top.
			if (Maximum <= Minimum || double.IsNaN(Maximum) || double.IsNaN(Minimum))
			{
				position = handleHeight / 2;
			}
			else
			{
				// Works as the inverse of GetValueFromHandlePosition. For a slider of 200, a
				// handle of 20, a range of 0 to 10 and val 2.5: (1 - 0.25) · 180 + 10 = 145.
				// Out-of-range values are not clamped here but by SetHandlePosition.
				position = (1 - (val - Minimum) / (Maximum - Minimum)) * (sliderHeight - handleHeight) + handleHeight / 2;
			}

			if (double.IsNaN(position))
			{
				throw new ApplicationException("GetHandlePositionFromValue returned with a NaN value");
			}

			return position;
		}

		// Calculates value from a pixel position relative the slider top 
		// In:
		//    y - center of the handle position relative from the slider top
		//    roundToTick - value of ticks, used to make the returnd value with a significant precision
		private double GetValueFromHandlePosition(double y, double roundToTick)
		{
			double ch = slider.ActualHeight;
			double hh = handle.ActualHeight;
			double dy = ch - hh;
			// Without room for the handle to travel there is no scale, so the top value is
			// returned.
			if (dy <= 0) return Maximum;
			// y 145 in the 200/20 example gives (1 - 135/180) · 10 = 2.5 before rounding. The
			// pointer can lie beyond either end: y 0 gives about 10.56, which the clamp below
			// turns into 10.
			double v = ((1 - (y - hh / 2) / dy) * (Maximum - Minimum) + Minimum).RoundTo(0, roundToTick);
			// Validate that the value is inside the limited interval:
			if (v < Minimum)
			{
				v = Minimum;
			}
			else if (v > Maximum)
			{
				v = Maximum;
			}
			return v;
		}
	}
}
