/*
 * Adds an attached UseDragToScroll property. When it is set true on an element, mouse drags scroll
 * each ScrollViewer under the pointer, and quick drags become momentum scrolling through
 * AutoScrollManager. A press records the position and time, clears the drag track and stops
 * running auto-scrolls. Moves past a small threshold start a drag that scrolls by each movement
 * step. The release either starts a flick or ends the drag, and its result sets ClickEnabled.
 * Touch input is not scrolled here: touch down switches ScrollViewers to their own panning, and
 * touch up only sets ClickEnabled. All drag state lives in static fields, so every attached
 * element shares one drag at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using ObsaVex;
using FensaRel.Controls;
using NetClientLib;

using SimulationSetupAssistant.Behaviours;
namespace FensaRel.EventViews
{
    public static class DragBehavior
    {
        /// <summary>
        /// Toggling this attaches or detaches the input handlers in
        /// OnUseDragToScrollPropertyChanged; targets that are not FrameworkElements are left
        /// untouched.
        /// </summary>
        public static readonly DependencyProperty UseDragToScrollProperty =
            DependencyProperty.RegisterAttached("UseDragToScroll",
            typeof(bool), typeof(DragBehavior), new UIPropertyMetadata(false, OnUseDragToScrollPropertyChanged));

        public static bool GetUseDragToScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(UseDragToScrollProperty);
        }
        public static void SetUseDragToScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(UseDragToScrollProperty, value);
        }

        /// <summary>
        /// Points recorded during the current drag. The press adds the first point and each
        /// dragging move appends one. A release, or a mouse enter with the button up, empties the
        /// list. It is always read from the element that raised the event.
        /// </summary>
        public static readonly DependencyProperty DragTrackProperty =
            DependencyProperty.RegisterAttached("DragTrack",
            typeof(List<Point>), typeof(DragBehavior), new UIPropertyMetadata(new List<Point>()));

        private static List<Point> GetDragTrack(DependencyObject obj)
        {
            return (List<Point>)obj.GetValue(DragTrackProperty);
        }

        /// <summary>
        /// Per-axis multiplier applied to the release velocity of a flick. It is read from the
        /// attached element the drag ran on, not from the ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty DragSpeedProperty =
            DependencyProperty.RegisterAttached("DragSpeed",
            typeof(Point), typeof(DragBehavior), new UIPropertyMetadata(new Point(2, 2)));

        /// <summary>
        /// Passed to AutoScrollManager with each flick or programmatic scroll. Flicks read it from
        /// the attached element, while the Scroll methods read it from the ScrollViewer itself.
        /// </summary>
        public static readonly DependencyProperty DragFrictionProperty =
            DependencyProperty.RegisterAttached("DragFriction",
            typeof(double), typeof(DragBehavior), new UIPropertyMetadata(0.2));

        /// <summary>
        /// Replaces any auto-scroll running on sc with a horizontal one whose X velocity is
        /// -amount, so a positive amount moves left. ScrollRight reuses this method with the sign
        /// flipped.
        /// </summary>
        public static void ScrollLeft(ScrollViewer sc, double amount)
        {
            double dragFriction = GetDragFriction(sc);
            AutoScrollManager.RemoveAutoScroll(sc);
            AutoScrollManager.AddAutoScroll(sc, new Point(-amount, 0), dragFriction);
        }
        public static void ScrollRight(ScrollViewer sc, double amount)
        {
            ScrollLeft(sc, -amount);
        }
        /// <summary>
        /// Works like ScrollLeft on the vertical axis. Any running auto-scroll on sc is removed
        /// first so that two never stack, and ScrollDown calls this method with -amount.
        /// </summary>
        public static void ScrollUp(ScrollViewer sc, double amount)
        {
            double dragFriction = GetDragFriction(sc);
            AutoScrollManager.RemoveAutoScroll(sc);
            AutoScrollManager.AddAutoScroll(sc, new Point(0, -amount), dragFriction );
        }
        public static void ScrollDown(ScrollViewer sc, double amount)
        {
            ScrollUp(sc, -amount);
        }
        private static Point GetDragSpeed(DependencyObject obj)
        {
            return (Point)obj.GetValue(DragSpeedProperty);
        }
        private static double GetDragFriction(DependencyObject obj)
        {
            return (double)obj.GetValue(DragFrictionProperty);
        }
        /// <summary>
        /// Set false after a mouse release that ended a drag and after a touch that moved 10 or
        /// more pixels; set true after a plain press and release. Click handlers can read it to
        /// ignore gestures.
        /// </summary>
        public static bool ClickEnabled = true;
        static UIElement pressElement = null;
        /// <summary>
        /// Subscribes or unsubscribes the same set of handlers, so turning the property off leaves
        /// none behind.
        /// </summary>
        static void OnUseDragToScrollPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            if (dpo is FrameworkElement fe)
            {
                if ((bool)args.NewValue)
                {
                    fe.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                    fe.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
                    fe.PreviewMouseMove += OnPreviewMouseMove;
                    fe.MouseEnter += OnMouseEnter;
                    fe.MouseLeave += OnMouseLeave;
                    fe.PreviewTouchDown += OnPreviewTouchDown;
                    fe.TouchUp += OnPreviewTouchUp;
                    fe.PreviewTouchMove += OnPreviewTouchMove;
                }
                else
                {
                    fe.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                    fe.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                    fe.PreviewMouseMove -= OnPreviewMouseMove;
                    fe.MouseEnter -= OnMouseEnter;
                    fe.MouseLeave -= OnMouseLeave;
                    fe.PreviewTouchDown -= OnPreviewTouchDown;
                    fe.TouchUp -= OnPreviewTouchUp;
                    fe.PreviewTouchMove -= OnPreviewTouchMove;
                }
            }
        }

        static void OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            // Reuses mouseDownPosition as the last touch point; TouchUp measures from the touch
            // down point instead.
            mouseDownPosition = e.GetTouchPoint(sender as UIElement).Position;
        }
        static void OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            Point newPosition = e.GetTouchPoint(sender as UIElement).Position;
            // Uses the Manhattan distance from the touch down point. Moving 4 px across and 5 px
            // down gives 9, which still counts as a click; moving 6 and 5 gives 11, which does
            // not.
            ClickEnabled = (Math.Abs(newPosition.X - touchDownPosition.X) + Math.Abs(newPosition.Y - touchDownPosition.Y)) < 10;

        }
        static void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            Point pos = e.GetTouchPoint(sender as UIElement).Position;
            touchDownPosition = pos;
            // The hit-test callback appends to this shared list, so the list must be emptied
            // before every hit test.
            _scrollViewers.Clear();
            VisualTreeHelper.HitTest(
                sender as Visual,
                null,
                new HitTestResultCallback(FindScrollViewers),
                new PointHitTestParameters(pos)
            );
            if (_scrollViewers.Count > 0)
            {
                foreach (ScrollViewer sv in _scrollViewers)
                {
                    // Touching halts any momentum scroll still running on each viewer under the
                    // finger.
                    AutoScrollManager.ClearScrolling(sv);
                    // Touch scrolling is left to the ScrollViewer's own panning. A viewer with
                    // panning off is switched to Both, while a viewer already set to a mode keeps
                    // that mode.
                    if (sv.PanningMode == PanningMode.None)
                    {
                        sv.PanningMode = PanningMode.Both;
                    }

                }
            }

        }


        static void OnMouseEnter(object sender, MouseEventArgs e)
        {
            var track = GetDragTrack(sender as DependencyObject);

            // A drag that left the element and returns with the button up cannot continue, so its
            // track is discarded.
            if (e.LeftButton == MouseButtonState.Released)
                track.Clear();
        }

        static void OnMouseLeave(object sender, MouseEventArgs e)
        {
        }


        /// <summary>
        /// These fields are shared by every attached element: the drag flag, the press time and
        /// position, the touch down position and the latest hit-test results.
        /// </summary>
        static bool dragging = false;
        static DateTime mouseDownTime = new DateTime();
        static Point mouseDownPosition = new Point();
        static Point touchDownPosition = new Point();
        static List<DependencyObject> _scrollViewers = new List<DependencyObject>();

        static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves over a ScrollBar are ignored so that the scrollbar's own thumb dragging keeps
            // working.
            if (GetParentOfType<ScrollBar>(e.OriginalSource as DependencyObject) != null)
                return;
            // Marked handled so inner controls do not react while a drag may be starting; released
            // again below when no ScrollViewer is under the pointer or the button is up.
            e.Handled = true;
            Point pt = e.GetPosition(sender as IInputElement);
            OnPreviewMove(sender, pt, e.LeftButton == MouseButtonState.Pressed);
            if( e.LeftButton == MouseButtonState.Pressed )
            {
                // While the button is held, each ScrollViewer under the pointer has its
                // auto-scroll removed, so a drag overrides momentum left over from an earlier
                // flick.
                _scrollViewers.Clear();
                VisualTreeHelper.HitTest(
                    sender as Visual,
                    null,
                    new HitTestResultCallback(FindScrollViewers),
                    new PointHitTestParameters(pt)
                );
                if (_scrollViewers.Count > 0)
                {
                    foreach (ScrollViewer dpo in _scrollViewers)
                    {
                        AutoScrollManager.RemoveAutoScroll(dpo);
                    }
                }
            }
            if (_scrollViewers.Count == 0 || e.LeftButton != MouseButtonState.Pressed)
            {
                e.Handled = false;
            }
        }

        static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GetParentOfType<ScrollBar>(e.OriginalSource as DependencyObject) != null)
                return;
            
            // A release that ended a drag returns true and sets ClickEnabled false; any other
            // release sets it true.
            if (OnPreviewRelease(sender, e.GetPosition(sender as IInputElement)) && sender is FrameworkElement)
            {
                ClickEnabled = false;
            }
            else
            {
                ClickEnabled = true;
            }
        }

        static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (GetParentOfType<ScrollBar>(e.OriginalSource as DependencyObject) != null)
                return;
            OnPreviewPress(sender, e.GetPosition(sender as IInputElement));
        }

        /// <summary>
        /// Starts a possible drag. It halts momentum on the viewers under the point, restarts the
        /// track at pos, and stamps the time that the release uses to detect a flick. The result
        /// tells whether any ScrollViewer was hit.
        /// </summary>
        static bool OnPreviewPress(object sender, Point pos)
        {
            pressElement = sender as UIElement;

            _scrollViewers.Clear();
            VisualTreeHelper.HitTest(
                sender as Visual,
                null,
                new HitTestResultCallback(FindScrollViewers),
                new PointHitTestParameters(pos)
            );
            foreach (ScrollViewer dpo in _scrollViewers)
            {
                AutoScrollManager.ClearScrolling(dpo);
            }


            List<Point> track = GetDragTrack(sender as DependencyObject);
            track.Clear();
            track.Add(pos);

            mouseDownPosition = pos;
            mouseDownTime = DateTime.Now;

            dragging = false;
            return _scrollViewers.Count > 0;
        }
        /// <summary>
        /// Ends the gesture. A flick needs three conditions: a drag was under way, at least one
        /// ScrollViewer is under the release point, and the press was less than 250 ms ago. When
        /// all hold, each of those viewers gets an auto-scroll at the pointer's average velocity.
        /// The method returns true whenever a drag had started, whether or not it became a flick.
        /// </summary>
        static bool OnPreviewRelease(object sender, Point pos)
        {
            bool ret = false;
            List<Point> track = GetDragTrack(sender as DependencyObject);
            track.Clear();

            Point mouseUpPosition = pos;

            _scrollViewers.Clear();
            VisualTreeHelper.HitTest(
                sender as Visual,
                null,
                new HitTestResultCallback(FindScrollViewers),
                new PointHitTestParameters(pos)
            );
            
            if (_scrollViewers.Count > 0)
            {
                TimeSpan mouseDownTimeSpan = DateTime.Now - mouseDownTime;

                if (dragging == true && mouseDownTimeSpan.TotalMilliseconds < 250)
                {
                    Point dragSpeed = GetDragSpeed(sender as DependencyObject);
                    ret = true;
                    foreach (ScrollViewer dpo in _scrollViewers)
                    {
                        // The velocity is the press-to-release displacement per second, negated
                        // and scaled by DragSpeed. For example, moving 50 px right in 100 ms with
                        // speed (2, 2) gives X = -50 * 2 * 1000 / 100 = -1000.
                        AutoScrollManager.AddAutoScroll(dpo, new Point(-(mouseUpPosition.X - mouseDownPosition.X) * dragSpeed.X * 1000.0 / mouseDownTimeSpan.TotalMilliseconds, -(mouseUpPosition.Y - mouseDownPosition.Y) * dragSpeed.Y * 1000.0 / mouseDownTimeSpan.TotalMilliseconds), GetDragFriction(sender as DependencyObject));
                    }
                }
            }
            if (dragging == true)
            {
                ret = true;
            }

            dragging = false;

            return ret;
        }
        /// <summary>
        /// Turns pointer movement into scrolling. A drag begins only while the button is pressed
        /// and once the Manhattan distance from the press point reaches 7 px; before that nothing
        /// scrolls. Each later move appends to the track and scrolls the viewers under the pointer
        /// by the last step.
        /// </summary>
        static bool OnPreviewMove(object sender, Point pt, bool pressed)
        {
            double len = Math.Abs(pt.X - mouseDownPosition.X) + Math.Abs(pt.Y - mouseDownPosition.Y);
            if (!dragging)
            {
                if (pressed && len >= 7)
                {
                    dragging = true;
                    _scrollViewers.Clear();
                    VisualTreeHelper.HitTest(
                        sender as Visual,
                        null,
                        new HitTestResultCallback(FindScrollViewers),
                        new PointHitTestParameters(pt)
                    );
                }
                else
                {
                    dragging = false;
                }
            }
            if(!dragging)
            {
                return (_scrollViewers.Count > 0);
            }
            List<Point> track = GetDragTrack(sender as DependencyObject);
            if (track.Count > 0)
            {
                track.Add(pt);
                _scrollViewers.Clear();
                VisualTreeHelper.HitTest(
                    sender as Visual,
                    null,
                    new HitTestResultCallback(FindScrollViewers),
                    new PointHitTestParameters(pt)
                );
                for (int i = 0; i < _scrollViewers.Count; i++)
                {
                    if (_scrollViewers[i] is ScrollViewer sv)
                    {
                        // Scrolling needs three track points. The press point and the point that
                        // started the drag make two, so scrolling begins on the next move. The
                        // distance covered before the drag started is never scrolled.
                        if (track.Count > 2)
                        {
                            Point prev = track[track.Count - 2];
                            Point next = track[track.Count - 1];

                            // Offsets change by prev - next so the content follows the pointer.
                            // Moving down 12 px lowers the vertical offset by 12.
                            sv.ScrollToVerticalOffset(sv.VerticalOffset + prev.Y - next.Y);
                            sv.ScrollToHorizontalOffset(sv.HorizontalOffset + prev.X - next.X);
                        }
                    }
                }
            }
            return (_scrollViewers.Count > 0);
        }

        public static HitTestResultBehavior FindScrollViewers(HitTestResult result)
        {
            // The type must match exactly, so classes derived from ScrollViewer are not collected.
            // Returning Continue keeps the hit test walking, so nested ScrollViewers under the
            // point are all gathered and all scrolled.
            if (result.VisualHit.GetType() == typeof(ScrollViewer))
            {
                _scrollViewers.Add(result.VisualHit);
            }
            return HitTestResultBehavior.Continue;
        }

        // Returns Null if we don't find a parent within the visual tree.
        public static T GetParentOfType<T>(DependencyObject current)
            where T : DependencyObject
        {
            // A Run is a text element, not a Visual, and VisualTreeHelper.GetParent accepts only
            // visuals, so a Run source returns null here.
            if (current is Run)
                return null;

            // Start at the parent of current and work up the visual tree
            // until an object of the requested type is found.
            for (DependencyObject parent = VisualTreeHelper.GetParent(current); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                T typedParent = parent as T;
                if (typedParent != null)
                {
                    return typedParent;
                }
            }

            return null;
        }
    }

}
