/*
 * Loads the lungs panel's markup and forwards each animation step straight to the embedded manikin
 * control, which it also hands to callers.
 */
namespace FensaRel
{
    /// <summary>
    /// Panel hosting the animated manikin lungs.
    /// </summary>
    public partial class AirwayManikinLungs
    {
        public AirwayManikinLungs()
        {
            InitializeComponent();
        }

        public int ManikinAnimationStep
        {
            set { manikin.CurrentStep = value; }
        }

        public AirwayManikin getManikinControl()
        {
            return manikin;
        }
    }
}
