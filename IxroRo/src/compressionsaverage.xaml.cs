/*
 * Exposes four labels defined in the markup as paired properties: for each figure, a string
 * property sets the label's Content and reads it back as text, and a Brush property sets or reads
 * that label's Foreground. Text and color are set independently, and nothing here formats,
 * validates or recalculates the values.
 */
namespace IxroRo
{
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for CompressionsAverage.xaml
    /// </summary>
    public partial class CompressionsAverage : UserControl
    {
        public CompressionsAverage()
        {
            InitializeComponent();
        }

        public string Rate
        {
            // Reading converts whatever the label holds with ToString, so null content makes this
            // getter throw.
            get { return this.RateLabel.Content.ToString(); }
            set { this.RateLabel.Content = value; }
        }

        public Brush RateColor
        {
            get { return this.RateLabel.Foreground; }
            // Changing a color affects only this label; the other three keep their own Foreground.
            set { this.RateLabel.Foreground = value; }
        }
        public string Release
        {
            get { return this.ReleaseLabel.Content.ToString(); }
            set { this.ReleaseLabel.Content = value; }
        }

        public Brush ReleaseColor
        {
            get { return this.ReleaseLabel.Foreground; }
            set { this.ReleaseLabel.Foreground = value; }
        }
        public string Distance
        {
            get { return this.DistanceLabel.Content.ToString(); }
            set { this.DistanceLabel.Content = value; }
        }

        public Brush DistanceColor
        {
            get { return this.DistanceLabel.Foreground; }
            set { this.DistanceLabel.Foreground = value; }
        }
        public string NoFlowTime
        {
            get { return this.NoFlowTimeLabel.Content.ToString(); }
            set { this.NoFlowTimeLabel.Content = value; }
        }

        public Brush NoFlowTimeColor
        {
            get { return this.NoFlowTimeLabel.Foreground; }
            set { this.NoFlowTimeLabel.Foreground = value; }
        }
    }
}
