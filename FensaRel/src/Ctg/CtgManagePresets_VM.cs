using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Zalrevel.ScenarioFileLib;
using SapsCommonResources;

namespace FensaRel.Ctg
{
    /// <summary>
    /// The CTG preset manager: lists the local, server and simulation patterns (CtgPatterns XML),
    /// previews the selected one, and lets the instructor add, edit, copy and delete local ones.
    /// LocalPatterns holds the local patterns as XML again, for the caller to store in
    /// CtgPresets.xml when the dialog closes.
    /// </summary>
    public class CtgManagePresets_VM : CtgBase_VM
    {
        public event Action RequestClose;

        private readonly int _previewLength;
        private readonly bool _isSimDesigner;
        private CtgPattern_VM _selected;

        /// <param name="previewLength">Preview length (ms) used when a pattern gives none.</param>
        /// <param name="isSimStoreScenario">A SimStore scenario's own (simulation) patterns are locked.</param>
        public CtgManagePresets_VM(string localPatterns, string serverPatterns, string simulationPatterns, int previewLength, bool isSimDesigner, bool isSimStoreScenario)
        {
            _previewLength = previewLength;
            _isSimDesigner = isSimDesigner;
            IsSimStoreScenario = isSimStoreScenario;
            Add(localPatterns, CtgPresetSource.Local);
            Add(serverPatterns, CtgPresetSource.Server);
            Add(simulationPatterns, CtgPresetSource.Simulation);
            LocalPatterns = ToXml();
        }

        public bool IsSimStoreScenario { get; }

        public ObservableCollection<CtgPattern_VM> Patterns { get; } = new ObservableCollection<CtgPattern_VM>();

        private CtgPreviewMonitor_VM _preview;

        /// <summary>Made when first shown (the preview is a graph).</summary>
        public CtgPreviewMonitor_VM Preview
        {
            get { return _preview ?? (_preview = new CtgPreviewMonitor_VM()); }
        }

        /// <summary>The local patterns as CtgPatterns XML.</summary>
        public string LocalPatterns { get; private set; }

        public CtgDisplayRegion DisplayRegion
        {
            get { return Preview.CtgDisplay.DisplayRegion; }
            set { Preview.CtgDisplay.DisplayRegion = value; }
        }

        public CtgPattern_VM SelectedPattern
        {
            get { return _selected; }
            set
            {
                _selected = value;
                NotifyPropertyChanged("SelectedPattern");
                if (_selected != null)
                {
                    int length = _selected.PreviewLength > 0 ? _selected.PreviewLength : _previewLength;
                    Preview.ApplyPreviewPatterns(new List<string> { _selected.PreviewObj.ToXml() }, null, length);
                }
            }
        }

        private void Add(string xml, CtgPresetSource source)
        {
            if (string.IsNullOrEmpty(xml))
                return;
            try
            {
                var patterns = new CtgPatterns();
                patterns.FromXml(xml);
                foreach (var pattern in patterns.PatternCol)
                    Patterns.Add(new CtgPattern_VM(pattern, source, _isSimDesigner));
            }
            catch (Exception e)
            {
                ElteNoPublic.Tools.Log.Error(e, "CTG patterns could not be read");
            }
        }

        private string ToXml()
        {
            var patterns = new CtgPatterns();
            foreach (var pattern in Patterns.Where(p => p.Source == CtgPresetSource.Local))
                patterns.PatternCol.Add(pattern.Obj);
            return patterns.ToXml();
        }

        private bool IsEditable(CtgPattern_VM pattern)
        {
            return pattern != null && pattern.Source == CtgPresetSource.Local;
        }

        /// <summary>
        /// Opens the pattern editor; a saved pattern replaces the edited local one (Save) or is
        /// added as a new local one (Save As).
        /// </summary>
        private void Edit(string xml, bool clone, CtgPattern_VM replaced)
        {
            var vm = xml == null ? new CtgEditPreset_VM(_isSimDesigner) : new CtgEditPreset_VM(xml, clone, _isSimDesigner);
            IDialog dlg = WindowManager.CreateOldStyleDialog(vm, true, false);
            vm.RequestClose += () => dlg.Close();
            dlg.ShowDialog();
            Apply(vm.Result, vm.Pattern, replaced);
        }

        internal void Apply(string result, CtgPattern_VM edited, CtgPattern_VM replaced)
        {
            if (result != "Save" && result != "SaveAs")
                return;
            var pattern = new CtgPattern_VM(edited.Obj, CtgPresetSource.Local, _isSimDesigner);
            int index = result == "Save" && replaced != null ? Patterns.IndexOf(replaced) : -1;
            if (index >= 0)
                Patterns[index] = pattern;
            else
                Patterns.Add(pattern);
            LocalPatterns = ToXml();
        }

        public ICommand NewCommand => new RelayCommand(o => Edit(null, false, null));

        public ICommand EditCommand => new RelayCommand(o => Edit(SelectedPattern.XML, false, SelectedPattern), o => IsEditable(SelectedPattern));

        public ICommand CopyCommand => new RelayCommand(o => Edit(SelectedPattern.XML, true, null), o => SelectedPattern != null);

        public ICommand DeleteCommand => new RelayCommand(o => Delete(SelectedPattern), o => IsEditable(SelectedPattern));

        internal void Delete(CtgPattern_VM pattern)
        {
            if (!IsEditable(pattern))
                return;
            Patterns.Remove(pattern);
            LocalPatterns = ToXml();
            SelectedPattern = null;
        }

        public ICommand CloseCommand => new RelayCommand(o => RequestClose?.Invoke());
    }
}
