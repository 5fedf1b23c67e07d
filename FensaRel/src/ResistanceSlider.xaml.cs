/*
 * Drives two vertical sliders, left and right, whose thumbs snap to fixed top margins held in
 * SLIDER_POSITIONS; a slider's value is the 1-based index of its snap point. Dragging a thumb or
 * clicking its track moves it, raises a Changed event whenever the value differs from the last
 * reported one, and raises a Commited event on release. When FourPosResistanceVisibleState is not
 * Visible, committed values 2 and 3 are redirected to 1 or 4, so the slider behaves as a two-state
 * switch. Setting SliderLeftValue or SliderRightValue moves the thumb and resynchronises the
 * last-reported values without raising any event.
 */
using SimulatorService.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.Ui.Base;

namespace FensaRel
{
    #region enums

    #endregion

    /// <summary>
    /// Interaction logic for ResistanceSlider.xaml
    /// </summary>
    public partial class ResistanceSlider : UserControl
    {
        #region variables

        /// <summary>
        /// True only between MouseDown and MouseUp on a thumb; MouseMove acts only while it is set
        /// and track clicks are ignored while it is set.
        /// </summary>
        private bool isMoving = false;
        /// <summary>
        /// Top margins of the snap points from top to bottom; index i corresponds to slider value i
        /// + 1. SetSliderRange replaces the whole array.
        /// </summary>
        private double[] SLIDER_POSITIONS = { 4.3, 19, 33.7, 48.4 };
        /// <summary>
        /// Last values passed to the Changed and Commited events; an event is raised only when the
        /// current value differs from these, and the value setters overwrite them.
        /// </summary>
        private int oldLeftValue = 1;
        private int oldRightValue = 1;
        private int oldLeftCommitted = 1;
        private int oldRightCommitted = 1;
        private ControlVisibleState fourPosResistanceVisibleState;
        /// <summary>
        /// Current 1-based slider values, written by moveSlider during interaction and by the
        /// public value setters.
        /// </summary>
        private int sliderLeftValue = 1;
        private int sliderRightValue = 1;

        #endregion

        #region events

        /// <summary>
        /// Invoked on sliderLeft value changed, and take the int value as parameter
        /// </summary>
        public event EventListener<int> SliderLeftChanged;

        /// <summary>
        /// Raised when the left thumb is released or its track is clicked, after the two-state
        /// redirection in commitValue has been applied.
        /// </summary>
        public event EventListener<int> SliderLeftCommited;

        /// <summary>
        /// Invoked on sliderRight value changed, and take the int value as parameter
        /// </summary>
        public event EventListener<int> SliderRightChanged;

        public event EventListener<int> SliderRightCommited;

        #endregion

        #region methods

        public ResistanceSlider()
        {
            this.InitializeComponent();

            //register mousedown on the sliders
            SliderLeft.MouseDown += Slider_MouseDown;
            SliderRight.MouseDown += Slider_MouseDown;

            //register mouseup on the sliders
            SliderLeft.MouseUp += Slider_MouseUp;
            SliderRight.MouseUp += Slider_MouseUp;

            //register mousemove on the sliders
            SliderLeft.MouseMove += Slider_MouseMove;
            SliderRight.MouseMove += Slider_MouseMove;

            //register mouseup on the slider background
            SliderBackLeft.MouseUp += SliderBack_MouseUp;
            SliderBackRight.MouseUp += SliderBack_MouseUp;
            // The slider shape and the rectangle behind each track share one handler; the sender
            // decides which side is moved.
            RectangleBackLeft.MouseUp += SliderBack_MouseUp;
            RectangleBackRight.MouseUp += SliderBack_MouseUp;

        }

