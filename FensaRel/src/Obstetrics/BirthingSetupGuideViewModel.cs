/*
 * View model for the guide window that tells the user which birthing module and abdomen lid state
 * the manikin needs. It mirrors three server parameters from the "CL" list: fetal presentation,
 * lid closed, and the optional-features event. Each change to them reruns NotifyAll, which
 * rebuilds Title and SubTitle. NotifyAll also raises CloseEvent once the lid is closed and the
 * fitted module matches the presentation. The hardware feature list comes from
 * ManikinCapabilitiesModel. The view listens to CloseEvent and HideEvent, and Dispose detaches the
 * parameter listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows.Input;

using FensaRel.Framework;
using LLEAP.ScenarioCloud;
using NetClientLib;
using NetParamLibCS;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Properties;

namespace FensaRel.Obstetrics
{
    public class BirthingSetupGuideViewModel : Base_VM, IDisposable
    {
        public event Action CloseEvent, HideEvent;

        /// <summary>
        /// Null until the first feature query, and a null list is read as "no module fitted".
        /// </summary>
        List<SimulatorFeaturesEnum> features;

        string title;
        string subTitle;
        /// <summary>
        /// Chooses between the "waiting for module" texts and the "help the baby" texts in
        /// NotifyAll.
        /// </summary>
        bool waitForRightModule = false;

        ParameterDocValue<string> fetalPresentationDoc;
        ParameterDocValue<bool> birthCanalLidClosed;
        ParameterDocEvent optionalFeaturesUpdated;

        public bool CanGoBack
        {
            get { return false; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }
        public string SubTitle
        {
            get { return subTitle; }
            set
            {
                subTitle = value;
                NotifyPropertyChanged("SubTitle");
            }
        }
        public bool WaitForRightModule
        {
            get { return waitForRightModule; }
            set
            {
                waitForRightModule = value;
                NotifyPropertyChanged("WaitForRightModule");   
          }
        }

        /// <summary>
        /// Each get builds a new RelayCommand. When nothing is subscribed to CloseEvent, running
        /// the command does nothing.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    if (CloseEvent != null)
                    {
                        CloseEvent();
                    }
                });
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return CloseCommand;
            }
        }

        public ICommand ShowURLCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Opens the cephalic guide for cephalic presentations. Every other value,
                    // including breech and a missing parameter, opens the breech guide and its
                    // offline text.
                    HelpFileLauncher.ShowURL(ShowCephalicHelp ? Properties.Resources.BIRTH_SETUP_GUIDE_URL_CEPHALIC : Properties.Resources.BIRTH_SETUP_GUIDE_URL_BREECH,
                        ShowCephalicHelp ? Properties.Resources.BIRTH_SETUP_GUIDE_CEPHALIC_OFFLINE_INFO : Properties.Resources.BIRTH_SETUP_GUIDE_BREECH_OFFLINE_INFO, null);
                });
            }
        }

        /// <summary>
        /// True only for Cephalic or TransverseTurnedCephalic, and false while the parameter is not
        /// mirrored.
        /// </summary>
        public bool ShowCephalicHelp
        {
            get
            {
                return fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.Cephalic) ||
                    fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.TransverseTurnedCephalic);
            }
        }

        public BirthingSetupGuideViewModel(bool waitForRightModule)
        {
            // Set before SetupParameters so that the first NotifyAll picks the right pair of
            // texts.
            WaitForRightModule = waitForRightModule;
            SetupParameters();
        }

        public void HideWindow()
        {
            HideEvent?.Invoke();
        }
        /// <summary>
        /// Runs on every parameter or feature change. It is recomputed from the current state, so
        /// the order in which events arrive does not matter.
        /// </summary>
        void NotifyAll()
        {
            if (WaitForRightModule)
            {
                Title = string.Format(Properties.Resources.BirthingSetupGuide_WaitingTitleFormat, GetFetalPresentationString());
                SubTitle = string.Format(Properties.Resources.BirthingSetupGuide_WaitingSubTitleFormat, GetPuckFeaturePresentationString(), GetLidStatusPresentationString());
            }
            else
            {
                Title = Properties.Resources.BirthingSetupGuide_HelpBabyTitle;
                SubTitle = Properties.Resources.BirthingSetupGuide_HelpBabySubTitle;
            }
            // Example: lid closed, presentation Breech and the features include BreechModule, so
            // the window closes. Lid closed, Cephalic presentation and only BreechModule fitted,
            // so it stays open. An open lid never closes it.
            if (birthCanalLidClosed?.paramValue ?? false)
            {
                bool fetalMatches = fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.Cephalic) ||
                    fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.TransverseTurnedCephalic);
                bool capabilityExists = features?.Contains(SimulatorFeaturesEnum.CephalicModule) ?? false;
                bool breechfetalMatches = fetalPresentationDoc?.paramValue == FetalPresentationEnumToString(FetalPresentationEnum.Breech);
                bool breechcapabilityExists = features?.Contains(SimulatorFeaturesEnum.BreechModule) ?? false;
                if ((breechfetalMatches && breechcapabilityExists) || (fetalMatches && capabilityExists))
                {
                    CloseCommand.Execute(null);
                }
            }
            // ShowCephalicHelp is computed, so bindings are told to read it again.
            NotifyPropertyChanged("ShowCephalicHelp");
        }

        string GetPuckFeaturePresentationString()
        {
            if (features != null)
            {
                // CephalicModule is checked first, so when both modules are reported the subtitle
                // names the cephalic one.
                if (features.Contains(SimulatorFeaturesEnum.CephalicModule))
                {
                    return Properties.Resources.BirthingSetupGuide_CephalicModule;
                }
                if (features.Contains(SimulatorFeaturesEnum.BreechModule))
                {
                    return Properties.Resources.BirthingSetupGuide_BreechModule;
                }
            }
            return Properties.Resources.BirthingSetupGuide_NoModule;
        }

        string GetLidStatusPresentationString()
        {
            if (birthCanalLidClosed?.paramValue ?? false)
            {
                return Properties.Resources.BirthingSetupGuide_AbdomenClosed;
            }
            return Properties.Resources.BirthingSetupGuide_AbdomenOpen;
        }

        string GetFetalPresentationString()
        {
            // A null or unknown value fails TryParse, which leaves the module name in the title
            // empty.
            if (Enum.TryParse(fetalPresentationDoc?.paramValue, out FetalPresentationEnum presentation))
            {
                if (presentation == FetalPresentationEnum.Breech)
                {
                    return Properties.Resources.BirthingSetupGuide_BreechModule;
                }
                if (presentation == FetalPresentationEnum.Cephalic || presentation == FetalPresentationEnum.TransverseTurnedCephalic)
                {
                    return Properties.Resources.BirthingSetupGuide_CephalicModule;
                }
            }
            return string.Empty;
        }

        public void UpdateGUIDueToFeatureChange(List<SimulatorFeaturesEnum> features)
        {
            this.features = features;
            NotifyAll();
        }

        /// <summary>
        /// The presentation parameter is taken with "as", so a type mismatch leaves it null. The
        /// lid and event parameters are cast directly and throw instead. Any exception in the block
        /// is logged, and the rest is skipped, including the first NotifyAll.
        /// </summary>
        public override void SetupParameters()
        {
            ParameterMaker pm = ParameterMaker.sGet();
            string paramListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");
            try
            {
                fetalPresentationDoc = pm.createServerMirrorParameter(paramListName, AllResponsesEnumToString(AllResponsesEnum.TcpFormMainFetalPresentationCOMBO), ParameterType.ReadDeviceReadAppWrite) as ParameterDocValue<string>;
                fetalPresentationDoc?.AddValueListener(NotificationPropertyChanged);
                birthCanalLidClosed = (ParameterDocValue<bool>)pm.createServerMirrorParameter(paramListName, "birthCanalLidClosed", ParameterType.ReadDeviceReadAppWrite);
                birthCanalLidClosed?.AddValueListener(NotificationPropertyChanged);

                optionalFeaturesUpdated = (ParameterDocEvent)pm.createServerMirrorParameter(paramListName, "optionalFeaturesUpdated", ParameterType.ReadDeviceReadAppWrite);
                optionalFeaturesUpdated.AddEventListener(OptionalFeaturesUpdated);
                // Loads the current feature list straight away instead of waiting for the first
                // features-updated event.
                OptionalFeaturesUpdated(null, null);

                NotifyAll();
            }
            catch (Exception e)
            {
                Log.Info(string.Format("Error in {0}.{1}: {2}", nameof(BirthingSetupGuideViewModel), nameof(SetupParameters), e));
            }
        }

        private void NotificationPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            NotifyAll();
        }

        private void OptionalFeaturesUpdated(object sender, PropertyChangedEventArgs args)
        {
            // Asks the capabilities model which hardware feature groups the manikin reports.
            // NotifyAll then compares these against the presentation.
            List<SimulatorFeaturesEnum> featureList = ManikinCapabilitiesModel.get().GetHwFeatureGroups();
            UpdateGUIDueToFeatureChange(featureList);
        }

        /// <summary>
        /// Each listener is removed and its field is set to null, so a second call finds nothing to
        /// do. After this, ShowCephalicHelp reads false.
        /// </summary>
        public void Dispose()
        {
            if (fetalPresentationDoc != null)
            {
                fetalPresentationDoc.RemoveValueListener(NotificationPropertyChanged);
                fetalPresentationDoc = null;
            }

            if (birthCanalLidClosed != null)
            {
                birthCanalLidClosed.RemoveValueListener(NotificationPropertyChanged);
                birthCanalLidClosed = null;
            }

            if (optionalFeaturesUpdated != null)
            {
                optionalFeaturesUpdated.RemoveEventListener(OptionalFeaturesUpdated);
                optionalFeaturesUpdated = null;
            }
        }
    }
}
