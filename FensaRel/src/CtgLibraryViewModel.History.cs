using System;
using System.ComponentModel;

namespace FensaRel
{
    public partial class CtgLibraryViewModel
    {
        /// <summary>
        /// Raised when the instructor changes a selection or a value in the library (not when the
        /// simulation sends one), so a preview made from it can be made again.
        /// </summary>
        public event Action SettingsUpdated;

        private void NotifySettingsUpdated(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectedCombinedPreset):
                case nameof(SelectedFhrPreset):
                case nameof(SelectedBvPreset):
                case nameof(SelectedUaPreset):
                case nameof(SelectedUaTonus):
                    if (!incomingDocChange)
                        SettingsUpdated?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// A generated EFM history starts from no pattern: every selection goes to its "none"
        /// entry; the baselines stay as the simulation has them.
        /// </summary>
        public void InitStartValuesForHistory()
        {
            SelectedCombinedPreset = _noCombined;
            SelectedFhrPreset = _noFHR;
            SelectedBvPreset = _noBV;
            SelectedUaPreset = _noUA;
        }

        /// <summary>Removes the combined presets from the library; only "None" stays, selected.</summary>
        public void ClearCombinedPresets()
        {
            _combinedPresets.Clear();
            _combinedPresets.Add(_noCombined);
            SelectedCombinedPreset = _noCombined;
        }
    }
}
