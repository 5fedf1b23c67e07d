/*
 * Hosts a user control that, outside design mode, creates a ScenarioInformation_ViewModel as its
 * data context in the constructor. SetScenarioInformationFromFile can be called from any thread:
 * it first moves onto the control's dispatcher thread with a blocking Invoke. It then scrolls
 * ScenarioScroller to the top and hands all arguments to the view model, returning the view
 * model's boolean result.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Lleap.Ui.Base.Bases.UserControls;
using ObsaVex;
using Lleap.Ui.Base;
using Lleap.Ui.Base.Helper;
using SapsCommonResources;
using UnifiedLogLib;
using UnifiedTools_CS;

namespace FensaRel.LoginManagers
{
    /// <summary>
    /// Interaction logic for ScenarioInformation_View
    /// </summary>
    public partial class ScenarioInformation_View : LleapBaseUserControl
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="ScenarioInformation_View"/> class.
        /// </summary>
        public ScenarioInformation_View()
        {
            InitializeComponent();

            // Only load datacontext when not in designmode since the Designer will die otherwise
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DataContext = new ScenarioInformation_ViewModel();
            }

        }

        #endregion



        public bool SetScenarioInformationFromFile(string name, string path, string manikinTypeName, int executerVersion, DirectoryEntryLockEnum lockedState,
                                                        Window aOwnerWnd, System.Windows.Forms.Form aOwnerForm, Action<string> scenarioSelectionCallback)
        {
            // Off the UI thread, the method calls itself inside Dispatcher.Invoke, where this
            // thread check then passes. Invoke blocks until that call ends, so returnValue holds
            // its result by the time it is returned.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                // Force into the main thread
                bool returnValue = false;
                Dispatcher.Invoke(new Action(() =>
                {
                    returnValue = SetScenarioInformationFromFile(name, path, manikinTypeName, executerVersion, lockedState, aOwnerWnd, aOwnerForm, scenarioSelectionCallback);
                }));
                return returnValue;
            }

            ScenarioInformation_ViewModel viewModel = (DataContext as ScenarioInformation_ViewModel);

            // Resetting the scroll position first means the newly loaded scenario is shown from
            // its start.
            ScenarioScroller.ScrollToTop();

            return viewModel.SetScenarioInformationFromFile(name, path, manikinTypeName, executerVersion, lockedState, aOwnerWnd, aOwnerForm, scenarioSelectionCallback);
        }



    }
}
