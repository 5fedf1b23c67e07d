/*
 * Code-behind that closes its window when the view model reports a CloseDialog property change,
 * and that resizes the graph and rebuilds its data on size change and on load.
 */
using FensaRel.Ctg;
using Lleap.Ui.Base.Bases.UserControls;
using System.ComponentModel;
using System.Windows;

namespace FensaRel
{
    public partial class EFMHistory_View : LleapBaseSpecialIotUserControl
    {
        public EFMHistory_View()
        {
            InitializeComponent();
            DataContextChanged += EFMHistory_View_DataContextChanged;
        }

        private void EFMHistory_View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as EFMHistory_VM).PropertyChanged += EFMHistory_View_PropertyChanged;
            DataContextChanged -= EFMHistory_View_DataContextChanged;

        }

        private void EFMHistory_View_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CloseDialog")
            {
                Window.GetWindow(this).Close();
            }
        }

        private void CtgGraph_View_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            EFMHistory_VM vm = DataContext as EFMHistory_VM;
            if (vm != null)
            {
                graph.Grid_SizeChanged(null, null);
                vm.RecreateData();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, the rebuild runs only when the context is a CtgPreviewMonitor_VM, while
            // size changes act only for an EFMHistory_VM.
            CtgPreviewMonitor_VM vm = DataContext as CtgPreviewMonitor_VM;
            if (vm != null)
            {
                graph.Grid_SizeChanged(null, null);
                vm.RecreateData();
            }
        }
    }
}
