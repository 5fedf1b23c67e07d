/*
 * Backs the ADM setup dialog by loading a CTG pattern library and mirroring the library's selected
 * uterine-activity preset. At construction it also reads the deliver-in-X-contractions count and
 * the continuous-pushing flag from local server-mirror parameters. Changing the preset or the
 * count recomputes timeLeft, which is the first phase's UaInterval multiplied by the count, shown
 * as MinutesLeft and SecondsLeft. OK and Cancel close the dialog by raising RequestClose with true
 * or false. OK is enabled only while the selected preset's Id differs from "Not in labor", and the
 * preset setter re-queries that state through the cached OK command.
 */
using CtgGUI;
using ObsaVex;
using Zalrevel.ScenarioFileLib;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;
using NetParamLibCS;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using SapsCommonResources;
using NetClientLib;
namespace FensaRel
{
    public class CtgSetupADM_VM : Base_VM
    {
        private string title;
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Created together with the view model and owned by it. The constructor calls
        /// SetupParameters on it and subscribes to its PropertyChanged event.
        /// </summary>
        CtgLibraryViewModel library = new CtgLibraryViewModel();
        /// <summary>
        /// Total seconds until delivery, which MinutesLeft and SecondsLeft split by 60. It is 0
        /// when the preset has no positive UaDuration.
        /// </summary>
        int timeLeft = 0;
        int _deliverInXContractions = 5;
        bool _continuousPushing = false;
        CtgLibraryPattern _selectedUaPreset = null;
        bool isDelivering = false;
        bool shoulderDystocia = false;

        bool isAssistedMode = false;                
        /// <summary>
        /// Cached so the preset setter can raise CanExecuteChanged on the same instance the view
        /// binds to. It stays null until OKCommand is first read, and until then the setter skips
        /// the raise.
        /// </summary>
        RelayCommand _okCmd = null;

        public CtgSetupADM_VM()
        {
            Title = GUITranslations.DialogTitle_SetupADM;
            library.SetupParameters();
            library.PropertyChanged += Library_PropertyChanged;
            // Goes through the setter so timeLeft is computed for the initial preset. At that
            // point the count is still the default 5; the assignment below recomputes timeLeft
            // only if the stored count differs.
            SelectedUaPreset = library.SelectedUaPreset;

            var deliverParam = (ParameterDocValue<int>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pregnant.DeliverInXContractions", ParameterType.Local);
            DeliverInXContractions = deliverParam.paramValue;

            // The stored count is assigned first and then replaced by 5 when it is 0 or above
            // 1000. For example, a stored 1500 ends at 5, while a stored 12 is kept.
            if (deliverParam.paramValue > 1000 || deliverParam.paramValue == 0)
            {
                DeliverInXContractions = 5;
            }

            var continousPushingParam = (ParameterDocValue<bool>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "Zalrevel.Response.Pregnant.ContinuousPushing", ParameterType.Local);
            // Only a true value is copied, so a false parameter leaves ContinuousPushing at its
            // default false without raising a notification.
            if (continousPushingParam.paramValue)
            {
                ContinuousPushing = true;
            }
        }


        void Library_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedUaPreset")
            {
                SelectedUaPreset = library.SelectedUaPreset;
            }
        }

        public event Action<bool> RequestClose;
        void NotifyRequestClose(bool ok)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list, even if a handler unsubscribes in between.
            var evt = RequestClose;
            if (evt != null)
            {
                evt(ok);
            }
        }

