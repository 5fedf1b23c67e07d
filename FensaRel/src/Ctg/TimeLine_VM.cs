/*
 * Rebuilds every label from scratch whenever the setup, offset, width or height is set or a tick
 * arrives, so no label keeps an old position. Labels sit at the graph's top (GetY of YMax) and
 * show their time as hours and minutes.
 */
using System;
using System.Collections.ObjectModel;

namespace FensaRel.Ctg
{
    /// <summary>
    /// The time labels drawn over the FHR graph: one label every XTimeLabelTick ms of the time the
    /// graph shows, which is -Offset to -Offset + XMax (the curves draw time t at t + Offset).
    /// </summary>
    public class TimeLine_VM : PropertyChangedBase
    {
        private GraphSetup _setup = new GraphSetup();
        private double _offset;

        public ObservableCollection<Label_VM> Labels { get; } = new ObservableCollection<Label_VM>();

        public GraphSetup Setup
        {
            get { return _setup; }
            set
            {
                _setup = value;
                Update();
            }
        }

        public double Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                Update();
                NotifyPropertyChanged("Offset");
            }
        }

        public double Width
        {
            set
            {
                _setup.Width = value;
                Update();
            }
        }

        public double Height
        {
            set
            {
                _setup.Height = value;
                Update();
            }
        }

        public void Tick(int timestamp)
        {
            Update();
        }

        private void Update()
        {
            Labels.Clear();
            double tick = _setup.XTimeLabelTick;
            // A zero or negative step would never advance t, so the list is left empty instead.
            if (tick <= 0)
                return;
            double start = -_offset;
            // The loop starts at the first multiple of tick at or after start, but never before 0.
            // Example: tick 60000 and offset -90000 give start 90000, so the first t is 120000,
            // drawn at GetX(30000); with offset 30000, start is -30000 and the first label is time
            // 0.
            for (double t = Math.Ceiling(Math.Max(0, start) / tick) * tick; t <= start + _setup.XMax; t += tick)
            {
                Labels.Add(new Label_VM
                {
                    X = _setup.GetX(t - start),
                    Y = _setup.GetY(_setup.YMax),
                    Text = TimeSpan.FromMilliseconds(t).ToString(@"h\:mm"),
                });
            }
        }
    }
}
