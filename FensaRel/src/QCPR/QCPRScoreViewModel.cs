/*
 * Turns averaged compression and ventilation figures from the PerformanceManager singleton into
 * bindable numbers and green or amber brushes. The constructor subscribes three handlers. The two
 * average handlers copy each figure into a property, set its brush to green, replace it with amber
 * when out of range, and then raise NeedAttention. OnCPRStateChanged refreshes the compressing and
 * ventilating flags. Every setter raises NotifyPropertyChanged so bound views update, and most
 * setters drop a value equal to the current one.
 */
using System;
using System.Windows.Media;

namespace FensaRel.QCPR
{
    /// <summary>
    /// This class holds the view model properties for the QCPR view
    /// </summary>
    public class QCPRScoreViewModel : Base_VM, INeedAttentionInterface
    {
        #region Constructors
        /// <summary>
        /// Subscribes to the PerformanceManager singleton and never unsubscribes, so each instance
        /// stays referenced by it.
        /// </summary>
        public QCPRScoreViewModel()
        {
            // Until the singleton raises its first average event, every number stays at zero and
            // every colour stays gray.
            PerformanceManager.Instance.VentAvgChange += OnVentAvgChanged;
            PerformanceManager.Instance.CompAvgChange += OnCompAvgChanged;
            // This event only refreshes the two activity flags, never an averaged figure or a
            // colour.
            PerformanceManager.Instance.CPRStateChanged += OnCPRStateChanged;
        }
        #endregion

        #region INeedAtentionInterface
        /// <summary>
        /// Both average handlers raise this at their end, after every property of that update has
        /// been set, so a listener sees the whole update at once.
        /// </summary>
        public event NeedAttentionHandler NeedAttention;
        #endregion

        #region Compressions
        private double _compressionRate;
        public double CompressionRate
        {
            get { return _compressionRate; }

            set
            {
                // Doubles are compared exactly, so any change, however small, notifies, while an
                // identical value is dropped silently.
                if (_compressionRate == value)
                    return;

                _compressionRate = value;
                NotifyPropertyChanged("CompressionRate");
            }
        }

        /// <summary>
        /// Gray until the first compression average replaces it with green or amber.
        /// </summary>
        private System.Windows.Media.Brush _compressionColor = Brushes.Gray;
        public System.Windows.Media.Brush CompressionColor
        {
            get { return _compressionColor; }
            set
            {
                if (_compressionColor == value)
                    return;

                _compressionColor = value;
                NotifyPropertyChanged("CompressionColor");
            }
        }
        #endregion

        #region Ventilations
        private double _ventilationRate;
        /// <summary>
        /// Copied from avg.rate. It counts as on target only within minRate..maxRate, both ends
        /// included.
        /// </summary>
        public double VentilationRate
        {
            get { return _ventilationRate; }

            set
            {
                if (_ventilationRate == value)
                    return;

                _ventilationRate = value;
                NotifyPropertyChanged("VentilationRate");
            }
        }

        /// <summary>
        /// Gray until the first ventilation average arrives.
        /// </summary>
        private System.Windows.Media.Brush _ventilationColor = Brushes.Gray;
        public System.Windows.Media.Brush VentilationColor
        {
            get { return _ventilationColor; }
            set
            {
                if (_ventilationColor == value)
                    return;

                _ventilationColor = value;
                NotifyPropertyChanged("VentilationColor");
            }
        }


        /// <summary>
        /// Reflects avg.volume checked against minVol..maxVol, both ends inclusive.
        /// </summary>
        private System.Windows.Media.Brush _volumeColor = Brushes.Gray;
        public System.Windows.Media.Brush VolumeColor
        {
            get { return _volumeColor; }
            set
            {
                if (_volumeColor == value)
                    return;

                _volumeColor = value;
                NotifyPropertyChanged("VolumeColor");
            }
        }

