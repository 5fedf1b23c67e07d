/*
 * Turns PerformanceManager.Instance events into bindable CPR feedback: a compression rate dial and
 * depth bar errors, hand position warnings, a hands-off timer, a ventilation rate dial and a small
 * ventilation volume bar graph. The constructor subscribes every handler. Volume-history,
 * volume-max and animation-tick handlers share the ventilation graph and its target fields under
 * _animationLock. A max event sets a target and starts a scroll, later ticks grow the last bar
 * toward that target, and the next history event settles the bar and adds a new empty one. Session
 * start resets everything, and CPR state changes start dial smoothing and a 3-second hide of the
 * ventilation display.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;

namespace FensaRel.QCPR
{
    public class QCPRLiveViewModel : Base_VM, INeedAttentionInterface
    {
        private CompressionViewModel _compressionLiveData = new CompressionViewModel();
        private RateDialViewModel _compressionRate = new RateDialViewModel();

        /// <summary>
        /// Backing flags for hand position; the "corrected" flag is shown for 3 s by
        /// ShowCorrectedHandPos after a bad position becomes good.
        /// </summary>
        private bool _isHandPosBad = false;
        private bool _isHandPosCorrected = false;
        private System.Timers.Timer _hideHandPosCorrectedTimer;

        /// <summary>
        /// Starts at MaxValue so the first sample of a cycle always becomes the minimum; it is put
        /// back to MaxValue at every cycle boundary.
        /// </summary>
        private double _minCycleDepth = double.MaxValue;
        /// <summary>
        /// Perfect depth band, 50..60 until OnCompAvgChanged supplies the manager's values; the
        /// upper bound decides the too-much-compression error.
        /// </summary>
        private double _minPerfectDepth = 50;
        private double _maxPerfectDepth = 60;
        private int _compressionCore = 0;
        private bool _isCompressing = false;
        /// <summary>
        /// Hands-off count as received by OnHandsOffChanged, which stores 0 for anything below 3;
        /// HandsOffTimeString treats it as seconds.
        /// </summary>
        private int _handsOffTime = 0;
        private bool _blinkHandsOffTime = false;
        private bool _boldHandsOffTime = false;

        /// <summary>
        /// Deepest raw depth of the current cycle, compared against _maxPerfectDepth and reset to 0
        /// at each cycle boundary.
        /// </summary>
        private double _maxCycleDepth = 0;
        /// <summary>
        /// Scaled depth taken from the sample that set the cycle's maximum or minimum; these are
        /// not reset at a boundary, so a sample of exactly 0 leaves the previous cycle's percent in
        /// place.
        /// </summary>
        private double _maxCycleDepthPercent = 100;
        private double _minCycleDepthPercent = 0;

        /// <summary>
        /// Created by OnCPRStateChanged when ventilations stop; null means no hide is pending or
        /// has happened since ventilations last started.
        /// </summary>
        private System.Timers.Timer _hideVentilationsTimer;
        private RateDialViewModel _ventilationRate = new RateDialViewModel();
        private int _ventilationScore = 0;
        private BarViewModel _ventilationLiveData = new BarViewModel();
        
        /// <summary>
        /// Remaining scroll time in ms and offset units per ms; OnVentVolumeMaxChanged sets 400 and
        /// 1/400, so a full scroll moves OffsetX by exactly one bar slot.
        /// </summary>
        private double _ventilationAnimationTime = 0;
        private double _ventilationAnimationSpeed = 0;

        private bool _isVentilating = false;
        private bool _isVentilatingOnly = false;
        
        private bool _isComponentUnavailable = false;

        private int _qcrpScore = 0;
        /// <summary>
        /// Serialises the ventilation graph and the _maxVolTarget fields between the manager's
        /// event handlers and the animation tick.
        /// </summary>
        private object _animationLock = new object();

        /// <summary>
        /// The two previous depth samples, used by OnCompDepthChange to spot the turn from falling
        /// to rising that ends a cycle.
        /// </summary>
        private double _lastDepth = 0;
        private double _lastLastDepth = 0;
        /// <summary>
        /// Volume the last bar is animated toward; 0 means no ventilation bar is growing.
        /// _maxVolTargetChange is the size of the last target step, which sets the growth rate.
        /// </summary>
        private double _maxVolTarget = 0;
        private double _maxVolTargetChange = 0;

        public event NeedAttentionHandler NeedAttention;

        #region "Public properties"

        public bool IsHandPosBad
        {
            get
            {
                return _isHandPosBad;
            }
            // A true-to-false change shows the "corrected" hint for 3 s, and any set to true hides
            // it at once; false while already false leaves the hint alone. IsVentilating is
            // notified because its getter reads this flag.
            set
            {
                if (_isHandPosBad && !value)
                {
                    ShowCorrectedHandPos(true);
                }
                else if (value)
                {
                    ShowCorrectedHandPos(false);
                }

                _isHandPosBad = value;
                NotifyPropertyChanged("IsHandPosBad");
                NotifyPropertyChanged("IsVentilating");
            }
        }

        public bool IsHandPosCorrected
        {
            get
            {
                return _isHandPosCorrected;
            }
            set
            {
                _isHandPosCorrected = value;
                NotifyPropertyChanged(() => IsHandPosCorrected);
            }
        }

        /// <summary>
        /// The timer is created once; its Elapsed calls back here with false, which stops it, so
        /// each show lasts one 3 s period, and a new show restarts that period. Elapsed runs on a
        /// thread-pool thread, so IsHandPosCorrected can change off the UI thread.
        /// </summary>
        private void ShowCorrectedHandPos(bool show)
        {
            if (_hideHandPosCorrectedTimer == null)
            {
                _hideHandPosCorrectedTimer = new System.Timers.Timer(3000);
                _hideHandPosCorrectedTimer.Elapsed += (object o, System.Timers.ElapsedEventArgs e) =>
                {
                    ShowCorrectedHandPos(false);
                };
            }
            else
            {
                _hideHandPosCorrectedTimer.Stop();
            }
            IsHandPosCorrected = show;
            if (show)
            {
                _hideHandPosCorrectedTimer.Start();
            }
        }

        public CompressionViewModel CompressionLiveData
        {
			get
			{
				return _compressionLiveData;
			}
			set
			{
				_compressionLiveData = value;
				NotifyPropertyChanged("CompressionLiveData");
			}
		}

		public RateDialViewModel CompressionRate
		{
			get
			{
				return _compressionRate;
			}
			set
			{
				_compressionRate = value;
				NotifyPropertyChanged("CompressionRate");
			}
		}

		public int CompressionScore
		{
			get
			{
				return _compressionCore;
			}
            set
            {
                _compressionCore = value;
                NotifyPropertyChanged("CompressionScore");
            }
		}

        public bool IsCompressing
        {
            get
            {
                return _isCompressing;
            }
            set
            {
                _isCompressing = value;
                NotifyPropertyChanged("IsCompressing");
                NotifyPropertyChanged("ShowHandsOffTime");
            }
        }

        public int HandsOffTime
        {
            get
            {
                return _handsOffTime;
            }
            set
            {
                _handsOffTime = value;
                NotifyPropertyChanged("HandsOffTime");
                NotifyPropertyChanged("HandsOffTimeString");
                NotifyPropertyChanged("ShowHandsOffTime");
            }
        }

        public bool BlinkHandsOffTime
        {
            get
            {
                return _blinkHandsOffTime;
            }
            set
            {
                _blinkHandsOffTime = value;
                NotifyPropertyChanged("BlinkHandsOffTime");
            }
        }

        public bool BoldHandsOffTime
        {
            get
            {
                return _boldHandsOffTime;
            }
            set
            {
                _boldHandsOffTime = value;
                NotifyPropertyChanged("BoldHandsOffTime");
            }
        }

        /// <summary>
        /// Empty for 0, otherwise minutes and seconds; for example 75 gives "1:15".
        /// </summary>
        public string HandsOffTimeString
        {
            get
            {
                if(HandsOffTime == 0)
                {
                    return "";
                }
                var t = new TimeSpan(0, 0, HandsOffTime);
                return (t.ToString("m\\:ss"));
            }
        }

        /// <summary>
        /// Visible only from 3 to 60 inclusive; a stored value such as 61 keeps the text but hides
        /// it.
        /// </summary>
        public bool ShowHandsOffTime
        {
            get
            {
                return _handsOffTime >= 3 && _handsOffTime <= 60;
            }
        }

        public RateDialViewModel VentilationRate
        {
			get
			{
				return _ventilationRate;
			}
			set
			{
				_ventilationRate = value;
				NotifyPropertyChanged("VentilationRate");
			}
		}

		public int VentilationScore
		{
			get
			{
				return _ventilationScore;
			}
            set
            {
                _ventilationScore = value;
                NotifyPropertyChanged("VentilationScore");
            }
		}

		public BarViewModel VentilationLiveData
		{
			get
			{
				return _ventilationLiveData;
			}
			set
			{
				_ventilationLiveData = value;
				NotifyPropertyChanged("VentilationLiveData");
			}
		}

		public bool IsVentilating
		{
			get
			{
                // Reads as false while the hand position is bad, even if the backing flag is set.
                return _isVentilating && !IsHandPosBad;
			}
            set
            {
                _isVentilating = value;
                // Uses the getter, so a bad hand position also clears IsVentilatingOnly.
                IsVentilatingOnly = IsVentilating && !IsCompressing;
                NotifyPropertyChanged("IsVentilating");

                // Runs synchronously on the UI thread, because this setter is also reached from
                // the hide timer's thread-pool callback and the graph is bound to the view.
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    VentilationRate.IsRateAvailable = value;

                    // On stop, the graph is reduced to one zero point at the current time. OffsetX
                    // = t - MaxX puts that point at the right edge; for example 1250 centiseconds
                    // gives t = 12.5 and, with MaxX 3, OffsetX 9.5.
                    if (!value)
                    {
                        _ventilationLiveData.ClearItems();
                        _ventilationLiveData.OffsetX = (PerformanceManager.Instance.CentiSeconds * 0.01) - _ventilationLiveData.MaxX;
                        _ventilationLiveData.AddItem(PerformanceManager.Instance.CentiSeconds * 0.01, 0, false);
                        VentilationLiveData.UpdateItems();
                    }
                });
            }
		}

        public bool IsVentilatingOnly
        {
			get
			{
				return _isVentilatingOnly;
			}
			set
			{
                _isVentilatingOnly = value;
                NotifyPropertyChanged("IsVentilatingOnly");
			}
        }

        public bool IsComponentUnavailable
        {
			get
			{
				return _isComponentUnavailable;
			}
			set
			{
                _isComponentUnavailable = value;
                NotifyPropertyChanged(() => IsComponentUnavailable);
			}
        }

        /// <summary>
        /// Read live from the manager with no setter; OnSessionStarted raises its change
        /// notification explicitly.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return PerformanceManager.Instance.QCPRDisabled;
            }
        }

        public int QCPRScore
        {
			get
			{
				return _qcrpScore;
			}
            set
            {
                _qcrpScore = value;
                NotifyPropertyChanged("QCPRScore");
            }
        }
        #endregion

        /// <summary>
        /// The ventilation dial is drawn blue and allowed slow updates, meaning eases that run past
        /// the swing time.
        /// </summary>
        public QCPRLiveViewModel()
        {
            _ventilationRate.GraphicalRepresentation = RateDialViewModel.DialGraphicsEnum.Blue;
            _ventilationRate.AllowSlowUpdates = true;

            PerformanceManager.Instance.VentAvgChange += OnVentAvgChanged;
            PerformanceManager.Instance.VentVolumeHistoryChange += OnVentVolumeHistoryChanged;
            PerformanceManager.Instance.VentVolumeMaxChanged += OnVentVolumeMaxChanged;
            PerformanceManager.Instance.CompRealChange += OnCompRealChanged;
            PerformanceManager.Instance.CompDepthChange += OnCompDepthChange;
            PerformanceManager.Instance.CompAvgChange += OnCompAvgChanged;
            PerformanceManager.Instance.CompPerformed += OnCompPerformed;
            PerformanceManager.Instance.HandInvisible += OnHandInvisible;
            PerformanceManager.Instance.AnimationTick += OnAnimationTick;
            PerformanceManager.Instance.SessionStarted += OnSessionStarted;
            PerformanceManager.Instance.CPRStateChanged += OnCPRStateChanged;
            PerformanceManager.Instance.HandsOffChanged += OnHandsOffChanged;
            // Seeds the graph with an empty history: MaxY becomes 1000 whichever of the two
            // numbers is the minimum, and the first zero bar is placed at x = 4 (MaxX + 1) with
            // OffsetX 0.
            OnVentVolumeHistoryChanged(null, new VentilationsVolumeHistoryEventArgs(new List<int>(), new List<KeyValuePair<int, int>>(), 0, 1000));
        }

        /// <summary>
        /// Raised for every compression; SetPropertyEvenIfSelected is false for every attention
        /// request from this class.
        /// </summary>
        private void OnCompPerformed(object o, EventArgs e)
        {
            if (NeedAttention != null)
            {
                NeedAttentionArgs args = new NeedAttentionArgs();

                args.SetPropertyEvenIfSelected = false;

                NeedAttention(this, args);
            }
        }

        /// <summary>
        /// When the hand cannot be seen, both the warning and the "corrected" hint are cleared.
        /// </summary>
        private void OnHandInvisible(object o, EventArgs args)
        {
            IsHandPosBad = false;
            IsHandPosCorrected = false;
        }

        private void OnCompRealChanged(object o, CompressionsRealtimeEventArgs args)
        {
            if (NeedAttention != null)
            {
                NeedAttentionArgs attentionArgs = new NeedAttentionArgs();

                attentionArgs.SetPropertyEvenIfSelected = false;

                NeedAttention(this, attentionArgs);
            }

            CompressionRate.RateValue = args.rate;
            // Scales the manager's degree by 31/180 and clamps to ±90. For example 180 gives 31,
            // inside the dial's perfect band of |x| < 32; 360 gives 62; -720 gives -124, clamped
            // to -90.
            CompressionRate.RateDegree = Math.Min(90, Math.Max(-90, args.rateDegree * 31 / 180));
            // A maximum rate of int.MaxValue is the manager's way of saying there is no upper
            // limit.
            CompressionRate.NoUpperLimit = args.maxRate == int.MaxValue;
            CompressionScore = args.score;
        }

        /// <summary>
        /// Updates the perfect depth band that the next cycle boundary in OnCompDepthChange uses.
        /// </summary>
        private void OnCompAvgChanged(object o, CompressionsAverageEventArgs args)
        {
            _minPerfectDepth = args.minDepth;
            _maxPerfectDepth = args.maxDepth;
            CompressionRate.NoUpperLimit = args.maxRate == int.MaxValue;
            CompressionScore = args.score;
        }

        /// <summary>
        /// Called once per depth sample; it tracks the cycle's extremes and reports depth errors
        /// each time a cycle ends.
        /// </summary>
        private void OnCompDepthChange(object o, double depth, int scaledDepth, HandPosition correctHandPosition, double time, bool backlogTooBig)
        {
            CompressionLiveData.DepthPercent = scaledDepth;

            // An invisible hand counts as correct, so it clears the warning rather than raising
            // it.
            switch (correctHandPosition)
            {
                case HandPosition.Invisible:
                case HandPosition.Correct:
                    IsHandPosBad = false;
                    break;
                case HandPosition.Incorrect:
                    IsHandPosBad = true;
                    break;
            }

            if (depth > _maxCycleDepth)
            {
                _maxCycleDepth = depth;
                _maxCycleDepthPercent = scaledDepth;
            }

            if (depth < _minCycleDepth)
            {
                _minCycleDepth = depth;
                _minCycleDepthPercent = scaledDepth;
            }

            // A cycle ends when depth rises after the previous sample did not rise. For example,
            // samples 30, 10, 5, 8 end a cycle at 8, and flat 5, 5, 6 ends one at 6. The very
            // first positive sample also ends a cycle, because both history values start at 0. The
            // triggering sample has already been folded into the finished cycle's extremes.
            if (depth > _lastDepth && _lastDepth <= _lastLastDepth)
            {
                // Errors from the finished cycle: a peak of 85 % gives a not-enough error of 15,
                // exceeding _maxPerfectDepth gives a fixed too-much error of 10, and a trough of 4
                // % gives a not-enough-release error of 4.
                CompressionLiveData.SetNotEnoughCompressionError(100 - _maxCycleDepthPercent);
                CompressionLiveData.SetTooMuchCompressionError(_maxCycleDepth > _maxPerfectDepth ? 10 : 0);
                CompressionLiveData.SetNotEnoughReleaseError(_minCycleDepthPercent);
                _minCycleDepth = double.MaxValue;
                _maxCycleDepth = 0;
            }
            _lastLastDepth = _lastDepth;
            _lastDepth = depth;
        }

        /// <summary>
        /// Uses the same 31/180 scaling as compressions but without the ±90 clamp here.
        /// </summary>
        private void OnVentAvgChanged(object o, VentilationsAverageEventArgs avg)
        {
            VentilationRate.RateValue = avg.rate;
            VentilationRate.RateDegree = avg.rateDegree * 31 / 180;
            VentilationScore = avg.score;
        }

        /// <summary>
        /// The manager reports the target volume for the ventilation in progress; the bar itself is
        /// grown toward it by OnAnimationTick.
        /// </summary>
        private void OnVentVolumeMaxChanged(object o, VentilationsVolumeMaxEventArgs args)
        {
            lock (_animationLock)
            {
                if(VentilationLiveData.Items.Count > 0)
                {
                    var lastItem = new System.Windows.Point(VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].X,
                        VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].Y);
                    // Only the first non-zero target after a new bar was added starts a scroll:
                    // the window snaps so the last bar sits at the right edge, then slides one
                    // slot over 400 ms.
                    if(_maxVolTarget == 0 && args.volume > 0)
                    {
                        VentilationLiveData.OffsetX = lastItem.X - VentilationLiveData.MaxX;
                        _ventilationAnimationTime = 400;
                        _ventilationAnimationSpeed = 1 / _ventilationAnimationTime;
                    }
                }

                // The step size sets the growth rate in OnAnimationTick. For example, going from 0
                // to 500 gives 500, or 2.5 ml per ms, so the bar reaches its target in 200 ms.
                _maxVolTargetChange = args.volume - _maxVolTarget;
                if(_maxVolTarget < 1)
                {
                    _maxVolTarget = 1;
                }
                _maxVolTarget = args.volume;
                VentilationLiveData.UpdateItems();
                // Runs inside the lock and performs a synchronous UI-thread call through the
                // IsVentilating setter.
                IsVentilating = true;
            }
        }

        /// <summary>
        /// Each history event sets the graph axes again, finishes the current bar and opens a new
        /// zero-height bar one slot to the right.
        /// </summary>
        private void OnVentVolumeHistoryChanged(object o, VentilationsVolumeHistoryEventArgs args)
        {
            lock (_animationLock)
            {
                if (NeedAttention != null)
                {
                    NeedAttentionArgs attentionArgs = new NeedAttentionArgs();

                    attentionArgs.SetPropertyEvenIfSelected = false;

                    NeedAttention(this, attentionArgs);
                }

                // The x range 0..3 gives four bar slots. The y axis reaches maxVolume + minVolume,
                // and the valid band lies between the two volumes.
                int width = 4;
                VentilationLiveData.LabelLocation = GraphViewModel.LabelLocationEnum.Hidden;
                VentilationLiveData.MaxX = width-1;
                VentilationLiveData.MinX = 0;
                VentilationLiveData.MaxY = args.maxVolume + args.minVolume;
                VentilationLiveData.MinY = 0;
                VentilationLiveData.MaxValidY = args.maxVolume;
                VentilationLiveData.MinValidY = args.minVolume;
                VentilationLiveData.Unit = " ml";
                VentilationLiveData.Thickness = 30;

                // The next slot is one past the last bar's x. An empty graph starts at MaxX + 1 =
                // 4 with OffsetX 0; this relies on Items and OrgItems having the same count.
                double counter = VentilationLiveData.MaxX;
                if (VentilationLiveData.Items.Count > 0)
                {
                    counter = VentilationLiveData.OrgItems[VentilationLiveData.Items.Count - 1].X;
                    counter++;
                }
                else
                {
                    counter = VentilationLiveData.MaxX + 1;
                    VentilationLiveData.OffsetX = counter - (VentilationLiveData.MaxX + 1);
                }
                // A new bar is added only if the graph is empty or the last bar already has
                // height, so repeated events without a ventilation do not pile up empty bars.
                if(VentilationLiveData.OrgItems.Count == 0 || VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].Y > 0)
                {
                    // An unfinished growth animation is completed at once. For example, a last bar
                    // (7, 300) with target 500 becomes (7, 500) before (8, 0) is added.
                    if(_maxVolTarget > 0 && VentilationLiveData.Items.Count > 0)
                    {
                        var lastItem = new System.Windows.Point(VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].X,
                            VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].Y);
                        if(lastItem.Y < _maxVolTarget)
                        {
                            lastItem.Y = _maxVolTarget;
                            VentilationLiveData.RemoveItem(VentilationLiveData.Items.Count - 1);
                            VentilationLiveData.AddItem(lastItem.X, lastItem.Y, false);
                            VentilationLiveData.UpdateItems();
                        }
                    }
                    // Resetting the target to 0 stops growth and marks the next non-zero max event
                    // as a new ventilation.
                    VentilationLiveData.AddItem(counter, 0, false);
                    _maxVolTarget = 0;
                }

                VentilationLiveData.UpdateItems();
            }
        }

        /// <summary>
        /// Called per animation frame with the elapsed ms; it advances the scroll, trims old bars
        /// and grows the last bar.
        /// </summary>
        private void OnAnimationTick(double ms, int centiSeconds)
        {
            lock (_animationLock)
            {
                // The step is capped at the remaining time, so the scroll totals exactly one unit.
                // For example, 16 ms with 400 ms left moves 0.04.
                if (_ventilationAnimationTime > 0)
                {
                    double movedTime = ms;
                    if (movedTime > _ventilationAnimationTime)
                    {
                        movedTime = _ventilationAnimationTime;
                    }

                    _ventilationAnimationTime -= movedTime;

                    double currentMove = movedTime * _ventilationAnimationSpeed;

                    VentilationLiveData.OffsetX += currentMove;

                    // With more than two bars, the first bar's data x moves left by the same step,
                    // and its converted display point is recomputed.
                    if (VentilationLiveData.Items.Count > 2)
                    {
                        Point first = new Point(VentilationLiveData.OrgItems[0].X - currentMove, VentilationLiveData.OrgItems[0].Y);
                        VentilationLiveData.OrgItems[0] = new DepthItem(first.X, first.Y, false);
                        VentilationLiveData.Items[0] = new DepthItem(VentilationLiveData.Convert(first.X, first.Y).X, VentilationLiveData.Convert(first.X, first.Y).Y, false);

                        VentilationLiveData.UpdateItems();
                    }
                }

                // At most three bars are kept, and at most one is removed per tick.
                int maxVentilations = 3;
                if (VentilationLiveData.Items.Count > maxVentilations)
                {
                    VentilationLiveData.RemoveItem(0);
                    VentilationLiveData.UpdateItems();
                }

                // The last bar grows by ms × step / 200 and stops at the target. For example, a
                // step of 500 over a 16 ms tick adds 40.
                if(VentilationLiveData.Items.Count > 0)
                {
                    var lastItem = new System.Windows.Point(VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].X,
                        VentilationLiveData.OrgItems[VentilationLiveData.OrgItems.Count - 1].Y);
                    if(lastItem.Y < _maxVolTarget)
                    {
                        var maxVolumeChangePerMs = _maxVolTargetChange / 200;
                        lastItem.Y += ms * maxVolumeChangePerMs;
                        if(lastItem.Y > _maxVolTarget)
                        {
                            lastItem.Y = _maxVolTarget;
                        }
                        VentilationLiveData.RemoveItem(VentilationLiveData.Items.Count - 1);
                        VentilationLiveData.AddItem(lastItem.X, lastItem.Y, false);
                        VentilationLiveData.UpdateItems();
                    }
                }
            }
        }

        /// <summary>
        /// Puts every live indicator back to its idle state and re-reads whether QCPR is usable for
        /// this session.
        /// </summary>
        private void OnSessionStarted()
        {
            IsHandPosBad = false;
            IsHandPosCorrected = false;
            ShowCorrectedHandPos(false);

            // Same single-zero-point reset as in the IsVentilating setter, placed at the current
            // time.
            VentilationLiveData.ClearItems();
            VentilationLiveData.OffsetX = (PerformanceManager.Instance.CentiSeconds * 0.01) - VentilationLiveData.MaxX;
            VentilationLiveData.AddItem(PerformanceManager.Instance.CentiSeconds * 0.01, 0, false);

            CompressionRate.IsRateAvailable = false;
            VentilationRate.IsRateAvailable = false;

            ClearHideVentilationTimer();

            HandsOffTime = 0;
            IsVentilating = false;
            IsCompressing = false;
            CompressionLiveData.IsInactive = true;

            // Unavailable when QCPR is disabled or when both compressions and ventilations are
            // turned off.
            IsComponentUnavailable = IsDisabled ||
                (!PerformanceManager.Instance.EnableQCPRCompressions && !PerformanceManager.Instance.EnableQCPRVentilations);

            NotifyPropertyChanged(() => IsDisabled);
        }

        /// <summary>
        /// Values below 3 clear the display, 10 and above are bold, and from 20 the blink flag
        /// follows the parity of the value, so 20 sets it on, 21 off, 22 on.
        /// </summary>
        private void OnHandsOffChanged(int val)
        {
            if (val >= 3)
            {
                HandsOffTime = val;
                BoldHandsOffTime = HandsOffTime >= 10;

                if (HandsOffTime >= 20)
                {
                    BlinkHandsOffTime = (HandsOffTime % 2 == 0);
                }
                else
                {
                    BlinkHandsOffTime = false;
                }
            }
            else
            {
                BlinkHandsOffTime = false;
                HandsOffTime = 0;
            }
        }

        /// <summary>
        /// Reacts to the manager's started flags for compressions and ventilations.
        /// </summary>
        private void OnCPRStateChanged(object sender, EventArgs args)
        {
            // StartSmoothing only acts once per dial, so calling it on every state change is
            // harmless; it starts as soon as either side has been active.
            if (IsVentilating || PerformanceManager.Instance.VentilationsStarted)
            {
                _ventilationRate.StartSmoothing();
            }
            if (IsCompressing || PerformanceManager.Instance.CompressionsStarted)
            {
                _compressionRate.StartSmoothing();
            }

            IsCompressing = PerformanceManager.Instance.CompressionsStarted;
            CompressionRate.IsRateAvailable = IsCompressing;
            CompressionLiveData.IsInactive = !IsCompressing;

            if (!IsCompressing)
            {
                IsHandPosBad = false;
                IsHandPosCorrected = false;
            }

            // When ventilations stop while they are still shown, a 3 s timer hides them. The timer
            // stays assigned after firing and is dropped only by ClearHideVentilationTimer, so no
            // second hide is scheduled until ventilations start again or a session starts.
            if (!PerformanceManager.Instance.VentilationsStarted && IsVentilating)
            {
                if (_hideVentilationsTimer == null)
                {
                    _hideVentilationsTimer = new System.Timers.Timer(3000);
                    _hideVentilationsTimer.Elapsed += OnHideVentilationsTimerTick;
                    _hideVentilationsTimer.Start();
                }
            }
            else if (PerformanceManager.Instance.VentilationsStarted)
            {
                // Active ventilations are shown at once, and any pending hide is cancelled.
                IsVentilating = true;
                ClearHideVentilationTimer();
            }
            else if(IsVentilating && !IsCompressing)
            {
                ClearHideVentilationTimer();
            }
            IsVentilatingOnly = IsVentilating && !IsCompressing;
        }

        /// <summary>
        /// Locks on the timer object so a stop here cannot interleave with
        /// OnHideVentilationsTimerTick on the timer thread.
        /// </summary>
        private void ClearHideVentilationTimer()
        {
            if (_hideVentilationsTimer != null)
            {
                lock (_hideVentilationsTimer)
                {
                    _hideVentilationsTimer.Stop();
                    _hideVentilationsTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; IsVentilating = false then marshals the graph reset to the
        /// UI thread.
        /// </summary>
        private void OnHideVentilationsTimerTick(object sender, EventArgs args)
        {
            if (_hideVentilationsTimer != null)
            {
                lock (_hideVentilationsTimer)
                {
                    _hideVentilationsTimer.Stop();
                }

                IsVentilating = false;
            }
        }
    }
}
