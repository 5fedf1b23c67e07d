/*
 * Keeps four chart models (ventilation volume bars, compression depth, compression rate and
 * hands-off time) filled from events of the PerformanceManager singleton, which the constructor
 * subscribes to. The data handlers stamp each point in seconds, either from the event or from the
 * manager's centisecond clock times 0.01. Most of them also trim points older than the 30-second
 * window plus one second through RemoveOldItems, then call UpdateItems. OnAnimationTick scrolls
 * all four charts together: it steers the ventilation model's OffsetX toward a clock-based target,
 * and the other three charts copy that offset. OnSessionStarted empties every chart and resets the
 * scroll target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq.Expressions;

namespace FensaRel.QCPR
{
    /// <summary>
    /// Raises NeedAttention each time ventilation history or compression depth data arrives.
    /// </summary>
    public class QCPRHistoryViewModel : Base_VM, INeedAttentionInterface
    {
        /// <summary>
        /// Raised with SetPropertyEvenIfSelected set to false.
        /// </summary>
        public event NeedAttentionHandler NeedAttention;
        /// <summary>
        /// Limits depth-graph redraws in OnCompDepthChange to one per 500 ms.
        /// </summary>
        private DateTime _lastDrawUpdate = DateTime.Now;

        /// <summary>
        /// Left edge the charts scroll toward. Each tick recomputes it as clock seconds minus 31,
        /// and session start resets it to -30.
        /// </summary>
        private double _offsetTargetX = -30.0;
        /// <summary>
        /// Window width, used as MaxX for the charts and in the trim cutoff of time minus 31
        /// seconds.
        /// </summary>
        private const double _historyRangeSeconds = 30.0;
        /// <summary>
        /// Least gap between rate points before OnCompDepthChange appends a held copy of the last
        /// rate.
        /// </summary>
        private const double _bufferTimeSeconds = 0.5;

        private bool _isComponentUnavailable;

        /// <summary>
        /// Counts depth samples since the last redraw. While the backlog is too big, a redraw is
        /// tried only once this count exceeds 50.
        /// </summary>
        private int _countSinceLastCompUpdate;
        /// <summary>
        /// While the backlog is too big, trimming runs only once this count exceeds 25, which is
        /// the 27th backlogged sample in a row.
        /// </summary>
        private int _countSinceLastCompAdded;

        /// <summary>
        /// Its OffsetX is the master scroll position that the other three charts copy.
        /// </summary>
        private BarViewModel _ventilationLiveData = new BarViewModel();
        /// <summary>
        /// Data for the ventilation-volume history view
        /// </summary>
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

        /// <summary>
        /// Gets a boolean telling if ventilation has occured the last few seconds or not (dormant)
        /// </summary>
        public bool IsVentilating { get { return _ventilationLiveData.Items.Count > 0; } }

        private GraphViewModel _compressionLiveData = new GraphViewModel();
        /// <summary>
        /// Data for the compression-depth history view
        /// </summary>
        public GraphViewModel CompressionLiveData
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

        private GraphViewModel _compressionRateData = new GraphViewModel();
        /// <summary>
        /// Data for the compression-rate history view
        /// </summary>
        public GraphViewModel CompressionRateData
        {
            get
            {
                return _compressionRateData;
            }
            set
            {
                _compressionRateData = value;
                NotifyPropertyChanged("CompressionRateData");
            }
        }

        private HandsOffViewModel _handsOffData = new HandsOffViewModel();
        /// <summary>
        /// Data for the hands-off history view
        /// </summary>
        public HandsOffViewModel HandsOffData
        {
            get
            {
                return _handsOffData;
            }
            set
            {
                _handsOffData = value;
                NotifyPropertyChanged("HandsOffData");
            }
        }


        /// <summary>
        /// Gets a boolean telling if compression has is on-going the last few seconds or not (dormant)
        /// </summary>
        public bool IsCompressing { get { return _compressionLiveData.Items.Count > 0; } }

        public bool IsComponentUnavailable  
        {
            get
            {
                return _isComponentUnavailable;

            }

            set
            {
                _isComponentUnavailable = value;
                NotifyPropertyChanged(()=> IsComponentUnavailable);
            }
        }

        public bool IsDisabled
        {
            get
            {
                return PerformanceManager.Instance.QCPRDisabled;
            }
        }

        public QCPRHistoryViewModel()
            : base()
        {
            PerformanceManager.Instance.AnimationTick += new Action<double, int>(OnAnimationTick);
            PerformanceManager.Instance.VentVolumeHistoryChange += new PerformanceManager.VentilationsVolumeHistoryChangeHandler(OnVentVolumeHistoryChanged);
            PerformanceManager.Instance.CompDepthChange += new PerformanceManager.CompressionsDepthChangeHandler(OnCompDepthChange);
            PerformanceManager.Instance.CompAvgChange += new PerformanceManager.CompressionsAverageChangeHandler(OnCompAvgChanged);
            PerformanceManager.Instance.CompRealChange += new PerformanceManager.CompressionsRealtimeChangeHandler(OnCompRealRateChanged);
            PerformanceManager.Instance.SessionStarted += new Action(OnSessionStarted);
            PerformanceManager.Instance.HandsOffChanged += new Action<int>(OnHandsOffChanged);

            // Depth axis runs from 70 down to 0, and its valid band is stored with MinValidY 60
            // above MaxValidY 50. OnCompAvgChanged uses the same order and restores these values
            // when maxDepth equals minDepth.
            _compressionLiveData.MinY = 70;
            _compressionLiveData.MaxY = 0;
            _compressionLiveData.MinValidY = 60;
            _compressionLiveData.MaxValidY = 50;
            _compressionLiveData.IncompleteReleaseLimit = 5;
            _compressionLiveData.Unit = " mm";
            _compressionLiveData.PeakCycleEvaluation = true;

            // Rate defaults, which OnCompAvgChanged restores when minRate equals maxRate.
            _compressionRateData.MinY = 30;
            _compressionRateData.MaxY = 150;
            _compressionRateData.MinValidY = 60;
            _compressionRateData.MaxValidY = 120;
            _compressionRateData.Unit = "/min";

            // Placeholder ranges that the first ventilation history event replaces.
            _ventilationLiveData.MinY = 0;
            _ventilationLiveData.MaxY = 1400;
            _ventilationLiveData.MinValidY = 600;
            _ventilationLiveData.MaxValidY = 800;

            // Hands-off X range is fixed to the 30-second window.
            _handsOffData.MinX = 0;
            _handsOffData.MaxX = _historyRangeSeconds;
            _handsOffData.MinY = 0;
            _handsOffData.MaxY = 20;
            _handsOffData.MinValidY = 0;
            _handsOffData.MaxValidY = 20;

        }

        /// <summary>
        /// Target is centiSeconds * 0.01 - 31, so 4500 centiseconds gives 14. The base step is the
        /// frame time in seconds.
        /// </summary>
        private void OnAnimationTick(double millis, int centiSeconds)
        {
            _offsetTargetX = (double)centiSeconds * 0.01 - _historyRangeSeconds - 1;
            double deltaX = millis * 0.001;
            // When the offset trails the target by more than 5 seconds it jumps straight there.
            if ((_offsetTargetX - _ventilationLiveData.OffsetX) > 5)
            {
                deltaX = _offsetTargetX - _ventilationLiveData.OffsetX;
            }
            else
            {
                // Otherwise the step is scaled by 1 plus step plus lag. For example, 16 ms with a
                // lag of 0.2 gives 0.016 * 1.216 = 0.019456, so the charts speed up when behind
                // and slow down when ahead.
                double period = 1.0;
                double delta = deltaX + (_offsetTargetX - _ventilationLiveData.OffsetX);
                deltaX *= (1 + delta / period);
            }
            _ventilationLiveData.OffsetX += deltaX;
            // The other charts reuse the ventilation offset so all four stay aligned.
            _compressionLiveData.OffsetX = _ventilationLiveData.OffsetX;
            _compressionRateData.OffsetX = _ventilationLiveData.OffsetX;
            _handsOffData.OffsetX = _ventilationLiveData.OffsetX;

            // Keeps a zero baseline point at the current time. It adds one when the chart is
            // empty, and replaces a lone zero point once the whole-second part of the clock moves
            // on. Exceptions are ignored.
            try
            {
                if (_handsOffData.Items.Count == 0)
                {
                    _handsOffData.AddItem((double)centiSeconds * 0.01, 0, false);
                    _handsOffData.UpdateItems();
                }
                else if ((_handsOffData.Items.Count == 1) && (_handsOffData.OrgItems[0].Y == 0) && ((int)((double)centiSeconds * 0.01) != (int)_handsOffData.OrgItems[0].X))
                {
                    _handsOffData.RemoveItem(0);
                    _handsOffData.AddItem((double)centiSeconds * 0.01, 0, false);
                    _handsOffData.UpdateItems();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Sets the ventilation axes from the event's volume limits, adds data and trims.
        /// </summary>
        private void OnVentVolumeHistoryChanged(object o, VentilationsVolumeHistoryEventArgs args)
        {
            if (NeedAttention != null)
            {
                var eventArgs = new NeedAttentionArgs();
                eventArgs.SetPropertyEvenIfSelected = false;
                NeedAttention(this, eventArgs);
            }

            _ventilationLiveData.LabelLocation = GraphViewModel.LabelLocationEnum.Right;
            _ventilationLiveData.MaxX = _historyRangeSeconds;
            _ventilationLiveData.MinX = 0;
            // Top of the axis is max plus min, so limits of 600 and 800 give 1400, the constructor
            // default.
            _ventilationLiveData.MaxY = args.maxVolume + args.minVolume;
            _ventilationLiveData.MinY = 0;
            _ventilationLiveData.MaxValidY = args.maxVolume;
            _ventilationLiveData.MinValidY = args.minVolume;
            _ventilationLiveData.Unit = " ml";

            // Falls back to the current clock time.
            double ventSumTimeSeconds = PerformanceManager.Instance.CentiSeconds * 0.01;
            // An empty chart is filled from the whole history. Keys are centiseconds and are
            // converted to seconds.
            if (_ventilationLiveData.Items.Count == 0)
            {
                // Load the old values to the live list. This should be executed on startup only
                foreach (KeyValuePair<int, int> ventSum in args.fullHistory)
                {
                    _ventilationLiveData.AddItem(((double)ventSum.Key) * 0.01, (double)ventSum.Value, false);
                }
            }
            else
            {
                // Otherwise only the newest value is added, taken from the last shortHistory entry
                // and stamped with the last fullHistory key when there is one.
                if (args.fullHistory.Count > 0)
                {
                    ventSumTimeSeconds = args.fullHistory[args.fullHistory.Count - 1].Key * 0.01;
                }
                _ventilationLiveData.AddItem(ventSumTimeSeconds, (double)args.shortHistory[args.shortHistory.Count - 1], false);
            }
            // Trims all four charts relative to this timestamp, not only the ventilation chart.
            RemoveOldItems(ventSumTimeSeconds);
            _ventilationLiveData.UpdateItems();
            NotifyPropertyChanged("IsVentilating");
        }

        /// <summary>
        /// Negative rates are dropped.
        /// </summary>
        private void OnCompRealRateChanged(object o, CompressionsRealtimeEventArgs args)
        {
            if (args.rate < 0)
            {
                return;
            }
            var timeSeconds = args.time;
            // Drops trailing points newer than the incoming time so X stays in ascending order
            // after the time goes back.
            while (_compressionRateData.OrgItems.Count > 0 && timeSeconds < _compressionRateData.OrgItems[_compressionRateData.OrgItems.Count - 1].X)
            {
                _compressionRateData.RemoveItem(_compressionRateData.OrgItems.Count - 1);

            }
            // Repeating the previous value at the new time makes a step. For example, (10, 100)
            // followed by rate 110 at 12 adds (12, 100) and then (12, 110).
            if (_compressionRateData.Items.Count > 0)
            {
                _compressionRateData.AddItem(timeSeconds, _compressionRateData.OrgItems[_compressionRateData.OrgItems.Count - 1].Y, false);
            }
            _compressionRateData.AddItem(timeSeconds, args.rate, false);
            RemoveOldItems(timeSeconds);
            _compressionRateData.UpdateItems();
        }

        /// <summary>
        /// Rebuilds the depth and rate axes from the reported valid ranges.
        /// </summary>
        private void OnCompAvgChanged(object o, CompressionsAverageEventArgs args)
        {
            // Depth axis spans from 10 below maxDepth up to 0, so maxDepth 60 gives 70.
            _compressionLiveData.MinY = args.maxDepth + 10;
            _compressionLiveData.MaxY = 0;
            _compressionLiveData.MinValidY = args.maxDepth;
            _compressionLiveData.MaxValidY = args.minDepth;
            NotifyPropertyChanged("CompressionLiveData");

            // The rate axis is padded by half the valid span on each side and clamped at 0. Rates
            // 100 to 120 give 90 to 130.
            _compressionRateData.MinY = Math.Max(0, args.minRate - (args.maxRate - args.minRate) / 2);
            _compressionRateData.MaxY = args.maxRate + (args.maxRate - args.minRate) / 2;
            _compressionRateData.MinValidY = args.minRate;
            _compressionRateData.MaxValidY = args.maxRate;
            _compressionRateData.LabelLocation = GraphViewModel.LabelLocationEnum.Left;
            _compressionRateData.MaxX = _historyRangeSeconds;
            NotifyPropertyChanged("CompressionRateData");

            // A zero-width range falls back to the constructor defaults. These values are applied
            // after the notifications above.
            if (args.maxRate == args.minRate)
            {
                _compressionRateData.MinY = _historyRangeSeconds;
                _compressionRateData.MaxY = 150;
                _compressionRateData.MinValidY = 60;
                _compressionRateData.MaxValidY = 120;
            }
            if (args.maxDepth == args.minDepth)
            {
                _compressionLiveData.MinY = 70;
                _compressionLiveData.MaxY = 0;
                _compressionLiveData.MinValidY = 60;
                _compressionLiveData.MaxValidY = 50;
            }
        }

        /// <summary>
        /// Adds one depth sample, trims when allowed, keeps the rate line moving and redraws at a
        /// limited rate.
        /// </summary>
        private void OnCompDepthChange(object o, double depth, int scaledDepth, HandPosition correctHandPosition, double time, bool backlogTooBig)
        {
            // Readings below 20 are stored as 0, so RemoveOldItems can clear a chart that holds
            // only zeros.
            if (depth < 20)
            {
                depth = 0;
            }

            if(NeedAttention != null)
            {
                var eventArgs = new NeedAttentionArgs();
                eventArgs.SetPropertyEvenIfSelected = false;
                NeedAttention(this, eventArgs);
            }
            _compressionLiveData.LabelLocation = GraphViewModel.LabelLocationEnum.Left;
            _compressionLiveData.MaxX = _historyRangeSeconds;
            _compressionLiveData.MinX = 0;
            // Each point records whether the hand position was correct.
            _compressionLiveData.CorrectHandPos = correctHandPosition != HandPosition.Incorrect;
            _compressionLiveData.AddItem(time, depth, correctHandPosition != HandPosition.Incorrect);

            // While the backlog is too big, trimming is skipped until the counter exceeds 25.
            if(!backlogTooBig || _countSinceLastCompAdded > 25)
            {
                _countSinceLastCompAdded = 0;
                RemoveOldItems(time);
            }
            else
            {
                _countSinceLastCompAdded++;
            }

            // Seeds the rate chart with the realtime rate. After that, it repeats the last rate at
            // the current time whenever 0.5 s or more has passed since the last rate point.
            // Exceptions are ignored.
            try
            {
                double CompressionsTimeSeconds = PerformanceManager.Instance.CentiSeconds * 0.01;
                if (_compressionRateData.Items.Count == 0 || CompressionsTimeSeconds - _compressionRateData.OrgItems[_compressionRateData.OrgItems.Count - 1].X >= _bufferTimeSeconds)
                {

                    if (_compressionRateData.Items.Count == 0)
                    {
                        _compressionRateData.AddItem(CompressionsTimeSeconds, PerformanceManager.Instance.CompressionRealtimeRate, false);
                    }
                    else
                    {
                        _compressionRateData.AddItem(CompressionsTimeSeconds, _compressionRateData.OrgItems[_compressionRateData.OrgItems.Count - 1].Y, false);
                    }
                    _compressionRateData.UpdateItems();
                }
            }
            catch { }

            // Redraws at most every 500 ms. While backlogged, it also waits for the counter to
            // exceed 50.
            if (!backlogTooBig || _countSinceLastCompUpdate > 50)
            {
                if ((DateTime.Now - _lastDrawUpdate) > new TimeSpan(0, 0, 0, 0, 500))
                {
                    _lastDrawUpdate = DateTime.Now;
                    _countSinceLastCompUpdate = 0;
                    _compressionLiveData.UpdateItems();
                }
                else
                {
                    _countSinceLastCompUpdate++;
                }
            }
            else
            {
                _countSinceLastCompUpdate++;
            }
        }

        /// <summary>
        /// Adds the hands-off value at the current clock time, trims and publishes.
        /// </summary>
        private void OnHandsOffChanged(int value)
        {
            double HandsOffTimeSeconds = PerformanceManager.Instance.CentiSeconds * 0.01;
            _handsOffData.AddItem(HandsOffTimeSeconds, value, false);
            RemoveOldItems(HandsOffTimeSeconds);
            _handsOffData.UpdateItems();
        }

        /// <summary>
        /// Clears and republishes every chart. The component counts as unavailable when QCPR is
        /// disabled or when both compressions and ventilations are turned off.
        /// </summary>
        private void OnSessionStarted()
        {
            _ventilationLiveData.ClearItems();
            _compressionLiveData.ClearItems();
            _compressionRateData.ClearItems();
            _handsOffData.ClearItems();
            _offsetTargetX = -30;
            _ventilationLiveData.UpdateItems();
            _compressionLiveData.UpdateItems();
            _compressionRateData.UpdateItems();
            _handsOffData.UpdateItems();
            IsComponentUnavailable = IsDisabled || (!PerformanceManager.Instance.EnableQCPRCompressions && !PerformanceManager.Instance.EnableQCPRVentilations);
            NotifyPropertyChanged(() => IsDisabled);
        }

        /// <summary>
        /// The cutoff is the given time minus 31 seconds, so 100 removes points before 69.
        /// </summary>
        private void RemoveOldItems(double timeInSeconds)
        {
            _ventilationLiveData.RemoveOldItems(timeInSeconds - _historyRangeSeconds - 1);
            _compressionRateData.RemoveOldItems(timeInSeconds - _historyRangeSeconds - 1);
            
            _compressionLiveData.RemoveOldItems(timeInSeconds - _historyRangeSeconds - 1);

            _handsOffData.RemoveOldItems(timeInSeconds - _historyRangeSeconds - 1);

            // If every depth point left is zero, the depth chart is cleared.
            bool hasNonZeroValue = false;

            foreach(DepthItem item in _compressionLiveData.OrgItems)
            {
                if(item.Y != 0)
                {
                    hasNonZeroValue = true;
                    break;
                }
            }

            if(!hasNonZeroValue)
            {
                _compressionLiveData.ClearItems();
            }

            // Both flags are reported because trimming can empty either chart.
            NotifyPropertyChanged("IsCompressing");
            NotifyPropertyChanged("IsVentilating");
        }
    }
}
