/*
 * Shows the manikin and PC connection status view in a pane, with parameter setup and visibility
 * handled by the shared Manikin_PC_StatusManager. If the view implements INeedAttentionInterface,
 * its NeedAttention event is routed to the pane's own handler. Closing stops the manager's client
 * info polling.
 */
using FensaRel.Manikin_PC_Status;
using FensaRel;
using ObsaVex;
using NetClientLib;
using System.Windows;
using System.Windows.Forms;


namespace InstructorApplication
{
	class ConnectionsStatusPane : PaneBase, IParameterContainer, IPaneContent
	{
		ConnectionsStatus content;

		public object Content { get { return content; } }

		public ConnectionsStatusPane()
		{
			content = new ConnectionsStatus();
			ContentId = "ConnectionsStatus";

			INeedAttentionInterface nai = content as INeedAttentionInterface;
			if (nai != null) nai.NeedAttention += new NeedAttentionHandler(this.NeedAttentionEventHandler);
		}

		public void ConnectionObtained(INetClient con)
		{
		}

		protected override void VisibilityChanged(bool isVisible)
		{
			ParameterVisibilityGroupManager.Get<Manikin_PC_StatusManager>(Manikin_PC_StatusManager.Instance).parmeterContainerSharedVisibilityChanged(this, isVisible);
		}

		public void SetupParameters()
		{
			Manikin_PC_StatusManager.Instance.SetupParameters();
		}

		public void SetPaused(bool paused)
		{
			content.IsEnabled = !paused;
		}

		public void PrepareToClose()
		{
			Manikin_PC_StatusManager.Instance.StopClientInfoPoll();
		}

		public void UpdateGUIFromCapabilities()
		{
			return;
		}
		public override void UpdateGUILock()
		{
			// Each lock update leaves this pane unlocked, whatever the base class would decide.
			IsGUILocked = false;
		}
	}
}
