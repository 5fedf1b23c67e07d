/*
 * Drives the delivery-module setup window. It mirrors server-side birthing parameters through
 * ParameterMaker and reads hardware features, then derives which screen to show, the window width
 * and the state of the back and close buttons. Each mirrored parameter's value listener re-raises
 * property-change notifications, so bindings re-read the computed properties; reading VisibleView
 * also sets CanGoBack, CanClose and WindowWidth as a side effect. The lid-state listener opens or
 * hides the ConfigStartOrEditWindow. Commands forward the user's choice to the handler given at
 * construction and raise CloseEvent. Several getters read the mirrored parameters without null
 * checks, so they rely on SetupParameters having assigned them.
 */
using System;
using System.Collections.Generic;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using ElteNo;
using ElteNoPublic.Tools;
using ObsaVex;
using NetClientLib;
using NetParamLibCS;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Threading;
using CtgGUI;
using FensaRel.Framework;
using FensaRel.Obstetrics.ClampServices;
using LleapEventHubHandler = Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using Lleap.Ui.Base.Tools;
using UnifiedTools;
using UnifiedTranslation;
using static Zalrevel.ScenarioFileLib.Enumerations;
using static Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel;
using System.Threading.Tasks;
using System.Threading;
using Zalrevel.ManikinCapabilitiesHelper;
using System.Linq;

namespace FensaRel.Obstetrics
{
   public class ConfigStartOrEditViewModel : Base_VM
   {
      public string Title {
         get { return Properties.Resources.DeliveryModuleConfigWindowTitle; }
      }

      /// <summary>
      /// Wheter the "Back" button in the corner should be visible
      /// </summary>
      private bool canGoBack = true;
      /// <summary>
      /// Raises a change notification only when the value differs. The VisibleView getter writes
      /// this property, so any read of VisibleView can raise a CanGoBack notification.
      /// </summary>
      public bool CanGoBack {
         get => canGoBack;
         set {
            if (canGoBack != value) {
               canGoBack = value;
               NotifyPropertyChanged("CanGoBack");
            }
         }
      }

      /// <summary>
      /// Wheter the "X" button in the corner should be able to close the window
      /// </summary>
      private bool canClose = true;

      /// <summary>
      /// Like CanGoBack, this is written by the VisibleView getter and notifies only on a real
      /// change.
      /// </summary>
      public bool CanClose {
         get => canClose;
         set {
            if (canClose != value) {
               canClose = value;
               NotifyPropertyChanged("CanClose");
            }
         }
      }

      

      #region Clamp

      /// <summary>
      /// Static, so it reads ClampFlag.Value again on every access. NotifyAll raises its name so
      /// bindings pick up a changed flag after any parameter update.
      /// </summary>
      public static bool ShowClampToastOnSetup => ClampFlag.Value;

      #endregion

      /// <summary>
      /// Called when design is done and features are updated
      /// </summary>
      /// <param name="features"></param>
      public void UpdateGUIDueToFeatureChange(List<SimulatorFeaturesEnum> features)
      {
         // Both module flags are cleared before the scan, so a module missing from the new feature
         // list is reported as removed. Example: the list [DELIVERY_MODULE_SYSTEM,
         // DELIVERY_MODULE_CEPHALIC] leaves cephalic true, breech false and deliverySystem true.
         hasCephalicDeliveryModule = false;
         hasBreechDeliveryModule = false;
         var deliverySystem = false;
         foreach (var item in features)
         {
            // Feature values other than the three delivery entries are ignored.
            switch (item)
            {
               case SimulatorFeaturesEnum.DELIVERY_MODULE_CEPHALIC:
                  hasCephalicDeliveryModule = true;
                  break;
               case SimulatorFeaturesEnum.DELIVERY_MODULE_BREECH:
                  hasBreechDeliveryModule = true;
                  break;
               case SimulatorFeaturesEnum.DELIVERY_MODULE_SYSTEM:
                  deliverySystem = true;
                  break;                                         
            }
         }

         // Alerts are updated only for a physical SimMom; for any other manikin, or a virtual one,
         // they keep whatever state they last had.
         if ((ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SimMom) && !ObsaVex.SessionManager.get().IsVirtualManikin)
         {
            WarningManager.Instance.UpdateStateAlert("DELIVERY_SYSTEM_MISSING", !deliverySystem);
            // The puck-missing alert needs the delivery system to be present with neither module,
            // a target presentation other than NO_PRESENTATION, a performed value of 1, and
            // delivery not finished. If clientConfigPerformedDoc is null, "null == 1" is false, so
            // the alert is cleared.
            WarningManager.Instance.UpdateStateAlert("DELIVERY_PUCK_MISSING", (deliverySystem && !hasCephalicDeliveryModule && !hasBreechDeliveryModule) && (fetalPresentationDoc?.paramValue != FetalPresentationEnumToString(FetalPresentationEnum.NO_PRESENTATION)) && (clientConfigPerformedDoc?.paramValue == 1 /* configure is done start/reset */ && !DoneDelivering));
            // This is raised when a cephalic module is reported and the target presentation is
            // CEPHALIC, under the same performed and not-done conditions as the line above.
            WarningManager.Instance.UpdateStateAlert("DELIVERY_PUCK_CEPHALIC_WRONG", deliverySystem && hasCephalicDeliveryModule && (fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.CEPHALIC)) && (clientConfigPerformedDoc?.paramValue == 1 /* configure is done start/reset */ && !DoneDelivering));
            // This is the breech counterpart of the line above, keyed on a breech module and a
            // BREECH target.
            WarningManager.Instance.UpdateStateAlert("DELIVERY_PUCK_BREECH_WRONG", deliverySystem && hasBreechDeliveryModule && (fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.BREECH)) && (clientConfigPerformedDoc?.paramValue == 1 /* configure is done start/reset */ && !DoneDelivering));
         }
         