        /// <summary>
        /// Judged on the scaled InflationTime, not on the raw avg.inflation value.
        /// </summary>
        private System.Windows.Media.Brush _inflationColor = Brushes.Gray;
        public System.Windows.Media.Brush InflationColor
        {
            get { return _inflationColor; }
            set
            {
                if (_inflationColor == value)
                    return;

                _inflationColor = value;
                NotifyPropertyChanged("InflationColor");
            }
        }

        /// <summary>
        /// No equality check here. Every set raises notifications, including ShowHandsOffTime,
        /// which depends on this value.
        /// </summary>
        private bool _isCompressing;
        public bool IsCompressing
        {
            get { return _isCompressing; }
            set
            {
                _isCompressing = value;
                NotifyPropertyChanged("IsCompressing");
                NotifyPropertyChanged("ShowHandsOffTime");
            }
        }

        private bool _isVentilating;
        /// <summary>
        /// Like IsCompressing it has no equality check, but it raises only its own notification.
        /// </summary>
        public bool IsVentilating
        {
            get { return _isVentilating; }
            set
            {
                _isVentilating = value;
                NotifyPropertyChanged("IsVentilating");
            }
        }
        #endregion

        #region Release

        private int _releasePercentage;
        /// <summary>
        /// Copied from args.release. Its colour turns amber below 90.
        /// </summary>
        public int ReleasePercentage
        {
            get { return _releasePercentage; }
            set
            {
                if (_releasePercentage == value)
                    return;

                _releasePercentage = value;
                NotifyPropertyChanged("ReleasePercentage");
            }
        }

        private System.Windows.Media.Brush _releaseColor = Brushes.Gray;
        public System.Windows.Media.Brush ReleaseColor
        {
            get { return _releaseColor; }
            set
            {
                if (_releaseColor == value)
                    return;

                _releaseColor = value;
                NotifyPropertyChanged("ReleaseColor");
            }
        }
        #endregion

        #region  Compression Score
        private int _compScore;
        /// <summary>
        /// Copied from args.score with no range check and no colour of its own.
        /// </summary>
        public int CompressionScore
        {
            get { return _compScore; }

            set
            {
                if (_compScore == value)
                    return;

                _compScore = value;
                NotifyPropertyChanged("CompressionScore");
            }
        }
        #endregion

        #region Hands On 
        private int _handsOnPercent;
        /// <summary>
        /// Copied from args.handsOnPercent and judged with the same 90 threshold as release.
        /// </summary>
        public int HandsOnPercent
        {
            get { return _handsOnPercent; }

            set
            {
                if (_handsOnPercent == value)
                    return;

                _handsOnPercent = value;
                NotifyPropertyChanged("HandsOnPercent");
            }
        }

        private System.Windows.Media.Brush _handsOnColor = Brushes.Gray;
        public System.Windows.Media.Brush HandsOnColor
        {
            get { return _handsOnColor; }
            set
            {
                if (_handsOnColor == value)
                    return;

                _handsOnColor = value;
                NotifyPropertyChanged("HandsOnColor");
            }
        }
        #endregion

        #region Depth
        private int _depth;
        /// <summary>
        /// Copied from args.distance. With minDepth 50 and maxDepth 60, the value 50 or 60 stays
        /// green, while 49 or 61 turns amber.
        /// </summary>
        public int Depth
        {
            get { return _depth; }

            set
            {
                if (_depth == value)
                    return;

                _depth = value;
                NotifyPropertyChanged("Depth");
            }
        }

        private System.Windows.Media.Brush _depthColor = Brushes.Gray;
        public System.Windows.Media.Brush DepthColor
        {
            get { return _depthColor; }
            set
            {
                if (_depthColor == value)
                    return;

                _depthColor = value;
                NotifyPropertyChanged("DepthColor");
            }
        }
        #endregion

        #region Tidal Volume
        private int _volume;
        /// <summary>
        /// Set by the ventilation handler from avg.volume. VolumeColor holds its rating.
        /// </summary>
        public int Volume
        {
            get { return _volume; }

            set
            {
                if (_volume == value)
                    return;

                _volume = value;
                NotifyPropertyChanged("Volume");
            }
        }
        #endregion