        /// <summary>
        /// Rebuilds the snap points from tick percentages: each of 0, 33, 50, 67, 100 shows its
        /// label and both tick marks and appends its margin, other values are ignored. Array order
        /// follows list order, so ticks should be given top to bottom; {0, 50, 100} yields
        /// positions {4.3, 26.3, 48.4}, i.e. values 1 to 3.
        /// </summary>
        public void SetSliderRange(List<int> ticks)
        {
            //first hide all
            this.Text_0.Visibility = Visibility.Hidden;
            this.Text_33.Visibility = Visibility.Hidden;
            this.Text_50.Visibility = Visibility.Hidden;
            this.Text_67.Visibility = Visibility.Hidden;
            this.Text_100.Visibility = Visibility.Hidden;

            this.Tick_0_Right.Visibility = Visibility.Hidden;
            this.Tick_0_Left.Visibility = Visibility.Hidden;
            this.Tick_33_Right.Visibility = Visibility.Hidden;
            this.Tick_33_Left.Visibility = Visibility.Hidden;
            this.Tick_50_Right.Visibility = Visibility.Hidden;
            this.Tick_50_Left.Visibility = Visibility.Hidden;
            this.Tick_67_Right.Visibility = Visibility.Hidden;
            this.Tick_67_Left.Visibility = Visibility.Hidden;
            this.Tick_100_Right.Visibility = Visibility.Hidden;
            this.Tick_100_Left.Visibility = Visibility.Hidden;

            //update margins meeting the positions
            List<double> newMargins = new List<double>();

            //make visible the ticks passed by ints
            foreach (int value in ticks)
            {
                switch (value)
                {
                    case 0:
                        this.Text_0.Visibility = Visibility.Visible;
                        this.Tick_0_Left.Visibility = Visibility.Visible;
                        this.Tick_0_Right.Visibility = Visibility.Visible;
                        newMargins.Add(4.3);
                        break;
                    case 33:
                        this.Text_33.Visibility = Visibility.Visible;
                        this.Tick_33_Left.Visibility = Visibility.Visible;
                        this.Tick_33_Right.Visibility = Visibility.Visible;
                        newMargins.Add(19);
                        break;
                    case 50:
                        this.Text_50.Visibility = Visibility.Visible;
                        this.Tick_50_Left.Visibility = Visibility.Visible;
                        this.Tick_50_Right.Visibility = Visibility.Visible;
                        newMargins.Add(26.3);
                        break;
                    case 67:
                        this.Text_67.Visibility = Visibility.Visible;
                        this.Tick_67_Left.Visibility = Visibility.Visible;
                        this.Tick_67_Right.Visibility = Visibility.Visible;
                        newMargins.Add(33.7);
                        break;
                    case 100:
                        this.Text_100.Visibility = Visibility.Visible;
                        this.Tick_100_Left.Visibility = Visibility.Visible;
                        this.Tick_100_Right.Visibility = Visibility.Visible;
                        newMargins.Add(48.4);
                        break;
                }
            }

            // Only the snap array is replaced; thumbs already placed and their stored values are
            // left as they are.
            SLIDER_POSITIONS = newMargins.ToArray();

        }

        /// <summary>
        /// Set the on/off sting according to the slider's orientation
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public void SetToolTips(string left, string right)
        {
            // The thumb, track background and value text of each side all show the same tooltip.
            SliderLeft.ToolTip = left;
            SliderBackLeft.ToolTip = left;
            TextLeft.ToolTip = left;

            SliderRight.ToolTip = right;
            SliderBackRight.ToolTip = right;
            TextRight.ToolTip = right;
        }

        private void SliderBack_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // While a thumb is being dragged, its own MouseUp finishes the interaction.
            if (isMoving)
            {
                return;
            }
            //follow the click
            moveSlider(sender == SliderBackLeft || sender == RectangleBackLeft, e.GetPosition(this).Y - SliderLeft.Height / 2);

            //animation complete
            valueChanged(sender == SliderBackLeft || sender == RectangleBackLeft);
            // A track click counts as a full drag-and-release, so Changed and then Commited can
            // both fire from one click.
            commitValue(sender == SliderBackLeft || sender == RectangleBackLeft);
        }

