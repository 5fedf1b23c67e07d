/*
 * A WPF control that turns mouse events and forwarded touch points into chart scrolling, taps,
 * skip commands and volume control, using a CtgPatientMonitor_VM taken from DataContext. Mouse
 * handlers on the graph and the touch methods that land on GraphContainer both feed
 * ChartMouseDown, ChartMouseMove and ChartMouseUp. These share startPt, currPt, lastPt and a
 * stopwatch. A press records the start point. Moving 20 units or more on either axis becomes a
 * drag that adds the horizontal delta to the display's Scroll, and a release inside that box
 * within 400 ms counts as a tap. Touch methods hit-test, walk up the visual tree to the first
 * known element and track it in startCtrl, so a touch that moves off that element is cancelled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ElteNoPublic.Base.UserControls;
using FensaRel.Ctg.Views;

namespace FensaRel.Ctg
{
    /// <summary>
    /// This view is used to display a patient monitor showing CTG's
    /// </summary>
    public partial class CtgPatientMonitor_View : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Press origin; null means no press is in progress, which blocks both dragging and
        /// tapping.
        /// </summary>
        private Point? startPt;
        /// <summary>
        /// currPt and lastPt hold the two most recent drag positions, and their X difference is the
        /// scroll step.
        /// </summary>
        private Point currPt;
        private Point lastPt;

        /// <summary>
        /// Element the current touch went down on; it is null once the touch ends or leaves that
        /// element, and CtgTouchUp then does nothing.
        /// </summary>
        private FrameworkElement startCtrl;
        /// <summary>
        /// Element resolved by the previous touch-down, used to close the volume menu when the next
        /// touch lands elsewhere.
        /// </summary>
        private FrameworkElement latestCtrl;

        /// <summary>
        /// Tap tolerance in this control's coordinates, checked separately per axis rather than as
        /// a radius.
        /// </summary>
        private readonly int clickLimit = 20;
        /// <summary>
        /// Measures how long a press lasts; it is started on press and reset on release.
        /// </summary>
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Initializes a new instance of the <see cref="CtgPatientMonitor_View"/> class.
        /// </summary>
        public CtgPatientMonitor_View()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // An InitializeComponent failure is shown as text in a message box and is not
                // rethrown, so the constructor still returns.
                MessageBox.Show(e.ToString());
            }
        }

        ~CtgPatientMonitor_View()
        {
        }

        /// <summary>
        /// Handles the SizeChanged event of the Grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        // Handles MouseDown event on the Graph control:
        private void Graph_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Positions are taken relative to this control, the same space the touch methods
            // hit-test in.
            Point pt = e.MouseDevice.GetPosition(this);
            ChartMouseDown(pt);
        }

        // Handles MouseUp event on the Graph control:
        private void Graph_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.MouseDevice.GetPosition(this);
            ChartMouseUp(pt);
        }

        // Handles MouseMove event on the Graph control:
        private void Graph_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.MouseDevice.GetPosition(this);
            ChartMouseMove(pt);
        }

        private void ChartMouseDown(Point pt)
        {
            // All three points start at the press position, so the first drag step is measured
            // from where the press began.
            stopwatch.Start();
            startPt = pt;
            lastPt = pt;
            currPt = pt;
        }

        private void ChartMouseMove(Point pt)
        {
            // Small moves do nothing. For a start X of 100, a move to 115 is ignored; a move to
            // 125 scrolls by 25, because lastPt is still the press point, and a further move to
            // 130 scrolls by 5.
            if (!CheckIfDrag(pt))
            {
                return;
            }

            if (!startPt.HasValue)
            {
                return;
            }

            CtgPatientMonitor_VM viewModel = DataContext as CtgPatientMonitor_VM;
            if (viewModel == null)
            {
                return;
            }

            lastPt = currPt;
            currPt = pt;

            double diffx = currPt.X - lastPt.X;
            // Scroll follows the pointer by the raw X delta, positive when moving right.
            viewModel.CtgDisplay.Scroll = viewModel.CtgDisplay.Scroll + diffx;
        }

        private bool CheckIfDrag(Point pt)
        {
            if (!startPt.HasValue)
            {
                return false;
            }

            // True when either axis is 20 or more away from the start; for example, start
            // (100,100) and pt (110,125) gives dy 25, so it is a drag.
            if (!(Math.Abs(startPt.Value.X - pt.X) < clickLimit))
            {
                return true;
            }

            if (!(Math.Abs(startPt.Value.Y - pt.Y) < clickLimit))
            {
                return true;
            }

            return false;
        }

        private void ChartMouseUp(Point pt)
        {
            // A tap needs an active press, a release within the tolerance box, and a duration
            // under 400 ms.
            if (startPt.HasValue && !CheckIfDrag(pt) && stopwatch.ElapsedMilliseconds < 400)
            {
                ChartClick(pt);
            }

            // Clearing the start ends any drag, so later moves without a press do nothing.
            startPt = null;
            stopwatch.Reset();
        }

        private void ChartMouseLeave(Point pt)
        {
            if (startPt.HasValue)
            {
                // Cancels the gesture, so there is no further scrolling and no tap on release.
                startPt = null;
            }
        }

        private void ChartClick(Point pt)
        {
            CtgPatientMonitor_VM viewModel = DataContext as CtgPatientMonitor_VM;
            if (viewModel == null)
            {
                return;
            }

            // The first tap sets ProbeConnected to "True" when it reads "False"; later taps toggle
            // ShowVolume.
            if (viewModel.GetUnified("Zalrevel.Control.CTG.ProbeConnected") == "False")
            {
                viewModel.SetUnified("Zalrevel.Control.CTG.ProbeConnected", "True");
            }
            else
            {
                if (viewModel.ShowVolume == true)
                {
                    viewModel.ShowVolume = false;
                }
                else
                {
                    // The tap point becomes the left and top margin of the volume button before it
                    // is shown.
                    volumeBtn.Margin = new Thickness(pt.X, pt.Y, 0, 0);
                    viewModel.ShowVolume = true;
                }
            }
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// Ctg's the touch down.
        /// </summary>
        /// <param name="pt">The pt.</param>
        public void CtgTouchDown(Point pt)
        {
            // Hit-test and climb parents to the nearest recognised element; after the loop fe is
            // that element, or null if none matched.
            HitTestResult res = VisualTreeHelper.HitTest(this, pt);
            if (res == null)
            {
                return;
            }

            FrameworkElement fe = res.VisualHit as FrameworkElement;
            while (fe != null)
            {
                if (fe == toStartBtn)
                {
                    pt = PointToScreen(pt);
                    break;
                }

                if (fe == toEndBtn)
                {
                    pt = PointToScreen(pt);
                    break;
                }

                if (fe == volumeBtn)
                {
                    pt = PointToScreen(pt);
                    // The volume button receives screen coordinates, unlike the chart logic, which
                    // stays in local coordinates.
                    volumeBtn.CtgTouchDown(res, pt);
                    break;
                }

                if (fe is Button && fe.Name == "CtgSpeedButton")
                {
                    // Do not do anything if they are hitting the region
                    break;
                }
                else if (fe == GraphContainer)
                {
                    // The point is passed unconverted, since the chart methods work in this
                    // control's coordinates.
                    ChartMouseDown(pt);
                    break;
                }

                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }

            // A null value here means the touch hit nothing recognised, which makes the later move
            // and release ignore it.
            startCtrl = fe;

            // If we have hit anything else on the page we need to hide the volume button
            if (latestCtrl == volumeBtn && fe != volumeBtn)
            {
                pt = PointToScreen(pt);
                volumeBtn.CtgTouchLeave(res, pt);
            }

            // Remembered so the next touch-down can tell whether the volume menu should close.
            latestCtrl = fe;
        }

        /// <summary>
        /// Ctg's the touch move.
        /// </summary>
        /// <param name="pt">The pt.</param>
        public void CtgTouchMove(Point pt)
        {
            // Any exception thrown while handling a move is caught and ignored.
            try
            {
                HitTestResult res = VisualTreeHelper.HitTest(this, pt);
                if (res == null)
                {
                    return;
                }

                FrameworkElement fe = res.VisualHit as FrameworkElement;
                while (fe != null)
                {
                    if (fe == toStartBtn)
                    {
                        break;
                    }
                    else if (fe == toEndBtn)
                    {
                        break;
                    }

                    if (fe == volumeBtn)
                    {
                        pt = PointToScreen(pt);
                        volumeBtn.CtgTouchMove(res, pt);
                        break;
                    }
                    else if (fe == GraphContainer)
                    {
                        // Drag scrolling runs only while the touch is still over the graph.
                        ChartMouseMove(pt);
                        break;
                    }
                    else if (fe is Button && fe.Name == "CtgSpeedButton")
                    {
                        // Do not do anything if they are hitting the region
                        break;
                    }

                    fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
                }

                // The first move that resolves to a different element, or to none, cancels the
                // graph drag or closes the volume menu, and clears startCtrl so the release is
                // ignored.
                if (startCtrl != null)
                {
                    if (fe != startCtrl)
                    {
                        // Touch has moved from the start element but is still in the APP, need to stop dragging if we are
                        if (startCtrl == GraphContainer)
                        {
                            ChartMouseLeave(pt);
                        }

                        if (startCtrl == volumeBtn)
                        {
                            volumeBtn.CtgTouchLeave(res, pt);
                        }

                        startCtrl = null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ctg's the touch up.
        /// </summary>
        /// <param name="pt">The pt.</param>
        public void CtgTouchUp(Point pt)
        {
            // The release acts on whatever element it lands on, but only if startCtrl survived the
            // moves.
            HitTestResult res = VisualTreeHelper.HitTest(this, pt);
            if (res == null)
            {
                return;
            }

            FrameworkElement fe = res.VisualHit as FrameworkElement;
            if (startCtrl != null)
            {
                // Iterates through the visual elements we collide with, starting in where we press, and checks whether any have matching targets:
                while (fe != null)
                {
                    if (fe == toStartBtn)
                    {
                        pt = PointToScreen(pt);
                        // The skip command comes from the button's own view model and is executed
                        // with a null parameter.
                        CtgPatientMonitor_VM viewModel = (fe as Button).DataContext as CtgPatientMonitor_VM;
                        viewModel.CtgDisplay.SkipToStartCmd.Execute(null);
                        break;
                    }
                    else if (fe == toEndBtn)
                    {
                        pt = PointToScreen(pt);
                        CtgPatientMonitor_VM viewModel = (fe as Button).DataContext as CtgPatientMonitor_VM;
                        viewModel.CtgDisplay.SkipToEndCmd.Execute(null);
                        break;
                    }
                    else if (fe == volumeBtn)
                    {
                        pt = PointToScreen(pt);
                        volumeBtn.CtgTouchUp(res, pt);
                        break;
                    }
                    else if (fe == GraphContainer)
                    {
                        // ChartMouseUp decides whether this release is a tap or just ends a drag.
                        ChartMouseUp(pt);
                        break;
                    }
                    else if (fe is Button && fe.Name == "CtgSpeedButton")
                    {
                        CtgPatientMonitor_VM viewModel = DataContext as CtgPatientMonitor_VM;
                        if (viewModel != null)
                        {
                            // The speed button acts on release, not on press.
                            viewModel.ToggleRegion();
                        }

                        break;
                    }

                    fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
                }
            }

            // Cleared in every case that reaches here, so each touch sequence starts fresh at the
            // next touch-down.
            startCtrl = null;
        }

        /// <summary>
        /// Handles mouses the left window.
        /// </summary>
        public void MouseLeftWindow()
        {
            // The position is read relative to this control, though ChartMouseLeave only clears
            // the press.
            ChartMouseLeave(Mouse.GetPosition(this));
        }

        /// <summary>
        /// Prepares to close.
        /// </summary>
        public void PrepareToClose()
        {
            (DataContext as CtgPatientMonitor_VM).PrepareToClose();
        }
    }
}
