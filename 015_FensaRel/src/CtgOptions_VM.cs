using System;
using ElteNoPublic.Tools;
using Zalrevel.ScenarioFileLib;
using NetDataLib;
using Zalrevel.ManikinCapabilitiesLib;
using System.Windows.Input;
using System.Windows;

using FensaRel.Ctg;

namespace FensaRel
{
   public class CtgOptions_VM : PropertyChangedBase
   {
   //---------------------------------------------------------------
   // Library
   //---------------------------------------------------------------
   private CtgLibraryViewModel         _library         = new CtgLibraryViewModel();
   public  CtgLibraryViewModel         Library          => _library;

   public CtgOptions_VM()
   {}

   //-----------------------------------------------------------------
   public void SetupParameters()
   {
      try
      {
         // Errors from the library setup are reported to the client warning manager instead of
         // propagating, so a failed load leaves the options screen usable.
         _library.SetupParameters();
      }
      catch(Exception e){ClientWarningManager.@get().reportException(e);}
   }
   //-----------------------------------------------------------------
   #region Commands
   public ICommand ShowEFMEditorCommand => new RelayCommand((System.Action<object>)OnShowEFMEditor);
   protected void OnShowEFMEditor(object o)
   {
      // Opening the editor goes through a static call, so it does not depend on this view model's
      // state.
      CtgInstructorMonitor_VM.ShowEFMEditor();
   }
   #endregion
   }
}
