/*
 * Hosts ventilation feedback for a manikin, in the same way as the compression control: a
 * non-interactive AirwayManikinLungs as the real-time view, VentilationsAverage as the average
 * view, or an empty Border for unhandled manikin types. The only value passed on is
 * ManikinAnimationStep, and getRealTimeControl hands out the lungs control so callers can drive it
 * directly. Active = true paints the background amber and starts a 10 s countdown; on expiry
 * Active returns to false, and ActiveChanged is raised on each change. Here only Active = true
 * starts the countdown.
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
    public partial class Ventilations : UserControl
    {
        /// <summary>
        /// Raised only on a real change of Active, with null event args.
        /// </summary>
        public event EventHandler ActiveChanged;

        private AirwayManikinLungs    controlRealtime;
        private VentilationsAverage   controlAverage;
        private Border controlBlanc = new Border();

        private System.Windows.Forms.Timer activeTimer = null;
        private const Int32 ACTIVE_TIMEOUT = 10000; // Wait 10s until performance indicator reports no active measure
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
            // Without QCPR the stored value is always true, so the average view stays unreachable.
            set { isRealTime = (enableQCPR) ? value : true; changeRealTime(); }
        }

        private bool enableQCPR = false;
        public bool EnableQCPR
        {
            get { return (enableQCPR); }
            set
            {
                enableQCPR = value;
                linkText.Visibility = (enableQCPR) ? Visibility.Visible : Visibility.Hidden;
                // Switching QCPR off returns the control to the real-time view and hides the link.
                if (!enableQCPR)
                {
                    RealTime = true;
                }
            }
        }

        /// <summary>
        /// Write-only; ignored if the lungs control is missing.
        /// </summary>
        public int ManikinAnimationStep
        {
            set
            {
                if (controlRealtime != null)
                {
                    controlRealtime.ManikinAnimationStep = value;
                }
            }
        }

        /// <summary>
        /// Public field; assigning it directly does not switch the displayed child, unlike the
        /// ManikinType setter.
        /// </summary>
        public ManikinNameEnum _manikinType;

        public ManikinNameEnum ManikinType
        {
            get { return (_manikinType); }
            set { _manikinType = value; changeControl(); }
        }


        public Ventilations()
        {
            InitializeComponent();

            Link.Click += new RoutedEventHandler(Link_Click);
            controlRealtime = new AirwayManikinLungs();
            controlAverage = new VentilationsAverage();
            // The lungs animation is display-only here, so user interaction on the manikin is
            // turned off.
            controlRealtime.getManikinControl().IsInteractive = false;
            PerformanceManager.Instance.VentAvgChange += new PerformanceManager.VentilationsAverageChangeHandler(VentilationsAverageChanged);
            changeControl();
            changeRealTime();
        }


        /// <summary>
        /// Returns the same instance shown in TheControl, so changes made through it appear in the
        /// real-time view.
        /// </summary>
        public AirwayManikinLungs getRealTimeControl()
        {
            return controlRealtime;
        }

        private void changeActive()
        {
            if (isActive)
            {
                // Each Active = true restarts the 10 s countdown from zero.
                TheBackground.Fill = new SolidColorBrush(Color.FromRgb(0xff, 0xc7, 0x40));
                startCountDown();
            }
            else
            {
                TheBackground.Fill = Brushes.White;
                stopCountDown();
            }

            // lastActive suppresses the event when Active is set to its current value.
            if ((lastActive != isActive) && (ActiveChanged != null))
            {
                ActiveChanged(this, null);
            }

            lastActive = isActive;
        }

        private void changeRealTime()
        {
            // The first inline of the link must be a Run; its text names the view the click will
            // switch to.
            Run linkInline = (Run)Link.Inlines.FirstInline;
            if (isRealTime)
            {
                linkInline.Text = Translator.gettextTranslate("View average", false);
                linkText.ToolTip = Translator.gettextTranslate("View average ventilations data", false);
            }
            else
            {
                linkInline.Text = Translator.gettextTranslate("View realtime", false);
                linkText.ToolTip = Translator.gettextTranslate("View real-time animation of mechanical ventilations", false);
            }
            changeControl();
        }

        private void changeControl()
        {
            // Only these five manikin types get a ventilation view; all others show the blank
            // Border.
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


        /// <summary>
        /// Has an effect only with QCPR enabled, since the setter otherwise forces real-time.
        /// </summary>
        protected void Link_Click(object sender, RoutedEventArgs e)
        {
            RealTime = !RealTime;
        }


        protected void VentilationsAverageChanged(object handler, VentilationsAverageEventArgs args)
        {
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
        /// Stopping before enabling restarts the full interval instead of continuing a running one.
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
        /// Clearing Active repaints the background white and raises ActiveChanged if it was active.
        /// </summary>
        private void activeTimer_Tick(object sender, EventArgs e)
        {
          activeTimer.Stop();
          activeTimer.Enabled = false;
          Active = false;
        }
    }
}
