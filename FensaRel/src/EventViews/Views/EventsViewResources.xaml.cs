/*
 * Code-behind for a XAML resource dictionary; it only calls the LleapBaseResourceDictionary base
 * constructor.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Lleap.Ui.Base.Bases;

namespace FensaRel.EventViews.Views
{
  /// <summary>
  /// Interaction logic for EventsViewResources.xaml
  /// </summary>
  public partial class EventsViewResources : LleapBaseResourceDictionary
  {
    public EventsViewResources() : base()
    {
    }
  }
}
