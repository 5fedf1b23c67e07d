/*
 * Keeps ScrollViewers moving after a drag, at a speed that decays on every frame. AddAutoScroll
 * registers one entry per viewer and creates the shared 20 ms DispatcherTimer when none exists.
 * Each tick moves every entry by its current speed and drops entries whose speed has faded below 1
 * or become NaN. Once no entries remain, the tick stops and discards the timer, so the next
 * AddAutoScroll creates a new one. The entry list is shared by all callers and is read and changed
 * only under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SimulationSetupAssistant.Behaviours{
    public static class AutoScrollManager{
        /// <summary>
        /// DragSpeed is in scroll units per second, and DragFriction is the fraction of that speed
        /// lost on each tick.
        /// </summary>
        public class AutoScrollItem{
            public Point DragSpeed;
            public double DragFriction;
            public ScrollViewer Element;
        }

        private static TimeSpan interval = new TimeSpan(0, 0, 0, 0, 20);
        private static DispatcherTimer Timer = null;
        private static List<AutoScrollItem> items = new List<AutoScrollItem>();

        public static void AddAutoScroll(ScrollViewer sender, Point dragSpeed, double dragFriction){
            //Turn off content scrolling in order for this to work
            if(sender.CanContentScroll){
                sender.CanContentScroll = false;
            }

            if(double.IsNaN(dragSpeed.X) || double.IsNaN(dragSpeed.Y)){
                return;
            }

            if(Timer == null){
                Timer = new DispatcherTimer();
                Timer.Interval = interval;
                Timer.Tick += Timer_Tick;
                Timer.Start();
            }

            // Replaces any existing entry for this viewer, so each viewer has at most one active
            // entry.
            RemoveAutoScroll(sender);

            lock(items){
                Timer.Interval = interval;
                var item = new AutoScrollItem();
                item.DragFriction = dragFriction;
                item.DragSpeed = dragSpeed;
                item.Element = sender;
                items.Add(item);
            }
        }

        /// <summary>
        /// Clears the entries of every viewer, not only the one passed in; the timer stops on its
        /// next tick when it finds the list empty.
        /// </summary>
        public static void ClearScrolling(ScrollViewer sender){
            lock(items){
                items.Clear();
            }
        }

        public static void RemoveAutoScroll(ScrollViewer sender){
            lock(items){
                foreach(var item in items){
                    if(item.Element.Equals(sender)){
                        items.Remove(item);
                        // Returning right after the removal keeps the foreach from moving on over
                        // a list that has just changed.
                        return;
                    }
                }
            }
        }

        private static void Timer_Tick(object sender, EventArgs e){
            ObsaVex.Profiler.Report("AutoScrollManager");
            lock(items){
                // Finished entries are collected first and removed after the loop, because
                // removing inside the foreach would invalidate its enumerator.
                List<AutoScrollItem> remove = new List<AutoScrollItem>();
                foreach(AutoScrollItem item in items){
                    if(Scroll(item) == false){
                        remove.Add(item);
                    }
                }
                foreach(AutoScrollItem item in remove){
                    items.Remove(item);
                }
                if(items.Count == 0){
                    Timer.Tick -= new EventHandler(Timer_Tick);
                    Timer.Stop();
                    Timer = null;
                }
            }
        }

        private static bool Scroll(AutoScrollItem item){
            if(double.IsNaN(item.DragSpeed.X) || double.IsNaN(item.DragSpeed.Y)){
                return false;
            }
            // Each tick scales the speed by (1 - DragFriction) and keeps its sign: 500 with
            // friction 0.1 becomes 450, friction 0 keeps it constant, and friction 1 drops it to
            // 0, so the entry ends after this tick.
            item.DragSpeed.X = Math.Sign(item.DragSpeed.X) * (Math.Abs(item.DragSpeed.X) - Math.Abs(item.DragSpeed.X) * item.DragFriction);
            item.DragSpeed.Y = Math.Sign(item.DragSpeed.Y) * (Math.Abs(item.DragSpeed.Y) - Math.Abs(item.DragSpeed.Y) * item.DragFriction);

            if(double.IsNaN(item.DragSpeed.X) || double.IsNaN(item.DragSpeed.Y)){
                return false;
            }

            // Converts speed into this tick's distance: 450 units per second over 20 ms moves 9
            // units.
            double dy = (double)(item.DragSpeed.Y * interval.Milliseconds) / 1000.0;
            item.Element.ScrollToVerticalOffset(item.Element.VerticalOffset + dy);
            double dx = (double)(item.DragSpeed.X * interval.Milliseconds) / 1000.0;
            item.Element.ScrollToHorizontalOffset(item.Element.HorizontalOffset + dx);

            // The entry ends once both components fall below 1 unit per second.
            if(Math.Abs(item.DragSpeed.X) < 1 && Math.Abs(item.DragSpeed.Y) < 1){
                return false;
            }
            return true;
        }

    }
}
