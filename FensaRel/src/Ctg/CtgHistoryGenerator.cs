using System.Collections.Generic;
using System.Globalization;
using FensaRel;
using FensaRel.Ctg;

namespace CtgStreaming
{
    /// <summary>
    /// Part of the CtgStreaming library that works on the program's own CTG display and preset
    /// library, so it is built into FensaRel (CtgStreaming cannot reference FensaRel). It makes the
    /// history that the EFM history dialog previews: the patterns and baselines chosen in the
    /// library, played from time 0 for the chosen length, into the display's CtgPreviewData.
    /// </summary>
    public class CtgHistoryGenerator
    {
        readonly CtgGraph_VM _display;

        public CtgHistoryGenerator(CtgGraph_VM display)
        {
            _display = display;
        }

        /// <param name="length">History length in minutes.</param>
        public void UpdateHistoryPreview(int length, CtgLibraryViewModel library)
        {
            var data = _display.CtgData as CtgPreviewData;
            if (data == null)
                return;

            data.SetValue("FhrBaseline", library.FhrBaseline.Value.ToString(CultureInfo.InvariantCulture));
            data.SetValue("UaBaseline", library.UaTonus.Value.ToString(CultureInfo.InvariantCulture));

            // As ApplySelections sends them: a combined pattern alone, else each chosen one.
            var patterns = new List<string>();
            if (!string.IsNullOrEmpty(library.SelectedCombinedPreset?.Data))
                patterns.Add(library.SelectedCombinedPreset.Data);
            else
            {
                foreach (var preset in new[] { library.SelectedFhrPreset, library.SelectedBvPreset, library.SelectedUaPreset })
                {
                    if (!string.IsNullOrEmpty(preset?.Data))
                        patterns.Add(preset.Data);
                }
            }

            int lengthMs = length * 60000;
            data.Generate(patterns, lengthMs);
            _display.Reset(lengthMs);
        }
    }
}
