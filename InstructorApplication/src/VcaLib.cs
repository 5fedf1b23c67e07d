/*
 * Starts or attaches to a voice conference process, connects a VcaClient to it, and exposes the
 * speak, mute and online state for binding. SetupParameters subscribes to three parameter values
 * and then calls InitVca, which runs DelayHandler on a background worker. When the server host is
 * the simulation engine, the handler connects to a VCA that is already running. Otherwise it
 * launches the local executable and polls until a client reports online. On a link error
 * ErrorAtReceive waits for the process to exit and starts InitVca again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Zalrevel.Startup;
using ElteNoPublic.Tools;
using NetClientLib;
using NetDataLib;
using Log = ElteNoPublic.Tools.Log;
using NetParamLibCS;
using SapsCommonResources;
using System.ComponentModel;
using ObsaVex;

namespace InstructorApplication
{
	internal class VcaLib : ElteNoPublic.Tools.PropertyChangedBase, IDisposable
	{
		/// <summary>
		/// Each wait sleeps this many milliseconds. With 25 retries, the local branch waits up to
		/// about 25 s for the process to appear and up to about 25 s more to connect.
		/// </summary>
		private const int ShortConnectionWaitTime = 1000;
		private const int RetriesForAppToStart = 25;
		private const int RetriesForVcaApplicationResponseTimeout = 25;
		private const int MaximumWaitForVcaAppShutdown = 5;

		/// <summary>
		/// This stays null until a connection succeeds, and is replaced on every connection
		/// attempt. IsLocalVcaOnline reads it.
		/// </summary>
		private VcaClient _vca;
		private bool disposed;
		private BackgroundWorker worker;
		private bool manikinSpeakOpen;
		private bool manikinMuted;
		private ParameterDocValue<bool> manikinVcaChannelOnline;
		private ParameterDocValue<bool> manikinVcaLinkBoxOnline;
		private ParameterDocValue<bool> manikinVcaOnline;

		/// <summary>
		/// This is the process name polled with GetProcessesByName, so it must match the executable
		/// name without its extension.
		/// </summary>
		public string ApplicationName = "VoiceConferenceApplication";

		public VcaLib()
		{
		}

		public void Dispose()
		{
			// The flag is set first so that a later InitVca call, for example from ErrorAtReceive,
			// returns without starting a worker.
			disposed = true;

			if (_vca != null)
			{
				// The handler is detached before closing. If a link error were raised while
				// closing, it would otherwise reach ErrorAtReceive and start a reconnect.
				_vca.LinkError -= ErrorAtReceive;
				// The simulation-engine VCA was not launched by this class, so it is only
				// disconnected. The locally launched one is shut down.
				if (!UsingSimulationEngineVca)
				{
					_vca.Shutdown();
				}
				else
				{
					_vca.Disconnect();
				}
				_vca = null;
			}
		}

		/// <summary>
		/// This is true when the server host name equals the local Bonjour/alive name, ignoring
		/// case. It selects which branch DelayHandler and Dispose take.
		/// </summary>
		public bool UsingSimulationEngineVca => NetClientManager.sGet().getServerHostName().Equals(HostNameInfo.GetBonjourAndAliveDataName(), StringComparison.InvariantCultureIgnoreCase);
		
		private void InitVca()
		{
			if (disposed)
			{
				return;
			}

			// A new worker is created on every call. WorkerSupportsCancellation lets the
			// CancellationPending checks in DelayHandler end the work early.
			worker = new BackgroundWorker
			{
				WorkerSupportsCancellation = true
			};
			worker.DoWork += DelayHandler;
			worker.RunWorkerAsync();
		}

		private void DelayHandler(object sender, DoWorkEventArgs e)
		{
			ClientWarningManager.get().reportTrace("VcaLib: Init VCA");
			// After a link error the old client is still set, so its pipe is cleared before a new
			// client replaces it.
			if (_vca != null)
				_vca.ClearPipe();

			// If launching in simulation engine vca, that application is expected to be running
			if(UsingSimulationEngineVca)
			{
				// i is declared outside the loop, so i == 3 afterwards means all three attempts
				// failed. Each attempt polls the process list up to 5 times for 1 s before trying
				// a client, so the worst case is about 3 × 6 s = 18 s.
				int i;
				for (i = 0; i < 3; i++)
				{
					if ((sender as BackgroundWorker).CancellationPending)
					{
						e.Cancel = true;
						return;
					}

					// Wait for VCA to show up in the Process List
					for (int j = 0; j < 5 && Process.GetProcessesByName(ApplicationName).Length == 0; j++)
					{
						Log.Info("VCA not started yet");
						Thread.Sleep(ShortConnectionWaitTime);
					}

					_vca = new VcaClient();
					if (_vca.IsOnline == true)
					{
						break;
					}
					else
					{
						_vca.ClearPipe();
						_vca = null;
						Thread.Sleep(ShortConnectionWaitTime);
					}
				}

				if (i == 3)
				{
					ClientWarningManager.get().reportError("FailedToConnectToVCA");
					return;
				}

				if (_vca != null)
				{
					_vca.LinkError += ErrorAtReceive;
					_vca.MicOpenStatusCallback += OnMicOpenChanged;
					// The current desired speak state is pushed to the new client, so a reconnect
					// restores it.
					_vca.OpenMicToSpeaker(IsManikinSpeakOpen);
					this.NotifyPropertyChanged(() => IsLocalVcaOnline);
					this.NotifyPropertyChanged(() => CanToggleSpeak);
				}
			}
			else
			{
				// This is the standard procedure for starting an embedded VCA
				string hostname = NetClientManager.sGet().getServerHostName();
				string serverIp = NetClientManager.sGet().getServerAddress();

				string vcaPath = FolderManager.Get().GetVoiceApplicationDirectory();
				if (string.IsNullOrEmpty(vcaPath))
				{
					ClientWarningManager.get().reportError("VcaLib: CouldNotFindPathToVca");
					return;
				}
				vcaPath = Path.Combine(vcaPath, "VoiceConferenceApplication.exe");

				if (!File.Exists(vcaPath))
				{
					ClientWarningManager.get().reportError("VcaLib: PathToVcaIsWrong");
					return;
				}

				// The VCA is started minimized. The polling below waits for it to appear in the
				// process list and then for its pipe to answer.
				Process p = new Process
				{
					StartInfo =
					{
						FileName = vcaPath,
						Arguments = "FilePipe=vcaControlPipe LivePipe=vcaLivePipe",
						WindowStyle = ProcessWindowStyle.Minimized
					}
				};

				p.Start();

				int i;
				for (i = 0; i < RetriesForAppToStart; i++)
				{
					if ((sender as BackgroundWorker).CancellationPending)
					{
						e.Cancel = true;
						return;
					}

					// Wait for VCA to show up in the Process List
					if(Process.GetProcessesByName(ApplicationName).Length > 0)
					{
						break;
					}
					else
					{
						Thread.Sleep(ShortConnectionWaitTime);
					}
				}

				// Reaching the limit means no break happened, so the process never appeared.
				if (i >= RetriesForAppToStart)
				{
					ClientWarningManager.get().reportError("VcaLib: FailedToStartVCA");
					return;
				}

				for (i = 0; i < RetriesForVcaApplicationResponseTimeout; i++)
				{
					if ((sender as BackgroundWorker).CancellationPending)
					{
						e.Cancel = true;
						return;
					}

					ClientWarningManager.get().reportTrace($"VcaLib: Connection attempt {i}");
					_vca = new VcaClient();
					// The callback is attached before the online check and removed on failure, so
					// discarded clients keep no handler.
					_vca.MicOpenStatusCallback += OnMicOpenChanged;					
					if (_vca.IsOnline == false)
					{
						_vca.MicOpenStatusCallback -= OnMicOpenChanged;
						_vca.ClearPipe();
						_vca = null;
						Thread.Sleep(ShortConnectionWaitTime);
					}
					else
					{
						_vca.LinkError += ErrorAtReceive;
						_vca.SetupAsIA(hostname, serverIp);
						_vca.OpenMicToSpeaker(IsManikinSpeakOpen);
						this.NotifyPropertyChanged(() => IsLocalVcaOnline);
						this.NotifyPropertyChanged(() => CanToggleSpeak);
						ClientWarningManager.get().reportTrace($"VcaLib: Connected in attempt {i}");
						break;
					}
				}

				if (i >= RetriesForVcaApplicationResponseTimeout)
				{
					ClientWarningManager.get().reportError("VcaLib: FailedToConnectToVCA");
					return;
				}
			}
		}

		// Setup parameters in paramDoc to observe
		public void SetupParameters()
		{
			// The three parameter fields stay null until this method runs, so the IsManikin*
			// properties and CanToggleSpeak must not be read before it is called.
			ParameterLib.Assign(out manikinVcaOnline, "Zalrevel.Control.Vca.ManikinOnline", () => ManikinVcaOnlineChanged());
			ParameterLib.Assign(out manikinVcaChannelOnline, "Zalrevel.Control.Vca.ManikinChannelOnline", () => ManikinVcaChannelOnlineChanged());
			ParameterLib.Assign(out manikinVcaLinkBoxOnline, "Zalrevel.Control.Vca.LinkBoxOnline", () => ManikinVcaLinkBoxOnlineChanged());
			
			InitVca();
		}

		/// <summary>
		/// Notifications are raised first so bindings re-read IsLocalVcaOnline and CanToggleSpeak
		/// right away. The loop then sleeps at most 5 times, about 5 s, and InitVca runs whether or
		/// not the process has exited.
		/// </summary>
		private void ErrorAtReceive(string obj)
		{
			this.NotifyPropertyChanged(() => IsLocalVcaOnline);
			this.NotifyPropertyChanged(() => CanToggleSpeak);

			if (!StartupLib.IsAboutToShutDown)
			{
				ClientWarningManager.get().reportTrace("VcaLib: Pipe lost, start wait for complete shutdown of VCA");
				int count = MaximumWaitForVcaAppShutdown;
				while (Process.GetProcessesByName(ApplicationName).Length != 0)
				{
					Thread.Sleep(ShortConnectionWaitTime);
					count--;
					if (count == 0)
					{
						break;
					}
				}

				ClientWarningManager.get().reportTrace("VcaLib: Finished wait. VCA should have been shutdown by now");
				InitVca();
			}
		}

		/// <summary>
		/// The field is set directly rather than through IsManikinSpeakOpen, so a status reported
		/// by the VCA is not sent back to it through OpenMicToSpeaker.
		/// </summary>
		protected void OnMicOpenChanged(bool speakOpen)
		{
			manikinSpeakOpen = speakOpen;
			this.NotifyPropertyChanged(() => IsManikinSpeakOpen);
			this.NotifyPropertyChanged(() => CanToggleSpeak);
		}

		public bool IsManikinSpeakOpen
		{
			get
			{
				return manikinSpeakOpen;
			}

			set
			{
				// The change is sent to the VCA only when the value differs. With no client, only
				// the field changes, and the next connection applies it.
				if (manikinSpeakOpen != value)
				{
					manikinSpeakOpen = value;
					if (_vca != null)
					{
						_vca.OpenMicToSpeaker(manikinSpeakOpen);
					}
					this.NotifyPropertyChanged(() => IsManikinSpeakOpen);
					this.NotifyPropertyChanged(() => CanToggleSpeak);
				}
			}
		}

		public void ToggleSpeak()
		{
			IsManikinSpeakOpen = !IsManikinSpeakOpen;
		}

		/// <summary>
		/// All three flags must be true. The link box state plays no part.
		/// </summary>
		public bool CanToggleSpeak => IsManikinVcaChannelOnline && IsLocalVcaOnline && IsManikinVcaOnline;

		public bool IsManikinMuted
		{
			get
			{
				return manikinMuted;
			}

			set
			{
				// There is no equality check here, so every assignment reaches the client and
				// raises a notification.
				manikinMuted = value;
				if (_vca != null)
				{
					_vca.SetManikinMuted(value);
				}

				this.NotifyPropertyChanged(() => IsManikinMuted);
			}
		}

		public void SetMuteManikin(bool mute)
		{
			IsManikinMuted = mute;
		}

		public bool IsManikinVcaChannelOnline => manikinVcaChannelOnline.paramValue;

		private void ManikinVcaChannelOnlineChanged()
		{
			this.NotifyPropertyChanged(() => CanToggleSpeak);
			this.NotifyPropertyChanged(() => IsManikinVcaChannelOnline);
		}

		public bool IsManikinVcaLinkBoxOnline => manikinVcaLinkBoxOnline.paramValue;

		private void ManikinVcaLinkBoxOnlineChanged()
		{
			this.NotifyPropertyChanged(() => IsManikinVcaLinkBoxOnline);
		}

		public bool IsManikinVcaOnline => manikinVcaOnline.paramValue;

		private void ManikinVcaOnlineChanged()
		{
			this.NotifyPropertyChanged(() => CanToggleSpeak);
			this.NotifyPropertyChanged(() => IsManikinVcaOnline);
		}

		/// <summary>
		/// This is false while no client is connected.
		/// </summary>
		public bool IsLocalVcaOnline => _vca?.IsOnline ?? false;
	}
}
