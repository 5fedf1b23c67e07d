using ElteNoPublic.Base.UserControls;

namespace FensaRel.Ctg
{
    /// <summary>
    /// The instructor's CTG monitor: the live graph, the current foetal heart rate and the preset manager of its
    /// CtgInstructorMonitor_VM (the DataContext).
    /// </summary>
    public partial class CtgInstructorMonitor_View : LleapBaseSpecialIotUserControl
    {
        public CtgInstructorMonitor_View()
        {
            InitializeComponent();
        }
    }
}
