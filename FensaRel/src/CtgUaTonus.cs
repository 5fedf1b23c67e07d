/*
 * An identified tonus value whose setter raises a change notification for Value on each
 * assignment.
 */
using ElteNoPublic.Tools;

namespace FensaRel
{
   public class CtgUaTonus : PropertyChangedBase
   {
   double _tonus;

   public string Id {get;set;}
   public double Value
   {
      get
      {
         return(_tonus);
      }
      set
      {
         _tonus = value;
         NotifyPropertyChanged(()=>Value);
      }
   }
   }
}
