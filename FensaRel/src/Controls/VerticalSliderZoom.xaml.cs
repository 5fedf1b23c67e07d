/*
 * Implements a vertical zoom slider with eleven handle slots, labels and tick marks drawn around
 * the current Value, so the user can drag to pick a nearby value. ShowZoom captures the mouse,
 * centers the handle at slot 6 and redraws the scale. Captured mouse moves then go to
 * SetHandlePosition, which maps the pointer to a slot and a value. When the pointer is past the
 * top or bottom tick, SetHandlePosition instead steps Value by SmallTick and starts scrollTimer,
 * whose tick redraws the scale and re-checks the pointer, so holding it beyond an edge keeps
 * stepping. Releasing the button drops capture, which stops scrolling and collapses the control.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using ObsaVex;

namespace FensaRel.Controls
{
    /// <summary>
    /// Interaction logic for VerticalSliderZoom.xaml
    /// </summary>
    public partial class VerticalSliderZoom
    {
        /// <summary>
        /// Paces repeated stepping while the pointer sits beyond an edge; each tick stops it, and
        /// SetHandlePosition may start it again.
        /// </summary>
        private DispatcherTimer scrollTimer;
        /// <summary>
        /// Fires once, 300 ms after a non-hint ShowZoom, and collapses the control if mouse capture
        /// is not held at that moment.
        /// </summary>
        private DispatcherTimer hideIfNotCapturedTimer;
        /// <summary>
        /// Handle slots are numbered 1 to 11 with slot 6 in the middle; label and tick children are
        /// 0-based, so slot i maps to child i - MinHandleIndex.
        /// </summary>
        const int MinHandleIndex = 1;
        const int MedHandleIndex = 6;
        const int MaxHandleIndex = 11;

        /// <summary>
        /// Set whenever the handle is recentered, so the next captured MouseMove is ignored and
        /// does not immediately move the handle to the pointer.
        /// </summary>
        bool skipFirstMouseMove;

        /// <summary>
        /// Applied only when ShowZoom is called in hint mode, which shows the control without
        /// capturing the mouse.
        /// </summary>
        const double ZoomHintOpacity = 0.4;

        public VerticalSliderZoom()
        {
            InitializeComponent();
            this.MouseEnter +=VerticalSliderZoom_MouseEnter;
            this.MouseMove +=VerticalSliderZoom_MouseMove;
            this.MouseUp +=VerticalSliderZoom_MouseUp;

            this.scrollTimer = new DispatcherTimer();
            this.scrollTimer.Tick += new EventHandler(this.scrollTimer_Tick);

            this.hideIfNotCapturedTimer = new DispatcherTimer();
            this.hideIfNotCapturedTimer.Tick += new EventHandler(this.hideIfNotCapturedTimer_Tick);

            this.hideIfNotCapturedTimer.Interval = TimeSpan.FromMilliseconds(300);

        }

        /// <summary>
        /// Stops itself after the first tick, so the capture check runs once per ShowZoom.
        /// </summary>
        void hideIfNotCapturedTimer_Tick(object sender, EventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                this.Visibility = Visibility.Collapsed;
            }

            hideIfNotCapturedTimer.Stop();
        }

        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            ObsaVex.Profiler.Report("VerticalSlider.scrollTimer_Tick");

            // Redraws labels around the Value that SetHandlePosition already stepped, then
            // re-evaluates the current pointer; if it is still past an edge, another step is taken
            // and the timer restarts.
            UpdateScaleFromValue();

            // The timer must be stopped first, because the edge branches of SetHandlePosition
            // return without stepping while it is enabled.
            scrollTimer.Stop();

            SetHandlePosition(Mouse.GetPosition(scale).Y);
        }

        void SetVisible(UIElement e, bool visible)
        {
            // Hidden rather than Collapsed keeps the element's layout space, so neighbouring ticks
            // do not shift.
            Visibility targetVisiblity = (visible) ? Visibility.Visible : Visibility.Hidden;

            if (e.Visibility != targetVisiblity)
            {
                e.Visibility = targetVisiblity;
            }
        }

        /// <summary>
        /// Snaps v to the nearest multiple of Tick, e.g. RoundTo(23.4, 5) = Math.Round(4.68) * 5 =
        /// 25.
        /// </summary>
        double RoundTo(double v, double Tick)
        {
            return Math.Round(v / Tick) * Tick;
        }

        public static readonly DependencyProperty SmallTickProperty = 
            DependencyProperty.Register("SmallTick", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnSmallTickChanged)));

        private static void OnSmallTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double SmallTick
        {
            get { return (double)GetValue(SmallTickProperty); }
            set { SetValue(SmallTickProperty, value); }
        }

        public static readonly DependencyProperty MediumTickProperty = 
            DependencyProperty.Register("MediumTick", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnMediumTickChanged)));

        private static void OnMediumTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double MediumTick
        {
            get { return (double)GetValue(MediumTickProperty); }
            set { SetValue(MediumTickProperty, value); }
        }

        public static readonly DependencyProperty LargeTickProperty = 
            DependencyProperty.Register("LargeTick", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnLargeTickChanged)));

        private static void OnLargeTickChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double LargeTick
        {
            get { return (double)GetValue(LargeTickProperty); }
            set { SetValue(LargeTickProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = 
            DependencyProperty.Register("Minimum", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnMinimumChanged)));

        private static void OnMinimumChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = 
            DependencyProperty.Register("Maximum", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnMaximumChanged)));

        private static void OnMaximumChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty = 
            DependencyProperty.Register("Color", typeof(string), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnColorChanged)));

        private static void OnColorChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            if (!(property is VerticalSliderZoom control))
            {
                return;
            }

            // A string that does not parse as a SliderColor member, including null, leaves the
            // current image in place.
            if (Enum.TryParse(args.NewValue as string, out SliderColor color))
            {
                control.UpdateColor(color);
            }
        }

        private void UpdateColor(SliderColor color)
        {
            // The image file name embeds the enum member's name, so each SliderColor value needs a
            // matching image in Controls/Resources.
            this.Resources["LowerImageSource"] = new BitmapImage(
                new Uri($"/FensaRel;component/Controls/Resources/Kahuna_Filled_{color.ToString()}.png", UriKind.Relative));
        }

        public string Color
        {
            get { return (string)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = 
            DependencyProperty.Register("Value", typeof(double), typeof(VerticalSliderZoom),
            new PropertyMetadata((OnValueChanged)));

        private static void OnValueChanged(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                // An identical value skips SetValue, so no property change is raised.
                if ((double)GetValue(ValueProperty) == value)
                {
                    return;
                }

                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Slowest interval, in milliseconds, between edge scroll steps; used when the pointer is
        /// 30 units or less past the edge.
        /// </summary>
        const int MinimumScrollSpeed = 400;

        public void UpdateScale(double val)
        {
            // Acts only when val matches the current Value by EqualTo; any other value is ignored.
            if (!val.EqualTo(Value))
            {
                return;
            }

            SetHandlePositionFromIndex(MedHandleIndex);

            UpdateScaleFromValue();

            this.skipFirstMouseMove = true;
        }

        private void UpdateScaleFromValue()
        {
            // The handle slot shows Value snapped to SmallTick, and each slot above it shows one
            // SmallTick more.
            double middleTickValue = RoundTo(Value, SmallTick);
            double center = currentHandleIndex;

            for (int i = MinHandleIndex; i <= MaxHandleIndex; i++)
            {
                // E.g. SmallTick 1, MediumTick 5, LargeTick 10, Value 23, center 6: slot 4 gives x
                // = 25 (11 pt label), slot 9 gives x = 20 (16 pt label), and slot 6 gives x = 23
                // (small tick, no label).
                double x = (center - i) * SmallTick + middleTickValue;
                double roundedX = RoundTo(x, LargeTick);
                bool IsLarge = x.EqualTo(roundedX);

                double roundedY = RoundTo(x, MediumTick);
                bool IsVisible = x.EqualTo(roundedY);

                // Both bounds are inclusive, so a value equal to Minimum or Maximum still gets its
                // label and tick.
                bool ValueWithinBounds = x.GreaterThanOrEqualTo(Minimum) && Maximum.GreaterThanOrEqualTo(x);

                // Text shown if: Divisible by Medium and not bigger than maximum
                TextBlock t = labels.Children[i - MinHandleIndex] as TextBlock;

                // Visible if divisible by Medium and not bigger than maximum
                if (IsVisible && ValueWithinBounds)
                {
                    t.Text = Convert.ToString(x);

                    // Text is large and spaced if divisible by large
                    if (IsLarge)
                    {
                        t.FontSize = 16;
                        t.Padding = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        t.FontSize = 11;
                        t.Padding = new Thickness(0, 4, 0, 0);
                    }
                }
                else
                {
                    // Slots off the MediumTick grid or outside the range get an empty label, so
                    // stale text from an earlier Value does not remain.
                    t.Text = null;
                }

                // Ticks are visible if divisable by Small and not bigger than maximum
                SetVisible(largeTicks.Children[i - MinHandleIndex], ValueWithinBounds && IsVisible);
                // Exactly one of the two ticks shows for an in-range slot; neither shows outside
                // the range.
                SetVisible(smallTicks.Children[i - MinHandleIndex], ValueWithinBounds && !IsVisible);
            }
        }
      
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // Losing capture for any reason ends auto-scrolling and hides the control; MouseUp is
            // the usual path to this.
            scrollTimer.Stop();
            this.Visibility = Visibility.Collapsed;
        }

        private void VerticalSliderZoom_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
        }

        public void ShowZoom(bool hintOnly)
        {
            if (!hintOnly)
            {
                // Capture routes all further mouse moves and the button release to this control,
                // even outside its bounds.
                this.CaptureMouse();
                this.hideIfNotCapturedTimer.Start();

                SetHandlePositionFromIndex(MedHandleIndex);

                UpdateScaleFromValue();

                this.skipFirstMouseMove = true;
            }
            else
            {
                this.Opacity = ZoomHintOpacity;
            }

            this.Visibility = Visibility.Visible;
        }

        private void VerticalSliderZoom_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                if (this.skipFirstMouseMove)
                {
                    this.skipFirstMouseMove = false;
                    return;
                }

                // Only captured moves reach SetHandlePosition, so hovering in hint mode changes
                // nothing.
                double m = e.GetPosition(smallTicks).Y;
                SetHandlePosition(m);
            }
        }

        static TimeSpan GetScrollSpeed(double distance)
        {
            // The sign only says which edge was passed; the speed depends on the distance alone.
            distance = Math.Abs(distance);

            double Speed = MinimumScrollSpeed;

            // E.g. 45 units past the edge gives 200 ms per step, 80 gives 50 ms, and 20 gives 400
            // ms.
            if (distance > 60)
                Speed = 50;
            else if (distance > 30)
                Speed = 200;

            return TimeSpan.FromMilliseconds(Speed);
        }

        /// <summary>
        /// The slot the handle currently occupies; UpdateScaleFromValue uses it as the scale's
        /// center, and SetHandlePosition measures value changes from it.
        /// </summary>
        int currentHandleIndex;

        private void SetHandlePosition(double position)
        {
            // minY and maxY are the vertical centers of the top and bottom ticks, and they bound
            // the drag area.
            double minY = topTick.Margin.Top + (topTick.ActualHeight / 2);
            double maxY = bottomTick.Margin.Top + (bottomTick.ActualHeight / 2);
            int i = -1;
            double newValue;

            if (position <= minY)
            {
                // The pointer is above the slider, and it is an indication the user wants
                // the value to go up.
                if (this.scrollTimer.IsEnabled)
                {
                    // In this case, the user just wants to continue what he's doing,
                    // no need to change values.
                    return;
                }

                // increase in 1/10th increments
                double firstTickMinusValue = Value;
                
                // Already at Maximum, so no step is taken and the timer is not started.
                if (firstTickMinusValue >= Maximum)
                {
                    return;
                }
                
                firstTickMinusValue += SmallTick;
                
                // A step that would pass Maximum lands exactly on Maximum.
                if (firstTickMinusValue.GreaterThanOrEqualTo(Maximum))
                {
                    Value = Maximum;
                }
                else
                {
                    Value = firstTickMinusValue.RoundToEpsilon();
                }
                
                // set up the timer so that it adds this action
                // to the event queue after a certain amount of
                // time passes.
                this.scrollTimer.Interval = GetScrollSpeed(position - minY);
                // The handle slot is left as is; the scale is redrawn when the timer ticks.
                this.scrollTimer.Start();
                return;
            }
            else if (position >= maxY)
            {
                // just like above, but in reverse.
                if (this.scrollTimer.IsEnabled)
                {
                    return;
                }

                double firstTickMinusValue = Value;
                
                // Mirrors the upper edge: no step at or below Minimum, and a step past it lands
                // exactly on Minimum.
                if (Minimum.GreaterThanOrEqualTo(firstTickMinusValue))
                {
                    return;
                }
                
                firstTickMinusValue -= this.SmallTick;

                if (Minimum.GreaterThanOrEqualTo(firstTickMinusValue))
                {
                    Value = Minimum;
                }
                else
                {
                    Value = firstTickMinusValue.RoundToEpsilon();
                }

                this.scrollTimer.Interval = GetScrollSpeed(position - maxY);
                this.scrollTimer.Start();
                return;
            }
            else
            {
                // in the middle of the slider, stop repeating.
                if (this.scrollTimer.IsEnabled)
                {
                    // if scroll/value change timer is active, stop it.
                    this.scrollTimer.Stop();
                }

                // Handles use a 1 based index instead of a 0 based one.
                i = Math.Max((int)Math.Round(((11d * (position - minY)) / (maxY - minY))), 1);

                // update the slider value with the new value according to where the mouse is.
                newValue = RoundTo(Value, SmallTick) + ((currentHandleIndex - i + 1 - 1) * SmallTick);

                // Before this check, i comes from the pointer: halfway between the tick centers
                // gives 11 * 0.5 = 5.5, which rounds to slot 6. With Value 23, SmallTick 1 and
                // currentHandleIndex 6, slot 4 gives newValue 25. If Maximum is 24, newValue
                // becomes 24 and i = round(-1 + 6) = 5, the slot whose label already reads 24.
                if (!Maximum.GreaterThanOrEqualTo(newValue))
                {
                    // if value > maximum then it is easier to check here and correct it because we
                    // know how many indices it has changed by.
                    newValue = Maximum;

                    // set it to the maximum value if it is outside the range. 
                    // then we can calculate which index has the maximum value.
                    i = (int)Math.Round((Value - Maximum) / this.SmallTick + currentHandleIndex);
                }
                else if (!newValue.GreaterThanOrEqualTo(Minimum))
                {
                    // see above.
                    newValue = Minimum;
                    // E.g. Value 23, Minimum 20 and currentHandleIndex 6 give i = 9, the slot
                    // showing 20.
                    i = (int)Math.Round((Value - Minimum) / this.SmallTick + currentHandleIndex);
                }

                // update the value so that it's in sync
                if (Value != newValue)
                {
                    // Value is written only when it actually changes, and it is passed through
                    // RoundToEpsilon first.
                    Value = newValue.RoundToEpsilon();
                }
            }

            // Reached only from the middle branch, because the edge branches return earlier, so
            // the handle stays put while edge stepping runs.
            this.SetHandlePositionFromIndex(i);
        }

        private void SetHandlePositionFromIndex(int index)
        {
            // Recorded before anything else, because UpdateScaleFromValue and SetHandlePosition
            // both read this slot.
            currentHandleIndex = index;
            int i = MinHandleIndex;

            // The handles children correspond in order to slots 1, 2, and so on; only the child
            // for index is made visible.
            foreach (UIElement slider in handles.Children)
            {
                if (index == i)
                {
                    if (slider.Visibility != Visibility.Visible)
                    {
                        slider.Visibility = Visibility.Visible;
                    }
                }
                else if (slider.Visibility != Visibility.Hidden)
                {
                    slider.Visibility = Visibility.Collapsed;
                }

                ++i;
            }

            double topMargin = topTick.Margin.Top + (topTick.ActualHeight / 2);
            double bottomMargin = bottomTick.Margin.Top + (bottomTick.ActualHeight / 2);
            // Places slot 1 at the top tick's center and slot 11 at the bottom tick's center; slot
            // 6 lands halfway between them.
            double yVal = (((index - 1) / 10d) * (bottomMargin - topMargin)) + topMargin;

            if (yVal < 0)
            {
                yVal = 0;
            }

            Rect rect = upper.Rect;
            // The upper rectangle keeps its left, top and width, and its height grows or shrinks
            // to reach the handle's y.
            upper.Rect = new Rect(rect.Left, rect.Top, rect.Width, yVal);
        }

        private void VerticalSliderZoom_MouseEnter(object sender, MouseEventArgs e)
        {
            // if the mouse enter us and the button is down, it means
            // that the mouse was down when it was outside of us, so
            // we need to initiate mouse capture.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Capturing here lets a drag that began outside the control be tracked once the
                // pointer enters it.
                this.CaptureMouse();
            }
        }
}
}
