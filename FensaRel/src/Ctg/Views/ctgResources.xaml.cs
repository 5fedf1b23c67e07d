/*
 * Code-behind for a XAML resource dictionary; the constructor adds no work of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObsaVex;

namespace FensaRel.ctg.Views
{
    public partial class ctgResources : ElteNoPublic.Base.LleapBaseResourceDictionary
    {
        public ctgResources()
        {
        }
    }
}