         // The module flags feed these computed properties, so each one is re-announced for its
         // bindings to re-read.
         NotifyPropertyChanged(nameof(FoundDeliveryModuleText));
         NotifyPropertyChanged(nameof(FetalPresentation));
         NotifyPropertyChanged(nameof(FetalPosition));
         NotifyPropertyChanged(nameof(CorrectModuleInstalledText));
         NotifyPropertyChanged(nameof(HasCorrectModule));
         NotifyPropertyChanged(nameof(DeliveryModuleInstalled));
         NotifyPropertyChanged(nameof(HelpInstallButtonText));
         NotifyPropertyChanged(nameof(VisibleView));
         NotifyPropertyChanged(nameof(HasBloodTank));
         NotifyPropertyChanged(nameof(LidIsClosed));
      }


      #region Visible Views

      /// <summary>
      /// Which GUI is visible? use the results to show different GUI
      /// It basically defines the state
      /// </summary>
      public VisibleViewEnum VisibleView {
         // Order matters: the first matching branch wins. Example for the master: ready false and
         // performed 0 gives a module screen. Ready true, performed 0 and lid closed gives
         // ConfirmedButNotPerformed. Performed 1 with the clock at 0 gives EditStartResume.
         get {
            if (ObsaVex.SessionManager.get().isMasterClient())
            {
               // The configuration is not yet marked ready and has not failed. If
               // clientConfigReadyDoc is null, "null == false" is false, so this branch is
               // skipped.
               if (clientConfigReadyDoc?.paramValue == false && clientConfigPerformedDoc?.paramValue != -1)
               {
                  CanGoBack = true;
                  CanClose = true;
                  if (HasCorrectModule) {
                     WindowWidth = 800;
                     return VisibleViewEnum.CorrectModuleButNotConfirmed;                     
                  }
                  WindowWidth = 800;
                  return VisibleViewEnum.WrongModule;
               }
               
               // This covers performed values of 0, -1 or a missing parameter. From here on the
               // back button stays hidden and the lid decides the screen.
               if (clientConfigPerformedDoc?.paramValue != 1)
               {
                  CanGoBack = false;
                  if (LidIsClosed)
                  {
                     CanClose = false;
                     WindowWidth = 800;
                     return VisibleViewEnum.ConfirmedButNotPerformed;
                  }
                  CanClose = true;
                  WindowWidth = 500;
                  return VisibleViewEnum.LidOpenBeforeBabyDelivered;
               }

               // Configuration is performed and the simulation clock has not advanced, so the user
               // can start or edit regardless of the lid.
               if (centiSeconds?.paramValue == 0) {
                  CanGoBack = false;
                  CanClose = true;
                  WindowWidth = 800;
                  return VisibleViewEnum.EditStartResume;
               }
               
               
               // The session has started and the lid is open.
               if (!LidIsClosed)
               {
                  CanGoBack = false;
                  CanClose = true;

                  // DeliveryModuleIsInHomePosition returns true, so this condition reduces to
                  // !DoneDelivering.
                  if (!DoneDelivering || !DeliveryModuleIsInHomePosition)
                  {
                     // With NO_PRESENTATION there is no baby to wait for, so the code falls
                     // through to EditStartResume.
                     if (fetalPresentationDoc?.paramValue != FetalPresentationEnumToString(FetalPresentationEnum.NO_PRESENTATION))
                     {
                        WindowWidth = 500;
                        return VisibleViewEnum.LidOpenBeforeBabyDelivered;
                     }
                  }
                  WindowWidth = 800;
                  return VisibleViewEnum.EditStartResume;
               }
            }
            else
            {
               CanGoBack = false;
               // A secondary client only waits for the master. If centiSeconds is null, "null ==
               // 0" is false, so it shows LidOpenBeforeBabyDelivered.
               if (centiSeconds?.paramValue == 0)
               {
                  CanClose = false;
                  WindowWidth = 700;
                  return VisibleViewEnum.SecondaryIAMasterNotDone;
               }
               else
               {
                  CanClose = true;
                  WindowWidth = 500;
                  return VisibleViewEnum.LidOpenBeforeBabyDelivered;
               }

            }
            // This is reached by the master when performed is 1, the clock is non-zero or missing,
            // and the lid is closed. CanGoBack and CanClose keep their values from the previous
            // evaluation.
            return VisibleViewEnum.NotVisible;
         }
      }

      /// <summary>
      /// Window size depending on view
      /// </summary>
      private int windowWidth = 800;
      /// <summary>
      /// Written by the VisibleView getter to 800, 700 or 500 depending on the chosen screen. It
      /// notifies only on change.
      /// </summary>
      public int WindowWidth
      {
         get => windowWidth;
         set {
            if (windowWidth != value)
            {
               windowWidth = value;
               NotifyPropertyChanged("WindowWidth");
            }
         }
      }


      #endregion

      #region State

      /// <summary>
      /// A missing clock parameter makes this false.
      /// </summary>
      public bool HasStartedSession => centiSeconds?.paramValue > 0;
      public bool DeliveryModuleInstalled => hasCephalicDeliveryModule || hasBreechDeliveryModule;
      public bool DeliveryModuleIsInHomePosition => true;
      /// <summary>
      /// True once the delivery has been seen active at some point (the latched
      /// hasADMBeenDelivering) and is no longer active. A new target presentation clears the latch
      /// and makes this false again.
      /// </summary>
      public bool DoneDelivering => hasADMBeenDelivering && !isDeliveringDoc.paramValue;

      /// <summary>
      /// This compares the resource display strings. Example: target BREECH with only a cephalic
      /// module gives the breech text versus the cephalic text, so false. NO_PRESENTATION accepts
      /// any module, or none. When both modules are reported, FoundDeliveryModuleText echoes the
      /// wanted text, so the result is true.
      /// </summary>
      public bool HasCorrectModule => WantedDeliveryModuleText == FoundDeliveryModuleText || fetalPresentationDoc.paramValue == "NO_PRESENTATION";
      public string FetalPresentation => fetalPresentationDoc?.paramValue;
      public string FetalPosition => fetalPositionDoc?.paramValue;

      /// <summary>
      /// A missing parameter reads as 0 minutes.
      /// </summary>
      public int CtgHistoryLength_Minutes => ctgHistoryLength_Minutes == null ? 0 : ctgHistoryLength_Minutes.paramValue;

      /// <summary>
      /// "NotUsed" maps to the custom-preset key. Any other value becomes "CtgPreset_" plus the
      /// value with colons replaced by underscores, so "A:B" gives "CtgPreset_A_B". A null value
      /// concatenates to just "CtgPreset_".
      /// </summary>
      public string EFM_Preset => efmPreset?.paramValue == "NotUsed" ? "CtgPreset_Custom".Translate(postProcessText: false, dontAddMissingString: true) : ("CtgPreset_" + efmPreset?.paramValue?.Replace(":", "_")).Translate(postProcessText: false, dontAddMissingString: true);      
      
      /// <summary>
      /// The capability model is queried on every read. The result changes only when
      /// NotifyPropertyChanged is raised for it, as in UpdateGUIDueToFeatureChange.
      /// </summary>
      public bool HasBloodTank => Zalrevel.ManikinCapabilitiesHelper.ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.DG2_BLEEDING_AMOUNT_1000_ML, ObsaVex.SessionManager.get().ManikinType);

      #endregion
      #region Strings

      public string WantedDeliveryModuleText {
         get {
            // An unrecognised value falls back to the same text as UNSET.
            switch (fetalPresentationDoc.paramValue)
            {
               case "CEPHALIC":
                  return Properties.Resources.BirthingMode_IsCephalic_Text;
               case "BREECH":
                  return Properties.Resources.BirthingMode_IsBreech_Text;
               case "NO_PRESENTATION":
                  return Properties.Resources.BirthingMode_IsNoPresentation_Text;
               case "UNSET":
                  return Properties.Resources.BirthingMode_IsUnset_Text;
               case "LEGACY_SHOULDER_DYSTOCIA":
                  return Properties.Resources.BirthingMode_IsLegacyShoulderDystocia_Text;
               default:
                  return Properties.Resources.BirthingMode_IsUnset_Text;
            }
         }
      }

      public string FoundDeliveryModuleText
      {
         get {
            // With both modules reported, either presentation is served, so the wanted text is
            // echoed and HasCorrectModule matches.
            if (hasCephalicDeliveryModule && hasBreechDeliveryModule)
            {
               return WantedDeliveryModuleText;
            }

            if (hasCephalicDeliveryModule)
            {
               return Properties.Resources.BirthingMode_IsCephalic_Text;
            }

            if (hasBreechDeliveryModule)
            {
               return Properties.Resources.BirthingMode_IsBreech_Text;
            }

            // No module flags are set, so the no-module title is returned.
            return Properties.Resources.BirthingMode_NoModuleInstalledTitle;
         }
      }
      
      public string ProceedDeliveryModuleText => string.Format(Properties.Resources.ProceedDeliveryModuleFormat, WantedDeliveryModuleText);

      public string HelpInstallButtonText {
         get {
            // If any module is present, the button offers to change it rather than install one.
            if (hasCephalicDeliveryModule || hasBreechDeliveryModule) {
               return Properties.Resources.DeliveryModuleStatus_HelpMeChangeModule;
            }
            return Properties.Resources.DeliveryModuleStatus_HelpMeInstallModule;
         }
      }

      public string CorrectModuleInstalledText => string.Format(Properties.Resources.DeliveryModuleStatus_FoundDeliveryModuleFormat, FoundDeliveryModuleText);

      #endregion

      #region Logic

      #region helpers
      /// <summary>
      /// The lid must be closed, and either configuration is not yet ready or it has been
      /// performed. Example: lid closed, ready true and performed 0 gives false.
      /// </summary>
      public bool ConfirmButtonEnabled => LidIsClosed && (!clientConfigReadyDoc.paramValue || clientConfigPerformedDoc.paramValue == 1);
      #endregion


      /// <summary>
      /// Edit button is visible if manual parameter setting is allowed or automatic mode is off
      /// </summary>
      public bool EditButtonVisible {
         get {
            // While either parameter is unresolved, the button defaults to visible.
            if ((manualParameterSettingAllowed == null) || (autoMode == null))
            {
               return true;
            }
            // Visible when manual setting is explicitly YES, or when automatic mode is off.
            return (manualParameterSettingAllowed.paramValue == YesNoMaybeEnumToString(YesNoMaybeEnum.YES)) || !autoMode.paramValue;
         }
      }

      /// <summary>
      /// If EFM should show in a group beside
      /// </summary>
      public bool EFMHistoryVisible => ObsaVex.SessionManager.get().ManikinIsPregnant && centiSeconds?.paramValue == 0;

      /// <summary>
      /// If uterus settings should show in a group beside
      /// </summary>
      public bool UterusConfigVisible {
         // Only SimMom shows uterus settings. Before delivery is done they show only when there is
         // no fetal presentation; after delivery they always show.
         get {
            if (ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SimMom) {
               if (!DoneDelivering) {
                  return fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.NO_PRESENTATION);
               }
               return true;               
            }
            return false;
         }         
      }

      #endregion

      /// <summary>
      /// Use for determine view
      /// </summary>
      public bool LidIsClosed => birthCanalLidClosed?.paramValue ?? true;
      /// <summary>
      /// Use for UI icon visualization
      /// </summary>
      public bool ShowRotationInformation => fetalPositionDoc?.paramValue == FetalPositionEnumToString(FetalPositionEnum.BACKWARD_OBLIQUE_ANTERIOR_RIGHT) && ObsaVex.SessionManager.get().ManikinType == ManikinNameEnum.SimMom;
      
      
      /// <summary>
      /// Specify if preparation error is severe
      /// </summary>
      private bool isPreparationErrorSevere;
      /// <summary>
      /// Unlike the other setters, this one notifies on every assignment, even when the value is
      /// unchanged.
      /// </summary>
      public bool IsPreparationErrorSevere
      {
         get {
            return isPreparationErrorSevere;
         }
         set {
            isPreparationErrorSevere = value;
            NotifyPropertyChanged("IsPreparationErrorSevere");
         }
      }
      
      /// <summary>
      /// Which kind of preparation failure?
      /// </summary>
      public bool PreparationFailed => clientConfigPerformedDoc?.paramValue == -1;
      /// <summary>
      /// Reading this property raises notifications for LidIsClosed and ConfirmButtonEnabled as a
      /// side effect. The result is true only when the lid is closed and performed equals 1.
      /// </summary>
      public bool AllowedToClose
      {
         get {
            NotifyPropertyChanged("LidIsClosed");
            NotifyPropertyChanged("ConfirmButtonEnabled");
            return (LidIsClosed && clientConfigPerformedDoc.paramValue == 1);
         }
      }

      /// <summary>
      /// ShowWindow opens a window only after the pause parameter has been resolved.
      /// </summary>
      private bool CanShow => (paused != null);
      
      #region Methods


      /// <summary>
      /// These mirror server parameters and are assigned in SetupParameters. Fields filled with a
      /// direct cast throw on a type mismatch; the catch in SetupParameters logs this, and every
      /// field assigned after the failing step stays null.
      /// </summary>
      private NetParamLibCS.ParameterDocValue<bool> isDeliveringDoc;
      private NetParamLibCS.ParameterDocValue<string> fetalPresentationDoc;
      private NetParamLibCS.ParameterDocValue<string> fetalPositionDoc;
      private NetParamLibCS.ParameterDocValue<bool> birthCanalLidClosed;
      private NetParamLibCS.ParameterDocValue<bool> clientConfigReadyDoc;
      private NetParamLibCS.ParameterDocValue<int> clientConfigPerformedDoc;
      private NetParamLibCS.ParameterDocValue<string> manualParameterSettingAllowed;
      private NetParamLibCS.ParameterDocValue<string> efmPreset;
      private NetParamLibCS.ParameterDocValue<int> ctgHistoryLength_Minutes;
      private NetParamLibCS.ParameterVariableInteger centiSeconds;
      private NetParamLibCS.ParameterDocEventBool paused;
      private NetParamLibCS.ParameterDocEventBool autoMode;

      /// <summary>
      /// This is a latch. It is set whenever isDeliveringDoc reports true and cleared only when the
      /// target presentation changes to something other than UNSET.
      /// </summary>
      private bool hasADMBeenDelivering = false;
      /// <summary>
      /// Set only by UpdateGUIDueToFeatureChange from the reported hardware features.
      /// </summary>
      private bool hasCephalicDeliveryModule = false;
      private bool hasBreechDeliveryModule = false;

      private ISoundControl soundControl;
      /// <summary>
      /// Counts consecutive performed values of -1. A value of 1 resets it.
      /// </summary>
      private int preparationFailureCount = 0;

      /// <summary>
      /// Setup
      /// </summary>
      /// <param name="_commandHandler"></param>
      /// <param name="soundControl"></param>
      public ConfigStartOrEditViewModel(Action<CommandEnum> _commandHandler, ISoundControl soundControl)
      {
         // The handler and sound control are stored first. SetupParameters then assigns
         // fetalPositionDoc, which ClampFlag needs, so the attach call must come after it.
         this.soundControl = soundControl;
         commandHandler = _commandHandler;
         SetupParameters();
        
         ClampFlag.Instance.AttachFetalPosition(fetalPositionDoc);
      }
      /// <summary>
      /// Re-announces the state-dependent properties. Because VisibleView is among them, bindings
      /// re-evaluate it, which also updates CanGoBack, CanClose and WindowWidth.
      /// </summary>
      private void NotifyAll()
      {
         NotifyPropertyChanged("LidIsClosed");
         NotifyPropertyChanged("AllowedToClose");
         NotifyPropertyChanged("CanShow");
         NotifyPropertyChanged("ConfirmButtonEnabled");
         NotifyPropertyChanged("VisibleView");
         NotifyPropertyChanged("UterusConfigVisible");
         NotifyPropertyChanged("HasStartedSession");
         NotifyPropertyChanged("PreparationFailed");
         NotifyPropertyChanged("ShowRotationInformation");
         NotifyPropertyChanged("ShowClampToastOnSetup");
      }

      public override void SetupParameters()
      {
         // The base setup runs first, before this class creates its own mirrors.
         base.SetupParameters();
         ParameterMaker pm = ParameterMaker.sGet();
         try
         {
            isDeliveringDoc = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.DM6_IS_AUTH_DELIVERING), NetParamLibCS.ParameterType.DOC);
            if (isDeliveringDoc != null)
            {
               isDeliveringDoc.AddValueListener(new PropertyChangedEventHandler((object e, PropertyChangedEventArgs a) =>
               {
                  // "|=" keeps the latch set after delivering stops. That is what lets
                  // DoneDelivering become true.
                  hasADMBeenDelivering |= isDeliveringDoc.paramValue;
                  NotifyAll();
               }));

            }
            // The latch is seeded from the value present at setup, because the listener fires only
            // on later changes.
            hasADMBeenDelivering |= isDeliveringDoc.paramValue;
            fetalPresentationDoc = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.DM2_TARGET_FETAL_PRESENTATION), NetParamLibCS.ParameterType.DOC) as NetParamLibCS.ParameterDocValue<string>;
            if (fetalPresentationDoc != null)
            {
               fetalPresentationDoc.AddValueListener(new PropertyChangedEventHandler((object e, PropertyChangedEventArgs a) =>
               {
                  // Any target other than UNSET starts a new delivery, so the latch is cleared and
                  // DoneDelivering becomes false.
                  if (fetalPresentationDoc.paramValue != FetalPresentationEnumToString(FetalPresentationEnum.UNSET))
                  {
                     hasADMBeenDelivering = false;
                  }
                  NotifyAll();
               }));
            }

            fetalPositionDoc = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.DM3_TARGET_FETAL_POSITION), NetParamLibCS.ParameterType.DOC) as NetParamLibCS.ParameterDocValue<string>;
            if (fetalPositionDoc != null)
            {
               fetalPositionDoc.AddValueListener(new PropertyChangedEventHandler((object e, PropertyChangedEventArgs a) =>
               {
                  NotifyAll();
               }));
            }

            birthCanalLidClosed = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "birthCanalLidClosed", NetParamLibCS.ParameterType.DOC);
            if (birthCanalLidClosed != null)
            {
               birthCanalLidClosed.AddValueListener(new PropertyChangedEventHandler((object e, PropertyChangedEventArgs a) =>
               {
                  // Once the configuration is ready, an opened lid, or a closed lid while
                  // performed is still 0, opens the window if none is open. It then returns after
                  // a single NotifyAll.
                  if (clientConfigReadyDoc.paramValue)
                  {
                     if (!birthCanalLidClosed.paramValue || (birthCanalLidClosed.paramValue && clientConfigPerformedDoc.paramValue == 0))
                     {
                        if (configWindow == null)
                        {
                           ShowWindow();
                           NotifyAll();
                           return;
                        }
                     }                     
                  }

                  // A lid closed after a successful preparation hides an open window, but only
                  // while the view is LidOpenBeforeBabyDelivered or NotVisible. That path returns
                  // without NotifyAll. Evaluating VisibleView here also runs its setter side
                  // effects.
                  if (birthCanalLidClosed.paramValue && clientConfigReadyDoc.paramValue && clientConfigPerformedDoc.paramValue == 1 && (VisibleView == VisibleViewEnum.LidOpenBeforeBabyDelivered || VisibleView == VisibleViewEnum.NotVisible))
                  {
                     if (configWindow != null)
                     {
                        HideWindow();
                        return;
                     }
                  }

                  NotifyAll();
               }));
            }
            
            // ClampFlag is initialised against the same parameter list before the configuration
            // documents are mirrored.
            ClampFlag.Instance.Initialize(pm, BirthingConstants.PARAMETERLISTNAME);
                        
            clientConfigReadyDoc = (NetParamLibCS.ParameterDocValue<bool>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigReady", NetParamLibCS.ParameterType.DOC);
            if (clientConfigReadyDoc != null)
            {
               clientConfigReadyDoc.AddValueListener(new PropertyChangedEventHandler((a, b) =>
               {
                  NotifyAll();
               }));

            }

            clientConfigPerformedDoc = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigPerformed", NetParamLibCS.ParameterType.DOC);
            if (clientConfigPerformedDoc != null)
            {
               clientConfigPerformedDoc.AddValueListener(new PropertyChangedEventHandler((a, b) =>
               {

                  // 0 clears severity. -1 increments the failure count and marks the error severe
                  // from the second consecutive failure. 1 resets the count but leaves severity
                  // unchanged until a 0 arrives. Example: -1 then -1 gives count 2, severe; a
                  // following 1 sets count 0 and severity stays true.
                  switch (clientConfigPerformedDoc.paramValue)
                  {
                     case 0:
                        IsPreparationErrorSevere = false;
                        break;
                     case -1:
                        preparationFailureCount++;
                        IsPreparationErrorSevere = preparationFailureCount > 1;
                        break;
                     case 1:
                        preparationFailureCount = 0;
                        break;                        
                  }
                  
                  NotifyAll();
               }));
            }
            manualParameterSettingAllowed = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "SAPS_ManualParameterSettingAllowed", NetParamLibCS.ParameterType.DOC);
            if (manualParameterSettingAllowed != null)
            {
               // Only EditButtonVisible depends on this parameter, so a full NotifyAll is not
               // needed.
               manualParameterSettingAllowed.AddValueListener(new PropertyChangedEventHandler((e, a) =>
               {
                  NotifyPropertyChanged("EditButtonVisible");
               }));
            }
            ctgHistoryLength_Minutes = (NetParamLibCS.ParameterDocValue<int>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.CTG_HISTORY_LENGTH_IN_MINUTES), NetParamLibCS.ParameterType.DOC);
            if (ctgHistoryLength_Minutes != null)
            {
               ctgHistoryLength_Minutes.AddValueListener(new PropertyChangedEventHandler((a, b) =>
               {
                  NotifyPropertyChanged("CtgHistoryLength_Minutes");
               }));
            }
            efmPreset = (NetParamLibCS.ParameterDocValue<string>)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, AllResponsesEnumToString(AllResponsesEnum.CTG_1_PRESET), NetParamLibCS.ParameterType.DOC);
            if (efmPreset != null)
            {
               efmPreset.AddValueListener(new PropertyChangedEventHandler((a, b) =>
               {
                  NotifyPropertyChanged("EFM_Preset");
               }));
            }
            autoMode = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "Enable automatic mode", NetParamLibCS.ParameterType.DOC);
            if (autoMode != null)
            {
               autoMode.AddValueListener(new PropertyChangedEventHandler((e, a) =>
               {
                  NotifyPropertyChanged("EditButtonVisible");
               }));
            }

            // No listener is attached to the clock, so properties that read it refresh only when
            // some other notification re-evaluates them.
            centiSeconds = pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "centiSeconds", NetParamLibCS.ParameterType.VAR) as NetParamLibCS.ParameterVariableInteger;

            paused = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "Pause Simulation", NetParamLibCS.ParameterType.DOC);
            if (paused != null)
            {
               paused.AddValueListener(new PropertyChangedEventHandler((e, a) =>
               {
                  // When the simulation is unpaused, the window is closed through CloseEvent and
                  // the application is brought to the foreground. Both happen only if something
                  // has subscribed.
                  if (paused?.paramValue == false)
                  {
                     if (CloseEvent != null)
                     {
                        CloseEvent();
                        WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
                     }
                  }
               }));
            }

            // This mirror comes from the session's parameter list, not the birthing list. The
            // direct call publishes the initial connectivity state, because the listener only
            // reports later changes.
            linkboxConnected = (NetParamLibCS.ParameterDocEventBool)pm.createServerMirrorParameter(ObsaVex.SessionManager.ParameterListName, "MM linkboxConnected", NetParamLibCS.ParameterType.DOC);
            linkboxConnected.AddValueListener(new PropertyChangedEventHandler(LinkBoxConnectedChangedFromServer));
            LinkBoxConnectedChangedFromServer(null, null);
         }
         catch (Exception eee)
         {
            // Any failure is logged and swallowed, so construction continues with whatever fields
            // were assigned before the exception.
            Log.Info($"Error in {nameof(ConfigStartOrEditViewModel)}.{nameof(SetupParameters)}: {eee}");
         }
      }



      #endregion
      #region Show and Hide
      public bool IsVisible => configWindow?.IsVisible ?? false;


      public bool ShowWindow()
      {
         // When preparation is still 0, the code marks the configuration ready automatically if
         // the hardware has no delivery system, or if the target is NO_PRESENTATION and that
         // feature is supported. Virtual manikins and SimMan3G types are also confirmed, and
         // performed is set to 1 locally.
         if (clientConfigPerformedDoc?.paramValue == 0)
         {
            if (!ManikinCapabilitiesModel.get().HasHwFeatureGroup(SimulatorFeaturesEnum.DELIVERY_MODULE_SYSTEM) || 
                ( ManikinCapabilitiesModel.get().HasFeature(AllResponsesEnum.DM2_TARGET_FETAL_PRESENTATION, SessionManager.get().ManikinType) && 
                  fetalPresentationDoc.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.NO_PRESENTATION)))
            {
               SessionManager.get().SetConfigReady();
               if (SessionManager.get().IsVirtualManikin || SessionManager.get().ManikinType.ToString().Contains("SimMan3G"))
               {
                  // This runs the same action as the confirm button: it clears ClampFlag, calls
                  // SetConfigReady again, and for virtual manikins schedules performed = 1 after
                  // three seconds.
                  ConfirmInstallationCommand.Execute(null);
                  clientConfigPerformedDoc.paramValue = 1;
               }
            }
         }

         // A window is created only on the UI thread and after pause has been resolved. If one
         // already exists, true is returned without creating another.
         if (CanShow && System.Windows.Application.Current.Dispatcher.CheckAccess())
         {
            if (configWindow == null)
            {
               // The callback clears the reference so the next ShowWindow builds a new window, and
               // it tells the owner that the window closed.
               configWindow = new ConfigStartOrEditWindow(this, new Action(() =>
               {
                  // This will trigger when window closes from api for example
                  configWindow = null;
                  commandHandler?.Invoke(CommandEnum.WindowClosed);
               }), LleapEventHubHandler.LleapEventHubHandlerService.Instance(null));
               // The stored owner geometry is applied before Show, so the window appears in place.
               MoveConfigWindow();
               // The main control is hidden when the window appears and shown again after 1000 ms
               // by a dispatcher timer.
               ShowMainControl = false;
               configWindow.Show();
               DelayAction(1000, new Action(() =>
               {
                  ShowMainControl = true;
               }));
            }
            return true;
         }
         return false;
      }

      public bool ShowMainControl
      {
         get => showMainControl;
         set {
            showMainControl = value;
            NotifyPropertyChanged("ShowMainControl");
         }
      }
      bool showMainControl;

      /// <summary>
      /// This is a one-shot DispatcherTimer. The action runs on the dispatcher thread at the first
      /// tick, and the timer then stops.
      /// </summary>
      private static void DelayAction(int millisecond, Action action)
      {
         var timer = new DispatcherTimer();
         timer.Tick += delegate
         {
            action();
				timer.Stop();
         };

         timer.Interval = TimeSpan.FromMilliseconds(millisecond);
         timer.Start();
      }

      /// <summary>
      /// The last owner and geometry passed to MoveWindow are kept here, so a window created later
      /// can be placed the same way.
      /// </summary>
      System.Windows.Window owner;
      int parentLeft;
      int parentTop;
      int parentWidth;
      int parentHeight;
      /// <summary>
      /// Stores the geometry and applies it at once if a window exists. Otherwise ShowWindow
      /// applies it on creation.
      /// </summary>
      public void MoveWindow(System.Windows.Window _owner, int left, int top, int width, int height)
      {
         owner = _owner;
         parentLeft = left;
         parentTop = top;
         parentWidth = width;
         parentHeight = height;
         MoveConfigWindow();
      }

      private void MoveConfigWindow()
      {
         if (configWindow != null)
         {
            configWindow.Owner = owner;
            configWindow.Left = parentLeft;
            configWindow.Top = parentTop;
            configWindow.Width = parentWidth;
            configWindow.Height = parentHeight;
         }
      }


      /// <summary>
      /// The reference is dropped after hiding, so the next ShowWindow creates a fresh window
      /// instead of reusing this one.
      /// </summary>
      public void HideWindow()
      {
         configWindow?.Hide();
         configWindow = null;
      }
      /// <summary>
      /// A null value means no window is open. ShowWindow, the lid listener and HideWindow all test
      /// or reset this field.
      /// </summary>
      private ConfigStartOrEditWindow configWindow;
      #endregion

      #region Connectivity

      /// <summary>
      /// check if linkbox is connected and set in scenario
      /// </summary>
      public bool IsSimulatorConnected
      {
         get {
            // A physical manikin whose linkbox is not reported as connected counts as connected
            // only if its type name contains "SimMan3G". Example: a physical SimMom with the
            // linkbox false gives false. A virtual manikin always gives true.
            if (!(linkboxConnected?.paramValue ?? false) && !SessionManager.get().IsVirtualManikin) 
            {               
               return SessionManager.get().ManikinType.ToString().Contains("SimMan3G");
            }
            return true;
         }
      }
      private NetParamLibCS.ParameterDocEventBool linkboxConnected;

      /// <summary>
      /// Called when the server reports that the Linkbox connectivity changed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      private void LinkBoxConnectedChangedFromServer(object sender, EventArgs args)
      {
         // The getter reads the parameter directly, so only a notification is needed.
         NotifyPropertyChanged("IsSimulatorConnected");
      }
      #endregion

      #region ICommands
      /// <summary>
      /// Show instructions, skip button shown
      /// </summary>
      public System.Windows.Input.ICommand ShowHowCommand
      {
         get {
            // Every read returns a new command. A parameter equal to the string "True" is passed
            // to the guide as true. The guide's view model is disposed once the modal dialog
            // returns.
            return new RelayCommand(new Action<object>((param) =>
            {
               using (var birthingSetupGuideViewModel = new BirthingSetupGuideViewModel(param as string == "True"))
               {
                  var window = new BirthingSetupGuideWindow(birthingSetupGuideViewModel, LleapEventHubHandler.LleapEventHubHandlerService.Instance(null))
                  {
                     Owner = configWindow
                  };
                  window.ShowDialog();
               }
            }));
         }
      }
      public System.Windows.Input.ICommand ConfirmInstallationCommand
      {
         get {
            return new RelayCommand(new Action<object>((o) =>
            {               
               // The clamp flag is cleared and the configuration is marked ready. For a virtual
               // manikin, performed is set to 1 after a three-second background wait, marshalled
               // back to the UI thread because the parameter is touched from the dispatcher.
               ClampFlag.Set(false);                              
               SessionManager.get().SetConfigReady();
               if (SessionManager.get().IsVirtualManikin)
               {
                  Task.Run(() =>
                  {
                     Thread.Sleep(3000);
                     System.Windows.Application.Current.Dispatcher.Invoke(() => {

                        clientConfigPerformedDoc.paramValue = 1;
                     });
                  });                  
               }
            }));
         }
      }
      public System.Windows.Input.ICommand CloseCommand
      {
         get {
            return new RelayCommand(o =>
            {
               // Closes only when a subscriber exists. No command is sent to the handler here.
               if (CloseEvent != null)
               {
                  CloseEvent();
               }
            });
         }
      }

      /// <summary>
      /// Called when the repeat button is pressed
      /// Setup conditions so that a preparation failure can be repeated
      /// </summary>
      public System.Windows.Input.ICommand PrepareAgainCommand
      {
         get
         {
            return new RelayCommand((o) =>
            {
               // Resetting performed to 0 fires its listener, which clears the severe flag. The
               // clamp flag is raised again. With NO_PRESENTATION, confirmation runs straight away
               // because there is no module to install.
               clientConfigPerformedDoc.paramValue = 0;
               ClampFlag.Set(true);               
               if (fetalPresentationDoc.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.NO_PRESENTATION))
               {
                  ConfirmInstallationCommand.Execute(null);
               }
            });
         }
      }

      /// <summary>
      /// Called when the user wants to go back
      /// Stop current event loop and go back to start new session
      /// </summary>
      public System.Windows.Input.ICommand BackCommand
      {
         get
         {
            return new RelayCommand(o =>
            {
               // Going back is honoured only on the two pre-confirmation screens; in any other
               // view the command does nothing. Reading VisibleView here also runs its setter side
               // effects.
               switch (VisibleView)
               {
                  case VisibleViewEnum.CorrectModuleButNotConfirmed:
                  case VisibleViewEnum.WrongModule:
                     CloseEvent?.Invoke();
                     commandHandler?.Invoke(CommandEnum.StartNewSession);
                     break;
               }
            });
         }
      }

      /// <summary>
      /// Called when the Start session button is pressed
      /// </summary>
      public System.Windows.Input.ICommand StartSessionCommand {
         get {
            return new RelayCommand(o =>
            {
               // The window is closed before the handler is told to start or resume, and the
               // application is then brought to the front.
               CloseEvent?.Invoke();
               commandHandler?.Invoke(CommandEnum.StartOrResume);
               WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
            });
         }
      }
      /// <summary>
      /// Called when the Start New Session button is pressed
      /// </summary>
      public System.Windows.Input.ICommand StartNewSessionCommand
      {
         get {
            return new RelayCommand(o =>
            {
               // Closes the window and asks the handler for a new session, without forcing the
               // application to the foreground.
               CloseEvent?.Invoke();
               commandHandler?.Invoke(CommandEnum.StartNewSession);
            });
         }
      }


      /// <summary>
      /// Called when the user wants to edit parameters before starting
      /// </summary>
      public System.Windows.Input.ICommand EditBeforeStartCommand
      {
         get {
            return new RelayCommand(o =>
            {
               // Closes the window, then hands control to the handler for parameter editing and
               // brings the application forward.
               CloseEvent?.Invoke();
               commandHandler?.Invoke(CommandEnum.EditBeforeStart);
               WindowHelper.ForceAppForeground(Process.GetCurrentProcess());
            });
         }
      }

      /// <summary>
      /// Called when the user wants to edit EFM
      /// Show a new winodw with parameters
      /// </summary>
      public System.Windows.Input.ICommand EditEFMCommand
      {
         get
         {
            return new RelayCommand(o =>
            {
               // Opens a modal EFM history editor with a new CTG library model and the sound
               // control passed at construction.
               var editEFM = new EFMHistoryWindow(new EFMHistory_VM(new CtgLibraryViewModel(), soundControl), LleapEventHubHandler.LleapEventHubHandlerService.Instance(null));
               editEFM.ShowDialog();
               editEFM.Activate();
            });
         }
      }

      /// <summary>
      /// Show url command, for uterus bleeding issues, so we can open pdf
      /// </summary>
      static public System.Windows.Input.ICommand ShowURLCommand
      {
         get
         {
            return new RelayCommand(o =>
            {
               // Static, so it needs no instance state. It opens the uterus-bleeding guide URL and
               // passes the offline information text.
               HelpFileLauncher.ShowURL(Properties.Resources.BIRTH_SETUP_GUIDE_URL_UTERUS_BLEEDING, Properties.Resources.BIRTH_SETUP_GUIDE_UTERUS_BLEEDING_OFFLINE_INFO, null); 
            });            
         }
      }
      #endregion

      #region WindowCommunication

      /// <summary>
      /// Will be set with a dispose method
      /// called when window is closed for various reasons
      /// </summary>
      public event Action CloseEvent;
      /// <summary>
      /// Set once in the constructor. Every use is null-conditional, so a null handler simply drops
      /// the command.
      /// </summary>
      private Action<CommandEnum> commandHandler;

      public enum CommandEnum
      {
         /// <summary>
         /// These are the values passed to commandHandler. WindowClosed comes from the window's
         /// close callback; the others come from the start and back commands.
         /// </summary>
         StartOrResume, StartNewSession, RestartSession, EditBeforeStart, WindowClosed
      }

      public enum VisibleViewEnum
      {
         CorrectModuleButNotConfirmed, // We have initialized an ADM, but haven't set ready == false
         WrongModule, // We want X but found Y, wait for installed ... ADM, or ok if not needed
         LidOpenBeforeBabyDelivered, // We want X, module is OK, but we shouldn't start before the baby is delivered
         ConfirmedButNotPerformed, //  We confirmed, but not performed yet
         SecondaryIAMasterNotDone, // inactive client and master is configuring
         EditStartResume, // config is performed, but simulation is not started yet
         NotVisible //  If you want to just hide the window we have the others
      }
      #endregion
   }
}
