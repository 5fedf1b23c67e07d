/*
 * Builds the background of a graph from a GraphSetup: a dashed minor grid, a one-minute grid and,
 * for heart-rate setups, the heights of the red, yellow and white alarm bands. All of this is
 * computed once when Setup is assigned and kept as point collections. Scrolling only changes
 * Offset, whose draw offsets wrap within one grid period so the fixed geometry can be shifted. The
 * band levels are static fields shared by every grid, and while UpperRedLevel is -1 a new Setup is
 * stored but no geometry is built.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ElteNoPublic.Tools;

namespace FensaRel.Ctg
{
    public class Grid_VM : PropertyChangedBase
    {
        private GraphSetup _setup = new GraphSetup();
        public GraphSetup Setup
        {
            get { return _setup; }
            set
            {
                _setup = value;
                // The setup is already stored above, but the grid lines and bands keep their
                // previous values until the levels are loaded.
                if (UpperRedLevel == -1)
                    return;

                double dashLengthX = _setup.XMajorTick, dashLengthY = _setup.YMajorTick;

                // The range runs one major tick beyond each side so a scrolled grid still covers
                // the whole width; fromY is YMin rounded down to a whole major tick.
                double fromX = -dashLengthX, toX = _setup.XMax + dashLengthX, fromY = Math.Floor(_setup.YMin / dashLengthY) * dashLengthY, toY = _setup.YMax;

                Point fromPos;
                Point fromTop;
                Point toPos;
                Point toTop;

                PointCollection pc = new PointCollection();
                dashLengthX = _setup.XMinorTick;
                dashLengthY = _setup.YMinorTick;
                // Each pass adds a bottom-left, bottom, top and top-right point, so the single
                // polyline goes up and down in turn and draws a vertical line every dashLengthX
                // ms.
                for (var x = fromX; x <= toX; x = x + 2 * dashLengthX)
                {
                    fromPos = _setup.GetPoint(x - dashLengthX, _setup.YMin);
                    toPos = _setup.GetPoint(x, _setup.YMin);
                    toTop = _setup.GetPoint(x, _setup.YMax);
                    fromTop = _setup.GetPoint(x + dashLengthX, _setup.YMax);
                    pc.Add(fromPos);
                    pc.Add(toPos);
                    pc.Add(toTop);
                    pc.Add(fromTop);
                }

                // Each row goes right, left and back right, so the polyline returns to the right
                // edge before stepping down one minor tick.
                for (var y = toY; y >= fromY; y = y - dashLengthY)
                {
                    toPos = _setup.GetPoint(fromX, y);
                    fromPos = _setup.GetPoint(toX, y);
                    pc.Add(fromPos);
                    pc.Add(toPos);
                    pc.Add(fromPos);
                }

                Minor = pc;

                pc = new PointCollection();
                dashLengthX = 60000; // This is what we want - one minute ticks..
                // Example: with XMajorTick 45000, fromX is -45000 and the remainder is 45000, so
                // fromX becomes -60000, a whole minute. With XMajorTick 60000 the remainder is 0
                // and fromX becomes -120000.
                fromX -= (dashLengthX - Math.Abs(fromX % dashLengthX));   // Offset one dash and adjust so we always begin at a "full" minute
                for (var x = fromX; x <= toX + dashLengthX; x = x + 2 * dashLengthX)
                {
                    fromPos = _setup.GetPoint(x - dashLengthX, _setup.YMin);
                    toPos = _setup.GetPoint(x, _setup.YMin);
                    toTop = _setup.GetPoint(x, _setup.YMax);
                    fromTop = _setup.GetPoint(x + dashLengthX, _setup.YMax);
                    pc.Add(fromPos);
                    pc.Add(toPos);
                    pc.Add(toTop);
                    pc.Add(fromTop);
                }

                // A left edge from top to bottom and a bottom line across the whole range complete
                // the minute grid.
                fromPos = _setup.GetPoint(fromX, _setup.YMax);
                toPos = _setup.GetPoint(fromX, _setup.YMin);
                fromTop = _setup.GetPoint(toX + dashLengthX, _setup.YMin);
                pc.Add(fromPos);
                pc.Add(toPos);
                pc.Add(fromTop);
                Minutes = pc;
                // Width is derived from the setup, so bindings are told it may have changed.
                NotifyPropertyChanged("Width");

                if (_setup.IsFHRSetup)
                {
                    // Bands are stacked from the top. Example: with Height 160, YMin 50, YMax 210
                    // and levels 180, 160, 110 and 80, GetY gives 30, 50, 100 and 130. The heights
                    // are then 30, 20, 50, 30 and 30, which sum to the full 160.
                    UpperRedHeight = _setup.GetY(UpperRedLevel);
                    // The Max with 0 collapses a yellow band when its level lies beyond the
                    // matching red level.
                    UpperYellowHeight = Math.Max(0, _setup.GetY(UpperYellowLevel) - UpperRedHeight);
                    NormalWhiteHeight = _setup.GetY(Math.Max(LowerYellowLevel, LowerRedLevel)) - _setup.GetY(Math.Min(UpperYellowLevel, UpperRedLevel));
                    LowerYellowHeight = Math.Max(0, _setup.GetY(LowerRedLevel) - _setup.GetY(LowerYellowLevel));
                    LowerRedHeight = _setup.GetY(_setup.YMin) - _setup.GetY(LowerRedLevel);
                }
                else
                {
                    // Setups that are not heart-rate setups show no bands.
                    UpperRedHeight = 0;
                    UpperYellowHeight = 0;
                    NormalWhiteHeight = 0;
                    LowerYellowHeight = 0;
                    LowerRedHeight = 0;
                }
            }
        }

        /// <summary>
        /// Width in pixels
        /// </summary>
        public double Width
        {
            get { return _setup.Width + 200; }
        }
        public double MaxValue
        {
            get { return _setup.YMax; }
        }

        public double MinValue
        {
            get { return _setup.YMin; }
        }

        public bool IsFHRSetup
        { 
            get { return _setup.IsFHRSetup;}
        }

        private double upperRedHeight = 0;
        /// <summary>
        /// Height of the upper red area - from the top
        /// </summary>
        public double UpperRedHeight
        {
            get { return upperRedHeight; }
            set
            {
                upperRedHeight = value;
                NotifyPropertyChanged("UpperRedHeight");
            }
        }

        private double upperYellowHeight = 0;
        /// <summary>
        /// Height of the upper yellow area - from the upper red area
        /// </summary>
        public double UpperYellowHeight
        {
            get { return upperYellowHeight; }
            set
            {
                upperYellowHeight = value;
                NotifyPropertyChanged("UpperYellowHeight");
            }
        }

        private double normalWhiteHeight = 0;
        /// <summary>
        /// Height of the normal white area - from the upper yellow area
        /// </summary>
        public double NormalWhiteHeight
        {
            get { return normalWhiteHeight; }
            set
            {
                normalWhiteHeight = value;
                NotifyPropertyChanged("NormalWhiteHeight");
            }
        }

        private double lowerYellowHeight = 0;
        /// <summary>
        /// Height of the lower yellow area - from the normal white area
        /// </summary>
        public double LowerYellowHeight
        {
            get { return lowerYellowHeight; }
            set
            {
                lowerYellowHeight = value;
                NotifyPropertyChanged("LowerYellowHeight");
            }
        }

        private double lowerRedHeight = 0;
        /// <summary>
        /// Height of the lower red area - from the lower yellow area - down on the bottom of the display
        /// </summary>
        public double LowerRedHeight
        {
            get { return lowerRedHeight; }
            set
            {
                lowerRedHeight = value;
                NotifyPropertyChanged("LowerRedHeight");
            }
        }

        private PointCollection _minorGrid = new PointCollection();
        /// <summary>
        /// Minor
        /// </summary>
        public PointCollection Minor
        {
            get { return _minorGrid; }
            set
            {
                _minorGrid = value;
                NotifyPropertyChanged("Minor");
            }
        }

        private PointCollection _minuteGrid = new PointCollection();
        /// <summary>
        /// Minutes - one minute grid lines
        /// </summary>
        public PointCollection Minutes
        {
            get { return _minuteGrid; }
            set
            {
                _minuteGrid = value;
                NotifyPropertyChanged("Minutes");
            }
        }

        private double offset = 0;
        public double Offset
        {
            get { return offset; }
            set {
                // An unchanged offset returns early; a change also refreshes both wrapped draw
                // offsets.
                if (offset == value)
                    return;
                offset = value;
                NotifyPropertyChanged("Offset");
                NotifyPropertyChanged("DrawOffset");
                NotifyPropertyChanged("MinutesDrawOffset");
            }
        }
        
        /// <summary>
        /// Draw Offset (calculated from the major tick spacing offset)
        /// </summary>
        public double DrawOffset
        { 
            get 
            {
                // Only the remainder within one major tick is needed because the grid repeats
                // every tick. The C# % operator keeps the sign, so a negative offset gives a
                // negative shift.
                return _setup.GetX(Offset % _setup.XMajorTick);
            } 
        }

        /// <summary>
        /// Draw Offset (calculated from the one minute spacing offset)
        /// </summary>
        public double MinutesDrawOffset
        {
            get
            {
                // Example: an offset of 130000 ms wraps to 10000 ms before it is converted to
                // pixels.
                return _setup.GetX(Offset % 60000);
            }
        }

        /// <summary>
        /// Static, so levels loaded from the active profile apply to every grid. The value -1 means
        /// the levels are not yet loaded, and it stops Setup from building geometry.
        /// </summary>
        public static int UpperRedLevel = -1;

        public static int UpperYellowLevel = 160;

        public static int LowerYellowLevel = 110;

        public static int LowerRedLevel = 80;

        /// <summary>
        /// Time to Tick - what we sometimes call "our loop"
        /// </summary>
        internal void Tick()
        {
        }
    }
}
