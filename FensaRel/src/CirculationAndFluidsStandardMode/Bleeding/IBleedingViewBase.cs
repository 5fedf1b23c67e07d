/*
 * Contract a bleeding view implements: pausing, plus two GUI refresh calls.
 */
namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding
{
	public interface IBleedingViewBase
	{
		void SetPaused(bool paused);
		void UpdateGUIFromCapabilities();
		void UpdateGUIDueToFeatureChange();
	}
}
