using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg.Views
{
    /// <summary>
    /// The view WindowManager finds for SimpleQuery_VM; it holds no logic of its own.
    /// </summary>
    public partial class SimpleQuery_View : LleapBaseSpecialIotUserControl
    {
        public SimpleQuery_View()
        {
            InitializeComponent();
        }
    }
}