        void UpdateTimeLeft()
        {
            // With no preset or no pattern, timeLeft keeps its previous value and no change
            // notification is raised.
            if (SelectedUaPreset == null || SelectedUaPreset.Pattern == null)
            {
                return;
            }
            var pattern = SelectedUaPreset.Pattern;
            int interval = 0;
            int duration = 0;

            // Only the first phase's parameters are read, so a pattern needs at least one phase.
            // Values go through int.Parse, which throws on non-numeric text.
            foreach (var param in pattern.PhaseCol[0].ParamCol)
            {
                if (param.Id == "UaInterval")
                {
                    interval = int.Parse(param.PrimitiveValue);
                }
                else if (param.Id == "UaDuration")
                {
                    duration = int.Parse(param.PrimitiveValue);
                }
            }
            // Example: UaInterval 180, UaDuration 60 and 5 contractions give 900, shown as 15
            // minutes and 0 seconds. A missing or zero UaDuration gives 0 whatever the interval.
            if (duration > 0)
            {
                timeLeft = interval * DeliverInXContractions;
            }
            else
            {
                timeLeft = 0;
            }


            //Notify properties
            NotifyPropertyChanged(() => MinutesLeft);
            NotifyPropertyChanged(() => SecondsLeft);
        }

        public int MinutesLeft
        {
            get
            {
                return timeLeft / 60;
            }
        }

        public int SecondsLeft
        {
            get
            {
                return timeLeft % 60;
            }
        }

        /// <summary>
        /// Resolved once for the class and shared by the parameter lookups in every constructor
        /// call.
        /// </summary>
        static String ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        public bool ContinuousPushing
        {
            get
            {
                return _continuousPushing;
            }
            set
            {
                if (_continuousPushing != value)
                {
                    _continuousPushing = value;
                    NotifyPropertyChanged(() => ContinuousPushing);
                }
            }
        }

        public CtgLibraryViewModel Library
        {
            get
            {
                return library;
            }
        }
        public CtgLibraryPattern SelectedUaPreset
        {
            get
            {
                return _selectedUaPreset;
            }
            set
            {
                // There is no equality check here, so every assignment notifies the view,
                // recomputes the time and re-queries the OK command, even when the same preset is
                // set again.
                _selectedUaPreset = value;
                NotifyPropertyChanged(() => SelectedUaPreset);

                //Update time left to give birth
                UpdateTimeLeft();

                if (_okCmd != null)
                {
                    _okCmd.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsDelivering
        {
            get { return isDelivering; }
            set
            {
                isDelivering = value;
                NotifyPropertyChanged("IsDelivering");
            }
        }
        public int DeliverInXContractions
        {
            get
            {
                return _deliverInXContractions;
            }
            set
            {
                // The time is recomputed only when the count actually changes.
                if (_deliverInXContractions != value)
                {
                    _deliverInXContractions = value;
                    NotifyPropertyChanged("DeliverInXContractions");
                    UpdateTimeLeft();
                }
            }
        }
        public bool ShoulderDystocia
        {
            get { return shoulderDystocia; }
            set
            {
                shoulderDystocia = value;
                NotifyPropertyChanged("ShoulderDystocia");
            }
        }


        public bool IsAssistedMode
        {
            get { return isAssistedMode; }
            set
            {
                isAssistedMode = value;
                NotifyPropertyChanged("IsAssistedMode");
                // IsNotAssistedMode is derived from the same field, so it must be notified here as
                // well, or bindings to it would go stale.
                NotifyPropertyChanged("IsNotAssistedMode");
            }
        }
        public bool IsNotAssistedMode
        {
            get { return !isAssistedMode; }
        }

        void CancelExecute()
        {
            NotifyRequestClose(false);
        }

        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on every read and has no CanExecute, so Cancel is always
                // enabled.
                return new RelayCommand(o =>
                {
                    CancelExecute();
                });
            }
        }


        bool CanOKExecute()
        {
            // Assumes a preset is selected, since it reads the Id without a null check.
            return SelectedUaPreset.Id != "Not in labor";
        }

        void OKExecute()
        {
            NotifyRequestClose(true);
        }

        public ICommand OKCommand
        {
            get
            {
                // Built once so that RaiseCanExecuteChanged in the preset setter reaches the
                // instance the view holds.
                if (_okCmd == null)
                {
                    _okCmd = new RelayCommand(o =>
                    {
                        OKExecute();
                    },

                    o => CanOKExecute());
                }
                return _okCmd;
            }
        }







    }
}
