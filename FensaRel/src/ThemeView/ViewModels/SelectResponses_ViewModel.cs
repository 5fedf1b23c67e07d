/*
 * Shows a modal dialog where the user ticks a subset of scenario responses. The constructor
 * filters the incoming status dictionary into a sorted list of unchecked ResponseChoice items. The
 * view binds to that list and to four commands, and OK and Cancel both go through RequestClose,
 * which CreateDialog wires to set the window's DialogResult and close it. CreateDialog returns the
 * view model, with its checked items, only when the dialog ended with true.
 */
using Lleap.Ui.Base.Tools;
using Zalrevel.ManikinCapabilitiesHelper;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.ThemeView.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SapsCommonResources;
using NetClientLib;

namespace FensaRel.ThemeView.ViewModels
{
    public class SelectResponses_ViewModel : Base_VM
    {
        /// <summary>
        /// Adds a bindable checked flag to a response status so the list can show one checkbox per
        /// response.
        /// </summary>
        public class ResponseChoice : CreateNewState_ViewModel.ResponseStatus
        {
            private bool _isChecked;
            public bool IsChecked
            {
                get { return _isChecked; }
                // Raises the change notification on every set, even when the value is unchanged,
                // so bound checkboxes follow SelectAllAction and SelectNoneAction.
                set { _isChecked = value; NotifyPropertyChanged(() => IsChecked); }
            }

            public ResponseChoice()
            { }

            /// <summary>
            /// Response, value and default value go to the base status; only the checked flag is
            /// held here.
            /// </summary>
            public ResponseChoice(AllResponsesEnum aResponse, bool isChecked, string aValue, string aDefaultValue)
                : base(aResponse, aValue, aDefaultValue)
            {
                IsChecked = isChecked;
            }
        }


        // This method is created on use-cases where wide resizes cannot be done on the FormConsoleApplicationBase
        public static SelectResponses_ViewModel CreateDialog(Dictionary<AllResponsesEnum, CreateNewState_ViewModel.ResponseStatus> statusList, SelectResponses_ViewModel vm = null, bool includeAllResponses = false)
        {

            var v = new SelectResponses_View(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService.Instance(null)); // Not using SessionManager since we get another instance on this use-cases

            // A view model passed in by the caller is reused as is and keeps its checked items;
            // otherwise a new one is built from statusList.
            if (vm == null)
            {
                vm = new SelectResponses_ViewModel(statusList, includeAllResponses);
            }
            v.DataContext = vm;
            v.Width = 650;
            // RequestClose is attached here rather than in the constructor, so OK and Cancel close
            // this particular window, and the DialogResult they set becomes the value ShowDialog
            // returns.
            vm.RequestClose = new Action<bool>(a => { v.DialogResult = a; v.Close(); });
            v.Topmost = true;
            // ShowDialog blocks until the window closes; a false or unset result makes the method
            // return null.
            var resp = v.ShowDialog();
            if (resp == true)
            {
                return vm;
            }
            return null;
        }

        /// <summary>
        /// Only the dictionary values are read, so keys are ignored, and every choice starts
        /// unchecked.
        /// </summary>
        public SelectResponses_ViewModel(Dictionary<AllResponsesEnum, CreateNewState_ViewModel.ResponseStatus> list, bool includeAllResponses = false)
        {
            ParameterList = new List<ResponseChoice>();
            foreach (CreateNewState_ViewModel.ResponseStatus ps in list.Values)
            {
                AllResponsesEnum response = ps.Response;

                switch (response)
                {
                    case AllResponsesEnum.CTGBraxtonHicksPattern:
                    case AllResponsesEnum.CTGFetalMovementPattern:
                    case AllResponsesEnum.CTGTocoTime:
                    case AllResponsesEnum.CTGVEStatus:
                    case AllResponsesEnum.CTGVEdilatation:
                    case AllResponsesEnum.CTGVEeffacement:
                        // Skip odd responses
                        // Reduce scope, until we are sure we support them in theme view.
                        break;
                    default:
                        // Outside the skipped CTG cases, a response is kept when the capabilities
                        // model marks it as an action response, when its status is normal, or when
                        // includeAllResponses is true; a response that is neither an action
                        // response nor normal appears only when includeAllResponses is true.
                        if (ManikinCapabilitiesModel.get().IsActionResponse(ps.Response) || ps.IsNormal || includeAllResponses)
                        {
                            // add all the action responses as disabled response, they mave have a value but we cannot change this in themeview
                            ParameterList.Add(new ResponseChoice(ps.Response, false, ps.Value, ps.DefaultValue));
                        }
                        break;
                }
            }
            // Orders the choices by DisplayName using string.CompareTo, a culture-sensitive
            // comparison.
            ParameterList.Sort(delegate (ResponseChoice a, ResponseChoice b) { return a.DisplayName.CompareTo(b.DisplayName); });

        }

        public List<ResponseChoice> ParameterList { get; set; }

        /// <summary>
        /// Set by CreateDialog; while it is null, OK and Cancel do nothing.
        /// </summary>
        public Action<bool> RequestClose { get; set; }

        private void CloseAction(bool result)
        {
            if (RequestClose != null)
            {
                RequestClose(result);
            }
        }

        void OkAction()
        {
            CloseAction(true);
        }

        void CancelAction()
        {
            CloseAction(false);
        }

        /// <summary>
        /// Checks every listed choice; each IsChecked set notifies the view.
        /// </summary>
        void SelectAllAction()
        {
            foreach (ResponseChoice r in ParameterList)
            {
                r.IsChecked = true;
            }
        }

        void SelectNoneAction()
        {
            foreach (ResponseChoice r in ParameterList)
            {
                r.IsChecked = false;
            }
        }

        # region Commands
        /// <summary>
        /// Each command field starts null and is created on the first read of its property, so
        /// later reads return the same instance.
        /// </summary>
        private RelayCommand okCommand;
        private RelayCommand cancelCommand;
        private RelayCommand seletAllCommand;
        private RelayCommand seletNoneCommand;

        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new RelayCommand(p => OkAction());
                }
                return okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(p => CancelAction());
                }
                return cancelCommand;
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (seletAllCommand == null)
                {
                    seletAllCommand = new RelayCommand(p => SelectAllAction());
                }
                return seletAllCommand;
            }
        }

        public ICommand SelectNoneCommand
        {
            get
            {
                if (seletNoneCommand == null)
                {
                    seletNoneCommand = new RelayCommand(p => SelectNoneAction());
                }
                return seletNoneCommand;
            }
        }
        #endregion
    }
}
