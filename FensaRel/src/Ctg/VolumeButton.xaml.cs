/*
 * A volume control whose button opens a menu holding increase and decrease buttons. It reacts to
 * its own click and to touch calls forwarded by the patient monitor view, which passes a
 * HitTestResult and screen points. On touch-up it climbs from the hit element to the nearest of
 * its three buttons. Volume changes are applied to the CtgPatientMonitor_VM and written with
 * SetUnified as a string. The menu closes on lost focus or on a forwarded touch leave.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg
{
    /// <summary>
    /// Interaction logic for VolumeButton.xaml
    /// </summary>
    public partial class VolumeButton : LleapBaseSpecialIotUserControl
    {
        /// <summary>
        /// Volume style to display
        /// </summary>
        public enum VolumeStyle
        {
            /// <summary>
            /// The slider
            /// </summary>
            Slider,
            /// <summary>
            /// The buttons
            /// </summary>
            Buttons
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeButton"/> class.
        /// </summary>
        public VolumeButton()
        {
            InitializeComponent();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The base click handling runs first, then the menu opens.
            this.LocalClickEventHandler(sender, e);

            ShowMenu(true);
        }

        private void ShowMenu(bool show)
        {
            // Collapsing first and then showing only on request leaves the menu in exactly the
            // requested state whatever it was before.
            buttonMenu.Visibility = Visibility.Collapsed;

            if (show == true)
            {
                buttonMenu.Visibility = Visibility.Visible;
            }
        }

        private void menu_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowMenu(false);
        }

        internal void CtgTouchLeave(HitTestResult res, Point pt)
        {
            ShowMenu(false);
        }

        internal void CtgTouchMove(HitTestResult res, Point pt)
        {
            FrameworkElement fe = res.VisualHit as FrameworkElement;
            while (fe != null)
            {
                if (fe == button)
                {
                    break;
                }

                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }
        }

        internal void CtgTouchUp(HitTestResult res, Point pt)
        {
            // Without a CtgPatientMonitor_VM context, touch-up has no volume to change and
            // returns.
            CtgPatientMonitor_VM viewModel = DataContext as CtgPatientMonitor_VM;
            if (viewModel == null)
            {
                return;
            }

            // The nearest matching ancestor decides the action, and the walk ends at the root if
            // none match.
            FrameworkElement fe = res.VisualHit as FrameworkElement;
            while (fe != null)
            {
                if (fe == IncreaseBtn)
                {
                    viewModel.Volume++;
                    // The new value is written in its string form, so a volume going from 5 to 6
                    // sends "6".
                    viewModel.SetUnified("Zalrevel.Control.CTG.Monitor.Volume", viewModel.Volume.ToString());
                    break;
                }
                else if (fe == DecreaseBtn)
                {
                    viewModel.Volume--;
                    viewModel.SetUnified("Zalrevel.Control.CTG.Monitor.Volume", viewModel.Volume.ToString());
                    break;
                }
                else if (fe == button)
                {
                    ShowMenu(true);
                    break;
                }

                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }
        }

        internal void CtgTouchDown(HitTestResult res, Point pt)
        {
            FrameworkElement fe = res.VisualHit as FrameworkElement;
            while (fe != null)
            {
                if (fe == button)
                {
                    break;
                }

                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }
        }
    }
}
