using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg.Views
{
    /// <summary>
    /// The view WindowManager finds for CtgManagePresets_VM; it holds no logic of its own.
    /// </summary>
    public partial class CtgManagePresets_View : LleapBaseSpecialIotUserControl
    {
        public CtgManagePresets_View()
        {
            InitializeComponent();
        }
    }
}
