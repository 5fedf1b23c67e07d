/*
 * Modal window that pauses the simulation while it is open and reports, through a bindable
 * CanResumeSession flag, whether the session may be resumed. Three server-mirrored parameters feed
 * that flag, and each value change raises PropertyChanged so bindings re-read it. The resume
 * command restarts the simulation and then closes the window; the plain close command only closes
 * it.
 */
using FensaRel.Obstetrics;
using Lleap.Ui.Base.Bases.Windows;
using NetClientLib;
using NetParamLibCS;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
	public partial class BloodTankConfigurationWindow : LleapBaseWindow, INotifyPropertyChanged
	{
		private ParameterDocValue<bool> birthCanalLidClosed = null;

		private ParameterDocValue<int> clientConfigPerformedDoc = null;
		private ParameterDocValue<string> configADMDoc = null;

		public event PropertyChangedEventHandler PropertyChanged;

		public BloodTankConfigurationWindow(Lleap.EventHub.Handler.Services.LleapEventHubHandler.LleapEventHubHandlerService lleapEventHubHandlerService): base(lleapEventHubHandlerService) 
		{
			InitializeComponent();
			Owner = System.Windows.Application.Current.MainWindow;

			ParameterMaker maker = ParameterMaker.sGet();
			((ParameterDocEvent)(ParameterDocEventBool)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "Pause Simulation", ParameterType.EventParameterType)).TriggerEvent(null, null);

			birthCanalLidClosed = (ParameterDocValue<bool>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "birthCanalLidClosed", ParameterType.EventParameterType);

			if (birthCanalLidClosed != null)
			{
				// Each listener only re-announces CanResumeSession; the getter recomputes it from
				// the current parameter values.
				birthCanalLidClosed.AddValueListener((o, e) => OnPropertyChanged(nameof(CanResumeSession)));
			}

			clientConfigPerformedDoc = (ParameterDocValue<int>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, "ClientConfigPerformed", ParameterType.EventParameterType);
			if (clientConfigPerformedDoc != null)
			{
				clientConfigPerformedDoc.AddValueListener((o, e) => OnPropertyChanged(nameof(CanResumeSession)));
			}

			configADMDoc = (ParameterDocValue<string>)maker.createServerMirrorParameter(BirthingConstants.PARAMETERLISTNAME, Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumToString(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnum.FalseCPR), ParameterType.EventParameterType);			
			if (configADMDoc != null)
			{
				configADMDoc.AddValueListener((o, e) => OnPropertyChanged(nameof(CanResumeSession)));
			}

			// Pushes the starting value once, since no listener has fired yet.
			OnPropertyChanged(nameof(CanResumeSession));
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public ICommand CloseAndResumeCommand
		{
			get
			{
				// Each read of the property builds a new command object.
				return new LLEAP.ScenarioCloud.RelayCommand(o =>
				{
					try
					{
						// Queued on the application dispatcher, so the start event and Close run
						// later on the UI thread; the catch covers only queuing that work.
						System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
						{
							// The start event goes to the list named by the session manager for
							// "CL", not to the list the pause was sent to.
							string prefix = ObsaVex.SessionManager.GetApplicationParameterListName("CL");
							((ParameterDocEvent)(ParameterDocEventBool)ParameterMaker.sGet().createServerMirrorParameter(prefix, "Start Simulation", ParameterType.EventParameterType)).TriggerEvent(null, null);

							Close();
						}));
					}
					catch
					{
						LLEAP.ScenarioCloud.Log.Info("Error closing down window");
					}
				});
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				return new LLEAP.ScenarioCloud.RelayCommand(o =>
				{
					try
					{
						System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
						{
							Close();
						}));
					}
					catch
					{
						LLEAP.ScenarioCloud.Log.Info("Error closing down window");
					}
				});
			}
		}

		private void StartDragMove(object sender, MouseButtonEventArgs e)
		{
			// Only a press on a Border, Grid or TextBlock starts a drag, so presses on other
			// controls keep their own handling.
			if (e.MouseDevice.Target is Border || e.MouseDevice.Target is Grid || e.MouseDevice.Target is System.Windows.Controls.TextBlock)
			{
				DragMove();
			}
		}

		public bool IsConfigDone
		{
			get
			{
				// Needs configADMDoc to exist; then either its text equals the OccuputFrontLeft
				// string or the client flag is exactly 1. A null client doc compares as not equal
				// to 1, so it counts as not done.
				return this.configADMDoc != null && (configADMDoc.paramValue == Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnumToString(Zalrevel.ScenarioFileLib.Enumerations.FetalPresentationEnum.OccuputFrontLeft) || clientConfigPerformedDoc?.paramValue == 1);
			}
		}

		public bool IsAbdomenOpen
		{
			get
			{
				// Open only when the value is explicitly false; a missing parameter counts as
				// closed.
				return birthCanalLidClosed?.paramValue == false;
			}	
		}


		public bool CanResumeSession
		{
			// For example, with configuration done and the lid value true, this is true; if the
			// lid value becomes false, it turns false.
			get { return IsConfigDone && !IsAbdomenOpen; }
		}
	}
}
