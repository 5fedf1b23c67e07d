/*
 * Rebuilds the axis labels whenever a GraphSetup is assigned and scrolls them by a wrapped offset.
 * Labels are laid out in columns one XLabelTick apart. Each column holds a curve caption at the
 * bottom and numeric values up the Y-axis.
 */
using System.Collections.ObjectModel;
using ElteNoPublic.Tools;

namespace FensaRel.Ctg
{
    public class Labels_VM : PropertyChangedBase
    {
        private GraphSetup _setup = new GraphSetup();
        public GraphSetup Setup
        {
            set
            {
                _setup = value;
                Labels.Clear();
                // Columns are added while x is below XMax + XLabelTick, which leaves one column at
                // or past the right edge for scrolling. Example: XMax 1200000 and XLabelTick
                // 240000 give six columns, at 0 through 1200000.
                for (double x = 0; x < _setup.XMax + _setup.XLabelTick; x += _setup.XLabelTick)
                {
                    double xPos = _setup.GetX(x);
                    Label_VM label = new Label_VM();
                    label.X = xPos;
                    label.Y = _setup.GetY(_setup.YMin);
                    label.Text = _setup.IsFHRSetup ? "FHR" : "UA";
                    Labels.Add(label);

                    // A positive YLabelTickOffset moves only the first value; later values step by
                    // YLabelTick. Example: YMin 0, YMax 100 and tick 20 give labels 20 to 100,
                    // while an offset of 30 gives 30, 50, 70 and 90.
                    double tick = _setup.YLabelTickOffset > 0 ? _setup.YLabelTickOffset : _setup.YLabelTick;

                    for (double tickValue = _setup.YMin + tick; tickValue <= _setup.YMax; tickValue += _setup.YLabelTick)
                    {
                        label = new Label_VM();
                        label.X = xPos;
                        label.Y = _setup.GetY(tickValue);
                        label.Text = tickValue.ToString("#0");
                        Labels.Add(label);
                    }
                }
            }
        }

        private ObservableCollection<Label_VM> _labels = new ObservableCollection<Label_VM>();
        public ObservableCollection<Label_VM> Labels
        {
            get
            {
                return _labels;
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
                offset = value;
                NotifyPropertyChanged("Offset");
                NotifyPropertyChanged("DrawOffset");
            }
        }

        public double DrawOffset
        { 
            get 
            {
                // Wraps within one label column, since the columns repeat every XLabelTick.
                return _setup.GetX(Offset % _setup.XLabelTick);
            }
        }

        internal void Tick()
        {
        }
    }
}
