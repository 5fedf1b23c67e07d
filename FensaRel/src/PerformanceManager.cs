/*
 * Turns mirrored manikin parameters for chest compressions, ventilations and session timing into
 * feedback events for display components. A single instance is reached through Instance, and its
 * constructor starts the timers. SetupParameters must then create the mirrors and attach listeners
 * before any value property can be read. Depth samples are thinned by compressionsDepthChanged
 * into depthQueue, which queue_tick drains on a 15 ms timer to raise CompDepthChange and run the
 * hand-hiding countdown. Lung volumes are folded into per-breath maxima and histories. Averages
 * and rates are scaled against guideline ranges that SetupGuidelineRanges loads per manikin type
 * at setup and at each session-start change.
 */
#pragma warning disable 1591

using Zalrevel.ManikinCapabilitiesHelper;
using ElteNoPublic.Tools;
using Log = ElteNoPublic.Tools.Log;

using static Zalrevel.ManikinCapabilitiesLib.Enumerations;

using static Zalrevel.ScenarioFileLib.Enumerations;

using ObsaVex;

using NetClientLib;

using NetDataLib;

using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FensaRel
{
    /// <summary>
    /// Shared state lives in instance fields that the timers and the parameter listeners all read
    /// and write, so every path below can see values left by another.
    /// </summary>
    public class PerformanceManager
    {
        public delegate void CompressionsRealtimeChangeHandler(object handler, CompressionsRealtimeEventArgs args);
        public delegate void VentilationsAverageChangeHandler(object handler, VentilationsAverageEventArgs args);
        public delegate void VentilationsVolumeHistoryChangeHandler(object handler, VentilationsVolumeHistoryEventArgs args);
        public delegate void VentilationsVolumeMaxChangeHandler(object handler, VentilationsVolumeMaxEventArgs args);
        public delegate void CompressionsAverageChangeHandler(object handler, CompressionsAverageEventArgs args);
        /// <summary>
        /// Raised from queue_tick with the raw 8-bit depth, the 0–100 scaled depth, the
        /// hand-position flag, the sample time in seconds, and true when more than 25 samples are
        /// still waiting in the queue.
        /// </summary>
        public delegate void CompressionsDepthChangeHandler(object sender, double depth, int scaledDepth, HandPosition correctHandPosition, double time, bool backlogTooBig);

        /// <summary>
        /// One queued depth sample: Depth keeps the raw parameter value, whose low byte is the
        /// depth and whose bit 15 carries the hand-position flag, and Time is the sample timestamp
        /// in seconds.
        /// </summary>
        private class DepthItem
        {
            public DepthItem(int depth, double time)
            {
                Depth = depth;
                Time = time;
            }

            public int Depth { get; set; }

            public double Time { get; set; }
        }

        public bool EnableQCPRVentilations { get; set; }
        public bool EnableQCPRCompressions { get; set; }
        /// <summary>
        /// Used as the depth queue's starting capacity, the base of its overflow limits (200 and
        /// 90), the top of the scaled depth, the speedometer base and the cap on the full
        /// ventilation history.
        /// </summary>
        private const int DEPTH_QUEUE_SIZE = 100;
        /// <summary>
        /// Time of the last AnimationTick, so queue_tick can hold the event back until more than 20
        /// ms have passed.
        /// </summary>
        private DateTime _lastAnimationTick = DateTime.Now;
        /// <summary>
        /// Time of the last dequeue, compared in queue_tick against the 25 ms pacing limit.
        /// </summary>
        private DateTime lastDequeue = DateTime.Now;
        /// <summary>
        /// Set by SetupGuidelineRanges from the manikin type and the guideline setting;
        /// SetupParameters resets it to false first.
        /// </summary>
        public bool QCPRDisabled { get; set; }


        /// <summary>
        /// Backing field for Instance; it stays null until the first access creates the object.
        /// </summary>
        private static PerformanceManager obj = null;
        /// <summary>
        /// Name of the server parameter list that every mirror in SetupParameters is created from;
        /// it is computed once when the class is first used.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        public event VentilationsAverageChangeHandler VentAvgChange;
        public event VentilationsVolumeHistoryChangeHandler VentVolumeHistoryChange;
        public event VentilationsVolumeMaxChangeHandler VentVolumeMaxChanged;
        public event CompressionsAverageChangeHandler CompAvgChange;
        public event CompressionsRealtimeChangeHandler CompRealChange;
        public event CompressionsDepthChangeHandler CompDepthChange;
        public event EventHandler CompPerformed;
        public event EventHandler HandInvisible;
        public event EventHandler<IntEventArgs> CompRealSuspendChange;
        public event EventHandler CPRStateChanged;
        /// <summary>
        /// Receives whole seconds since the last new compression, pushed every 500 ms by
        /// handsOffTimer_Tick.
        /// </summary>
        public event Action<int> HandsOffChanged;
        /// <summary>
        /// Receives the milliseconds since the previous tick and the current centiSeconds parameter
        /// value.
        /// </summary>
        public event Action<double, int> AnimationTick;
        public event Action SessionStarted;

        /// <summary>
        /// Maximum volumes of the most recent breaths; VentilationVolumeChanged keeps at most four,
        /// dropping the oldest.
        /// </summary>
        private List<int> _ventilationShortHistory = new List<int>();
        /// <summary>
        /// Pairs of peak time (centiseconds after the lungTimeSync offset) and maximum volume for
        /// each recorded breath, capped at DEPTH_QUEUE_SIZE entries.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> _ventilationFullHistory = new List<KeyValuePair<int, int>>();

        /// <summary>
        /// Returns the live list rather than a copy, so readers see later additions and the
        /// clearing done in OnSessionStarted.
        /// </summary>
        public List<KeyValuePair<int, int>> VentilationFullHistory
        {
            get { return _ventilationFullHistory; }
        }

        /// <summary>
        /// Lazily creates the single instance on first access; the timers are created then, so the
        /// first access decides which thread's message loop delivers their ticks.
        /// </summary>
        public static PerformanceManager Instance
        {
            get
            {
                if (obj == null)
                {
                    obj = new PerformanceManager();
                }

                return obj;
            }
        }

        /// <summary>
        /// The timers run from construction, but the drain step and the hands-off report stay idle
        /// until SetupParameters has run, because they check finishedInit, centiSeconds and
        /// lastCompression.
        /// </summary>
        private PerformanceManager()
        {
            // The 15 ms dispatcher tick drives both the animation clock and the dequeuing of depth
            // samples in queue_tick.
            System.Windows.Threading.DispatcherTimer queueTimer = new System.Windows.Threading.DispatcherTimer();
            queueTimer.Interval = TimeSpan.FromMilliseconds(15);
            queueTimer.Tick += queue_tick;
            queueTimer.Start();

            depthQueue = new List<DepthItem>(DEPTH_QUEUE_SIZE);
            // One-shot 3 s countdown that raises HandInvisible; queue_tick starts it when depth
            // samples are at or below 10 and stops it otherwise.
            handInvisibleCountdown = new System.Windows.Forms.Timer();
            handInvisibleCountdown.Interval = 3000;
            handInvisibleCountdown.Tick += handInvisibleCountdown_Tick;
            handInvisibleCountdown.Stop();
            handInvisibleCountdown.Enabled = false;

            // Reports the hands-off time twice a second from the moment of construction.
            handsOffTimer = new System.Windows.Forms.Timer();
            handsOffTimer.Interval = 500;
            handsOffTimer.Tick += handsOffTimer_Tick;
            handsOffTimer.Start();

            EnableQCPRCompressions = false;
            EnableQCPRVentilations = false;
        }

        /// <summary>
        /// Does nothing until a compression has set lastCompression. Example: centiSeconds 12345
        /// gives 123.45 s, and with lastCompression 120.0 that truncates to 3 seconds.
        /// </summary>
        private void handsOffTimer_Tick(object sender, EventArgs e)
        {
            if (HandsOffChanged != null && compressionsStarted != null && centiSeconds != null && lastCompression != 0)
            {
                // convert centiseconds to seconds
                int seconds = (int)((double)centiSeconds.paramValue / 100.0 - lastCompression);

                // if handsOffTimer is bigger than one minute, something is definitely wrong, so set it to 0
                if (seconds > 60)
                {
                    // A gap over 60 seconds is reported as 0 instead of the real value.
                    seconds = 0;
                }

                HandsOffChanged(seconds);
            }
        }

        /// <summary>
        /// Runs once per countdown: it stops its own timer so HandInvisible is not repeated every 3
        /// s, and it passes null event args.
        /// </summary>
        private void handInvisibleCountdown_Tick(object sender, EventArgs e)
        {
            Profiler.Report("PerformanceManagerHand");

            handInvisibleCountdown.Stop();
            handInvisibleCountdown.Enabled = false;

            if (HandInvisible != null)
            {
                HandInvisible(this, null);
            }
        }

        #region Values

        /// <summary>
        /// Each property below reads a mirror field that SetupParameters assigns, so reading one
        /// before that call, or after a setup that failed partway, throws a NullReferenceException.
        /// </summary>
        public bool CompressionsStarted
        {
            get { return compressionsStarted.paramValue; }
        }

        public bool VentilationsStarted
        {
            get { return ventilationsStarted.paramValue; }
        }

        public int CompressionDepth
        {
            get { return compressionDepth.paramValue; }
        }

        public int CompressionDepthTime
        {
            get { return compressionDepthTime.paramValue; }
        }

        public int CompressionRealtimeRate
        {
            get { return compressionRealtimeRate.paramValue; }
        }

        public double AvgCompressionDepth
        {
            get { return avgCompressionDepth.paramValue; }
        }

        public double AvgCompressionRate
        {
            get { return avgCompressionRate.paramValue; }
        }

        public double CompressionOKRelease
        {
            get { return compressionOKRelease.paramValue; }
        }

        public int AvgNoFlowTime
        {
            get { return avgNoFlowTime.paramValue; }
        }

        public int AvgVentilationRate
        {
            get { return avgVentilationRate.paramValue; }
        }

        public int AvgVentilationVolume
        {
            get { return avgVentilationVolume.paramValue; }
        }

        public int AvgInflationTime
        {
            get { return avgInflationTime.paramValue; }
        }

        public int NewCompression
        {
            get { return newCompression.paramValue; }
        }

        public int CentiSeconds
        {
            get { return centiSeconds.paramValue; }
        }

        public int VLungLeftParam
        {
            get { return vLungLeftParam.paramValue; }
        }

        public int VLungRightParam
        {
            get { return vLungRightParam.paramValue; }
        }

        public int VLungBoth3GParam
        {
            get { return vLungBoth3GParam.paramValue; }
        }

        public int LungTimeSync
        {
            get { return lungTimeSync.paramValue; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates the mirrored parameters and attaches their listeners, then loads guideline
        /// ranges and pushes the current values out once. It must run before the value properties
        /// are read; an exception from any step except the optional one is reported, and the
        /// mirrors after that step stay null.
        /// </summary>
        public void SetupParameters()
        {
            QCPRDisabled = false;

            ParameterMaker maker = ParameterMaker.sGet();
            // With a patient monitor connected directly to the linkbox no parameters are created,
            // so finishedInit stays false and the timers keep doing nothing.
            if (SessionManager.IsPatientMonitorConnectedDirectlyToLinkbox)
            {
                Log.Info("PerformanceManager not supported when PM is connected directly towards linkbox");
                return;
            }

            try
            {
                // Both start flags share cprRunningChanged, so a change in either one raises
                // CPRStateChanged.
                compressionsStarted = (ParameterDocEventBool)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "EventCompression", ParameterType.ep_doc);
                compressionsStarted.AddValueListener(cprRunningChanged);

                ventilationsStarted = (ParameterDocEventBool)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Start ventilations", ParameterType.ep_doc);
                ventilationsStarted.AddValueListener(cprRunningChanged);

                // Only compressionDepth gets a listener; compressionDepthTime is read inside that
                // listener as the sample timestamp in milliseconds.
                compressionDepth = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "compressionDepth", ParameterType.ep_doc);
                compressionDepth.AddValueListener(compressionsDepthChanged);
                compressionDepthTime = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "compressionDepthTime", ParameterType.ep_doc);

                compressionRealtimeRate = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Realtime compression rate", ParameterType.ep_doc);
                compressionRealtimeRate.AddValueListener(compressionRealtimeRateChanged);
                avgCompressionDepth = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average compression depth", ParameterType.ep_doc);
                avgCompressionDepth.AddValueListener(avgCompressionsChanged);

                avgCompressionRate = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average compression rate", ParameterType.ep_doc);
                avgCompressionRate.AddValueListener(avgCompressionsChanged);

                compressionOKRelease = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Percentage of OK releases", ParameterType.ep_doc);
                compressionOKRelease.AddValueListener(avgCompressionsChanged);

                avgNoFlowTime = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average no flow time", ParameterType.ep_doc);
                avgNoFlowTime.AddValueListener(avgCompressionsChanged);

                avgVentilationRate = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average ventilation rate", ParameterType.ep_doc);
                avgVentilationRate.AddValueListener(avgVentilationsChanged);

                avgVentilationVolume = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average ventilation volume", ParameterType.ep_doc);
                avgVentilationVolume.AddValueListener(avgVentilationsChanged);

                avgInflationTime = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "Average inflation time", ParameterType.ep_doc);
                avgInflationTime.AddValueListener(avgVentilationsChanged);

                newCompression = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "New compression", ParameterType.ep_doc);
                newCompression.AddValueListener(newCompressionChanged);

                // This mirror sits in its own try so that a manikin without it only logs a trace,
                // and the setup of the later parameters goes on.
                try
                {
                    keepCompComponentVisible = (ParameterDocEventBool)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "IACompComponentKeepVisible", ParameterType.ep_doc);
                    keepCompComponentVisible.AddEventListener(keepCompComponentVisibleEventHandler);
                }
                catch (Exception ex)
                {
                    ClientWarningManager.get().reportTrace("Not compatible (virtual) manikin SW. Please update:" + ex.Message);
                }

                vLungLeftParam = (ParameterVariableInteger)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "VlungLeft", ParameterType.ep_var);
                vLungLeftParam.AddValueListener(VentilationVolumeChanged);

                vLungRightParam = (ParameterVariableInteger)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "VlungRight", ParameterType.ep_var);
                vLungRightParam.AddValueListener(VentilationVolumeChanged);

                vLungBoth3GParam = (ParameterVariableInteger)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "VlungBoth3G", ParameterType.ep_var);
                vLungBoth3GParam.AddValueListener(VentilationVolumeChanged);

                lungTimeSync = (ParameterDocValue<int>)maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "lungTimeSync", ParameterType.ep_doc);

                sessionStart = (ParameterDocEventBool)(ParameterMaker.sGet()).createServerMirrorParameter(PerformanceManager.ParameterListName, "Started Simulation", ParameterType.ep_doc);
                sessionStart.AddValueListener(OnSessionStarted);

                // Created with "as", so a mismatched type leaves centiSeconds null, and the timer
                // handlers check for that.
                centiSeconds = maker.createServerMirrorParameter(PerformanceManager.ParameterListName, "centiSeconds", ParameterType.ep_var) as ParameterVariableInteger;

                // Set before the initial handler calls below so that queue_tick may start draining
                // whatever they queue.
                finishedInit = true;

                // Ranges must be loaded before the calls below, because the scaling in
                // avgCompressionsChanged and compressionRealtimeRateChanged divides by the rate
                // range.
                SetupGuidelineRanges();

                // Pushes the current values once so subscribers are up to date without waiting for
                // the next change; the depth call also queues a first sample.
                compressionsDepthChanged(this, null);
                avgCompressionsChanged(this, null);
                avgVentilationsChanged(this, null);
                compressionRealtimeRateChanged(this, null);
                cprRunningChanged(this, null);
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        #endregion

        #region Timer

        /// <summary>
        /// Scaled depth of the last dequeued sample, stored by queue_tick.
        /// </summary>
        private double lastDepth = 0;
        /// <summary>
        /// Time in seconds of the last new compression, taken from centiSeconds; 0 means none has
        /// been seen yet, which keeps the hands-off report quiet.
        /// </summary>
        private double lastCompression = 0;
        private System.Windows.Forms.Timer handInvisibleCountdown;
        private System.Windows.Forms.Timer handsOffTimer;
        private bool finishedInit = false;
        /// <summary>
        /// These defaults apply until SetupGuidelineRanges overwrites them; the custom-guideline
        /// branch there falls back to the same depth and rate values.
        /// </summary>
        private double minCompressionDepth = 50;
        private double maxPerfectCompressionDepth = 60;
        private double minCompressionRate = 100;
        private double maxCompressionRate = 120;
        /// <summary>
        /// Ventilation bounds start at 0, so until ranges are loaded any breath peak above 0 counts
        /// as recordable in VentilationVolumeChanged.
        /// </summary>
        private double minVentilationVolume = 0;
        private double maxVentilationVolume = 0;
        private double minVentilationRateWhenOnlyVentilating = 0;
        private double maxVentilationRateWhenOnlyVentilating = 0;
        private double minVentilationRate = 0;
        private double maxVentilationRate = 0;

        /// <summary>
        /// Pending depth samples, oldest first: compressionsDepthChanged appends or replaces at the
        /// end, and queue_tick removes from the front.
        /// </summary>
        private List<DepthItem> depthQueue;
        private ParameterDocEventBool compressionsStarted;
        private ParameterDocEventBool ventilationsStarted;
        private ParameterDocValue<int> compressionDepth;
        private ParameterDocValue<int> compressionDepthTime;
        private ParameterDocValue<int> compressionRealtimeRate;
        private ParameterDocValue<int> avgCompressionDepth;
        private ParameterDocValue<int> avgCompressionRate;
        private ParameterDocValue<int> compressionOKRelease;
        private ParameterDocValue<int> avgNoFlowTime;
        private ParameterDocValue<int> avgVentilationRate;
        private ParameterDocValue<int> avgVentilationVolume;
        private ParameterDocValue<int> avgInflationTime;
        private ParameterDocValue<int> newCompression;
        private ParameterDocEventBool keepCompComponentVisible;
        private ParameterDocEventBool sessionStart;
        private ParameterVariableInteger centiSeconds;
        private ParameterVariableInteger vLungLeftParam;
        private ParameterVariableInteger vLungRightParam;
        private ParameterVariableInteger vLungBoth3GParam;
        private ParameterDocValue<int> lungTimeSync;

        /// <summary>
        /// Runs every 15 ms on the dispatcher thread. First it throttles AnimationTick, then it
        /// dequeues at most one depth sample, which drives the hand countdown and raises
        /// CompDepthChange.
        /// </summary>
        private void queue_tick(object sender, EventArgs e)
        {
            Profiler.Report("PerformanceManager");
            var now = DateTime.Now;

            if (this.AnimationTick != null && this.centiSeconds != null)
            {
                // With 15 ms ticks, one tick at about 15 ms is skipped and the next one fires with
                // about 30 ms, so AnimationTick runs at roughly half the timer rate.
                var dt = (now - this._lastAnimationTick).TotalMilliseconds;
                if (dt > 20)
                {
                    this._lastAnimationTick = now;
                    this.AnimationTick(dt, this.centiSeconds.paramValue);
                }
            }


            if (this.finishedInit && this.depthQueue.Count > 0)
            {
                try
                {
                    // In case we don't manage to read faster than we receive samples,
                    // drop the oldest samples and dequeue more often.
                    if (this.depthQueue.Count > 2 * DEPTH_QUEUE_SIZE)
                    {
                        // Once more than 200 samples are waiting, the oldest are dropped until
                        // exactly 90 remain.
                        while (this.depthQueue.Count > 0.9 * DEPTH_QUEUE_SIZE)
                        {
                            this.depthQueue.RemoveAt(0);
                        }
                    }

                    // Dequeues when more than 25 ms have passed or when more than 25 samples are
                    // waiting; otherwise the sample stays for a later tick.
                    if (DateTime.Now.Subtract(this.lastDequeue).TotalMilliseconds > 25 || this.depthQueue.Count > 25)
                    {
                        this.lastDequeue = now;

                        DepthItem item = this.depthQueue[0];
                        this.depthQueue.RemoveAt(0);

                        // Example: a raw value of 0x8037 gives a depth of 0x37 (55) and, because
                        // bit 15 is set, a hand-position value of 0; with bit 15 clear the value
                        // would be 1.
                        int depth = item.Depth & 0xFF;
                        double time = item.Time;
                        int correctHandPosition = ((item.Depth & 0x8000) == 0) ? 1 : 0;

                        // A running countdown is not restarted, so HandInvisible fires 3 s after
                        // the first low sample if no sample above 10 is dequeued in between.
                        if (depth <= 10)
                        {
                            // No compression depth: start the countdown for hiding the hand
                            if (!this.handInvisibleCountdown.Enabled)
                            {
                                this.handInvisibleCountdown.Enabled = true;
                                this.handInvisibleCountdown.Start();
                            }
                        }
                        else
                        {
                            this.handInvisibleCountdown.Stop();
                            this.handInvisibleCountdown.Enabled = false;
                        }

                        if (this.CompDepthChange != null)
                        {
                            // Tell Performance Feedback to update depth bar
                            this.CompDepthChange(this, depth, scaleCompressionDepth(depth), (HandPosition)correctHandPosition, time, (this.depthQueue.Count > 25));
                        }

                        // Stored in scaled form, using the same scaling that was passed to
                        // CompDepthChange.
                        this.lastDepth = scaleCompressionDepth(depth);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    ClientWarningManager.get().reportException(ex);
                }
            }
        }

        #endregion

        #region ParameterMethods

        double _lastLastCompressionDepth = 0;
        double _lastCompressionDepth = 0;
        double _lastCompressionTime = 0;
        private double _compressionTimestamp = 0;
        private double _timeSinceLastSample = 0;
        private int _removalCounter = 0;
        /// <summary>
        /// Thins incoming depth samples before queuing. Turning points always get their own queue
        /// entry, while samples close in time, or those arriving during a backlog, may overwrite
        /// the last queued entry instead.
        /// </summary>
        private void compressionsDepthChanged(object sender, EventArgs args)
        {
            // A turning point occurs when the previous sample was a local minimum or maximum
            // compared with the ones before and after it; keeping these preserves the top and
            // bottom of each compression in the queue.
            bool minimumChanged = CompressionDepth > _lastCompressionDepth && _lastCompressionDepth <= _lastLastCompressionDepth;
            bool maximumChanged = CompressionDepth < _lastCompressionDepth && _lastCompressionDepth >= _lastLastCompressionDepth;
            var cpressionDepthTimeStamp = compressionDepthTime.paramValue;
            // With an empty queue the gap is forced to 100 s so the first sample is never merged
            // away.
            if (depthQueue.Count == 0)
            {
                _timeSinceLastSample = 100;
            }
            else
            {
                // The timestamp arrives in milliseconds and is divided by 1000 here, matching
                // _lastCompressionTime, which is stored in seconds at the end of the method.
                _timeSinceLastSample += cpressionDepthTimeStamp / 1000.0 - _lastCompressionTime;
            }

            // Counts every call and is reset only on a replacement, so at least three calls must
            // pass between two replacements.
            _removalCounter += 1;

            // We can't see the difference below 30ms
            if (!(minimumChanged || maximumChanged) && (_timeSinceLastSample < 0.03 || depthQueue.Count > 25))
            {
                // Replacement needs more than three queued items; otherwise the sample falls
                // through and is appended.
                if (depthQueue.Count > 3 && _removalCounter > 2)
                {
                    // Overwrites the newest entry; the stored gap and time are left unchanged, so
                    // they still refer to the last appended sample, and _timeSinceLastSample keeps
                    // growing. Example: appended at 1.000 s, then samples at 1.010 and 1.020 give
                    // gaps of 0.010 and then 0.040.
                    depthQueue.RemoveAt(depthQueue.Count - 1);
                    depthQueue.Add(new DepthItem(CompressionDepth, cpressionDepthTimeStamp / 1000.0));

                    _lastCompressionDepth = CompressionDepth;
                    _removalCounter = 0;
                    return;
                }
            }



            // Appending resets the gap and stores this timestamp in seconds, the reference that
            // later samples' gaps are measured from.
            depthQueue.Add(new DepthItem(CompressionDepth, cpressionDepthTimeStamp / 1000.0));
            _timeSinceLastSample = 0;
            _lastCompressionTime = cpressionDepthTimeStamp / 1000.0;

            // Shifts the depth history only on append, so the turning-point test compares against
            // samples that were actually queued.
            _lastLastCompressionDepth = _lastCompressionDepth;
            _lastCompressionDepth = CompressionDepth;

        }

        /// <summary>
        /// Maps a depth to 0–100 for the depth bar. Below 5 it gives 0, below minCompressionDepth
        /// it rises linearly up to 90, and at or above the minimum it jumps to 100. Example with a
        /// minimum of 50: 30 gives 25*90/45 = 50, 49 gives 88, and 50 gives 100.
        /// </summary>
        private int scaleCompressionDepth(int sampleValue)
        {
            if (sampleValue < 5)
            {
                return 0;
            }
            if (sampleValue < minCompressionDepth)
            {
                return (int)((sampleValue - 5.0) * 90.0 / ((double)minCompressionDepth - 5.0));
            }
            else
            {
                return DEPTH_QUEUE_SIZE;
            }
        }


        /// <summary>
        /// Scales the average rate onto a speedometer and raises CompAvgChange with the averages
        /// and guideline bounds; when nobody subscribes, nothing is computed.
        /// </summary>
        private void avgCompressionsChanged(object sender, EventArgs args)
        {
            if (CompAvgChange != null)
            {
                // A zero-width rate range would divide by zero below, so no event is raised.
                if ((maxCompressionRate - minCompressionRate) == 0)
                {
                    return;
                }

                double midRate = (maxCompressionRate + minCompressionRate) / 2.0;
                // Example with bounds 100 and 120: the middle is 110, so an average of 115 gives
                // 360*5/20 = 90 degrees, and an average of 120 gives 180 degrees.
                double rateSpeedometerDegree = 360.0 * (AvgCompressionRate - midRate) / (maxCompressionRate - minCompressionRate);
                if (rateSpeedometerDegree < -360)
                {
                    rateSpeedometerDegree = -360;
                }

                if (rateSpeedometerDegree > 360)
                {
                    rateSpeedometerDegree = 360;
                }

                // Continuing the example: 90 degrees gives 100 - 9000/180 = 50 pixels, 110 gives
                // 100, 120 gives 0, and the ±360 clamp limits the result to -100.
                int speedometerPixels = DEPTH_QUEUE_SIZE - (int)(Math.Abs(rateSpeedometerDegree * 100.0) / 180.0);
                CompAvgChange(this, new CompressionsAverageEventArgs((int)this.AvgCompressionRate, this.minCompressionRate, this.maxCompressionRate, (int)this.CompressionOKRelease, (int)this.AvgCompressionDepth, this.minCompressionDepth, this.maxPerfectCompressionDepth, this.AvgNoFlowTime, speedometerPixels));
            }
        }

        /// <summary>
        /// The rate bounds depend on CompressionsStarted: the ranges that apply alongside
        /// compressions are used while compressions are on, and the ventilation-only ranges
        /// otherwise. All bounds are truncated to int.
        /// </summary>
        private void avgVentilationsChanged(object sender, EventArgs args)
        {
            if (this.VentAvgChange != null)
            {
                this.VentAvgChange(this, new VentilationsAverageEventArgs(this.AvgVentilationRate, (int)(this.CompressionsStarted ? this.minVentilationRate : this.minVentilationRateWhenOnlyVentilating), (int)(this.CompressionsStarted ? this.maxVentilationRate : this.maxVentilationRateWhenOnlyVentilating), this.AvgVentilationVolume, (int)this.minVentilationVolume, (int)this.maxVentilationVolume, this.AvgInflationTime));
            }
        }

        /// <summary>
        /// Raised for changes to either start flag, with null event args; subscribers must read
        /// CompressionsStarted and VentilationsStarted themselves.
        /// </summary>
        private void cprRunningChanged(object sender, EventArgs args)
        {
            if (CPRStateChanged != null)
            {
                // This will disable/enable respective feedback components
                CPRStateChanged(this, null);
            }
        }

        /// <summary>
        /// Breath-tracking state, kept between volume samples and reset by OnSessionStarted: the
        /// start time, the running maximum of the current breath, the previous sample and the last
        /// peak time.
        /// </summary>
        long _lastVentilationStartCentiSeconds = 0;
        int _lastVentilationVolumeMax = 0;
        int _lastVentilationVolume = 0;
        int _lastPeak = 0;

        /// <summary>
        /// Follows each breath from the lung volume samples. It notes when the volume rises from 0,
        /// marks the peak when the volume first falls from its running maximum, and records the
        /// maximum when the volume returns to 0. Example with a minimum volume of 400: samples 200,
        /// 450, 300, 0 raise two maximum events, mark the peak at 300, and record (peak time, 450).
        /// </summary>
        public void VentilationVolumeChanged(object sender, EventArgs args)
        {
            // Times are centiSeconds minus the lungTimeSync offset, so the recorded peak times are
            // relative to that offset.
            var startOffset = lungTimeSync.paramValue;
            var now = centiSeconds.paramValue - startOffset;

            // By default the volume is the sum of left and right lungs; the manikin types listed
            // below use the single combined parameter instead.
            long globalVolumeSecondValue = vLungLeftParam.paramValue + vLungRightParam.paramValue;
            var man = SessionManager.@get();

            switch (man.ManikinType)
            {
                case ManikinNameEnum.MNN_ADULT:
                case ManikinNameEnum.MNN_ADULT_300:
                case ManikinNameEnum.MNN_CHESTKIT_FBF:
                case ManikinNameEnum.MNN_A_LITTLE_ANNE:
                case ManikinNameEnum.MNN_ANNE:
                    globalVolumeSecondValue = this.vLungBoth3GParam.paramValue;
                    break;
            }

            if (globalVolumeSecondValue > 0 && _lastVentilationVolume == 0)
            {
                _lastVentilationStartCentiSeconds = now;
            }

            // A peak is marked only on the first sample that drops below a previous sample which
            // was itself the running maximum.
            if (globalVolumeSecondValue < _lastVentilationVolume && _lastVentilationVolume == _lastVentilationVolumeMax)
            {
                // We have a peak
                _lastPeak = now;
            }

            // Only breaths whose maximum exceeds a tenth of minVentilationVolume are recorded. For
            // a smaller breath the maximum is not reset, so it carries into the next breath's
            // running maximum.
            if (globalVolumeSecondValue == 0 && _lastVentilationVolume != 0 && _lastVentilationVolumeMax > minVentilationVolume / 10)
            {
                _ventilationShortHistory.Add(_lastVentilationVolumeMax);
                if (_ventilationShortHistory.Count > 4)
                {
                    _ventilationShortHistory.RemoveAt(0);
                }

                // The time stored with a breath is the last marked peak, not the moment the volume
                // reached 0.
                var value = _lastPeak;
                _ventilationFullHistory.Add(new KeyValuePair<int, int>((int)value, _lastVentilationVolumeMax));
                if (_ventilationFullHistory.Count > DEPTH_QUEUE_SIZE)
                {
                    _ventilationFullHistory.RemoveAt(0);
                }

                // Set to 0 for animations
                _lastVentilationVolumeMax = 0;

                // Subscribers receive the live history lists, not copies.
                if (VentVolumeHistoryChange != null)
                {
                    VentVolumeHistoryChange(this, new VentilationsVolumeHistoryEventArgs(_ventilationShortHistory, _ventilationFullHistory, (int)minVentilationVolume, (int)maxVentilationVolume));
                }
            }
            else if (globalVolumeSecondValue > _lastVentilationVolumeMax)
            {
                // A new maximum is announced on every rise, which also happens when a breath
                // starts from 0.
                _lastVentilationVolumeMax = (int)globalVolumeSecondValue;
                if (VentVolumeMaxChanged != null)
                {
                    VentVolumeMaxChanged(this, new VentilationsVolumeMaxEventArgs(_lastVentilationVolumeMax));
                }
            }

            // Stored after all comparisons, because each of them uses the previous sample.
            _lastVentilationVolume = (int)globalVolumeSecondValue;
        }

        /// <summary>
        /// Raises CompRealChange with the depth timestamp in seconds, the realtime rate and the
        /// truncated rate bounds; the pixel slot is always 0, and a zero-width rate range stops the
        /// event.
        /// </summary>
        private void compressionRealtimeRateChanged(object sender, EventArgs args)
        {
            if (CompRealChange != null)
            {
                if ((maxCompressionRate - minCompressionRate) == 0)
                {
                    return;
                }

                double midRate = (maxCompressionRate + minCompressionRate) / 2.0;
                double rateSpeedometerDegree = 360.0 * (CompressionRealtimeRate - midRate) / (maxCompressionRate - minCompressionRate);
                if (rateSpeedometerDegree < -360)
                    rateSpeedometerDegree = -360.0;
                if (rateSpeedometerDegree > 360)
                    rateSpeedometerDegree = 360.0;

                CompRealChange(this, new CompressionsRealtimeEventArgs(this.CompressionDepthTime/1000.0, this.CompressionRealtimeRate, 0 /*speedometerPixels*/, (int)minCompressionRate, (int)maxCompressionRate));
            }
        }

        /// <summary>
        /// Stores the compression time in seconds that handsOffTimer_Tick measures from, then
        /// raises CompPerformed.
        /// </summary>
        private void newCompressionChanged(object sender, EventArgs args)
        {
            if (centiSeconds != null)
            {
                lastCompression = (double)centiSeconds.paramValue / 100.0;
            }

            if (CompPerformed != null)
            {
                CompPerformed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raises the same CompPerformed event as a real compression but leaves lastCompression
        /// unchanged, so the hands-off time keeps counting.
        /// </summary>
        private void keepCompComponentVisibleEventHandler(object sender, EventArgs args)
        {
            if (CompPerformed != null)
            {
                CompPerformed(this, new EventArgs());
            }
        }

        #endregion

        #region IAC Simulator

        /// <summary>
        /// Runs on every change of the session-start parameter. It always resets the breath and
        /// depth tracking and reloads the ranges; the histories are cleared only while the
        /// parameter's current value is false.
        /// </summary>
        private void OnSessionStarted(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            _lastVentilationVolume = 0;
            _lastVentilationStartCentiSeconds = 0;
            _lastVentilationVolumeMax = 0;
            _lastCompressionDepth = 0;
            // Reloaded here because the manikin type or the guideline setting may differ from
            // those at SetupParameters.
            SetupGuidelineRanges();

            if (!sessionStart.paramValue)
            {
                _ventilationFullHistory.Clear();
                _ventilationShortHistory.Clear();

                if (SessionStarted != null) SessionStarted();

                if (VentVolumeHistoryChange != null)
                {
                    // Sent with a null sender and the emptied lists so that history displays clear
                    // themselves.
                    VentVolumeHistoryChange(null, new VentilationsVolumeHistoryEventArgs(_ventilationShortHistory, _ventilationFullHistory, (int)minVentilationVolume, (int)maxVentilationVolume));
                }
            }
        }

        /// <summary>
        /// Gets the CPR setting category.
        /// </summary>
        /// <returns>The Preferences XML subnode corresponding to the CPR settings of the currently connected manikin.</returns>
        public string GetCPRSettingCategory()
        {
            // The result is used by SetupGuidelineRanges as the suffix of its setting keys; every
            // other manikin type gets an empty string.
            switch (SessionManager.get().ManikinType)
            {
                case ManikinNameEnum.MNN_SMARTBABY:
                    return "Baby";
                case ManikinNameEnum.MNN_SMARTBABY_100:
                case ManikinNameEnum.MNN_SMARTBABY_0101_3:
                    return "Newborn";
                default: return "";
            }
        }

        #endregion

        #region Guideline

        /// <summary>
        /// Decides whether feedback is enabled and loads ten range values chosen by the guideline
        /// setting. Settings 0, 1 and 3 take every value from profile defaults, 4 and 5 fix the
        /// ventilation rates, and any other value reads custom settings with fixed fallbacks.
        /// </summary>
        private void SetupGuidelineRanges()
        {
            ManikinNameEnum manikinType = SessionManager.get().ManikinType;

            // The manikin types listed here, or any type with the feedback-screen capability, turn
            // both feedback flags on.
            if (manikinType == ManikinNameEnum.MNN_ADULT ||
                manikinType == ManikinNameEnum.MNN_ADULT_300 ||
                manikinType == ManikinNameEnum.MNN_CHESTKIT_FBF ||
                manikinType == ManikinNameEnum.MNN_A_LITTLE_ANNE ||
                manikinType == ManikinNameEnum.MNN_ANNE ||
                manikinType == ManikinNameEnum.MNN_KID_CPRD ||
                ManikinCapabilitiesModel.@get().HasFeature(AllResponsesEnum.ProvideCPRFeedbackScreenForAClient, manikinType))
            {
                // QCPR
                EnableQCPRCompressions = true;
                EnableQCPRVentilations = true;
                QCPRDisabled = false;
            }
            else
            {
                // The enable flags are left unchanged here, so values set earlier for another
                // manikin stay in place.
                QCPRDisabled = true;
            }

            string category = GetCPRSettingCategory();
            int qcprGuidelineSetting = NetClientManager.sGet().easyGetInt("CPRfeedback" + category, "");
            // Only for the Baby and Newborn categories does a setting of -1 turn feedback off.
            // Since -1 matches none of the branches below, the custom values are still loaded.
            if (category == "Newborn" || category == "Baby" )
            {
               if (qcprGuidelineSetting == -1)
                {
                    EnableQCPRCompressions = false;
                    EnableQCPRVentilations = false;
                    QCPRDisabled = true;
                }
            }

            // AHA - British - UserDefined
            if (qcprGuidelineSetting == 0 || qcprGuidelineSetting == 1 || qcprGuidelineSetting == 3)
            {
                this.minCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("minDepth" + category);
                this.maxPerfectCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("maxPerfectDepth" + category);

                this.minCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("minRate" + category);
                this.maxCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("maxRate" + category);

                this.minVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMinVentVolume" + category);
                this.maxVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMaxVentVolume" + category);

                this.minVentilationRateWhenOnlyVentilating = NetClientManager.sGet().getProfileDefaultDouble("qcprMinVentRateVentOnly" + category);
                this.maxVentilationRateWhenOnlyVentilating = NetClientManager.sGet().getProfileDefaultDouble("qcprMaxVentRateVentOnly" + category);

                this.minVentilationRate = NetClientManager.sGet().getProfileDefaultDouble("qcprMinVentRate" + category);
                this.maxVentilationRate = NetClientManager.sGet().getProfileDefaultDouble("qcprMaxVentRate" + category);
            }
                // US
            else if (qcprGuidelineSetting == 4)
            {
                // Depth, rate and volume bounds come from profile defaults here, while the
                // ventilation rates are fixed values.
                this.minCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("minDepth" + category);
                this.maxPerfectCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("maxPerfectDepth" + category);

                this.minCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("minRate" + category);
                this.maxCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("maxRate" + category);

                this.minVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMinVentVolume" + category);
                this.maxVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMaxVentVolume" + category);

                // With this setting, ventilation alone is checked against 20–30 and ventilation
                // alongside compressions against 12–20.
                this.minVentilationRateWhenOnlyVentilating = 20;
                this.maxVentilationRateWhenOnlyVentilating = 30;

                this.minVentilationRate = 12;
                this.maxVentilationRate = 20;
            }
                // ERC
            else if (qcprGuidelineSetting == 5)
            {
                // Same split as the previous branch, but with wider fixed ventilation rates: 15–25
                // for ventilation alone and 6–30 alongside compressions.
                this.minCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("minDepth" + category);
                this.maxPerfectCompressionDepth = NetClientManager.sGet().getProfileDefaultDouble("maxPerfectDepth" + category);

                this.minCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("minRate" + category);
                this.maxCompressionRate = NetClientManager.sGet().getProfileDefaultDouble("maxRate" + category);

                this.minVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMinVentVolume" + category);
                this.maxVentilationVolume = NetClientManager.sGet().getProfileDefaultDouble("qcprMaxVentVolume" + category);

                // Don't exist for this guideline...
                this.minVentilationRateWhenOnlyVentilating = 15;
                this.maxVentilationRateWhenOnlyVentilating = 25;

                this.minVentilationRate = 6;
                this.maxVentilationRate = 30;
            }
            else
            {
                // Custom values come from the "guidelineCustom" section for the category, and each
                // value read as 0 is replaced by a fixed fallback below.
                this.minCompressionDepth = NetClientManager.sGet().easyGetDouble("minDepth" + category, "guidelineCustom" + category);
                this.maxPerfectCompressionDepth = NetClientManager.sGet().easyGetDouble("maxPerfectDepth" + category, "guidelineCustom" + category);

                this.minCompressionRate = NetClientManager.sGet().easyGetDouble("minRate" + category, "guidelineCustom" + category);
                this.maxCompressionRate = NetClientManager.sGet().easyGetDouble("maxRate" + category, "guidelineCustom" + category);

                this.minVentilationVolume = NetClientManager.sGet().easyGetDouble("qcprMinVentVolume" + category, "guidelineCustom" + category);
                this.maxVentilationVolume = NetClientManager.sGet().easyGetDouble("qcprMaxVentVolume" + category, "guidelineCustom" + category);

                this.minVentilationRateWhenOnlyVentilating = NetClientManager.sGet().easyGetDouble("qcprMinVentRateVentOnly" + category, "guidelineCustom" + category);
                this.maxVentilationRateWhenOnlyVentilating = NetClientManager.sGet().easyGetDouble("qcprMaxVentRateVentOnly" + category, "guidelineCustom" + category);

                this.minVentilationRate = NetClientManager.sGet().easyGetDouble("qcprMinVentRate" + category, "guidelineCustom" + category);
                this.maxVentilationRate = NetClientManager.sGet().easyGetDouble("qcprMaxVentRate" + category, "guidelineCustom" + category);

                // Work around due to not everyone has updated to the latest New configs/SmartService
                // (Custom guideline valus wasn't there in the early samples)
                if (this.minCompressionDepth == 0)
                {
                    this.minCompressionDepth = 50;
                }

                if (this.maxPerfectCompressionDepth == 0)
                {
                    this.maxPerfectCompressionDepth = 60;
                }

                if (this.minCompressionRate == 0)
                {
                    this.minCompressionRate = 100;
                }

                if (this.maxCompressionRate == 0)
                {
                    this.maxCompressionRate = 120;
                }

                // The volume fallbacks 400 and 700 also set the recording threshold in
                // VentilationVolumeChanged to 40.
                if (this.minVentilationVolume == 0)
                {
                    this.minVentilationVolume = 400;
                }

                if (this.maxVentilationVolume == 0)
                {
                    this.maxVentilationVolume = 700;
                }

                if (this.minVentilationRateWhenOnlyVentilating == 0)
                {
                    this.minVentilationRateWhenOnlyVentilating = 8;
                }

                if (this.maxVentilationRateWhenOnlyVentilating == 0)
                {
                    this.maxVentilationRateWhenOnlyVentilating = 12;
                }

                if (this.minVentilationRate == 0)
                {
                    this.minVentilationRate = 4;
                }

                if (this.maxVentilationRate == 0)
                {
                    this.maxVentilationRate = 12;
                }
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
