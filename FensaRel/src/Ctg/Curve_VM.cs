/*
 * Turns one sample buffer into drawable curve pieces. On each Tick, UpdatePoints reads the samples
 * for the visible time window from the ICurveBuffer and converts each one to a pixel point through
 * the shared GraphSetup. It splits the run wherever a sample is double.MaxValue, so gaps show as
 * breaks, and the resulting segments replace Segments as a whole. Offset scrolls the curve by
 * giving each segment a draw offset, which GraphSetup converts to pixels when read.
 */
using CtgStreaming;
using ElteNoPublic.Tools;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace FensaRel.Ctg
{
    public class Curve_VM : PropertyChangedBase
    {
        private string _id;
        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Write-only and set by Graph_VM; the new scale is first used on the next UpdatePoints.
        /// </summary>
        private GraphSetup _setup = new GraphSetup();
        public GraphSetup Setup
        {
            set { _setup = value; }
        }

        private ObservableCollection<CurveSegment> _segments = new ObservableCollection<CurveSegment>();
        /// <summary>
        /// Segments
        /// </summary>
        public ObservableCollection<CurveSegment> Segments
        {
            get { return _segments; }
            set
            {
                _segments = value;
                NotifyPropertyChanged("Segments");
            }
        }
        private double offset = 0;
        /// <summary>
        /// Offset - in time
        /// </summary>
        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                if (Segments.Count > 0)
                {
                    // The first segment starts at the curve offset; each later one is placed at a
                    // running sum that adds its own first point's X.
                    double x = offset;
                    Segments[0].SegmentDrawOffset = x;
                    for (int i = 1; i < Segments.Count; i++)
                    {
                        x += Segments[i].Points[0].X;    // The first point is where we end - so use that for the next start
                        Segments[i].SegmentDrawOffset = x;
                    }
                }
                NotifyPropertyChanged("Offset");
                NotifyPropertyChanged("DrawOffset");
            }
        }

        /// <summary>
        /// Offset converted to pixels
        /// </summary>
        public double DrawOffset
        {
            get { return _setup.GetX(Offset); }
        }

        private ICurveBuffer buffer = null;
        /// <summary>
        /// Until a buffer is assigned, UpdatePoints returns without touching Segments.
        /// </summary>
        public ICurveBuffer Buffer
        {
            get { return buffer; }
            set {
                if (buffer == value)
                    return;
                buffer = value;
            }
        }

        public void Reset()
        {
            // Replaces the collection and notifies once, instead of clearing it item by item.
            _segments = new ObservableCollection<CurveSegment>();
            NotifyPropertyChanged("Segments");
        }

        /// <summary>
        /// Time to Tick - what we sometimes call "our loop"
        /// </summary>
        /// <param name="timestamp"></param>
        internal void Tick(int timestamp)
        {
            UpdatePoints(timestamp);           
        }

        /// <summary>
        /// One unbroken run of points. It keeps its offset in time and converts it with the shared
        /// setup on every read, so a width change is picked up without resetting the stored value.
        /// </summary>
        public class CurveSegment : PropertyChangedBase
        {
            GraphSetup setup = null;
            public CurveSegment(GraphSetup _setup)
            {
                setup = _setup;
            }

            private PointCollection _points = new PointCollection();
            /// <summary>
            /// Points
            /// </summary>
            public PointCollection Points
            {
                get { return _points; }
                set
                {
                    _points = value;
                    NotifyPropertyChanged("Points");
                }
            }

            double _segmentOffset = 0; // in time
            /// <summary>
            /// Draw Offset for the segment - converts the offset in time to draw position in pixels
            /// </summary>
            public double SegmentDrawOffset
            {
                get
                {
                    return setup.GetX(_segmentOffset);
                }
                set
                {
                    _segmentOffset = value;
                    NotifyPropertyChanged("SegmentDrawOffset");
                }
            }
        }

        /// <summary>
        /// Generate new points for the buffer between xValue and xValue + XMax
        /// </summary>
        /// <param name="timestamp">Timestamp of the latest reading</param>
        public void UpdatePoints(int timestamp)
        {
            if (buffer == null)
                return;

            // The window ends XMax after -offset and is XMax wide; start is clamped to 0 and then
            // rounded down to a multiple of RefreshRate. Example: XMax 1200000 and offset -30000
            // give end 1230000 and start 30000, rounded to 28800. Offset 10000 gives end 1190000
            // and start 0.
            int end = (int)_setup.XMax - (int)offset;
            int start = end - (int)_setup.XMax;

            if (start < 0)
                start = 0;

            start = start / _setup.RefreshRate * _setup.RefreshRate;

            ObservableCollection<CurveSegment> segments = new ObservableCollection<CurveSegment>();
            CurveSegment seg = new CurveSegment(_setup);
            double segOffset = Offset;

            var values = buffer.GetSamplesArray(start, end, _setup.RefreshRate);
            // Each returned sample is taken to lie RefreshRate ms after the previous one,
            // beginning at start.
            int thisTimestamp = start;
            foreach(double value in values)
            { 
                if (value != double.MaxValue)
                {
                    seg.Points.Add(_setup.GetLimitedPoint(thisTimestamp, value));
                }
                else
                {
                    // A gap closes the current segment only when it has points, so consecutive
                    // gaps produce no empty segments.
                    if (seg.Points.Count > 0)
                    {
                        if(segments.Count == 0)
                            seg.SegmentDrawOffset = Offset;
                        else
                            seg.SegmentDrawOffset = segOffset += seg.Points[0].X;
                        segments.Add(seg);
                        seg = new CurveSegment(_setup);
                    }
                }
                thisTimestamp += _setup.RefreshRate;
            }

            // The run after the last gap is added here, with the same offset rule as inside the
            // loop.
            if (seg.Points.Count > 0)
            {
                if (segments.Count == 0)
                    seg.SegmentDrawOffset = Offset;
                else
                    seg.SegmentDrawOffset = segOffset += seg.Points[0].X; // the first point is actually where we end the previous segment
                segments.Add(seg);
            }

            // Assigning a new collection raises a single Segments notification for the whole
            // rebuild.
            Segments = segments;
        }

    }
}
