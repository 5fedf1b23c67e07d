using System.Collections.Generic;
using CtgStreaming;

namespace FensaRel.Ctg
{
    /// <summary>
    /// A CTG graph that previews patterns: the patterns (CtgPatternType XML) and baseline values
    /// it is given are played from time 0 for the given length into its own preview data.
    /// </summary>
    public class CtgPreviewMonitor_VM : CtgBase_VM
    {
        private readonly CtgPreviewData _data = new CtgPreviewData();
        private List<string> _patterns = new List<string>();
        private int _length;

        public CtgPreviewMonitor_VM()
        {
            CtgDisplay.CtgData = _data;
        }

        public CtgGraph_VM CtgDisplay { get; } = new CtgGraph_VM();

        /// <param name="values">Baselines and other values by parameter id, or null.</param>
        /// <param name="length">Preview length in ms.</param>
        public void ApplyPreviewPatterns(List<string> patterns, Dictionary<string, string> values, int length)
        {
            _patterns = patterns;
            _length = length;
            if (values != null)
            {
                foreach (var kv in values)
                    _data.SetValue(kv.Key, kv.Value);
            }
            RecreateData();
        }

        /// <summary>Generates the preview again (after a size change of the graph).</summary>
        public void RecreateData()
        {
            _data.Generate(_patterns, _length);
            CtgDisplay.Reset(_length);
            NotifyPropertyChanged("CtgDisplay");
        }
    }
}
