/*
 * Holds a library pattern both as raw XML text and as a parsed CtgPatternType. Setting Data
 * reparses the text, and Description reads from the parsed pattern.
 */
using Zalrevel.ScenarioFileLib;
using ElteNoPublic.Tools;

namespace FensaRel
{
   public class CtgLibraryPattern
   {
   string xml;
   public string Id {get;set;}
   public string Source {get;set;}
   public string Data
   {
      get
      {
         return xml;
      }
      set
      {
         xml = value;
         // Null or empty text clears Pattern, so Description then returns null.
         if(string.IsNullOrEmpty(xml))
         {
            this.Pattern = null;
            return;
         }

         this.Pattern = new CtgPatternType();
         Pattern.FromXml(xml);
      }
   }
   public CtgPatternType Pattern {get;private set;}
   public string Description
   {
      get
      {
         if(this.Pattern != null && this.Pattern.IsValidDescription)
            return this.Pattern.Description;
         else
            return null;
      }
   }
   }
}
