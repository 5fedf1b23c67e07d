/*
 * Vertical snapping slider with two to four stops. Its thumb is placed by its top margin at one of
 * the SLIDER_POSITIONS offsets, and its value is the 1-based stop index. Dragging the thumb raises
 * SliderChanged at each new stop and SliderCommited on release. A click on the track snaps the
 * thumb, reports the change and commits at once. Setting SliderValue from code moves the thumb and
 * resets the tracked old values, so it raises neither event.
 */
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using FensaRel.Properties;
using Lleap.Ui.Base.Bases.UserControls;
using SimulatorService.Events;
using System;
using System.Windows;
using System.Windows.Input;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for ComplianceSlider.xaml
    /// </summary>
    public partial class ComplianceSlider : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Top-margin offsets of the thumb for each stop, from top to bottom; SetSliderRange
        /// replaces them.
        /// </summary>
        private double[] SLIDER_POSITIONS = { 4.3, 19, 33.7, 48.4 };

        /// <summary>
        /// The last values reported by SliderChanged and by SliderCommited; each event fires only
        /// when sliderValue differs from its own copy.
        /// </summary>
        private int oldValue = 1;
        private int oldCommited = 1;
        private int sliderValue = 1;

        public EventListener<int> SliderChanged;
        public EventListener<int> SliderCommited;

        private bool isMoving = false;

        public ComplianceSlider()
        {
            InitializeComponent();
            Slider.MouseDown += Slider_MouseDown;
            Slider.MouseUp += Slider_MouseUp;
            Slider.MouseMove += Slider_MouseMove;
            SliderBack.MouseUp += SliderBack_MouseUp;
            RectangleBack.MouseUp += SliderBack_MouseUp;
        }

        private void SliderBack_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release during a thumb drag is left to Slider_MouseUp, which does the commit.
            if (isMoving)
            {
                return;
            }

            // Subtracting half the thumb height aims the thumb's centre, not its top, at the
            // pointer.
            moveSlider(e.GetPosition(this).Y - Slider.Height / 2);
            valueChanged();
            commitValue();

        }
        private void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless Slider_MouseDown has started a drag and captured the mouse.
            if (isMoving == false)
                return;
            moveSlider(e.GetPosition(this).Y - Slider.Height / 2);
            valueChanged();

        }

        private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMoving = false;
            Slider.ReleaseMouseCapture();
            commitValue();
        }

        private void Slider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMoving = true;
            Slider.CaptureMouse();
        }

        /// <summary>
        /// Set the slider to a position for y
        /// </summary>
        private void moveSlider(double y)
        {
            // The snap index is 0-based while sliderValue is 1-based, so stop index 1 gives value
            // 2.
            int position = getClosestSnap(y);
            var margin = Slider.Margin;
            margin.Top = SLIDER_POSITIONS[position];
            Slider.Margin = margin;
            sliderValue = position + 1;
        }

        private void moveToPosition(int position)
        {
            var margin = Slider.Margin;
            // Here position is 1-based and must lie between 1 and the current number of stops, or
            // the array index fails.
            margin.Top = SLIDER_POSITIONS[position - 1];
            Slider.Margin = margin;
        }

        /// <summary>
        /// Sets the number of ticks. 4 by default.
        /// </summary>
        public void SetSliderRange(int numTicks)
        {
            // Any count other than 2, 3 or 4 changes nothing. With 2 ticks the two stops are the
            // outermost offsets, so value 2 sits at 48.4.
            switch (numTicks)
            {
                case 2:
                    range0.Visibility = Visibility.Visible;
                    range1.Visibility = Visibility.Collapsed;
                    range2.Visibility = Visibility.Collapsed;
                    range3.Visibility = Visibility.Visible;
                    line0.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Collapsed;
                    line2.Visibility = Visibility.Collapsed;
                    line3.Visibility = Visibility.Visible;
                    SLIDER_POSITIONS = new double[] { 4.3, 48.4 };
                    break;

                case 3:
                    range0.Visibility = Visibility.Visible;
                    range1.Visibility = Visibility.Visible;
                    range2.Visibility = Visibility.Visible;
                    range3.Visibility = Visibility.Collapsed;
                    line0.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Visible;
                    line2.Visibility = Visibility.Visible;
                    line3.Visibility = Visibility.Collapsed;
                    SLIDER_POSITIONS = new double[] { 4.3, 19, 33.7 };
                    break;

                case 4:
                    range0.Visibility = Visibility.Visible;
                    range1.Visibility = Visibility.Visible;
                    range2.Visibility = Visibility.Visible;
                    range3.Visibility = Visibility.Visible;
                    line0.Visibility = Visibility.Visible;
                    line1.Visibility = Visibility.Visible;
                    line2.Visibility = Visibility.Visible;
                    line3.Visibility = Visibility.Visible;
                    SLIDER_POSITIONS = new double[] { 4.3, 19, 33.7, 48.4 };
                    break;
            }

            // For this manikin type, the first three range labels take the easy, moderate and
            // difficult texts from the resources.
            if (ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.UniversalAdultLungCapability)
            {
                range0.Text = Properties.Resources.Compliance_Easy;
                range1.Text = Properties.Resources.Compliance_Moderate;
                range2.Text = Properties.Resources.Compliance_Difficult;
            }
        }

        public int SliderValue
        {
            get
            {
                return sliderValue;
            }
            set
            {
                sliderValue = value;
                // Both old values are set to the new value, so a later drag or click to the same
                // stop raises no event.
                if (sliderValue != oldValue)
                {
                    moveToPosition(sliderValue);
                }
                oldValue = sliderValue;
                oldCommited = sliderValue;
            }
        }

        /// <summary>
        /// From a position y, gets the index of the closes snap position
        /// </summary>
        private int getClosestSnap(double position)
        {
            int min = 0;
            // The nearest offset wins, and the strict comparison keeps the lower index on a tie.
            // For example, with four stops and y = 25 the distances are 20.7, 6, 8.7 and 23.4, so
            // index 1 is returned.
            double minDistance = Math.Abs(position - SLIDER_POSITIONS[0]);

            for (int i = 1; i < SLIDER_POSITIONS.Length; i++)
            {
                if (Math.Abs(position - SLIDER_POSITIONS[i]) < minDistance)
                {
                    min = i;
                    minDistance = Math.Abs(position - SLIDER_POSITIONS[i]);
                }
            }
            return min;
        }

        private void valueChanged()
        {
            if (SliderChanged != null && oldValue != sliderValue)
            {
                SliderChanged(sliderValue);
            }
            oldValue = sliderValue;
        }

        private void commitValue()
        {
            // oldCommited advances only when a listener is attached, so without one a later commit
            // still compares against the earlier value.
            if (SliderCommited != null && oldCommited != sliderValue)
            {
                oldCommited = sliderValue;
                SliderCommited(sliderValue);
            }
        }
    }
}
