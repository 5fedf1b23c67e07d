/*
 * Code-behind that loads its XAML and, outside the designer, binds to the local PC status view
 * model held by the manager singleton.
 */
namespace FensaRel.Manikin_PC_Status
{
    /// <summary>
    /// Interaction logic for LocalPCStatus.xaml
    /// </summary>
    public partial class LocalPCStatus
    {

        public LocalPCStatus()
        {
            InitializeComponent();
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                DataContext = Manikin_PC_StatusManager.Instance.localPCStatus_ViewModel;
            }
        }
    }
}
