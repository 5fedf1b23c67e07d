/*
 * Groups one curve, its grid and its axis labels into a graph that shares one GraphSetup and one
 * time offset. Width and Height changes are written into that setup and then pushed to all three
 * parts through Setup, which makes the grid and labels rebuild their geometry. Tick and Reset are
 * forwarded to the parts, and Tick runs the labels, then the grid, then the curve.
 */
using ElteNoPublic.Tools;

namespace FensaRel.Ctg
{
    public class Graph_VM : PropertyChangedBase
    {
        public Graph_VM(string id)
        {
            // Field initializers have already created the curve, so the id can be passed straight
            // to it.
            CurveId = id;
        }

        public void Reset()
        {
            Curve.Reset();
            NotifyPropertyChanged("Curve");
        }

        public void Tick(int timestamp)
        {
            Labels.Tick();
            GraphGrid.Tick();
            Curve.Tick(timestamp);
        }

        // ------ Properties

        private string _id;
        public string CurveId
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                Curve.Id = _id;
            }
        }

        private double offset = 0;
        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                // One offset scrolls the curve, grid and labels together so they stay aligned.
                offset = value;
                Curve.Offset = offset;
                GraphGrid.Offset = offset;
                Labels.Offset = offset;
                NotifyPropertyChanged("Offset");
            }
        }

        private double width = 0;
        public double Width
        {
            set
            {
                width = value;
                var tmp = _setup;// used to avoid having the setup updated once for every property
                _setup = null;
                tmp.Width = width;
                // Reassigning through Setup is what makes the grid and labels rebuild; changing
                // the width in place alone would not do it.
                Setup = tmp;
            }
        }

        private double height = 0;
        public double Height
        {
            set
            {
                height = value;
                var tmp = _setup;   // used to avoid having the setup updated once for every property
                _setup = null;
                tmp.Height = height;
                Setup = tmp;
            }
        }

        /// <summary>
        /// Tick Count - this is how many tick values (value to value) will fit inside the height of the graph
        /// </summary>
        public double TickCount
        {
            get { return _setup.TickCount; }
        }

        private GraphSetup _setup = new GraphSetup();
        public GraphSetup Setup 
        {
            get { return _setup; }
            set 
            { 
                // Grid_VM and Labels_VM rebuild their geometry on this assignment, while Curve_VM
                // only stores the setup for its next update.
                _setup = value;
                Labels.Setup = _setup;
                GraphGrid.Setup = _setup;
                Curve.Setup = _setup;
            } 
        }

        private Labels_VM _labels = new Labels_VM();
        public Labels_VM Labels
        {
            get
            {
                return _labels;
            }
        }

        private Grid_VM _grid = new Grid_VM();
        public Grid_VM GraphGrid
        {
            get
            {
                return _grid;
            }
            // A replacement grid is not handed the current setup here; it gets it on the next
            // Setup assignment.
            set
            {
                if (value != _grid)
                {
                    _grid = value;
                    NotifyPropertyChanged("GraphGrid");
                }
            }
        }

        private Curve_VM _line = new Curve_VM();
        public Curve_VM Curve
        {
            get
            {
                return _line;
            }
            set
            {
                if (value != _line)
                {
                    _line = value;
                    NotifyPropertyChanged("Curve");
                }
            }
        }
    }
}
