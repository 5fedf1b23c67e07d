/*
 * Hosts chest-compression feedback for a manikin and shows one of three children in TheControl: a
 * real-time view, an average view, or an empty Border for manikin types it does not handle. Depth,
 * rate, rate colour, hand position and rate-suspend values are passed on to the real-time child.
 * Setting Active paints the background amber and starts a 10 s Windows Forms countdown, and every
 * depth update restarts it. When the countdown expires, Active becomes false, the background turns
 * white, and ActiveChanged is raised if the state changed. The link toggles between the real-time
 * and average views only while QCPR is enabled; otherwise the real-time view is kept.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using SapsCommonResources;

namespace FensaRel
{
    public partial class Compressions : UserControl
    {
        /// <summary>
        /// Raised only when Active actually changes value, with null event args; setting the same
        /// value again does not raise it.
        /// </summary>
        public event EventHandler ActiveChanged;

        private CompressionsAverage controlAverage;
        private CompressionsRealtime controlRealtime;
        private Border controlBlanc = new Border();

        /// <summary>
        /// Created on the first startCountDown call and reused after that; null until then, so
        /// stopCountDown checks for it.
        /// </summary>
        private System.Windows.Forms.Timer activeTimer = null;
        private const Int32 ACTIVE_TIMEOUT = 10000; // Wait 10s until performance indicator reports no active measure
        /// <summary>
        /// Holds the Active value seen by the previous changeActive call, so transitions can be
        /// detected.
        /// </summary>
        private bool lastActive = false;
        private bool isActive = false;
        public bool Active
        {
            get { return (isActive); }
            set { isActive = value; changeActive(); }
        }

        private bool isRealTime = true;
        public bool RealTime
        {
            get { return (isRealTime); }
            // With QCPR disabled any assignment stores true, e.g. RealTime = false leaves
            // isRealTime true; the link text and content are still refreshed either way.
            set { isRealTime = (enableQCPR) ? value : true; changeRealTime(); }
        }

        private bool enableQCPR = false;
        public bool EnableQCPR
        {
            get { return (enableQCPR); }
            set
            {
                enableQCPR = value;
                // The rate dial and hand-position indicators are shown only in QCPR mode.
                controlRealtime.ShowCompRateDial = enableQCPR;
                controlRealtime.ShowHandPos      = enableQCPR;
                linkText.Visibility = (enableQCPR) ? Visibility.Visible : Visibility.Hidden;
                // enableQCPR is already stored, so the RealTime setter forces true here whatever
                // is assigned.
                if( !enableQCPR )
                {
                    RealTime = true;
                }
            }
        }

        public int Depth
        {
            set
            {
                setDepth(value);
            }
        }
        public int Rate
        {
            set
            {
                if (controlRealtime != null)
                {
                    controlRealtime.Rate = value;
                }
            }
        }

        public Brush RateColor
        {
            set
            {
                if (controlRealtime != null)
                {
                    controlRealtime.RateColor = value;
                }
            }
        }

        public int CorrectHandPosition
        {
            set
            {
                if (controlRealtime != null)
                {
                    controlRealtime.HandsAreOn = value;
                }
            }
        }

        /// <summary>
        /// A value of 1 hides the rate arrow; any other value, including 0, shows it.
        /// </summary>
        public int RateSuspend
        {
            set
            {
                if (controlRealtime != null)
                {
                    if (value == 1)
                    {
                        controlRealtime.RateArrowVisible = false;
                    }
                    else
                    {
                        controlRealtime.RateArrowVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Public field; assigning it directly skips changeControl, so the displayed child only
        /// changes through the ManikinType setter or a later refresh.
        /// </summary>
        public ManikinNameEnum _manikinType;

        public ManikinNameEnum ManikinType
        {
            get { return (_manikinType); }
            set { _manikinType = value; changeControl(); }
        }

        public Compressions()
        {
            InitializeComponent();

            Link.Click += new RoutedEventHandler(Link_Click);
            // The children must exist before changeControl runs, because it puts one of them into
            // TheControl.
            controlRealtime = new CompressionsRealtime();
            controlAverage = new CompressionsAverage();
            PerformanceManager.Instance.CompAvgChange += new PerformanceManager.CompressionsAverageChangeHandler(CompressionsAverageChanged);
            changeControl();
            // Sets the link text for the starting real-time mode and refreshes the content again.
            changeRealTime();
        }

        private	void changeActive()
        {
            if (isActive)
            {
                // Amber highlight; each Active = true restarts the full 10 s countdown.
                TheBackground.Fill = new SolidColorBrush(Color.FromRgb(0xff, 0xc7, 0x40));
                startCountDown();
            }
            else
            {
                TheBackground.Fill = Brushes.White;
                stopCountDown();
            }

            if ((lastActive != isActive) && (ActiveChanged != null))
            {
                ActiveChanged(this, null);
            }

            lastActive = isActive;
        }

        private void changeRealTime()
        {
            // The link's first inline must be a Run, or this cast throws.
            Run linkInline = (Run)Link.Inlines.FirstInline;
            // The link offers the view that is not currently shown.
            if (isRealTime)
            {
                linkInline.Text = Translator.gettextTranslate("View average", false);
                linkText.ToolTip = Translator.gettextTranslate("View average compressions data", false);
            }
            else
            {
                linkInline.Text = Translator.gettextTranslate("View realtime", false);
                linkText.ToolTip = Translator.gettextTranslate("View real-time animation of compressions", false);
            }
            changeControl();
        }

        private void changeControl()
        {
            // Only these five manikin types get a compression view; every other type shows the
            // empty Border.
            switch (ManikinType)
            {
                case ManikinNameEnum.AMBU_MAN_LIGHT:
                case ManikinNameEnum.AMBU_MAN_WIRELESS:
                case ManikinNameEnum.BLS_LIGHT:
                case ManikinNameEnum.BLS_WIRELESS:
                case ManikinNameEnum.E_MAN:
                    if (RealTime)
                        TheControl.Content = controlRealtime;
		            else
                        TheControl.Content = controlAverage;
                    break;
                default:
                    TheControl.Content = controlBlanc;
                    break;
            }
        }

        protected void Link_Click(object sender, RoutedEventArgs e)
        {
            RealTime = !RealTime;
        }

        protected void CompressionsAverageChanged(object handler, CompressionsAverageEventArgs args)
        {
        }

        /// <summary>
        /// Copies rate and depth from the event args into the real-time child.
        /// </summary>
        protected void CompressionsRealtimeChanged(object handler, CompressionsRealtimeEventArgs args)
        {
            if (controlRealtime != null)
            {
                controlRealtime.Rate = args.rate;
                controlRealtime.Depth = args.depth;
            }
        }

        private void stopCountDown()
        {
            if (activeTimer != null)
            {
                activeTimer.Stop();
                activeTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Stopping before enabling makes the timeout count from this call, e.g. depth updates
        /// every second keep the timer from ever firing, and it fires 10 s after the last one.
        /// </summary>
        private void startCountDown()
        {
            if (activeTimer == null)
            {
                activeTimer = new System.Windows.Forms.Timer();
                activeTimer.Interval = ACTIVE_TIMEOUT;
                activeTimer.Tick += new EventHandler(activeTimer_Tick);
            }
            stopCountDown();
            activeTimer.Enabled = true;
            activeTimer.Start();
        }

        /// <summary>
        /// Fires once per countdown: the timer is stopped first, then Active = false repaints white
        /// and raises ActiveChanged if the control was active.
        /// </summary>
        private void activeTimer_Tick(object sender, EventArgs e)
        {
          ObsaVex.Profiler.Report("Compressions");
          activeTimer.Stop();
          activeTimer.Enabled = false;
          Active = false;
        }

        /// <summary>
        /// With QCPR on and depth -1, the view switches to average and the link is hidden; with
        /// QCPR off, the RealTime setter keeps the real-time view. The depth is forwarded either
        /// way, and the countdown restarts.
        /// </summary>
        private void setDepth(Int32 depth)
        {
            if ((depth < 0) && isRealTime)
            {
                RealTime = false;
                changeRealTime();
            }
            if (controlRealtime != null)
            {
                controlRealtime.Depth = depth;
            }
            linkText.Visibility = ((controlRealtime.Depth >= 0) && enableQCPR) ? Visibility.Visible : Visibility.Hidden;
            startCountDown();
        }
    }
}