        private void Slider_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMoving)
            {
                return;
            }
            // Subtracting half the thumb height turns the pointer Y into a top margin, so the snap
            // is chosen by the thumb's centre rather than its top edge.
            moveSlider(sender == SliderLeft, e.GetPosition(this).Y - SliderLeft.Height / 2);

            //animation complete
            valueChanged(sender == SliderLeft);

        }

        /// <summary>
        /// Releasing the capture taken in Slider_MouseDown before committing returns mouse input to
        /// the rest of the window.
        /// </summary>
        private void Slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMoving = false;
            ((System.Windows.Shapes.Path)sender).ReleaseMouseCapture();
            commitValue(sender == SliderLeft);
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseUp arriving at the thumb even when the
        /// pointer leaves it.
        /// </summary>
        private void Slider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isMoving = true;
            ((System.Windows.Shapes.Path)sender).CaptureMouse();
        }

        /// <summary>
        /// Snaps y to the nearest position, sets the thumb's top margin and puts its text 2.4 above
        /// it. With the default positions, y = 30 is 25.7, 11, 3.7 and 18.4 away from the four
        /// points, so index 2 wins and the value becomes 3.
        /// </summary>
        private void moveSlider(bool left, double y)
        {
            //get closest point
            int closestPoint = getClosestSnap(y);

            if (left)
            {
                Thickness aux = SliderLeft.Margin;
                aux.Top = SLIDER_POSITIONS[closestPoint];
                SliderLeft.Margin = aux;
                aux = TextLeft.Margin;
                aux.Top = SliderLeft.Margin.Top - 2.4; ;//offset for text
                TextLeft.Margin = aux;

                sliderLeftValue = closestPoint + 1;

            }
            else
            {
                Thickness aux = SliderRight.Margin;
                aux.Top = SLIDER_POSITIONS[closestPoint];
                SliderRight.Margin = aux;
                aux = TextRight.Margin;
                aux.Top = SliderRight.Margin.Top - 2.4; ;//offset for text
                TextRight.Margin = aux;

                sliderRightValue = closestPoint + 1;
            }
        }

        /// <summary>
        /// Places a thumb for a 1-based value without changing the stored value; callers set it
        /// themselves. A value above the number of positions is clamped to the last one, so 5 with
        /// four positions lands on 48.4.
        /// </summary>
        private void moveToPosition(bool left, int position)
        {
            if (position > SLIDER_POSITIONS.Length)
            {
                position = SLIDER_POSITIONS.Length;
            }

            if (left)
            {
                Thickness aux = SliderLeft.Margin;
                aux.Top = SLIDER_POSITIONS[position - 1];
                SliderLeft.Margin = aux;
                aux = TextLeft.Margin;
                aux.Top = SliderLeft.Margin.Top - 2.4; ;//offset for text
                TextLeft.Margin = aux;
            }
            else
            {
                Thickness aux = SliderRight.Margin;
                aux.Top = SLIDER_POSITIONS[position - 1];
                SliderRight.Margin = aux;
                aux = TextRight.Margin;
                aux.Top = SliderRight.Margin.Top - 2.4; ;//offset for text
                TextRight.Margin = aux;
            }
        }

        /// <summary>
        /// Returns the index of the closest snap point
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private int getClosestSnap(double position)
        {
            // Linear search over all snap points; the strict comparison keeps the lower index on a
            // tie, so a point exactly midway snaps upward on screen.
            int result = 0;
            double closest = Math.Abs(position - SLIDER_POSITIONS[0]);

            for (int i = 1; i < this.SLIDER_POSITIONS.Length; i++)
            {
                if (Math.Abs(position - SLIDER_POSITIONS[i]) < closest)
                {
                    result = i;
                    closest = Math.Abs(position - SLIDER_POSITIONS[i]);
                }
            }

            return result;
        }

        //raise value changed event
        private void valueChanged(bool left)
        {
            // The last-reported value is updated only when a listener exists, so with no listener
            // attached the first later subscriber still gets the next change.
            if (left)
            {
                if (SliderLeftChanged != null && oldLeftValue != sliderLeftValue)
                {
                    oldLeftValue = sliderLeftValue;
                    SliderLeftChanged(SliderLeftValue);
                }
            }
            else
            {
                if (SliderRightChanged != null && oldRightValue != sliderRightValue)
                {
                    oldRightValue = sliderRightValue;
                    SliderRightChanged(SliderRightValue);
                }
            }
        }

        //raise commit value event
        private void commitValue(bool left)
        {
            // Compares the value against the last committed one before any redirection.
            if (left)
            {
                if (SliderLeftCommited != null && oldLeftCommitted != sliderLeftValue)
                {
                    //fix resistance positions
                    if (FourPosResistanceVisibleState != ControlVisibleState.Visible)
                    {
                        //set back to the previous position
                        if (SliderLeftValue == 2)
                        {
                            // In two-state mode a release on 2 jumps to the end opposite the
                            // previous commit: from 3 or 4 to 1, otherwise to 4. Setting
                            // oldLeftValue first makes the setter see a change and move the thumb;
                            // e.g. committed 1, released on 2, moves to 4 and commits 4.
                            oldLeftValue = 2;
                            if (oldLeftCommitted > 2)
                            {
                                SliderLeftValue = (1);
                            }
                            else
                            {
                                SliderLeftValue = (4);
                            }
                        }

                        if (SliderLeftValue == 3)
                        {
                            // A release on 3 mirrors this: coming from 1 or 2 it goes to 4, coming
                            // from 3 or 4 it goes to 1.
                            oldLeftValue = 3;
                            if (oldLeftCommitted < 3)
                            {
                                SliderLeftValue = (4);
                            }
                            else
                            {
                                SliderLeftValue = (1);
                            }
                        }
                    }


                    // The setter above has already set oldLeftCommitted, but this line also covers
                    // the case where no redirection happened.
                    oldLeftCommitted = sliderLeftValue;
                    SliderLeftCommited(SliderLeftValue);
                }
            }
            else
            {
                // Same commit rules as the left side, applied to the right slider's fields and
                // events.
                if (SliderRightCommited != null && oldRightCommitted != sliderRightValue)
                {

                    //fix resistance positions
                    if (FourPosResistanceVisibleState != ControlVisibleState.Visible)
                    {
                        //set back to the previous position
                        if (SliderRightValue == 2)
                        {
                            oldRightValue = 2;
                            if (oldRightCommitted > 2)
                            {
                                SliderRightValue = (1);
                            }
                            else
                            {
                                SliderRightValue = (4);
                            }
                        }

                        if (SliderRightValue == 3)
                        {
                            oldRightValue = 3;
                            if (oldRightCommitted < 3)
                            {
                                SliderRightValue = (4);
                            }
                            else
                            {
                                SliderRightValue = (1);
                            }
                        }
                    }
                    // Records the possibly redirected value before notifying listeners.
                    oldRightCommitted = sliderRightValue;
                    SliderRightCommited(SliderRightValue);
                }
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Stores the value of the left slider. Valid values are between 1 and 5. Does not raise eventhandlers.
        /// Exists separately from SliderRightValue in order to be able to set values without triggering events.
        /// </summary>
        public int SliderLeftValue
        {
            get { return sliderLeftValue; }
            set
            {
                // Outside four-position mode a programmatic 2 or 3 becomes 1 rather than being
                // redirected as on release.
                if (FourPosResistanceVisibleState != ControlVisibleState.Visible)
                {
                    if (value == 2 || value == 3)
                    {
                        value = 1;
                    }
                }

                sliderLeftValue = value;
                // The thumb is moved only if the value differs from the last reported one; the
                // stored value is kept even if it exceeds the number of positions.
                if (sliderLeftValue != oldLeftValue)
                {
                    //move to position move position
                    moveToPosition(true, sliderLeftValue);
                }

                //only store the latest values
                oldLeftValue = sliderLeftValue;
                // Resetting both markers to the new value means a later drag is compared against
                // it, and no event is raised for this assignment.
                this.oldLeftCommitted = sliderLeftValue;
            }
        }

        /// <summary>
        /// Stores the value of the right slider. Valid values are between 1 and 5. Does not raise eventhandlers.
        /// Exists separately from SliderLeftValue in order to be able to set values without triggering events.
        /// </summary>
        public int SliderRightValue
        {
            get { return sliderRightValue; }
            set
            {

                // Same two-state restriction and marker resynchronisation as SliderLeftValue, for
                // the right slider.
                if (FourPosResistanceVisibleState != ControlVisibleState.Visible)
                {
                    if (value == 2 || value == 3)
                    {
                        value = 1;
                    }
                }

                sliderRightValue = value;
                if (sliderRightValue != oldRightValue)
                {
                    //move to position move position
                    moveToPosition(false, sliderRightValue);
                }
                //only store the latest values
                oldRightValue = sliderRightValue;
                this.oldRightCommitted = sliderRightValue;
            }
        }

        /// <summary>
        /// Set visibility and state of the whole control that is Visible/Inactive/Hidden
        /// </summary>
        public ControlVisibleState FourPosResistanceVisibleState
        {
            get { return fourPosResistanceVisibleState; }
            set
            {
                this.fourPosResistanceVisibleState = value;
                // Visible shows and enables the control, Inactive shows it disabled, any other
                // state hides it while keeping its layout space and leaving IsEnabled unchanged.
                // The state also switches the two-state redirection in commitValue and the value
                // setters.
                switch (fourPosResistanceVisibleState)
                {
                    case (ControlVisibleState.Visible):
                        Visibility = Visibility.Visible;
                        IsEnabled = true;
                        break;
                    case (ControlVisibleState.Inactive):
                        IsEnabled = false;
                        Visibility = Visibility.Visible;
                        break;
                    default:
                        Visibility = Visibility.Hidden;
                        break;
                }
            }
        }
        #endregion

    }
}