        #region Inflation
        private double _inflationTime;
        /// <summary>
        /// Holds the value after scaling, and InflationColor is judged against this stored value.
        /// </summary>
        public double InflationTime
        {
            get { return _inflationTime; }

            set
            {
                if (_inflationTime == value)
                    return;

                _inflationTime = value;
                NotifyPropertyChanged("InflationTime");
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Each colour is first set to green, then replaced with amber when out of range. New brush
        /// instances always differ by reference, so the colour notifications fire on every update.
        /// </summary>
        void OnCompAvgChanged(object o, CompressionsAverageEventArgs args)
        {
            // With minRate 100 and maxRate 120, a rate of 120 stays green and 121 turns amber.
            CompressionRate = args.rate;
            CompressionColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            // The rate is on target only within minRate..maxRate inclusive.
            if (args.rate < args.minRate || args.rate > args.maxRate)
            {
                CompressionColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            ReleasePercentage = args.release;
            ReleaseColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            // Release and hands-on below 90 percent are shown in amber. Exactly 90 counts as on
            // target.
            if (args.release < 90)
            {
                ReleaseColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            // No colour step follows because the score has no target range here.
            CompressionScore = args.score;

            HandsOnPercent = args.handsOnPercent;
            HandsOnColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            if (args.handsOnPercent < 90)
            {
                HandsOnColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            Depth = args.distance;
            DepthColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            if (args.distance < args.minDepth || args.distance > args.maxDepth)
            {
                DepthColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            // Raised after every update. SetPropertyEvenIfSelected = false is passed to listeners.
            if (NeedAttention != null)
            {
                // Each raise gets a new args object, so a listener that changes it cannot affect
                // the next update.
                NeedAttentionArgs needAttentionArgs = new NeedAttentionArgs();
                needAttentionArgs.SetPropertyEvenIfSelected = false;
                NeedAttention(this, needAttentionArgs);
            }
        }

        void OnVentAvgChanged(object o, VentilationsAverageEventArgs avg)
        {
            // Same pattern as compressions: the value comes first, then green, then amber if
            // outside minRate..maxRate.
            VentilationRate = avg.rate;
            VentilationColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            if (avg.rate < avg.minRate || avg.rate > avg.maxRate)
            {
                VentilationColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            // Volume is an int, so the assignment skips notification when the volume has not
            // changed.
            this.Volume = avg.volume;
            VolumeColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            if (avg.volume < avg.minVol || avg.volume > avg.maxVol)
            {
                VolumeColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            // The scaling depends on inflation's numeric type. If it is a double, a value of 1.2
            // gives 1.2/100*0.1 = 0.0012. If it is an integer, the division truncates first, so
            // any value below 100 gives 0.
            InflationTime = avg.inflation / 100 * 0.1;
            InflationColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00ee00"));
            // The amber test uses the scaled InflationTime, the same value that is shown, with a
            // target range of 0.75 to 1.75.
            if (InflationTime < 0.75 || InflationTime > 1.75)
            {
                InflationColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC740"));
            }

            // A ventilation update on its own also alerts listeners, independently of compression
            // updates.
            if (NeedAttention != null)
            {
                NeedAttentionArgs needAttentionArgs = new NeedAttentionArgs();
                needAttentionArgs.SetPropertyEvenIfSelected = false;
                NeedAttention(this, needAttentionArgs);
            }
        }

        /// <summary>
        /// Re-reads both flags from the singleton instead of from the event args.
        /// </summary>
        void OnCPRStateChanged(object sender, EventArgs args)
        {
            // Both flags are written on every state change, even if only one changed.
            // IsCompressing always notifies because it has no equality check.
            IsCompressing = PerformanceManager.Instance.CompressionsStarted;
            IsVentilating = PerformanceManager.Instance.VentilationsStarted;
        }
        #endregion
    }
}
