/*
 * Event payloads for ScenarioList_View: one carries the DirectoryEntry that was selected or
 * double-clicked, and the other carries whether compatible-manikin information was valid when
 * filtering finished.
 */
namespace FensaRel.LoginManagers
{
	//-------------------------------------------------------//
	public class SelectedItemEventArgs
	{
		//-------------------------------------------------------//
		public SelectedItemEventArgs(ObsaVex.DirectoryEntry directoryEntry)
		{
			// Stored as given; null is not rejected.
			DirectoryEntry = directoryEntry;
		}

		//-------------------------------------------------------//
		public ObsaVex.DirectoryEntry DirectoryEntry { get; private set; }
	}

	//-------------------------------------------------------//
	public class SetFilterEventArgs
	{
		//-------------------------------------------------------//
		public SetFilterEventArgs(bool compatibleManikinsInfoValid)
		{
            CompatibleManikinsInfoValid = compatibleManikinsInfoValid;
		}

		//-------------------------------------------------------//
		public bool CompatibleManikinsInfoValid { get; private set; }
	}
}
