/*
 * View model for the CTG options. It wraps a library view model, holds the synchronized sound
 * choice and view flags as bindable properties that raise change notifications, and exposes a
 * command that opens an editor. SetupParameters forwards to the library and reports any exception
 * instead of throwing it.
 */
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
   private CtgLibraryViewModel         _library;
   public  CtgLibraryViewModel         Library          => _library;

   /// <summary>
   /// The parameterless constructor builds a fresh library view model, while the other lets a
   /// caller share an existing one.
   /// </summary>
   public CtgOptions_VM() : this(new CtgLibraryViewModel())
   {}

   public CtgOptions_VM(CtgLibraryViewModel library)
   {
      _library = library;
   }

   //---------------------------------------------------------------
   // Synchronized sound (chosen with the options, applied by the caller)
   //---------------------------------------------------------------
   public System.Collections.ObjectModel.ObservableCollection<string> SynchSounds { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

   private bool _isSynchSoundEnabled;
   public bool IsSynchSoundEnabled
   {
      get { return _isSynchSoundEnabled; }
      // Each setter notifies on every assignment, even when the value is unchanged.
      set { _isSynchSoundEnabled = value; NotifyPropertyChanged(nameof(IsSynchSoundEnabled)); }
   }

   private string _selectedSynchSound;
   public string SelectedSynchSound
   {
      get { return _selectedSynchSound; }
      set { _selectedSynchSound = value; NotifyPropertyChanged(nameof(SelectedSynchSound)); }
   }

   private string _soundClarification;
   public string SoundClarification
   {
      get { return _soundClarification; }
      set { _soundClarification = value; NotifyPropertyChanged(nameof(SoundClarification)); }
   }

   /// <summary>
   /// Starts true, so the compressed view is on until something sets it false.
   /// </summary>
   private bool _compressedView = true;
   public bool CompressedView
   {
      get { return _compressedView; }
      set { _compressedView = value; NotifyPropertyChanged(nameof(CompressedView)); }
   }

   //-----------------------------------------------------------------
   public virtual void SetupParameters()
   {
      try
      {
         // A failure is reported and swallowed, so the caller carries on without knowing setup
         // stopped partway.
         _library.SetupParameters();
      }
      catch(Exception e){ClientWarningManager.@get().reportException(e);}
   }
   //-----------------------------------------------------------------
   #region Commands
   public ICommand ShowEFMEditorCommand => new RelayCommand((System.Action<object>)OnShowEFMEditor);
   protected void OnShowEFMEditor(object o)
   {
      // This goes through a static call, so no state of this view model is involved.
      CtgInstructorMonitor_VM.ShowEFMEditor();
   }
   #endregion
   }
}
