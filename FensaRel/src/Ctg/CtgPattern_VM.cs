/*
 * Edits one CTG pattern made of an ordered list of phase view models, and converts it to and from
 * CtgPatternType and XML. Private helpers add, remove, move and copy phases. They keep each
 * phase's Index equal to its list position, subscribe to or unsubscribe from its PhaseChanged
 * event, and re-raise CanExecuteChanged on the delete and move commands. The pattern type is not
 * stored: it is inferred from which signals the phases include, and applied by writing inclusion
 * flags to every phase. The Obj setter clears and rebuilds the phase list from the model, and both
 * XML and IsEqual(string) go through it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;


using LiquidTechnologies.Runtime;
using ElteNoPublic.Tools;

using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;

namespace FensaRel.Ctg
{
    public class CtgPattern_VM : PropertyChangedBase
    {
        public event Action PatternChanged;

        /// <summary>
        /// Raises PatternChanged when a phase reports a change or the phase order is rebuilt.
        /// Skipped when nothing is subscribed.
        /// </summary>
        private void NotifyPatternChanged()
        {
            if (PatternChanged != null)
                PatternChanged();
        }
        #region data fields

        /// <summary>
        /// The client area defaults to 500 by 500 at 10,10 until SetDialogSize supplies the
        /// player's bounds.
        /// </summary>
        double clientWidth = 500d;
        double clientHeight = 500d;
        double clientLeft = 10d;
        double clientTop = 10d;

        string _id = "";
        string _description = "";
        CtgPatternPhase_VM _selectedPhase;
        ObservableCollection<CtgPatternPhase_VM> _phases = new ObservableCollection<CtgPatternPhase_VM>();
        /// <summary>
        /// Set to true by the loaders once more than one phase exists. After that, AddPhase() gives
        /// new phases a fixed 30 s minimum.
        /// </summary>
        bool _isSequential = false;
        bool _isSelected = false;
        CtgPresetSource _source;

        /// <summary>
        /// Cached so RefreshSequentialCommands can re-raise their can-execute on the bound
        /// instances. Each stays null until its property is first read.
        /// </summary>
        private RelayCommand _deleteCmd;
        private RelayCommand _moveBackwardCmd;
        private RelayCommand _moveForwardCmd;

        /// <summary>
        /// Choices offered for SelectedPatternType. Only the constructor that takes a pattern fills
        /// it.
        /// </summary>
        ObservableCollection<PatternType> patternTypes = new ObservableCollection<PatternType>();
        #endregion

        #region Constructor
        /// <summary>
        /// Each phase is appended and selected in turn, then the first phase is selected. More than
        /// one phase turns on sequential mode, and indices are rebuilt, which also raises
        /// PatternChanged.
        /// </summary>
        public CtgPattern_VM(CtgPatternType pattern, CtgPresetSource source, bool isSimDesigner = false)
        {
            patternTypes.Add(PatternType.Preset);
            patternTypes.Add(PatternType.FHRPattern);
            patternTypes.Add(PatternType.BVPattern);
            patternTypes.Add(PatternType.UAPattern);
            IsSimDesigner = isSimDesigner;

            // Any exception is swallowed, including the one Phases[0] throws for a pattern with no
            // phases. Fields set before the failure keep their values.
            try
            {
                Id = pattern.Id;
                if (pattern.IsValidDescription)
                {
                    Description = pattern.Description;
                }
                Source = source;

                foreach (CtgPhase phase in pattern.PhaseCol)
                    AddPhase(phase);

                SelectedPhase = Phases[0];
                SelectedPhase.IsSelected = true;

                if (Phases.Count > 1)
                    IsSequential = true;

                RebuildPhaseIndices();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Leaves the phase list and pattern types empty. IsEqual(string) uses it as a scratch
        /// object for parsing.
        /// </summary>
        public CtgPattern_VM()
        {
            // Default constructor
        }

        #region methods

        /// <summary>
        /// Parses the XML into a temporary pattern through its Obj setter and compares that. XML
        /// with no phases makes that setter throw.
        /// </summary>
        public bool IsEqual(string xml)
        {
            CtgPattern_VM obj = new CtgPattern_VM();

            obj.XML = xml;

            return IsEqual(obj);
        }

        /// <summary>
        /// Equal means the same Id and the same number of phases in the same order, each compared
        /// with the phase's own IsEqual. Description, Source and selection are not compared.
        /// </summary>
        public bool IsEqual(CtgPattern_VM obj)
        {
            if (obj.Id != this.Id)
                return false;

            if (obj.Phases.Count != this.Phases.Count)
                return false;

            for (int i = 0; i < this.Phases.Count; i++)
            {
                if (!this.Phases[i].IsEqual(obj.Phases[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Appends a blank phase at the end without selecting it and returns its index, e.g. 2 when
        /// two phases already exist.
        /// </summary>
        private int AddPhase()
        {
            CtgPatternPhase_VM phase = new CtgPatternPhase_VM();
            phase.Index = Phases.Count;

            phase.PhaseChanged += PhaseChanged;

            // Only MinDuration is set here; MaxDuration keeps whatever the new phase holds.
            if (IsSequential)
            {
                phase.IsFixedDuration = true;
                phase.MinDuration = 30; // 30 seconds per phase if sequential
            }

            Phases.Add(phase);

            // The getter infers one type from all phases, now including the new one. The setter
            // then writes that type's flags to every phase so they all agree.
            SelectedPatternType = SelectedPatternType; // Trigger the setter to set the new value on all phases

            RefreshSequentialCommands();
            return Phases.Count - 1;
        }

        /// <summary>
        /// Raises can-execute only on commands already created. Each depends on the phase count or
        /// the selected phase's Index, so this runs after any change to either.
        /// </summary>
        private void RefreshSequentialCommands()
        {
            if (_moveBackwardCmd != null)
                _moveBackwardCmd.RaiseCanExecuteChanged();
            if (_moveForwardCmd != null)
                _moveForwardCmd.RaiseCanExecuteChanged();
            if (_deleteCmd != null)
                _deleteCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Unlike the blank overload, this builds the phase from an existing CtgPhase and selects
        /// it. Loading several phases in a row leaves the last one selected until the caller picks
        /// another.
        /// </summary>
        private int AddPhase(CtgPhase phase)
        {
            CtgPatternPhase_VM newPhase = new CtgPatternPhase_VM(phase);
            newPhase.Index = Phases.Count;

            newPhase.PhaseChanged += PhaseChanged;

            Phases.Add(newPhase);

            SelectPhase(Phases.Count - 1);

            SelectedPatternType = SelectedPatternType; // Trigger the setter to set the new value on all phases

            RefreshSequentialCommands();
            return Phases.Count - 1;
        }

        /// <summary>
        /// Unsubscribes before removing, so the dropped phase no longer raises PatternChanged; the
        /// index must be valid. The previous position is then selected, clamped by SelectPhase:
        /// removing index 0 selects the new index 0, and removing index 2 of 3 selects index 1.
        /// </summary>
        private void RemovePhase(int index)
        {
            Phases[index].PhaseChanged -= PhaseChanged;
            Phases.RemoveAt(index);

            RebuildPhaseIndices();

            SelectPhase(index - 1); // Select the new highest one
            RefreshSequentialCommands();
        }

        /// <summary>
        /// Clamps the index into range (e.g. -1 becomes 0, and 5 in a three-phase list becomes 2),
        /// then marks and selects that phase. With no phases nothing changes and SelectedPhase
        /// keeps its old value. Other phases' IsSelected flags are not cleared here.
        /// </summary>
        private void SelectPhase(int index)
        {
            if (Phases.Count == 0)
                return;

            if (index >= Phases.Count)
                index = Phases.Count - 1;

            if (index < 0)
                index = 0;

            Phases[index].IsSelected = true;
            SelectedPhase = Phases[index];
        }


        /// <summary>
        /// Move one place back in the stage order
        /// </summary>
        private void MovePhaseBackward(int index)
        {
            // The first phase cannot move back. The moved phase stays selected, and
            // RebuildPhaseIndices updates its Index so the move commands re-check against the new
            // position.
            if (index == 0)
                return;

            Phases.Move(index, index - 1);

            RebuildPhaseIndices();
        }

        /// <summary>
        /// Move one place forward in the stage order
        /// </summary>
        private void MovePhaseForward(int index)
        {
            // Example: with 3 phases, index 2 cannot move forward because 3 >= 3.
            if (index + 1 >= Phases.Count)
                return;

            Phases.Move(index, index + 1);

            RebuildPhaseIndices();
        }

        // Below are overloads using the phase directly instead of index

        private void RebuildPhaseIndices()
        {
            // Keeps every Index equal to the list position after adds, removes and moves, because
            // the can-execute checks read Index rather than the list. Ends with PhaseChanged so
            // listeners and commands see the new order.
            for (int i = 0; i < Phases.Count; i++)
            {
                Phases[i].Index = i;
            }

            PhaseChanged();
        }

        private void RemovePhase(CtgPatternPhase_VM phase)
        {
            // IndexOf returns -1 for a phase that is not in the list, and the indexer then throws,
            // so callers must pass a member. The move overloads below have the same requirement.
            int index = Phases.IndexOf(phase);
            RemovePhase(index);
        }

        private void MovePhaseBackward(CtgPatternPhase_VM phase)
        {
            int index = Phases.IndexOf(phase);
            MovePhaseBackward(index);
        }

        private void MovePhaseForward(CtgPatternPhase_VM phase)
        {
            int index = Phases.IndexOf(phase);
            MovePhaseForward(index);
        }

        /// <summary>
        /// Handler for every phase's PhaseChanged event, also called directly after reindexing.
        /// </summary>
        private void PhaseChanged()
        {
            NotifyPatternChanged();
            RefreshSequentialCommands();
        }
        #endregion

        #region Xml

        #region Xml
        /// <summary>
        /// Get and set the model as an Xml string
        /// </summary>
        public string XML
        {
            get
            {
                // Built fresh on every read from Obj, so it reflects the current phases.
                return Obj.ToXml();
            }

            set
            {
                // Parses into a new model and loads it through the Obj setter, which replaces all
                // phases. Exceptions from FromXml propagate to the caller.
                CtgPatternType obj = new CtgPatternType();

                obj.FromXml(value);

                Obj = obj;
            }
        }
        #endregion

        #region Obj
        /// <summary>
        /// Get and set an object that represents the xml
        /// </summary>
        public CtgPatternType Obj
        {
            get
            {
                CtgPatternType res = new CtgPatternType("Pattern");

                res.Id = Id;

                // A description is written only when non-empty. The setter maps a model without a
                // valid description back to an empty string.
                if (Description != "")
                {
                    res.Description = Description;
                    res.IsValidDescription = true;
                }

                // Source is stored as a param named Source holding the enum name, which the setter
                // reads back with Enum.Parse.
                res.ParamCol.Add(
                    new CtgParam
                        {
                            Id = "Source",
                            PrimitiveValue = Source.ToString()
                        }
                    );

                // Recomputed from the phases' inclusion flags rather than stored.
                res.Type = GetPatternType();

                foreach (CtgPatternPhase_VM p in Phases)
                    res.PhaseCol.Add(p.Obj);

                return res;
            }

            set
            {
                CtgPatternType obj = value;

                Id = obj.Id;
                if (obj.IsValidDescription)
                {
                    Description = obj.Description;
                }
                else
                {
                    Description = "";
                }

                foreach (CtgParam p in obj.ParamCol)
                {
                    // Enum.Parse throws for a name that is not a CtgPresetSource member. When no
                    // Source param is present, Source keeps its previous value.
                    if (p.Id == "Source")
                        Source = (CtgPresetSource) Enum.Parse (typeof(CtgPresetSource), p.PrimitiveValue);
                }

                // Empty phase list
                foreach (CtgPatternPhase_VM p in Phases.ToList())
                    RemovePhase(p);

                // Polpulate again
                foreach (CtgPhase p in obj.PhaseCol)
                    AddPhase(p);

                // The phases were removed over a ToList copy, because removing from the collection
                // while enumerating it would throw. They were then re-added, each selected in
                // turn. Indexing [0] throws when the model has no phases.
                SelectedPhase = Phases[0];
                SelectedPhase.IsSelected = true;

                // Only ever switches sequential mode on, so reloading a single-phase model leaves
                // an earlier true value in place.
                if (Phases.Count > 1)
                    IsSequential = true;

                RebuildPhaseIndices();
            }
        }
        #endregion

        #region PreviewObj
        /// <summary>
        /// Used to get an object for previewing the pattern
        /// With this object the pattern will use all durations the minimum length
        /// </summary>
        public CtgPatternType PreviewObj
        {
            get
            {
                // Carries only the id, the inferred type and each phase's preview form. No
                // description or Source param is written.
                CtgPatternType res = new CtgPatternType();

                res.Id = Id;
                res.Type = GetPatternType();

                foreach (CtgPatternPhase_VM p in Phases)
                    res.PhaseCol.Add(p.PreviewObj);

                return res;
            }
        }
        #endregion

        #endregion

        #region public void SetDialogSize
        /// <summary>
        /// Used to set the optimal size and position of the ctg editor window relative to its client (the player)
        /// </summary>
        public void SetDialogSize(double left, double top, double width, double height)
        {
            // Each private setter raises a change only when its value actually differs.
            ClientLeft = left;
            ClientTop = top;
            ClientHeight = height;
            ClientWidth = width;
        }
        #endregion

        #region IsSimDesigner
        /// <summary>
        /// Is the pattern currently edited in simulation designer
        /// </summary>
        public bool IsSimDesigner { get; set; }
        #endregion

        #region ClientWidth
        public double ClientWidth
        {
            get { return clientWidth; }
            private set
            {
                if (clientWidth == value)
                    return;
                clientWidth = value;
                NotifyPropertyChanged(() => ClientWidth);
            }
        }
        #endregion

        #region ClienHeight
        public double ClientHeight
        {
            get { return clientHeight; }
            private set
            {
                if (clientHeight == value)
                    return;
                clientHeight = value;
                NotifyPropertyChanged(() => ClientHeight);
            }
        }
        #endregion

        #region ClientLeft
        public double ClientLeft
        {
            get { return clientLeft; }
            private set
            {
                if (clientLeft == value)
                    return;
                clientLeft = value;
                NotifyPropertyChanged(() => ClientLeft);
            }
        }
        #endregion

        #region ClientTop
        public double ClientTop
        {
            get { return clientTop; }
            private set
            {
                if (clientTop == value)
                    return;
                clientTop = value;
                NotifyPropertyChanged(() => ClientTop);
            }
        }
        #endregion

        #region id
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }
        #endregion

        #region Description
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description == value)
                    return;
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }
        #endregion

        #region Phases
        public ObservableCollection<CtgPatternPhase_VM> Phases
        {
            get
            {
                return _phases;
            }
        }
        #endregion

        #region Phase
        public CtgPatternPhase_VM Phase
        {
            // Shortcut to the first phase. Throws when the list is empty.
            get
            {
                return _phases[0];
            }
        }
        #endregion

        #region SelectedPhase
        public CtgPatternPhase_VM SelectedPhase
        {
            get
            {
                return _selectedPhase;
            }
            set
            {
                if (_selectedPhase == value)
                    return;

                _selectedPhase = value;
                // Refreshing the commands here makes move and delete availability follow the
                // selection. This setter does not change any phase's IsSelected flag.
                RefreshSequentialCommands();
                NotifyPropertyChanged("SelectedPhase");
            }
        }
        #endregion

        #region IsValid
        /// <summary>
        /// Indicates if the pattern is valid
        /// ie. if all phases has atleast one pattern
        /// </summary>
        public bool IsValid
        {
            get
            {
                // True for an empty list; otherwise every phase must report IsValid.
                foreach (CtgPatternPhase_VM phase in Phases)
                {
                    if (!phase.IsValid)
                        return false;
                }

                return true;
            }
        }
        #endregion

        #region IsSequential
        /// <summary>
        /// Indicates if multiple phases are part of the stage
        /// </summary>
        public bool IsSequential
        {
            get
            {
                return _isSequential;
            }

            set
            {
                if (_isSequential == value)
                    return;

                _isSequential = value;

                // Turning it on with exactly one phase fixes that phase at 30 s for both minimum
                // and maximum. With several phases only the flag changes.
                if (_isSequential)
                {
                    if (Phases.Count == 1)
                    {
                        Phases[0].IsFixedDuration = true;
                        Phases[0].MinDuration = 30;
                        Phases[0].MaxDuration = 30; // ie. MinDuration
                    }
                }
                else
                {
                    // Turning it off resets only the first phase's durations to 0, and throws when
                    // there are no phases. Other phases keep their durations.
                    Phases[0].MinDuration = 0;
                    Phases[0].MaxDuration = 0; // ie. undefined
                }

                NotifyPropertyChanged("IsSequential");
            }
        }
        #endregion

        #region PatternTypes

        public ObservableCollection<PatternType> PatternTypes
        {
            get { return patternTypes; }
        }

        #endregion

        #region SelectedPatternType

        public PatternType SelectedPatternType
        {
            get
            {
                // Inferred from inclusion flags across all phases. Two or more of FHR, BV and UA
                // anywhere count as Preset; otherwise the single signal present decides; none at
                // all also gives Preset. Example: one phase with FHR and another with UA reads as
                // Preset.
                if (IsCombined)
                    return PatternType.Preset;
                
                if (IsFHR)
                    return PatternType.FHRPattern;

                if (IsBV)
                    return PatternType.BVPattern;

                if (IsUA)
                    return PatternType.UAPattern;

                return PatternType.Preset;
            }
            set
            {
                // Call the setter on the phases, so it sets the actual properties

                foreach (CtgPatternPhase_VM phase in Phases)
                {
                    // Preset includes all six signals. Each single-signal type includes only its
                    // own signal, so the baselines and Delivery are included only under Preset.
                    switch (value)
                    {
                        case PatternType.Preset:
                            phase.FhrBaseline.IsIncludedInPattern = true;
                            phase.FHR.IsIncludedInPattern = true;
                            phase.BV.IsIncludedInPattern = true;
                            phase.UaBaseline.IsIncludedInPattern = true;
                            phase.UA.IsIncludedInPattern = true;
                            phase.Delivery.IsIncludedInPattern = true;
                            break;
                        case PatternType.FHRPattern:
                            phase.FhrBaseline.IsIncludedInPattern = false;
                            phase.FHR.IsIncludedInPattern = true;
                            phase.BV.IsIncludedInPattern = false;
                            phase.UaBaseline.IsIncludedInPattern = false;
                            phase.UA.IsIncludedInPattern = false;
                            phase.Delivery.IsIncludedInPattern = false;
                            break;
                        case PatternType.BVPattern:
                            phase.FhrBaseline.IsIncludedInPattern = false;
                            phase.FHR.IsIncludedInPattern = false;
                            phase.BV.IsIncludedInPattern = true;
                            phase.UaBaseline.IsIncludedInPattern = false;
                            phase.UA.IsIncludedInPattern = false;
                            phase.Delivery.IsIncludedInPattern = false;
                            break;
                        case PatternType.UAPattern:
                            phase.FhrBaseline.IsIncludedInPattern = false;
                            phase.FHR.IsIncludedInPattern = false;
                            phase.BV.IsIncludedInPattern = false;
                            phase.UaBaseline.IsIncludedInPattern = false;
                            phase.UA.IsIncludedInPattern = true;
                            phase.Delivery.IsIncludedInPattern = false;
                            break;
                    }
                }

                NotifyPropertyChanged(() => SelectedPatternType);
            }
        }
        #endregion

        #region IsCombined
        public bool IsCombined
        {
            get
            {
                bool fhr = IsFHR;
                bool bv = IsBV;
                bool ua = IsUA;


                // True when at least two of the three signals are included, even if they are in
                // different phases.
                if ((fhr && bv) || (fhr && ua) || (bv && ua))
                    return true;
                return false;
            }
        }
        #endregion

        #region IsFHR
        public bool IsFHR
        {
            get
            {
                bool isFhr = false;
                // Being included in any one phase is enough. An empty phase list gives false.
                foreach (CtgPatternPhase_VM p in Phases)
                {
                    if (p.FHR.IsIncludedInPattern)
                        isFhr = true;
                }
                return isFhr;
            }
        }
        #endregion

        #region IsBV
        public bool IsBV
        {
            get
            {
                bool isBv = false;
                // Same any-phase rule as IsFHR, applied to BV. IsUA below applies it to UA.
                foreach (CtgPatternPhase_VM p in Phases)
                {
                    if (p.BV.IsIncludedInPattern)
                        isBv = true;
                }
                return isBv;
            }
        }
        #endregion

        #region IsUA
        public bool IsUA
        {
            get
            {
                bool isUa = false;
                foreach (CtgPatternPhase_VM p in Phases)
                {
                    if (p.UA.IsIncludedInPattern)
                        isUa = true;
                }
                return isUa;
            }
        }
        #endregion

        #region IsSelected
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        #endregion

        #region Source
        public CtgPresetSource Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source == value)
                    return;
                _source = value;
                NotifyPropertyChanged("Source");
            }
        }
        #endregion

        #region PreviewLength
        public int PreviewLength
        {
            get
            {
                // Sum of the phases' minimum durations, e.g. three sequential phases at 30 s give
                // a preview of 90.
                int length = 0;
                foreach (CtgPatternPhase_VM phase in Phases)
                    length += phase.MinDuration;

                return length;
            }
        }
        #endregion

        #region infer pattern type
        private CtgPatternEnum GetPatternType()
        {
            // Same inference as SelectedPatternType, except that a pattern with none of FHR, BV or
            // UA included maps to UA instead of Preset.
            if (IsCombined)
                return CtgPatternEnum.Combined;

            if (IsFHR)
                return CtgPatternEnum.FHR;

            if (IsBV)
                return CtgPatternEnum.BV;

            return CtgPatternEnum.UA;
        }
        #endregion

        #region DeletePhase Command

        bool CanDeletePhase()
        {
            // Deleting is offered only while more than one phase exists, so this command never
            // removes the last phase.
            if (Phases.Count > 1)
                return true;
            return false;
        }

        void DeletePhaseExecute()
        {
            // Removes the selected phase and selects the one before it.
            RemovePhase(SelectedPhase);
        }

        public System.Windows.Input.ICommand DeletePhaseCommand
        {
            get
            {
                if (_deleteCmd == null)
                    _deleteCmd = new RelayCommand((o) => { DeletePhaseExecute(); }, (o) => { return CanDeletePhase(); });
                return _deleteCmd;
            }
        }
        #endregion

        #region MoveBackward Command
        private bool CanMoveBackward()
        {
            if (SelectedPhase == null)
                return false;

            // Reads the phase's stored Index, which RebuildPhaseIndices keeps equal to its
            // position.
            if (SelectedPhase.Index > 0)
                return true;

            return false;
        }

        private void MoveBackwardExecute()
        {
            MovePhaseBackward(SelectedPhase);
        }

        public System.Windows.Input.ICommand MoveBackwardCommand
        {
            get
            {
                if (_moveBackwardCmd == null)
                    _moveBackwardCmd = new RelayCommand((o) => { MoveBackwardExecute(); }, (o) => { return CanMoveBackward(); });
                return _moveBackwardCmd;
            }
        }
        #endregion

        #region MoveForward Command
        private bool CanMoveForward()
        {
            if (SelectedPhase == null)
                return false;

            // Example: in a three-phase list, Index 1 can move forward (2 < 3) but Index 2 cannot.
            if (SelectedPhase.Index + 1 < Phases.Count)
                return true;

            return false;
        }

        private void MoveForwardExecute()
        {
            MovePhaseForward(SelectedPhase);
        }

        public System.Windows.Input.ICommand MoveForwardCommand
        {
            get
            {
                if (_moveForwardCmd == null)
                    _moveForwardCmd = new RelayCommand((o) => { MoveForwardExecute(); }, (o) => { return CanMoveForward(); });
                return _moveForwardCmd;
            }
        }
        #endregion

        #region CopyPhase Command
        void CopyPhaseExecute()
        {
            // Copies by passing the selected phase's Obj model to AddPhase, so the copy is a
            // separate phase appended at the end and selected. Throws if no phase is selected.
            AddPhase(SelectedPhase.Obj);
        }

        public System.Windows.Input.ICommand CopyPhaseCommand
        {
            get
            {
                // A new command on every read, with no can-execute check. AddPhaseCommand below
                // works the same way.
                return new RelayCommand((o) => { CopyPhaseExecute(); });
            }
        }
        #endregion

        #region AddPhase Command
        void AddPhaseExecute()
        {
            // Appends a blank phase without selecting it.
            AddPhase();
        }

        public System.Windows.Input.ICommand AddPhaseCommand
        {
            get
            {
                return new RelayCommand((o) => { AddPhaseExecute(); });
            }
        }
        #endregion
    }
}
