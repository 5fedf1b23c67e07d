using System.Windows;

namespace FensaRel.Ctg
{
    /// <summary>
    /// Setup values for CTG Graph
    /// </summary>
    public class GraphSetup
    {
        /// <summary>
        /// Minimum Y-Value, normally this should not change when it is set.
        /// </summary>
        public double YMin = 0;

        /// <summary>
        /// XMax depends on Width, Height and the Y range, so it is computed at construction from
        /// the default values.
        /// </summary>
        public GraphSetup()
        {
            UpdateXMax();
        }
        /// <summary>
        /// Maximum Y-Value, normally this should not change when it is set.
        /// </summary>
        public double YMax = 100;

        /// <summary>
        /// The backing field is public. Writing it directly skips UpdateXMax, and XMax then goes
        /// stale until the next GetX or GetXInv call.
        /// </summary>
        public double _height = 200;
        /// <summary>
        /// Height
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height == value)
                    return;
                _height = value;
                UpdateXMax();
            }
        }

        public double _width = 400;
        /// <summary>
        /// Width
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                if (_width == value)
                    return;
                _width = value;
                UpdateXMax();
            }
        }

        /// <summary>
        /// Tick on the Y-axis - normally this should not change when it is set. This is the height of a square.
        /// </summary>
        public double YMajorTick = 10;

        /// <summary>
        /// Tick on the X-axis - normally this should not change when it is set. This is the width of a square. In ms.
        /// </summary>
        public double XMajorTick = 60000;

        /// <summary>
        /// In the labels this tick is used. Normally this should not change when it is set. This is the height of a label.
        /// </summary>
        public double YLabelTick = 20;

        /// <summary>
        /// Optional offset for the first label on the Y-axis. If not set, YLabelTick will be used
        /// Alarm levels can make labels on the axis look bunched up instead of nice and evenly spaced.
        /// </summary>
        public double YLabelTickOffset = 0;

        /// <summary>
        /// In the labels this tick is used. Normally this should not change when it is set. This is the width of a label. In ms.
        /// </summary>
        public double XLabelTick = 60000 * 4;

        /// <summary>
        /// Delta time for the time labels below the graph
        /// </summary>
        public double XTimeLabelTick = 60000 * 5;

        /// <summary>
        /// XMax - this is recalculated when the width and/orheight changes
        /// </summary>
        public double XMax = 0;

        /// <summary>
        /// How many ms does one pixel in the minor grid equal? We do not want this to be 1 it 
        /// would be too uneven when scrolling.
        /// </summary>
        public int XMinorTick;

        /// <summary>
        /// Pixels
        /// </summary>
        public int YMinorTick;

        /// <summary>
        /// Timings in ms. This is close enough to 60000 / 33 that 33 ticks in our timer event
        /// will go from the left side and out the right side within about a minute
        /// This is used instead of the DrawDelay
        /// </summary>
        public int RefreshRate = 1800;

        /// <summary>
        /// Update the calculated XMax whenever the height or width changes
        /// </summary>
        private void UpdateXMax()
        {
            // A zero height would divide by zero below, so XMax keeps its previous value.
            if (Height == 0)
                return;

            // XMax is chosen so a time square of XMajorTick ms is as wide in pixels as a value
            // square of YMajorTick is tall. With the defaults (0..100, tick 10, 400x200), height1
            // is 20 px and XMax = 400*60000/20 = 1,200,000 ms.
            double yticks = (YMax - YMin) / YMajorTick;
            double height1 = Height / yticks; // how many pixels pr YMajorTick
            XMax = Width * XMajorTick / height1;// in time
        }

        /// <summary>
        /// Is this CTG or MHR? CTG setups have YMax = 240, MHR has YMax = 100 - so the max value is our Hack-o-Meter...
        /// </summary>
        public bool IsFHRSetup
        {
            get
            {
                // Only YMax tells the two setup kinds apart, so an FHR setup must keep YMax above
                // 100.
                return YMax > 100;
            }
        }

        /// <summary>
        /// GetX - convert a value in time to a value in pixels - X-axis only, not dependant on height, only on width
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double GetX(double x)
        {
            // Update, just in case the Width or Height has changed
            UpdateXMax();
            // Time 0 maps to pixel 0 and XMax maps to Width. If XMax is 0 (height 0 since
            // construction), this division gives infinity or NaN.
            return x * Width / XMax;
        }
        /// <summary>
        /// GetXInv - convert a value in pixels to a value in time - X-axis only, not dependant on height, only on width
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double GetXInv(double x)
        {
            // Update, just in case the Width or Height has changed
            UpdateXMax();
            return x * XMax / Width;
        }

        /// <summary>
        /// GetY - convert a float value to a Y pixel value (offset is from top)
        /// </summary>
        /// <param name="y">Float value</param>
        /// <returns>Y in pixels (from the top)</returns>
        public double GetY(double y)
        {
            // The Y axis is flipped: YMin maps to Height (the bottom) and YMax maps to 0 (the
            // top).
            return Height - ((y - YMin) * Height) / (YMax - YMin);
        }

        /// <summary>
        /// GetYInv - convert a Y pixel value (offset is from top) to a float value
        /// </summary>
        /// <param name="y">Y in pixels (from the top)</param>
        /// <returns>Float value</returns>
        public double GetYInv(double y)
        {
            return (Height - y) * (YMax - YMin) / Height + YMin;
        }

        /// <summary>
        /// GetLimitedY - convert a float value to a Y pixel value (offset is from top) 
        /// The rules for Limit is:
        /// If y is above Y_Max - the value will be YMax
        /// if y is below YMin - the value will be - YMin
        /// </summary>
        /// <param name="y">Float value</param>
        /// <returns>Y in pixels (from the top)</returns>
        public double GetLimitedY(double y)
        {
            // Values are clamped into [YMin, YMax] so out-of-range samples sit on the top or
            // bottom edge instead of leaving the plot.
            if (y > YMax)
                y = YMax;

            if (y < YMin)
                y = YMin;

            return GetY(y);
        }

        public Point GetPoint(double x, double y)
        {
            return new Point(GetX(x), GetY(y));
        }

        public Point GetLimitedPoint(double x, double y)
        {
            return new Point(GetX(x), GetLimitedY(y));
        }

        /// <summary>
        /// Tick Count - this is how many tick values (value to value) will fit inside the height of the graph
        /// </summary>
        public double TickCount
        {
            get { return (YMax - YMin) / YMajorTick; }
        }
    }
}
