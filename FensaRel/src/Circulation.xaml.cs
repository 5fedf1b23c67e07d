/*
 * Shows a set of pulse points as ellipses and makes them throb in time with a heart rate. Each
 * point is colored by its pulse strength and scaled by a ScaleTransform. The constructor builds
 * one key-frame set per strength, then links every ellipse to an X and Y animation inside one
 * shared one-second storyboard. The storyboard starts on Loaded. Each time it completes, it picks
 * the key frames for each point's current strength, sets the speed from HeartRate and starts
 * again, unless Paused is set. UpdateGUIFromCapabilities shows or hides each point based on the
 * manikin's features.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using SapsCommonResources;

namespace FensaRel
{
    /// <summary>
    /// Circulation user control
    /// </summary>
    public partial class Circulation
    {
        /// <summary>
        /// Each value is used as an index into ellipseList, and each name must match an XAML
        /// element called "pulse" plus that name; if no element matches, FindName yields null and
        /// the constructor throws when it sets Tag.
        /// </summary>
        public enum PulseType
        {
            RadialisRight,
            RadialisLeft,
            NeckRight,
            NeckLeft,
            BrachialisLeft,
            FemoralisRight,
            FemoralisLeft,
            PoplitealisRight,
            PoplitealisLeft,
            PosteriorTibialisRight,
            PosteriorTibialisLeft,
            DorsalisPedisRight,
            DorsalisPedisLeft
        }

        /// <summary>
        /// The order of these values must match both PulseBrushes and the scale list in
        /// InitializeKeyFrames, because the integer value indexes both.
        /// </summary>
        public enum PulseStrengthType
        {
            Absent,
            Weak,
            Normal,
            Pounding
        }

        /// <summary>
        /// Indexed by (int)PulseStrengthType, so it has exactly one brush per strength, in the same
        /// order as the enum.
        /// </summary>
        private static readonly Brush[] PulseBrushes = new Brush[]
        {
            new SolidColorBrush(Color.FromRgb(255, 255, 255)),           // Absent - White
            new SolidColorBrush(Color.FromRgb(255, 132, 132)),           // Weak - Light red
            new SolidColorBrush(Color.FromRgb(255, 0, 0)),               // Normal - Red
            new SolidColorBrush(Color.FromRgb(159, 0, 0))                // Pounding - Dark red
        };

        private List<Ellipse> ellipseList;
        private Storyboard storyBoard;
        /// <summary>
        /// Holds one key-frame set per strength. Every ellipse with that strength gets the same
        /// collection for both its X and its Y animation.
        /// </summary>
        private List<DoubleKeyFrameCollection> keyFrames;
        private List<DoubleAnimationUsingKeyFrames> xAnimList;
        private List<DoubleAnimationUsingKeyFrames> yAnimList;

        /// <summary>
        /// Floor for HeartRate. It also keeps the period computed in UpdateAnimation finite.
        /// </summary>
        private const double MinHeartRate = 30.0;
        private double heartRate = 30.0;
        private bool paused;

        /// <summary>
        /// Gets or sets the pulse strength at a specific location.
        /// </summary>
        public PulseStrengthType this[PulseType pulseType]
        {
            get
            {
                // Tag holds the strength. InitializeAnimation sets it to Normal for every ellipse,
                // so the cast does not meet null after construction.
                return (PulseStrengthType)ellipseList[(int)pulseType].Tag;
            }
            set
            {
                var ellipse = ellipseList[(int)pulseType];
                // The color changes at once. The throb shape for the new strength is applied only
                // when UpdateAnimation next runs, which happens at the end of the current cycle or
                // when animation is re-enabled.
                ellipse.Fill = PulseBrushes[(int)value];
                ellipse.Tag = value;
            }
        }

        /// <summary>
        /// Gets or sets the heart rate.
        /// </summary>
        public double HeartRate
        {
            get { return heartRate; }
            set
            {
                heartRate = value;
                // Rounded to the nearest 5 beats per minute
                heartRate = Math.Round(heartRate / 5) * 5;
                heartRate = heartRate < MinHeartRate ? MinHeartRate : heartRate;
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Circulation()
        {
            InitializeComponent();
            InitializeKeyFrames();
            InitializeAnimation();
            // Goes through the setter so the value gets the same rounding and floor as any later
            // assignment.
            HeartRate = MinHeartRate;

            // Handle Asian languages
            if (Translator.Locale == "zh" || Translator.Locale == "ko" || Translator.Locale == "ja")
            {
                FontSize = 22;
            }
        }

        /// <summary>
        /// Initializes animation key frames.
        /// </summary>
        private void InitializeKeyFrames()
        {
            keyFrames = new List<DoubleKeyFrameCollection>();

            // One scale amplitude per PulseStrengthType, in enum order. Absent uses 0, so its key
            // frames stay at scale 1 and the point does not throb.
            double[] scaleIndices = new double[] { 0.0, 0.15, 0.25, 0.35 };

            foreach (var scaleIndex in scaleIndices)
            {
                var keyFrameCollection = new DoubleKeyFrameCollection();
                // Each set peaks at 100 ms, dips at 300 ms, rises again at 500 ms and returns to 1
                // at 1000 ms. For Normal (0.25) the frames are 1, 1.25, 1.125, 1.175 and 1.
                keyFrameCollection.Add(new LinearDoubleKeyFrame(scaleIndex * 0 + 1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
                keyFrameCollection.Add(new LinearDoubleKeyFrame(scaleIndex * 1 + 1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100))));
                keyFrameCollection.Add(new LinearDoubleKeyFrame(scaleIndex * 0.5 + 1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300))));
                keyFrameCollection.Add(new LinearDoubleKeyFrame(scaleIndex * 0.7 + 1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))));
                keyFrameCollection.Add(new LinearDoubleKeyFrame(scaleIndex * 0 + 1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1000))));

                keyFrames.Add(keyFrameCollection);
            }
        }

        /// <summary>
        /// Initializes the animation system.
        /// </summary>
        private void InitializeAnimation()
        {
            ellipseList = new List<Ellipse>();
            xAnimList = new List<DoubleAnimationUsingKeyFrames>();
            yAnimList = new List<DoubleAnimationUsingKeyFrames>();

            storyBoard = new Storyboard();
            // Stop returns the scale to its base value after each cycle, so every restarted cycle
            // begins from scale 1.
            storyBoard.FillBehavior = FillBehavior.Stop;
            storyBoard.Duration = TimeSpan.FromSeconds(1.0);
            // The Completed handler restarts the storyboard, which makes one cycle per beat and
            // gives a point to pick up new strengths and rates.
            storyBoard.Completed += StoryBoard_Completed;

            // Enum.GetNames returns names in value order, so ellipseList[i], xAnimList[i] and
            // yAnimList[i] all line up with (int)PulseType.
            var names = Enum.GetNames(typeof(PulseType));
            foreach (var name in names)
            {
                var ellipse = (Ellipse)FindName("pulse" + name);
                ellipse.Tag = PulseStrengthType.Normal;
                ellipseList.Add(ellipse);

                var scaleTransform = new ScaleTransform();
                // Centers the scaling on the ellipse, using its Width and Height at construction,
                // so the ellipse grows around its middle.
                scaleTransform.CenterX = ellipse.Width / 2;
                scaleTransform.CenterY = ellipse.Height / 2;
                ellipse.RenderTransform = scaleTransform;

                var sTName = "st" + name;
                // Registers the transform in this control's name scope so the target names set
                // below resolve when the storyboard is begun with this as its container.
                this.RegisterName(sTName, scaleTransform);

                var xAnim = new DoubleAnimationUsingKeyFrames();
                xAnim.Duration = TimeSpan.FromSeconds(1.0);
                Storyboard.SetTargetName(xAnim, sTName);
                Storyboard.SetTargetProperty(xAnim, new PropertyPath(ScaleTransform.ScaleXProperty));
                xAnimList.Add(xAnim);

                var yAnim = new DoubleAnimationUsingKeyFrames();
                yAnim.Duration = TimeSpan.FromSeconds(1.0);
                Storyboard.SetTargetName(yAnim, sTName);
                Storyboard.SetTargetProperty(yAnim, new PropertyPath(ScaleTransform.ScaleYProperty));
                yAnimList.Add(yAnim);

                // All animations share one storyboard, so every point throbs in step with the
                // others.
                storyBoard.Children.Add(xAnim);
                storyBoard.Children.Add(yAnim);
            }

            Loaded += Circulation_Loaded;
        }

        private void Circulation_Loaded(object sender, RoutedEventArgs e)
        {
            // UpdateAnimation has not run yet at this point, so the strength key frames and the
            // heart-rate speed are first applied when this cycle completes.
            storyBoard.Begin(this);
        }

        private void StoryBoard_Completed(object sender, EventArgs e)
        {
            // While paused, the loop ends here. EnableAnimation(true) restarts it.
            if (Paused)
            {
                return;
            }

            UpdateAnimation();
            storyBoard.Begin(this);
        }

        /// <summary>
        /// Gets or sets whether the animation is paused.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;

                // Runs on every set, even when the value does not change.
                EnableAnimation(!paused);
            }
        }

        private void EnableAnimation(bool enabled)
        {
            int count = ellipseList.Count;

            if (enabled)
            {
                for (int i = 0; i < count; i++)
                {
                    var ellipse = ellipseList[i];
                    // Restores each point's strength color from its Tag, replacing the grey used
                    // while paused.
                    ellipse.Fill = PulseBrushes[(int)ellipse.Tag];
                    ellipse.Stroke = Brushes.Black;
                }

                // Refreshes key frames and speed before starting, so the resumed cycle uses the
                // current strengths and rate.
                UpdateAnimation();
                storyBoard.Begin(this);
            }
            else
            {
                storyBoard.Stop(this);

                for (int i = 0; i < count; i++)
                {
                    var ellipse = ellipseList[i];
                    // Grey fill and stroke mark the points as inactive while paused.
                    ellipse.Fill = Brushes.LightGray;
                    ellipse.Stroke = Brushes.Gray;
                }
            }
        }

        private void UpdateAnimation()
        {
            int count = ellipseList.Count;

            for (int i = 0; i < count; i++)
            {
                var type = (PulseStrengthType)ellipseList[i].Tag;

                // X and Y share one collection so the scaling stays uniform.
                xAnimList[i].KeyFrames = keyFrames[(int)type];
                yAnimList[i].KeyFrames = keyFrames[(int)type];
            }

            // Seconds per beat. At 60 bpm the period is 1 s and SpeedRatio is 1. At 120 bpm it is
            // 0.5 s and SpeedRatio is 2, so the one-second storyboard runs in half a second. At
            // the 30 bpm floor it runs in 2 s.
            double period = 60 / HeartRate;

            // Speed ratio = how many times the animation's base speed we want.
            // 1.0 is the animation's speed as-is.
            // 2.0 is twice as fast.
            storyBoard.SpeedRatio = 1 / period;

        }

        /// <summary>
        /// Updates the GUI based on the capabilities of the manikin.
        /// </summary>
        public void UpdateGUIFromCapabilities(ManikinNameEnum manikin)
        {
            // Hidden keeps the point's layout space. The two neck points share the carotid
            // feature, the popliteal points use the femoral feature of the same leg, and the
            // dorsalis pedis points use the posterior tibial feature of the same leg.
            pulseRadialisRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.RadialisPulseRightArm, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseRadialisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.RadialisPulseLeftArm, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseBrachialisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.BrachialisPulseLeftArm, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseNeckRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.CarotidPulse, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseNeckLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.CarotidPulse, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseFemoralisRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FemoralisPulseRightLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseFemoralisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FemoralisPulseLeftLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulsePoplitealisRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FemoralisPulseRightLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulsePoplitealisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FemoralisPulseLeftLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulsePosteriorTibialisRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.PosteriorTibialPulseRightLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulsePosteriorTibialisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.PosteriorTibialPulseLeftLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseDorsalisPedisRight.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.PosteriorTibialPulseRightLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
            pulseDorsalisPedisLeft.Visibility = ManikinCapabilitiesModel.get().HasFeature(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.PosteriorTibialPulseLeftLeg, manikin) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
