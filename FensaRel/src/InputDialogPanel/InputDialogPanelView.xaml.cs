/*
 * Embeds the input dialog in a panel control. On the server event "Session Ready For Start", the
 * panel view model replaces its InputDialog_VM with a new one, sets up that model's parameters,
 * and calls the view's Update with hide=true through the delegate the view passed in.
 * Update(false) makes the model process the current dialog XML and makes the embedded
 * InputDialog_View visible only when that left non-empty data. The layout and size handlers force
 * extra relayouts of the embedded view.
 */
using CommonResourcesWPF;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Bases.Converters;
using Lleap.Ui.Base.Bases.Logic;
using Lleap.Ui.Base.Bases.UserControls;
using Lleap.Ui.Base.Tools;
using Microsoft.Win32;
using NetClientConnectionLib;
using NetClientLib;
using NetDataLib;
using NetParamLibCS;
using OwconDefinition;
using SimulatorCloudWPF.CloudHelpers;
using SimulatorService;
using SimulatorService.DataClasses;
using SimulatorService.SimulatorChanges;
using SimulatorService.Tools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using UnifiedLogLib;
using FensaRel.InputDialog;
using ObsaVex;

namespace FensaRel.InputDialogPanel
{
    /// <summary>
    /// Owns the InputDialog_VM for the panel; a new one is created on each session start.
    /// </summary>
    public class InputDialogPanelViewModel : Base_VM
    {
        protected InputDialog_VM _inputDialogViewModel;

        private ParameterDocEvent startSessionEvent;
        private Action TriggerNeedAttention;
        private Action<bool> TriggerUpdate;

        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        public InputDialog_VM InputDialogViewModel
        {
            get
            {
                return _inputDialogViewModel;
            }
            set
            {
                _inputDialogViewModel = value;
                this.NotifyPropertyChanged(() => InputDialogViewModel);
            }
        }


        /// <summary>
        /// Both delegates come from the view: its TriggerNeedAttention and its Update method.
        /// </summary>
        public InputDialogPanelViewModel(Action triggerNeedAttention, Action<bool> triggerUpdate)
        {
            TriggerNeedAttention = triggerNeedAttention;
            TriggerUpdate = triggerUpdate;
        }

        /// <summary>
        /// If the parameter is not a ParameterDocEvent, the "as" cast yields null and registering
        /// the listener throws. That exception, like any thrown during creation, is reported, and
        /// session starts are then never handled.
        /// </summary>
        public void SetupParameters()
        {
            ParameterMaker client = ParameterMaker.sGet();

            try
            {
                startSessionEvent = client.createServerMirrorParameter(ParameterListName, "Session Ready For Start", ParameterType.Normal) as ParameterDocEvent;
                startSessionEvent.AddEventListener(StartSessionEvent_Triggered);
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Drops the old model and forces two garbage collections before creating the new one,
        /// which has no panel callback. TriggerUpdate(true) then collapses the embedded view until
        /// Update(false) is called.
        /// </summary>
        private void StartSessionEvent_Triggered(object sender, PropertyChangedEventArgs e)
        {
            if (InputDialogViewModel != null)
            {
                InputDialogViewModel = null;
                GC.Collect();
                GC.Collect();
            }
            InputDialogViewModel = new InputDialog_VM();
            InputDialogViewModel.SetupParameters();
            TriggerUpdate(true);
        }
    }



    public partial class InputDialogPanelView : LleapBaseSpecialIotUserControl, IGenericWPFUserControl, INeedAttentionInterface
    {
        private InputDialogPanelViewModel model;

        public InputDialogPanelViewModel Model
        {
            get
            {
                return model;
            }
        }

        public InputDialogPanelView()
        {
            // The model is created before InitializeComponent so its delegates are in place; the
            // embedded view starts collapsed.
            model = new InputDialogPanelViewModel(TriggerNeedAttention, Update);
            InitializeComponent();
            DataContext = model;
            this.InputView.Visibility = Visibility.Collapsed;
        }

        public InputDialog_View InputView
        {
            get
            {
                return indlg;
            }
        }
        /// <summary>
        /// hide=false expects the session-start handler to have created InputDialogViewModel. It
        /// re-runs the dialog handler as if configuration had just completed and shows the view
        /// only when LatestData is non-empty. hide=true only collapses the view.
        /// </summary>
        public void Update(bool hide = false)
        {
            if (!hide)
            {
                Model.InputDialogViewModel.ClientConfigChanged(SessionManager.ConfigPerformedStatus.ConfigCompleted);
                this.InputView.ViewUpdatedInsidePanel();
                if(!String.IsNullOrEmpty(Model.InputDialogViewModel.LatestData))
                    this.InputView.Visibility = Visibility.Visible;
            }
            else
            {
                this.InputView.Visibility = Visibility.Collapsed;
            }            
        }


        public void PrepareToClose()
        {
        }

        public void SetPaused(bool paused)
        {
            // While paused, the whole control is disabled.
            IsEnabled = !paused;
        }


        public void VisibilityChanged(bool visible)
        {
        }

        public void SetupParameters()
        {
            model.SetupParameters();

        }

        public void UpdateGUIFromCapabilities()
        {
        }


        public event NeedAttentionHandler NeedAttention;

        public void TriggerNeedAttention()
        {
            if (NeedAttention != null)
            {
                NeedAttentionArgs args = new NeedAttentionArgs();
                // SetPropertyEvenIfSelected is set to false for every attention request.
                args.SetPropertyEvenIfSelected = false;
                NeedAttention(this, args);
            }
        }
        
        /// <summary>
        /// Never reset, so the extra relayouts happen only on the first qualifying layout passes in
        /// the control's lifetime: passes 1 and 2 relayout, and pass 3 onward does nothing.
        /// </summary>
        int layoutUpdatedCount = 0;

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // We need to be called the css/javascript to resize the browser otherwise we get horizontal scrollbar wich I don't know how to disable for WPFbrowser.
            // We do this up to two times by calling UpdateLayout
            if (Model.InputDialogViewModel != null && Model.InputDialogViewModel.LatestData != null)
            {
                layoutUpdatedCount = layoutUpdatedCount + 1;
                if (layoutUpdatedCount < 3)
                {
                    indlg.UpdateLayout();
                }
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The outer control is laid out first, then the embedded dialog.
            this.UpdateLayout();
            this.indlg.UpdateLayout();
        }

    }
}
