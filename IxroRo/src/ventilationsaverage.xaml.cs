/*
 * Exposes three labels from the markup as pairs of properties: a string one that writes the
 * label's Content and returns it as text, and a Brush one for that label's Foreground.
 */
namespace IxroRo {
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for VentilationsAverage.xaml
    /// </summary>
    public partial class VentilationsAverage : UserControl {
        public VentilationsAverage() {
            InitializeComponent();
        }

        public string Rate {
            // Because the stored content goes through ToString, a label left without content makes
            // this getter throw.
            get { return this.RateLabel.Content.ToString(); }
            set { this.RateLabel.Content = value; }
        }

        public Brush RateColor {
            get { return this.RateLabel.Foreground; }
            set { this.RateLabel.Foreground = value; }
        }

        public string Volume {
            get { return this.VolumeLabel.Content.ToString(); }
            set { this.VolumeLabel.Content = value; }
        }

        public Brush VolumeColor {
            get { return this.VolumeLabel.Foreground; }
            set { this.VolumeLabel.Foreground = value; }
        }

        public string AverageInflation {
            // AverageInflation reads and writes the label field named AvgInflationLabel.
            get { return this.AvgInflationLabel.Content.ToString(); }
            set { this.AvgInflationLabel.Content = value; }
        }

        public Brush AverageInflationColor {
            get { return this.AvgInflationLabel.Foreground; }
            set { this.AvgInflationLabel.Foreground = value; }
        }
    }
}
