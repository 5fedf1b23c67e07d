/*
 * Adds nothing to GraphViewModel; every member is inherited.
 */
using System.Windows;

namespace FensaRel.QCPR
{
  public class HandsOffViewModel : GraphViewModel
  {
    public HandsOffViewModel()
    {
    }
  }
}
