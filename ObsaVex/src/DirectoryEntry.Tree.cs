using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace ObsaVex
{
    /// <summary>
    /// The scenario-selection tree's side of a case-list node (015's LoginManagers): what kind of entry it is,
    /// its lock state and compatible manikins, and the tree state (expanded, selected, shown) bound by the view.
    /// The selected scenario is shared by all trees, by its relative name (relativePath\niceName).
    /// </summary>
    public partial class DirectoryEntry : INotifyPropertyChanged, IComparable<DirectoryEntry>
    {
        /// <summary>Relative name of the selected scenario, shared by all trees.</summary>
        public static string selected;

        /// <summary>Collection of the selected cloud scenario.</summary>
        public static string selectedScenarioInCollection;

        /// <summary>Told when the user expands or collapses a folder, so the list can keep the expanded folders.</summary>
        public static Action<DirectoryEntry, bool> st_setFilterCb;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool isPatientCaseMode;
        public bool isSimStore2020;
        public bool isConvertedLegacy;
        public string collectionId;
        public string scenarioId;
        public List<string> compatibleManikins;
        public DirectoryEntryLockEnum lockState;

        /// <summary>When set, the folder is known (and its expanded state kept) by its relative name, not its name alone.</summary>
        public bool includePathInName;

        bool isExpanded;
        bool isSelected;
        bool isContainerVisible = true;

        /// <summary>A cloud scenario: path is the scenario file, niceName its display name, collectionId its collection.</summary>
        public DirectoryEntry(string path, string name, string collectionId) : this(path, name, false)
        {
            this.collectionId = collectionId;
        }

        /// <summary>The name shown for a scenario file: its name without the extension.</summary>
        public static string GetNiceName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public bool isFolder => next != null;

        /// <summary>The relative name (relativePath\niceName) when includePathInName is set, else niceName.</summary>
        public string displayName => includePathInName && !string.IsNullOrEmpty(relativePath) ? Path.Combine(relativePath, niceName) : niceName;

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                st_setFilterCb?.Invoke(this, value);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set { if (isSelected != value) { isSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        }

        /// <summary>Whether the folder's own header is shown (a lone top folder shows only its entries).</summary>
        public bool IsContainerVisible
        {
            get => isContainerVisible;
            set { if (isContainerVisible != value) { isContainerVisible = value; OnPropertyChanged(nameof(IsContainerVisible)); } }
        }

        /// <summary>
        /// Marks the scenario entries of this subtree selected when their relative name is the selected one
        /// (the given scenario, or the shared selection when null); a cloud scenario must also be in the
        /// selected collection.
        /// </summary>
        public void RefreshSelection(string selectedScenario)
        {
            string wanted = selectedScenario ?? selected;
            if (isFolder)
            {
                foreach (DirectoryEntry entry in next)
                    entry.RefreshSelection(selectedScenario);
                return;
            }
            string name = relativePath != null ? Path.Combine(relativePath, niceName) : niceName;
            IsSelected = wanted != null && string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase)
                && (!isSimStore2020 || selectedScenarioInCollection == null || collectionId == selectedScenarioInCollection);
        }

        /// <summary>Folders before files, then by name in the current culture.</summary>
        public int CompareTo(DirectoryEntry other)
        {
            if (other == null)
                return 1;
            if (isFolder != other.isFolder)
                return isFolder ? -1 : 1;
            return string.Compare(niceName, other.niceName, true, CultureInfo.CurrentCulture);
        }

        /// <summary>Sorts the entries of this folder and of its sub-folders.</summary>
        public void Sort()
        {
            if (next == null)
                return;
            next.Sort();
            foreach (DirectoryEntry entry in next)
                entry.Sort();
        }

        /// <summary>A copy of this entry; a folder copy starts with no entries, a file copy has none.</summary>
        public DirectoryEntry Clone(bool asFolder)
        {
            var copy = (DirectoryEntry)MemberwiseClone();
            copy.PropertyChanged = null;
            copy.next = asFolder ? new List<DirectoryEntry>() : null;
            copy.compatibleManikins = compatibleManikins == null ? null : new List<string>(compatibleManikins);
            return copy;
        }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
