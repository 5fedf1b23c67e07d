/*
 * Implements a WPF horizontal slider control together with its view model and tick items. The
 * control's dependency properties forward Value, FeedbackValue, Ticks and the colours into the
 * view model. Changes to Min, Max, the step sizes, the fade settings or the width call
 * TriggerRedraw, which recomputes the thumb's pixel position and re-announces Ticks and ColorFade.
 * Drag, wheel and background-click handlers convert between pixels and values through
 * ValueToPixels and PixelsToValue, and can snap to the nearest tick. During a drag only
 * FeedbackValue and the thumb position move, and Value is committed on release. The view model's
 * PropertyChanged writes clamped values back to the dependency properties, and every computation
 * in the view model reads the owner's Min, Max, step sizes and widths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Lleap.Ui.Base.Bases.UserControls;
using ElteNoPublic.Tools;

namespace FensaRel.Controls
{
    public partial class HorizontalSlider : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Control state lives in the view model. The dependency property callbacks push values
        /// into it, and its PropertyChanged pushes Value and FeedbackValue back out.
        /// </summary>
        private HorizontalSliderViewModel _viewModel;
        public HorizontalSliderViewModel ViewModel { get { return _viewModel; } }

        /// <summary>
        /// Holds the control width truncated to whole pixels and is written only by the SizeChanged
        /// handler. Until the first size change it is 0, so SliderPixelRange is at most 0 and
        /// PixelsToValue returns pixel counts unchanged.
        /// </summary>
        private double _clientWidth;
        public double ClientWidth { get { return _clientWidth; } }

        public HorizontalSlider()
        {
            // The view model must exist before InitializeComponent, because XAML property values
            // fire the dependency property callbacks, and those dereference _viewModel.
            _viewModel = new HorizontalSliderViewModel(this);
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            InitializeComponent();
        }

        void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                // The equality guard stops the loop between the dependency property callback and
                // the view model setter.
                if (Value != _viewModel.Value)
                {
                    Value = _viewModel.Value;
                }
            }
            else if (e.PropertyName == "FeedbackValue")
            {
                if (FeedbackValue != _viewModel.FeedbackValue)
                {
                    FeedbackValue = _viewModel.FeedbackValue;
                }
            }
        }

        /// <summary>
        /// The callback forwards the new value to the view model, which clamps it to Min..Max and
        /// notifies if it changed. The handler above then writes the clamped value back. Example:
        /// Min 10, Max 20, a binding sets 25; the view model stores 20, the control's Value becomes
        /// 20, and the second callback finds 20 already held and stops.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { ((sender as HorizontalSlider)._viewModel).Value = (int)args.NewValue; }));

        public int Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (int)GetValue(ValueProperty); }
        }

        /// <summary>
        /// Mirrors Value. The view model clamps FeedbackValue to Min..Max and only notifies when
        /// the clamped result differs from what it holds.
        /// </summary>
        public static readonly DependencyProperty FeedbackValueProperty =
            DependencyProperty.Register("FeedbackValue", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { ((sender as HorizontalSlider)._viewModel).FeedbackValue = (int)args.NewValue; }));

        public int FeedbackValue
        {
            set { SetValue(FeedbackValueProperty, value); }
            get { return (int)GetValue(FeedbackValueProperty); }
        }

        /// <summary>
        /// Changing Min or Max only redraws. A Value that is already held is not re-clamped to the
        /// new range until it is next set.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public int Min
        {
            set { SetValue(MinProperty, value); }
            get { return (int)GetValue(MinProperty); }
        }

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public int Max
        {
            set { SetValue(MaxProperty, value); }
            get { return (int)GetValue(MaxProperty); }
        }

        /// <summary>
        /// SmallChange is both the wheel step and the spacing of generated unlabelled ticks. A
        /// value of 0 or less disables the wheel handler and produces no small ticks.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public int SmallChange
        {
            set { SetValue(SmallChangeProperty, value); }
            get { return (int)GetValue(SmallChangeProperty); }
        }

        /// <summary>
        /// BigChange is the spacing of generated labelled ticks starting at Min. A value of 0 or
        /// less produces none.
        /// </summary>
        public static readonly DependencyProperty BigChangeProperty =
            DependencyProperty.Register("BigChange", typeof(int), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public int BigChange
        {
            set { SetValue(BigChangeProperty, value); }
            get { return (int)GetValue(BigChangeProperty); }
        }

        /// <summary>
        /// A non-empty list assigned here makes the view model stop generating ticks from then on.
        /// The view model's setter also calls TriggerRedraw.
        /// </summary>
        public static readonly DependencyProperty TicksProperty =
            DependencyProperty.Register("Ticks", typeof(List<HorizontalSliderTickItem>), typeof(HorizontalSlider), new FrameworkPropertyMetadata(null, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.Ticks = (args.NewValue as List<HorizontalSliderTickItem>); (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public List<HorizontalSliderTickItem> Ticks
        {
            set { SetValue(TicksProperty, value); }
            get { return (List<HorizontalSliderTickItem>)GetValue(TicksProperty); }
        }

        /// <summary>
        /// There is no change callback. The flag is read at each input event, so toggling it does
        /// not move the current thumb.
        /// </summary>
        public static readonly DependencyProperty SnapToTickProperty =
            DependencyProperty.Register("SnapToTick", typeof(bool), typeof(HorizontalSlider), new FrameworkPropertyMetadata(false));

        public bool SnapToTick
        {
            set { SetValue(SnapToTickProperty, value); }
            get { return (bool)GetValue(SnapToTickProperty); }
        }

        /// <summary>
        /// The colours are only forwarded to the view model, which raises its own change
        /// notifications. Both default to white.
        /// </summary>
        public static readonly DependencyProperty ColorFromProperty =
            DependencyProperty.Register("ColorFrom", typeof(Color), typeof(HorizontalSlider), new FrameworkPropertyMetadata(Colors.White, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.ColorFrom = (Color)args.NewValue; }));

        public Color ColorFrom
        {
            set { SetValue(ColorFromProperty, value); }
            get { return (Color)GetValue(ColorFromProperty); }
        }

        public static readonly DependencyProperty ColorToProperty =
            DependencyProperty.Register("ColorTo", typeof(Color), typeof(HorizontalSlider), new FrameworkPropertyMetadata(Colors.White, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.ColorTo = (Color)args.NewValue; }));

        public Color ColorTo
        {
            set { SetValue(ColorToProperty, value); }
            get { return (Color)GetValue(ColorToProperty); }
        }

        /// <summary>
        /// A redraw is needed so the view re-reads ColorFade, which depends on this flag.
        /// </summary>
        public static readonly DependencyProperty FadeColorByValueProperty =
            DependencyProperty.Register("FadeColorByValue", typeof(bool), typeof(HorizontalSlider), new FrameworkPropertyMetadata(false, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public bool FadeColorByValue
        {
            set { SetValue(FadeColorByValueProperty, value); }
            get { return (bool)GetValue(FadeColorByValueProperty); }
        }

        /// <summary>
        /// Added to the value/Max ratio in ColorFade.
        /// </summary>
        public static readonly DependencyProperty FadeColorByValueOffsetProperty =
            DependencyProperty.Register("FadeColorByValueOffset", typeof(double), typeof(HorizontalSlider), new FrameworkPropertyMetadata(0.0, (DependencyObject sender, DependencyPropertyChangedEventArgs args) => { (sender as HorizontalSlider)._viewModel.TriggerRedraw(); }));

        public double FadeColorByValueOffset
        {
            set { SetValue(FadeColorByValueOffsetProperty, value); }
            get { return (double)GetValue(FadeColorByValueOffsetProperty); }
        }

        private void HorizontalSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Compared as whole pixels, so changes below one pixel do not trigger a redraw.
            if ((int)_clientWidth != (int)e.NewSize.Width)
            {
                _clientWidth = (int)e.NewSize.Width;
                // Thumb position and tick positions depend on the width through SliderPixelRange,
                // so both are recomputed.
                _viewModel.TriggerRedraw();
            }
        }    

        /// <summary>
        /// Capturing the mouse keeps PreviewMouseMove arriving while the pointer is outside the
        /// thumb. IsCaptured stops the view model's Value setter from overwriting FeedbackValue
        /// mid-drag.
        /// </summary>
        private void SliderThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).CaptureMouse();
            _viewModel.IsCaptured = true;
        }

        private void SliderThumb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).ReleaseMouseCapture();
            _viewModel.IsCaptured = false;

            // FeedbackValue holds the last value computed during the drag, already snapped when
            // SnapToTick is on.
            int feedbackValue = _viewModel.FeedbackValue;
            if (SnapToTick)
            {
                feedbackValue = _viewModel.NearestTick(feedbackValue);
            }
            // On release the committed Value is set only now. While dragging, only FeedbackValue
            // and the thumb position change.
            _viewModel.Value = feedbackValue;
            // The Value setter returns early when the value is unchanged, so FeedbackValue is also
            // set here explicitly.
            _viewModel.FeedbackValue = feedbackValue;
            // Moves the thumb from its drag position, which may sit 4/5 of the way to a tick, onto
            // the exact pixel of the committed value. This is needed even when Value did not
            // change.
            _viewModel.PixelsValue = _viewModel.ValueToPixels(feedbackValue);
        }

        private void SliderThumb_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a prior MouseDown on the thumb are ignored.
            if ((sender as Border).IsMouseCaptured)
            {
                // The thumb centre follows the pointer, so half the thumb width is subtracted.
                // Positions left of the track are clamped to 0, and the right edge is clamped by
                // PixelsValue.
                int mousePosX = (int)(Mouse.GetPosition(this).X - SliderThumb.ActualWidth / 2);
                if (mousePosX < 0) mousePosX = 0;

                // The result can exceed Max when the pointer is past the track end. The
                // FeedbackValue setter clamps it. Example: range 0–100 over 200 px, with the
                // pointer at 250 px, gives 125, which is stored as 100.
                int target = _viewModel.PixelsToValue(mousePosX);
                if (SnapToTick)
                {
                    int nearestTick = _viewModel.NearestTick(target);
                    int targetPosX = _viewModel.ValueToPixels(target);
                    int nearestTickPosX = _viewModel.ValueToPixels(nearestTick);
                    // The thumb is drawn 4/5 of the way toward the tick, so it is pulled to the
                    // tick but still moves slightly. Example: tick at 100 px and pointer value at
                    // 110 px gives (400+110)/5 = 102.
                    mousePosX = (nearestTickPosX * 4 + targetPosX) / 5;
                    target = nearestTick;
                }

                // FeedbackValue moves with the pointer, but Value stays unchanged until the button
                // is released.
                _viewModel.FeedbackValue = target;
                // The PixelsValue setter clamps this to SliderPixelRange, which keeps the thumb
                // inside the track.
                _viewModel.PixelsValue = mousePosX;
            }
        }


        private void HorizontalSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (SmallChange <= 0)
                return;

            // Wheel down raises the value and wheel up lowers it. The result is rounded down to a
            // multiple of SmallChange, so Min itself is not the base. Example: step 5, Value 12,
            // wheel down gives 17/5*5 = 15.
            int delta = (e.Delta < 0) ? SmallChange : -SmallChange;
            int target = ((Value + delta) / SmallChange) * SmallChange;

            if (SnapToTick)
            {
                target = _viewModel.NearestTick(target);
            }
            // This assignment goes through the dependency property callback into the view model
            // and back. Afterwards Value holds the clamped result.
            Value = target;
            // Set explicitly because the Value setter skips updating FeedbackValue when the value
            // is unchanged or while the thumb is captured.
            _viewModel.FeedbackValue = Value;
        }

        private void SliderBackground_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike dragging, no half-thumb offset is subtracted, so the value is taken from the
            // exact click point.
            double mousePosX = Mouse.GetPosition(this).X;
            int target = _viewModel.PixelsToValue((int)mousePosX);

            if (SnapToTick)
            {
                target = _viewModel.NearestTick(target);
            }
            _viewModel.FeedbackValue = target;
            // Value is set after FeedbackValue. Its setter also recomputes PixelsValue, so the
            // thumb jumps to the clicked value.
            _viewModel.Value = target;
        }
    }


    /// <summary>
    /// Holds the slider's values and tick list and performs the pixel/value conversions. It depends
    /// on its owner for Min, Max, SmallChange, BigChange, the client width and the thumb width.
    /// </summary>
    public class HorizontalSliderViewModel : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        private HorizontalSlider _owner;

        /// <summary>
        /// Set true on thumb MouseDown and false on MouseUp. While true, setting Value leaves
        /// FeedbackValue alone.
        /// </summary>
        public bool IsCaptured { get; set; }
        /// <summary>
        /// The distance the thumb's left edge can travel. Example: client width 220 and thumb width
        /// 20 give 200 px.
        /// </summary>
        public int SliderPixelRange
        {
            get { return (int)(_owner.ClientWidth - _owner.SliderThumb.ActualWidth); }
        }

        /// <summary>
        /// The backing fields start at 0 even when Min is above 0. They are clamped only when first
        /// set through their properties.
        /// </summary>
        private int _value = 0;
        private int _feedbackValue = 0;
        private int _pixelsValue = 0;

        /// <summary>
        /// Latches true once a non-empty list is assigned and is never reset. After that the getter
        /// never generates ticks, even if null is assigned later, in which case it returns null.
        /// </summary>
        bool ticksProperlySet = false;
        /// <summary>
        /// Set by TriggerRedraw and cleared when the getter regenerates ticks, so generated ticks
        /// are rebuilt at most once per redraw.
        /// </summary>
        bool ticksPossiblyUpdated = false;
        private List<HorizontalSliderTickItem> _ticks;


        private Color _colorFrom = Colors.White;
        private Color _colorTo = Colors.White;
        public Color ColorFrom
        {
            set
            {
                _colorFrom = value;
                NotifyPropertyChanged("ColorFrom");
            }
            get { return _colorFrom; }
        }
        public Color ColorTo
        {
            set
            {
                _colorTo = value;
                NotifyPropertyChanged("ColorTo");
            }
            get { return _colorTo; }
        }
        public int Value
        {
            get { return _value; }
            set
            {
                try
                {
                    var oldValue = Value;
                    var newValue = value;

                    // Setting the value that is already held changes nothing; every other change
                    // is applied.
                    if (newValue == oldValue)
                        return;

                    // Min is applied before Max, so if Min is greater than Max the result is Max.
                    if (newValue < _owner.Min)
                    {
                        newValue = _owner.Min;
                    }

                    if (newValue > _owner.Max)
                    {
                        newValue = _owner.Max;
                    }

                    _value = newValue;

                    // Value is announced before PixelsValue and FeedbackValue are updated. The
                    // owner's handler therefore sees the new Value first.
                    this.NotifyPropertyChanged("Value");

                    // Writes the backing field directly and bypasses the clamp in the PixelsValue
                    // setter.
                    _pixelsValue = ValueToPixels(Value);
                    NotifyPropertyChanged("PixelsValue");

                    // While the thumb is dragged, FeedbackValue follows the pointer, so an
                    // external Value must not overwrite it.
                    if (!this.IsCaptured)
                    {
                        FeedbackValue = Value;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so a failure partway through can leave
                    // Value updated but PixelsValue or FeedbackValue not.
                    Log.Error(ex, $"Error setting {nameof(Value)} of {nameof(HorizontalSliderViewModel)}");
                }
            }
        }

        public int FeedbackValue
        {
            get { return _feedbackValue; }
            set
            {
                try
                {
                    int tempFeedbackValue = value;
                    if (tempFeedbackValue < _owner.Min)
                    {
                        tempFeedbackValue = _owner.Min;
                    }
                    if (tempFeedbackValue > _owner.Max)
                    {
                        tempFeedbackValue = _owner.Max;
                    }
                    // The comparison uses the clamped value. Repeated out-of-range writes that
                    // clamp to the same bound raise no notification.
                    if (tempFeedbackValue != _feedbackValue)
                    {
                        _feedbackValue = tempFeedbackValue;
                        NotifyPropertyChanged("FeedbackValue");
                        // ColorFade is computed from FeedbackValue, so the view must re-read it
                        // whenever this changes.
                        NotifyPropertyChanged("ColorFade");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error setting {nameof(FeedbackValue)} of {nameof(HorizontalSliderViewModel)}");
                }
            }
        }

        public int PixelsValue
        {
            get { return _pixelsValue; }
            set
            {
                try
                {
                    int tempPixelsValue = value;


                    // Only the upper end is clamped; the drag code keeps values from going below
                    // 0.
                    if (tempPixelsValue > SliderPixelRange)
                    {
                        tempPixelsValue = SliderPixelRange;
                    }

                    // Notifies only on a real change after clamping.
                    if (tempPixelsValue != _pixelsValue)
                    {
                        _pixelsValue = tempPixelsValue;
                        NotifyPropertyChanged("PixelsValue");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error setting {nameof(PixelsValue)} of {nameof(HorizontalSliderViewModel)}");
                }
            }
        }

        public List<HorizontalSliderTickItem> Ticks
        {
            set
            {
                _ticks = value;
                // An empty list does not latch ticksProperlySet, so it is replaced by generated
                // ticks on the next read.
                if (value != null && value.Count > 0)
                    ticksProperlySet = true;
                TriggerRedraw();
            }
            get
            {
                // Ticks are generated from Min, Max, SmallChange and BigChange unless a non-empty
                // list was given. A given list is never regenerated, even after a redraw.
                if (!ticksProperlySet && (_ticks == null || _ticks.Count == 0 || ticksPossiblyUpdated))
                {
                    // Skipped when Max equals Min, because ValueToPixels would divide by zero.
                    if (_owner.Max != _owner.Min)
                    {
                        // Cleared before generation, so later reads reuse the same list until the
                        // next TriggerRedraw.
                        ticksPossiblyUpdated = false;
                        try
                        {
                            List<HorizontalSliderTickItem> upperLayerTicks = new List<HorizontalSliderTickItem>();

                            // Create small tick items                            
                            for (int value = _owner.Min; (_owner.SmallChange > 0 && value <= _owner.Max); value += _owner.SmallChange)
                            {
                                // Example: Min 0, Max 10, SmallChange 2 gives unlabelled ticks at
                                // 0, 2, 4, 6, 8 and 10.
                                upperLayerTicks.Add(new HorizontalSliderTickItem(value, false) { PixelPosition = ValueToPixels(value) });
                            }

                            // Create big tick items
                            for (int value = _owner.Min; (_owner.BigChange > 0 && value <= _owner.Max); value += _owner.BigChange)
                            {
                                // With BigChange 5 the same range adds labelled ticks at 0, 5 and
                                // 10, so values that are multiples of both steps appear twice in
                                // the list, first unlabelled.
                                upperLayerTicks.Add(new HorizontalSliderTickItem(value, true) { PixelPosition = ValueToPixels(value) });
                            }
                            _ticks = upperLayerTicks;
                        }
                        catch (Exception ex)
                        {
                            // On failure an empty list is used, so the view still receives a
                            // non-null collection.
                            _ticks = new List<HorizontalSliderTickItem>();
                            Log.Error(ex, $"Error setting {nameof(Ticks)} of {nameof(HorizontalSliderViewModel)}");
                        }
                    }
                }
                // calculate the measures - FIRST
                int lastPosX = -1000;
                if (_ticks != null)
                {
                    foreach (HorizontalSliderTickItem tick in _ticks)
                    {
                        // Positions are recomputed on every read, including for a supplied list,
                        // so they follow width and range changes.
                        tick.PixelPosition = ValueToPixels(tick.Value);
                        // Labels closer than 20 px to the last shown label are hidden, so the
                        // first tick at a position wins. Example: ticks at 0, 15 and 30 px show 0
                        // and 30.
                        if (tick.ShowBigTickAndValue && (tick.PixelPosition - lastPosX) > 20)
                        {
                            tick.ShowBigTickAndValueFiltered = tick.ShowBigTickAndValue;
                            lastPosX = tick.PixelPosition;
                        }
                        else
                        {
                            tick.ShowBigTickAndValueFiltered = false;
                        }
                    }
                }
                // Returns the live list. Each item raises its own notifications for PixelPosition
                // and the filtered label flag.
                return _ticks;
            }
        }

        public double ColorFade
        {
            get
            {
                if (_owner.FadeColorByValue)
                {
                    // The fade is the offset plus value/Max, so it is not clamped to 1 and divides
                    // by zero when Max is 0.
                    return _owner.FadeColorByValueOffset + ((double)FeedbackValue / (double)_owner.Max);
                }
                // With fading off, the colour is shown at full strength.
                return 1.0;
            }
        }

        public HorizontalSliderViewModel(HorizontalSlider owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Called by the owner on range, step, width and fade changes. Notifying Ticks makes the
        /// view re-read the getter, which regenerates and re-measures ticks. The thumb position is
        /// written to the field directly, without the PixelsValue clamp.
        /// </summary>
        internal void TriggerRedraw()
        {
            ticksPossiblyUpdated = true;
            _pixelsValue = ValueToPixels(Value);
            NotifyPropertyChanged("PixelsValue");
            NotifyPropertyChanged("Ticks");
            NotifyPropertyChanged("ColorFade");
        }

        /// <summary>
        /// Maps a value in Min..Max to the thumb's left-edge offset in 0..SliderPixelRange.
        /// </summary>
        internal int ValueToPixels(int value)
        {
            // With Max at or below 0 the value is returned unchanged as a pixel count.
            if (_owner.Max <= 0)
            {
                return value;
            }
            // Integer arithmetic: the multiply comes before the divide, which keeps precision.
            // Example: value 50 in the range 0–100 over 200 px gives 100 px.
            return (int)((value - _owner.Min) * (SliderPixelRange) / (_owner.Max - _owner.Min));
        }

        /// <summary>
        /// The inverse of ValueToPixels, truncated toward zero. Example: Min 10, Max 110, a range
        /// of 200 px and 100 px give 100*100/200+10 = 60.
        /// </summary>
        internal int PixelsToValue(int pixels)
        {
            // A track with no width, for example before layout, returns the pixel count unchanged
            // as the value.
            if (SliderPixelRange <= 0)
            {
                return pixels;
            }
            return (int)(pixels * (_owner.Max - _owner.Min) / (SliderPixelRange) + _owner.Min);
        }

        /// <summary>
        /// Reads the _ticks field rather than the Ticks property, so it never triggers generation.
        /// With a null list the value is returned unchanged. Example: ticks at 0, 5 and 10 with a
        /// value of 7 give 5.
        /// </summary>
        internal int NearestTick(int value)
        {
            var result = value;
            var distance = int.MaxValue;

            if (_ticks != null)
            {
                // On equal distances the earlier tick in the list is kept.
                foreach (HorizontalSliderTickItem tick in _ticks)
                {
                    int deltaValue = Math.Abs(tick.Value - value);
                    if (deltaValue < distance)
                    {
                        result = tick.Value;
                        distance = deltaValue;
                    }
                }
            }
            return result;
        }
    }


    /// <summary>
    /// One tick on the slider scale. The ticks getter sets its pixel position and whether its label
    /// is shown.
    /// </summary>
    public class HorizontalSliderTickItem : Lleap.Ui.Base.Bases.PropertyChangedBase
    {
        /// <summary>
        /// A plain auto-property with no change notification; it is set only by the constructor.
        /// </summary>
        public int Value { set; get; }
        private int _pixelPosition;
        /// <summary>
        /// Notifies on every assignment, even when the position is unchanged.
        /// </summary>
        public int PixelPosition
        {
            set
            {
                _pixelPosition = value;
                NotifyPropertyChanged("PixelPosition");
            }
            get { return _pixelPosition; }
        }
        /// <summary>
        /// The unfiltered label flag from the constructor. ShowBigTickAndValueFiltered is the flag
        /// after overlapping labels are removed.
        /// </summary>
        public bool ShowBigTickAndValue { set; get; }
        private bool _showBigTickAndValueFiltered;
        public bool ShowBigTickAndValueFiltered
        {
            set
            {
                _showBigTickAndValueFiltered = value;
                NotifyPropertyChanged("ShowBigTickAndValueFiltered");
            }
            get { return _showBigTickAndValueFiltered; }
        }
        /// <summary>
        /// Small ticks are drawn only for items created without a label; the label filter does not
        /// affect them.
        /// </summary>
        public bool ShowSmallTick
        {
            get { return !ShowBigTickAndValue; }
        }

        public HorizontalSliderTickItem(int value, bool showValue)
        {
            Value = value;
            ShowBigTickAndValue = showValue;
            // Starts equal to showValue, and the Ticks getter lowers it for labels that are too
            // close together.
            ShowBigTickAndValueFiltered = showValue;
        }
    }
}
