/*
 * Lifecycle contract for WPF user controls: setup, pause, close preparation, refresh, visibility.
 */
namespace FensaRel
{
	public interface IGenericWPFUserControl
	{
		void SetupParameters();
		void SetPaused(bool paused);
		void PrepareToClose();
		void UpdateGUIFromCapabilities();
		void VisibilityChanged(bool isVisible);
	}
}
