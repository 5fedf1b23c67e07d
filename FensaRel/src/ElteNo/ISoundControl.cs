using System.Collections.Generic;
using FensaRel;

namespace ElteNo
{
    /// <summary>
    /// Contract for a control that exposes the synchronized sound list and the selected index to
    /// the rest of the UI.
    /// </summary>
    public interface ISoundControl
    {

        /// <summary>
        /// Raised when the list returned by GetSynchSounds changes, so any index held by a caller
        /// may no longer point at the same name.
        /// </summary>
        event System.Action SynchSoundListChangedEvent;
        /// <summary>
        /// Raised when the selected synchronized sound changes; SynchedSoundIndex is then expected
        /// to report the new index.
        /// </summary>
        event System.Action SynchSoundChangedEvent;

		/// <summary>
		/// Applies the synchronized sound index on the UI
		/// </summary>
		/// <param name="soundIndex">The synchronized sound index</param>
        void ApplySynchSoundIndex(int soundIndex);
		
		/// <summary>
		/// Enables (or disables) the synchronized sound usage on the UI
		/// </summary>
		/// <param name="enable">Enable synchronized sound usage</param>
		void EnableSynchSound(bool enable);
		
		/// <summary>
		/// Gets all synchronized sound names
		/// </summary>
		/// <returns>List of synchronized sound names</returns>
        List<string> GetSynchSounds();
		
		
		/// <summary>
		/// Returns the current synchronized sound index
		/// </summary>
        int SynchedSoundIndex { get; }

        /// <summary>
        /// Synchronized sound index used by deafult by delivery setup burst
        /// </summary>
        int DefaultSyncIndexForDeliverySetup { get; }

        /// <summary>
        /// Indicates if the synchronized sound usage is selected on the UI
        /// </summary>
		bool IsSynchSoundSelected { get; }
		
		/// <summary>
        /// Toggles the synchronized sound usage on the UI
        /// </summary>
        void ToggleSynchSoundUsage();
    }
}
