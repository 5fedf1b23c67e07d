/*
 * Code-behind for a user control built on the special base user control class; the constructor
 * only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using FensaRel.Properties;
using Lleap.Ui.Base.Bases.UserControls;
using ObsaVex;

using FensaRel;

namespace FensaRel.ManualDefib
{
    /// <summary>
    /// Interaction logic for DefibMainMenuButtonsView.xaml
    /// </summary>
    public partial class DefibMainMenuButtonsView : LleapBaseSpecialIotUserControl
    {
        public DefibMainMenuButtonsView()
        {
            InitializeComponent();
        }
    }
}
