/*
 * Code-behind for a WPF user control that loads its XAML-defined layout on construction and offers
 * a write-only switch to show or hide an overlay element.
 */
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel
{
    /// <summary>
    /// Interaction logic for AirwayBreathing.xaml
    /// </summary>
    public partial class AirwayBreathing : LleapBaseUserControl
    {
        public AirwayBreathing()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Write-only, so callers cannot read the current overlay state back.
        /// </summary>
        public bool OverlayVisible
        {
            set
            {
                // Hidden rather than Collapsed keeps the overlay's layout space, so surrounding
                // content does not shift when it toggles.
                Overlay.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
