/*
 * Hosts the airway status view: the constructor loads the markup and zeroes margin and padding, an
 * overlay can be shown or hidden, and the manikin element's current animation step is exposed
 * read-only.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel
{ 
    public partial class AirwayStatus : LleapBaseSpecialIotUserControl
    {
        #region properties

        public int ManikinAnimationStep { get { return manikin.CurrentStep; } }

        #endregion

        #region methods

        public AirwayStatus()
        {
            this.InitializeComponent();

            this.Margin = new Thickness(0);
            this.Padding = new Thickness(0);
        }

        public bool OverlayVisible
        {
            set
            {
                // Hidden rather than Collapsed keeps the overlay's layout space reserved.
                this.Overlay.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        #endregion
    }
}
