using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg.Views
{
    /// <summary>
    /// The view WindowManager finds for CtgEditPreset_VM; it holds no logic of its own.
    /// </summary>
    public partial class CtgEditPreset_View : LleapBaseSpecialIotUserControl
    {
        public CtgEditPreset_View()
        {
            InitializeComponent();
        }
    }
}
