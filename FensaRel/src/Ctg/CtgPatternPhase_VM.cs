/*
 * Edits one phase of a CTG pattern and converts it to and from a CtgPhase record. Every parameter
 * is built once in the constructor, kept in a pool keyed by name, and attached to one of six UI
 * groups. The Obj getter writes pool values into a CtgPhase, but only for groups that are included
 * in the pattern. The Obj setter does the reverse: it copies values back into the pool by id and
 * rebuilds the inclusion flags and radio-style selections. Changes to any Value, ValueString or
 * IsEnabled, and any change to the durations, raise PhaseChanged.
 */
using ElteNoPublic.Tools;
using Zalrevel.ScenarioFileLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace FensaRel.Ctg
{
    /// <summary>
    /// View model for one pattern phase; most state lives in _presetParameters, and the group
    /// objects only hold references to the same parameter instances for display.
    /// </summary>
    public class CtgPatternPhase_VM:PropertyChangedBase
    {
        /// <summary>
        /// Raised for value, enablement or duration changes; listeners get no arguments and must
        /// read Obj or PreviewObj themselves.
        /// </summary>
        public event Action PhaseChanged;
        void NotifyPhaseChanged()
        {
            if (PhaseChanged != null)
            {
                // Invoked synchronously, so every handler runs before the property setter that
                // triggered it returns.
                PhaseChanged();
            }
        }

        // Total virtual duration
        int _minDuration;
        /// <summary>
        /// Fixed duration is not stored separately; it is derived from _minDuration ==
        /// _maxDuration, so these two fields carry that mode.
        /// </summary>
        int _maxDuration;
        
        // Whether to show offsets FHR & Contraction
        bool _showOffsets = true;

        // internal parameter pool
        Dictionary<string,CtgParameter_VM> _presetParameters = new Dictionary<string, CtgParameter_VM>();

		// UI Groups
        private ObservableCollection<CtgPatternGroup_VM> _groups = new ObservableCollection<CtgPatternGroup_VM>();
        /// <summary>
        /// Each group receives its parameters in InitParameters; the string passed here is the
        /// group's key and is not a pool name.
        /// </summary>
        private CtgPatternGroup_VM _fhrBaseline = new CtgPatternGroup_VM("Zalrevel.Response.CTG.FHR.Baseline");
        private CtgPatternGroup_VM _FHR = new CtgPatternGroup_VM("Zalrevel.Response.CTG.FHR.Pattern");
        private CtgPatternGroup_VM _BV = new CtgPatternGroup_VM("Zalrevel.Response.CTG.BV.Pattern");
        private CtgPatternGroup_VM _uaBaseline = new CtgPatternGroup_VM("Zalrevel.Response.CTG.UA.Baseline");
        private CtgPatternGroup_VM _UA = new CtgPatternGroup_VM("Zalrevel.Response.CTG.UA.Pattern");
        /// <summary>
        /// Delivery gets no parameters in InitParameters; its values come from the NoDelivery,
        /// DeliverInXContractions and ContinuousPushing properties instead.
        /// </summary>
        private CtgPatternGroup_VM _Delivery = new CtgPatternGroup_VM("FHR_Delivery");

        // wpf bindings
        int _index;
        /// <summary>
        /// _index and _isSelected are plain list-position and selection state for the view and do
        /// not take part in Obj.
        /// </summary>
        bool _isSelected;

		/// <param name="showOffsets">false for OB Room simulation</param>
        public CtgPatternPhase_VM(bool showOffsets)
        {
            // Must be assigned before InitParameters, which copies it into the visibility of
            // FhrOffset and UaOffset.
            _showOffsets = showOffsets;
            InitParameters();
            // Both durations start at 0, so the setter sees them equal and returns early; this
            // line leaves state unchanged and only documents the default mode.
            this.IsFixedDuration = true;
        }

        public CtgPatternPhase_VM()
        {
            InitParameters();
            this.IsFixedDuration = true;
        }

        public CtgPatternPhase_VM(CtgPhase phase)
        {
            // _showOffsets keeps its initializer value of true here.
            InitParameters();
            // These delivery defaults hold only when the loaded phase has no matching entries; the
            // Obj setter below overwrites them for any DeliverInXContractions, IsDelivering or
            // ContinuousPushing it finds.
            this.DeliverInXContractions = 5;
            this.NoDelivery = true;
            this.ContinuousPushing = false; // default value if delivery is added
            Obj = phase;
        }

        /// <summary>
        /// Applies a loaded string to a pooled parameter. Ids not in the pool, such as the delivery
        /// keys, are skipped silently, and any exception from the ValueString assignment is
        /// swallowed, so a bad value leaves that parameter unchanged.
        /// </summary>
        private void SetValue(string id, string value)
        {
            try
            {
                if (_presetParameters.ContainsKey(id))
                {
                    _presetParameters[id].ValueString = value;
                    // Notification uses the parameter id as the property name, so only bindings
                    // named after the id see it.
                    NotifyPropertyChanged(id);
                }
            }
            catch (Exception) { } // Could not find the id
        }

        /// <summary>
        /// Overload that passes an explicit step; InitParameters uses it only for the two baseline
        /// values, for example FhrBaseline 140 in range 0..200 with step 5.
        /// </summary>
        private void AddDouble(string name, double defaultValue, double min, double max, double step, string addTo)
        {
            CtgParameterDouble_VM npParam = new CtgParameterDouble_VM(
                name,
                defaultValue,
                min,
                max,
                step);
            npParam.PropertyChanged += this.ParameterPropertyChanged;

            // Listed targets are registered in the pool by name before being attached, which is
            // what lets the Obj getter and SetValue find them later.
            if(addTo == "FHR" ||
                addTo == "FhrBaseline" ||
                addTo == "AutomaticUA" ||
                addTo == "BV" ||
                addTo == "UA" ||
                addTo == "UaBaseline" ||
                addTo == "Delivery")
                _presetParameters.Add(name, npParam);

            switch (addTo)
            {
                case "FHR": _FHR.Parameters.Add(npParam); break;
                case "FhrBaseline": _fhrBaseline.Parameters.Add(npParam); break;
                case "UaBaseline": _uaBaseline.Parameters.Add(npParam); break;
                case "BV": _BV.Parameters.Add(npParam); break;
                case "UA": _UA.Parameters.Add(npParam); break;
                // Requires the AutomaticUA group to be pooled earlier, otherwise the indexer
                // throws KeyNotFoundException; InitParameters keeps that order.
                case "AutomaticUA": (_presetParameters["AutomaticUA"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
                case "Delivery": _Delivery.Parameters.Add(npParam); break;
                case "FhrCustomDecel": (_presetParameters["FhrCustomDecel"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
            }
        }

        /// <summary>
        /// Same as the other overload but without a step. An addTo value not matched below leaves
        /// the parameter subscribed yet attached to nothing.
        /// </summary>
        private void AddDouble(string name, double defaultValue, double min, double max, string addTo)
        {
            CtgParameterDouble_VM npParam = new CtgParameterDouble_VM(
                name,
                defaultValue,
                min,
                max);
            npParam.PropertyChanged += this.ParameterPropertyChanged;

            if (addTo == "FHR" ||
                addTo == "FhrBaseline" ||
                addTo == "AutomaticUA" ||
                addTo == "BV" ||
                addTo == "UA" ||
                addTo == "UaBaseline" ||
                addTo == "Delivery" ||
                addTo == "FhrCustomDecel")
                _presetParameters.Add(name, npParam);

            switch (addTo)
            {
                case "FHR": _FHR.Parameters.Add(npParam); break;
                case "FhrBaseline": _fhrBaseline.Parameters.Add(npParam); break;
                case "UaBaseline": _uaBaseline.Parameters.Add(npParam); break;
                case "BV": _BV.Parameters.Add(npParam); break;
                case "UA": _UA.Parameters.Add(npParam); break;
                case "AutomaticUA": (_presetParameters["AutomaticUA"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
                case "Delivery": _Delivery.Parameters.Add(npParam); break;
                // The group lookup depends on AddGroup("FhrCustomDecel", ...) having run first.
                case "FhrCustomDecel": (_presetParameters["FhrCustomDecel"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;

            }
        }

        /// <summary>
        /// Boolean parameter; only FhrSinusoid is created through this path in InitParameters.
        /// </summary>
        private void AddBool(string name, bool defaultValue, string addTo)
        {
            CtgParameterBool_VM npParam = new CtgParameterBool_VM(
                name,
                defaultValue);
            npParam.PropertyChanged += this.ParameterPropertyChanged;


            if (addTo == "FHR" || addTo == "BV" || addTo == "UA" || addTo == "AutomaticUA" || addTo == "FhrCustomDecel" || addTo == "Delivery")
                _presetParameters.Add(name, npParam);

            switch (addTo)
            {
                case "FHR": _FHR.Parameters.Add(npParam); break;
                case "BV": _BV.Parameters.Add(npParam); break;
                case "UA": _UA.Parameters.Add(npParam); break;
                case "AutomaticUA": (_presetParameters["AutomaticUA"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
                case "Delivery": _Delivery.Parameters.Add(npParam); break;
                case "FhrCustomDecel": (_presetParameters["FhrCustomDecel"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;

            }
        }

        /// <summary>
        /// Entry with no value, used as the "none" choice at index 0 of the FHR and UA groups. Its
        /// PropertyChanged is not subscribed, so selecting it raises no PhaseChanged here.
        /// </summary>
        private void AddNoValue(string name, string addTo)
        {
            CtgParameter_VM npParam = new CtgParameter_VM(
                name);

            if (addTo == "FHR" || addTo == "BV" || addTo == "UA" || addTo == "AutomaticUA" || addTo == "FhrCustomDecel")
                _presetParameters.Add(name, npParam);


            switch (addTo)
            {
                case "FHR": _FHR.Parameters.Add(npParam); break;
                case "BV": _BV.Parameters.Add(npParam); break;
                case "UA": _UA.Parameters.Add(npParam); break;
                case "AutomaticUA": (_presetParameters["AutomaticUA"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
                case "FhrCustomDecel": (_presetParameters["FhrCustomDecel"] as CtgParameterGroup_VM).SubParams.Add(npParam); break;
            }
        }

        /// <summary>
        /// Container whose SubParams are filled by later Add calls naming it as addTo; it must be
        /// pooled before those calls.
        /// </summary>
        private void AddGroup(string name, string title, string addTo)
        {
            CtgParameterGroup_VM npParam = new CtgParameterGroup_VM(
                name, title);
         
            if (addTo == "FHR" || addTo == "BV" || addTo == "UA")
                _presetParameters.Add(name, npParam);

            switch (addTo)
            {
                case "FHR": _FHR.Parameters.Add(npParam); break;
                case "BV": _BV.Parameters.Add(npParam); break;
                case "UA": _UA.Parameters.Add(npParam); break;
            }
        }

		/// <summary>
		/// Called only in CTTOR
		/// </summary>
        private void InitParameters()
        {
            // Order is significant: NoFhrOffset and NoUaOffset must be the first parameters of
            // their groups because index 0 is selected below and deselected in the Obj setter, and
            // each group must exist before its sub-parameters are added.
            AddNoValue("NoFhrOffset", "FHR");
            AddDouble("FhrOffset", 0.0, -100, 100, "FHR");
            // The visibility set here follows the constructor argument; later changes go through
            // ShowOffsets.
            _presetParameters["FhrOffset"].IsVisible = _showOffsets;
            AddDouble("FhrAcc", 0.0, 0, 1, "FHR");
            AddDouble("FhrEarlyDecel", 0.0, 0.0, 1, "FHR");
            AddDouble("FhrLateDecel", 0.0, 0.0, 1, "FHR");
            AddDouble("FhrVariableDecel", 0.0, 0.0, 1, "FHR");
            AddDouble("FhrSynchedDecel", 0.0, 0.0, 1, "FHR");
            
            AddGroup("FhrCustomDecel", "FhrCustomDecelTitle", "FHR");

            AddDouble("FhrCustomDecelDepth", 0.0, 0.0, 1.0, "FhrCustomDecel");
            AddDouble("FhrCustomDecelPreTime", 0.0, 0.0, 1.0, "FhrCustomDecel");
            AddDouble("FhrCustomDecelDecTime", 0.0, 0.0, 3.0, "FhrCustomDecel");
            AddDouble("FhrCustomDecelDuration", 1.0, 0.0, 3.0, "FhrCustomDecel");
            AddDouble("FhrCustomDecelAccTime", 0.0, 0.0, 3.0, "FhrCustomDecel");
            AddDouble("FhrCustomDecelSlope", 0.0, -1, 1, "FhrCustomDecel");
            AddDouble("FhrCustomDecelSmooth", 0.1, 0.0, 1.0, "FhrCustomDecel");
            AddBool("FhrSinusoid", false, "FHR");

            AddDouble("LTVGain", 0.0, 0.0, 15, "BV");
            AddDouble("LTVFreq", 0.05, 0.05, 0.5, "BV");
            AddDouble("STVGain", 0.0, 0.0, 15, "BV");

            AddNoValue("NoUaOffset", "UA");
            AddDouble("UaOffset", 0.0, 0.0, 100, "UA");
            _presetParameters["UaOffset"].IsVisible = _showOffsets;
            AddGroup("AutomaticUA", "AutomaticUATitle", "UA");
            AddDouble("UaInterval", 60.0, 60, 600, "AutomaticUA");
            AddDouble("UaDuration", 0.0, 0, 240, "AutomaticUA");
            AddDouble("UaHeight", 0.0, 0, 150, "AutomaticUA");

            // The trailing 5 and 1 are the step arguments of the six-argument overload.
            AddDouble("FhrBaseline", 140.0, 0, 200,5, "FhrBaseline");
            AddDouble("UaBaseline", 15.0, 0, 100,1, "UaBaseline");
            // Insertion order here is the display order of Groups; UaBaseline is not placed in
            // this collection.
            _groups.Add(FhrBaseline);
            _groups.Add(FHR);
            _groups.Add(BV);
            _groups.Add(UA);
            _groups.Add(Delivery);

            // Starts the phase with the "no offset" choice selected in both FHR and UA.
            _FHR.Parameters[0].IsSelected = true;
            _UA.Parameters[0].IsSelected = true;

            // Group-level notifications are routed into the same handler, so a group raising
            // IsEnabled also fires PhaseChanged.
            _fhrBaseline.PropertyChanged +=  this.ParameterPropertyChanged;
            _FHR.PropertyChanged += this.ParameterPropertyChanged;
            _BV.PropertyChanged += this.ParameterPropertyChanged;
            _UA.PropertyChanged += this.ParameterPropertyChanged;
            _Delivery.PropertyChanged += this.ParameterPropertyChanged;
        }

        /// <summary>
        /// Filters parameter and group notifications so that only value or enablement changes
        /// become PhaseChanged; selection and visibility changes pass through without firing it.
        /// </summary>
        private void ParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" || e.PropertyName == "ValueString")
            {
                NotifyPhaseChanged();
            }
            if (e.PropertyName == "IsEnabled")
            {
                NotifyPhaseChanged();
            }
        }
        
        /// <summary>
        /// Only the visibility of the two offset parameters changes; their values and selection
        /// stay as they are, and no PropertyChanged is raised.
        /// </summary>
        public bool ShowOffsets
        {
            get
            {
                return _showOffsets;
            }

            set
            {
                if (_showOffsets == value) return;
                _showOffsets = value;
                _presetParameters["FhrOffset"].IsVisible = _showOffsets;
                _presetParameters["UaOffset"].IsVisible = _showOffsets;
            }
        }

        /// <summary>
        /// IsFixedDuration is read before _minDuration changes, so it reflects the old pair. From
        /// 30/30, setting 45 gives 45/45; from 30/40, setting 50 moves Max to 50 through the check
        /// below.
        /// </summary>
        public int MinDuration
        {
            get
            {
                return _minDuration;
            }

            set
            {
                if (_minDuration == value) return;
                if (IsFixedDuration)
                {
                    _minDuration = value;
                    // The equality guards in both setters stop the mutual calls. MaxDuration sees
                    // Min already equal to the new value and does not call back.
                    this.MaxDuration = value;
                }
                else
                {
                    _minDuration = value;
                }
                if (this.MaxDuration < _minDuration)
                {
                    this.MaxDuration = _minDuration;
                }
                NotifyPropertyChanged("MinDuration");
                NotifyPhaseChanged();
            }
        }

        /// <summary>
        /// Lowering Max below Min pulls Min down too. From 30/40, setting 20 gives _max 20;
        /// MinDuration=20 then finds 20==20, so fixed mode sets Max to 20, which returns early, and
        /// the result is 20/20.
        /// </summary>
        public int MaxDuration
        {
            get
            {
                return _maxDuration;
            }

            set
            {
                if (_maxDuration == value) return;
                _maxDuration = value;
                if (this.MinDuration > _maxDuration)
                {
                    this.MinDuration = this.MaxDuration;
                }
                NotifyPropertyChanged("MaxDuration");
                NotifyPhaseChanged();
            }
        }

        /// <summary>
        /// Derived rather than stored, so any assignment that makes the durations equal switches
        /// the phase to fixed mode.
        /// </summary>
        public bool IsFixedDuration
        {
            get
            {
                if (this.MinDuration == this.MaxDuration)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // Setting true forces Max to Min. Setting false sets Max to Min + 10, for example 30
            // gives 30/40, even when the range was already wider, so a random range is reset each
            // time.
            set
            {
                if (this.MinDuration == this.MaxDuration && value)
                {
                    return;
                }
                else if (value)
                {
                    this.MaxDuration = this.MinDuration;
                }
                else
                {
                    this.MaxDuration = this.MinDuration + 10;
                }
                this.NotifyPropertyChanged("IsFixedDuration");
            }
        }
        
        public ObservableCollection<CtgPatternGroup_VM> Groups
        {
            get
            {
                return _groups;
            }
        }

        public CtgPatternGroup_VM FhrBaseline
        {
            get
            {
                return this._fhrBaseline;
            }
        }

        public CtgPatternGroup_VM FHR
        {
            get
            {
                return this._FHR;
            }
        }

        public CtgPatternGroup_VM BV
        {
            get
            {
                return this._BV;
            }
        }

        public CtgPatternGroup_VM UaBaseline
        {
            get
            {
                return this._uaBaseline;
            }
        }

        public CtgPatternGroup_VM UA
        {
            get
            {
                return this._UA;
            }
        }

        public CtgPatternGroup_VM Delivery
        {
            get
            {
                return this._Delivery;
            }
        }

        public bool NoDelivery { get; set; }

        /// <summary>
        /// These three auto-properties raise no change notification and are read only by the Obj
        /// getter when delivery is included.
        /// </summary>
        public int DeliverInXContractions { get; set; }

        public bool ContinuousPushing { get; set; }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        
        public CtgParameter_VM FhrOffset
        {
            get
            {
                return _presetParameters["FhrOffset"];
            }
        }
        
        public CtgParameter_VM FhrAcc
        {
            get
            {
                return _presetParameters["FhrAcc"];
            }
        }

        /// <summary>
        /// A phase needs at least one of FHR, BV or UA; baselines or delivery alone do not count.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!FHR.IsIncludedInPattern && !BV.IsIncludedInPattern && !UA.IsIncludedInPattern)
                {
                    return false;
                }
                return true;
            }
        }
        
        public int Index
        {
            get
            {
                return _index;
            }

            set
            {
                if (_index == value)
                {
                    return;
                }
                _index = value;
                NotifyPropertyChanged("Index");
            }
        }

        /// <summary>
        /// Builds an entry for values that have no pooled parameter, namely the delivery settings.
        /// </summary>
        private Zalrevel.ScenarioFileLib.CtgParam CreateParam(string id, string value)
        {
            return new CtgParam()
            {
                Id = id,
                PrimitiveValue = value
            };
        }

        /// <summary>
        /// Each get builds a new CtgPhase, so callers should cache the result rather than compare
        /// references; only included groups contribute entries.
        /// </summary>
        public CtgPhase Obj
        {
            get
            {
                CtgPhase phase = new CtgPhase();
                phase.MinDuration = MinDuration;
                phase.MaxDuration = MaxDuration;

                if (FHR.IsIncludedInPattern)
                {
                    phase.ParamCol.Add(_presetParameters["FhrOffset"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrAcc"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrEarlyDecel"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrLateDecel"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrVariableDecel"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrSynchedDecel"].Obj);
                    phase.ParamCol.Add(_presetParameters["FhrSinusoid"].Obj);
                    try //only Obj these if they are present.
                    {
                        // This writes into the pooled parameter, so reading Obj also changes the
                        // view model's stored depth when it is not selected.
                        if (!_presetParameters["FhrCustomDecelDepth"].IsSelected) //we need this value to be not null as otherwise the runtime stops at "Failed SetCTGParam:FhrCustomDecel_Depth, value:"
                            _presetParameters["FhrCustomDecelDepth"].ValueString = "0";
                        // Depth is added after Slope, so the entry order differs from the
                        // declaration order in InitParameters.
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelPreTime"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelDecTime"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelDuration"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelAccTime"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelSlope"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelDepth"].Obj);
                        phase.ParamCol.Add(_presetParameters["FhrCustomDecelSmooth"].Obj);
                    }
                    catch
                    {

                    }

                }
                if (BV.IsIncludedInPattern)
                {
                    phase.ParamCol.Add(_presetParameters["LTVGain"].Obj);
                    phase.ParamCol.Add(_presetParameters["LTVFreq"].Obj);
                    phase.ParamCol.Add(_presetParameters["STVGain"].Obj);
                }
                if (UA.IsIncludedInPattern)
                {
                    phase.ParamCol.Add(_presetParameters["UaOffset"].Obj);
                    phase.ParamCol.Add(_presetParameters["UaInterval"].Obj);
                    phase.ParamCol.Add(_presetParameters["UaDuration"].Obj);
                    phase.ParamCol.Add(_presetParameters["UaHeight"].Obj);
                }
                // Written only when the Delivery group is included and NoDelivery is false, and
                // IsDelivering is then always "True". Loading a phase without these entries leaves
                // the group excluded.
                if (Delivery.IsIncludedInPattern && !NoDelivery)
                {
                    phase.ParamCol.Add(CreateParam("DeliverInXContractions", DeliverInXContractions.ToString()));
                    phase.ParamCol.Add(CreateParam("IsDelivering", bool.TrueString));
                    phase.ParamCol.Add(CreateParam("ContinuousPushing", ContinuousPushing.ToString()));
                }
                if (FhrBaseline.IsIncludedInPattern)
                {
                    phase.ParamCol.Add(_presetParameters["FhrBaseline"].Obj);
                }
                if (UaBaseline.IsIncludedInPattern)
                {
                    phase.ParamCol.Add(_presetParameters["UaBaseline"].Obj);
                }
                
                return phase;
            }

            // Loading resets selections and inclusion flags, then rebuilds them from the ids
            // present in the phase, so groups whose ids are absent end up excluded. Pool values
            // for absent ids keep whatever they held before.
            set
            {
                // Index 0 holds NoFhrOffset and NoUaOffset, as set up in InitParameters; they are
                // cleared here and chosen again after the loop only when nothing else applies.
                _FHR.Parameters[0].IsSelected = false;  // no offsets
                _UA.Parameters[0].IsSelected = false;

                CtgPhase phase = value;

                // Durations are set Min first so that fixed-mode propagation works. Starting from
                // 0/0, a phase of 30/90 gives Min 30, which drags Max to 30, and then Max becomes
                // 90.
                if (phase.MinDuration == phase.MaxDuration)
                {
                    IsFixedDuration = true;
                }
                MinDuration = phase.MinDuration;
                MaxDuration = phase.MaxDuration;
                
                FHR.IsIncludedInPattern = false;
                BV.IsIncludedInPattern = false;
                UA.IsIncludedInPattern = false;
                Delivery.IsIncludedInPattern = false;
                FhrBaseline.IsIncludedInPattern = false;
                UaBaseline.IsIncludedInPattern = false;
                foreach (var param in phase.ParamCol)
                {
                    // Called for every id before the switch, so unknown ids still reach SetValue,
                    // which ignores those missing from the pool.
                    SetValue(param.Id, param.PrimitiveValue);
                    switch (param.Id)
                    {
                        case "FhrOffset":
                        case "FhrAcc":
                        case "FhrEarlyDecel":
                        case "FhrLateDecel":
                        case "FhrVariableDecel":
                        case "FhrSynchedDecel":
                        case "FhrCustomDecel":
                        case "FhrCustomDecelDepth":
                        case "FhrCustomDecelPreTime":
                        case "FhrCustomDecelDecTime":
                        case "FhrCustomDecelDuration":
                        case "FhrCustomDecelAccTime":
                        case "FhrCustomDecelSlope":
                        case "FhrCustomDecelSmooth":
                        case "FhrSinusoid":
                            FHR.IsIncludedInPattern = true;
                            break;
                        case "LTVGain":
                        case "LTVFreq":
                        case "STVGain":
                            BV.IsIncludedInPattern = true;
                            break;
                        case "UaOffset":
                        case "UaHeight":
                        case "UaInterval":
                        case "UaDuration":
                            UA.IsIncludedInPattern = true;
                            break;
                        case "IsDelivering":
                            Delivery.IsIncludedInPattern = true;
                            // bool.Parse and int.Parse throw FormatException for text other than a
                            // valid boolean or integer, and nothing here catches it, so the
                            // exception leaves the setter with the phase partly loaded.
                            NoDelivery = !bool.Parse(param.PrimitiveValue);
                            break;
                        case "DeliverInXContractions":
                            DeliverInXContractions = int.Parse(param.PrimitiveValue);
                            break;
                        case "ContinuousPushing":
                            ContinuousPushing = bool.Parse(param.PrimitiveValue);
                            break;
                        case "FhrBaseline":
                            FhrBaseline.IsIncludedInPattern = true;
                            break;
                        case "UaBaseline":
                            UaBaseline.IsIncludedInPattern = true;
                            break;
                        default:
                            // Unrecognised ids are only logged to the console; loading continues.
                            Console.WriteLine("Unknown CtgParameter: " + param.Id);
                            break;
                    }
                }

                // When no FHR pattern entry is selected after loading, the "no offset" choice is
                // selected so the FHR group still has one active option.
                if (!_presetParameters["FhrOffset"].IsSelected &&
                    !_presetParameters["FhrAcc"].IsSelected &&
                    !_presetParameters["FhrEarlyDecel"].IsSelected &&
                    !_presetParameters["FhrLateDecel"].IsSelected &&
                    !_presetParameters["FhrVariableDecel"].IsSelected &&
                    !_presetParameters["FhrSynchedDecel"].IsSelected &&
                    !_presetParameters["FhrCustomDecelDepth"].IsSelected &&
                    !_presetParameters["FhrCustomDecelAccTime"].IsSelected &&
                    !_presetParameters["FhrCustomDecelDecTime"].IsSelected &&
                    !_presetParameters["FhrCustomDecelDuration"].IsSelected &&
                    !_presetParameters["FhrCustomDecelSlope"].IsSelected &&
                    !_presetParameters["FhrCustomDecelSmooth"].IsSelected &&
                    !_presetParameters["FhrCustomDecelPreTime"].IsSelected &&
                    !_presetParameters["FhrSinusoid"].IsSelected)
                {
                    _presetParameters["NoFhrOffset"].IsSelected = true;
                }



                // The UA choice is mutually exclusive. Any selected automatic-contraction value
                // wins; otherwise all four values must equal "0" for "no offset", and anything
                // else selects the fixed offset.
                if (_presetParameters["UaInterval"].IsSelected ||
                    _presetParameters["UaDuration"].IsSelected ||
                    _presetParameters["UaHeight"].IsSelected)
                {
                    _presetParameters["NoUaOffset"].IsSelected = false;
                    _presetParameters["UaOffset"].IsSelected = false;
                    _presetParameters["AutomaticUA"].IsSelected = true;
                }
                else if (_presetParameters["UaInterval"].ValueString == "0" &&
                        _presetParameters["UaDuration"].ValueString == "0" &&
                        _presetParameters["UaHeight"].ValueString == "0" &&
                        _presetParameters["UaOffset"].ValueString == "0")
                {
                    _presetParameters["NoUaOffset"].IsSelected = true;
                    _presetParameters["UaOffset"].IsSelected = false;
                    _presetParameters["AutomaticUA"].IsSelected = false;
                }
                else
                {
                    _presetParameters["NoUaOffset"].IsSelected = false;
                    _presetParameters["UaOffset"].IsSelected = true;
                    _presetParameters["AutomaticUA"].IsSelected = false;
                }
                // The custom decel group counts as chosen whenever its depth text is anything
                // other than "0", even if the value was not in the loaded phase.
                if (_presetParameters["FhrCustomDecelDepth"].ValueString != "0")
                {
                    _presetParameters["FhrCustomDecel"].IsSelected = true;
                }
                else
                {
                    _presetParameters["FhrCustomDecel"].IsSelected = false;
                }

            }
        }

        /// <summary>
        /// Unlike Obj, this ignores the inclusion flags and delivery settings and does not touch
        /// depth. It always emits every FHR, BV and UA value plus both baselines, with Max set to
        /// Min so the preview has a fixed length.
        /// </summary>
        public CtgPhase PreviewObj
        {
            get
            {
                CtgPhase phase = new CtgPhase();
                phase.MinDuration = MinDuration;
                phase.MaxDuration = MinDuration;

                phase.ParamCol.Add(_presetParameters["FhrBaseline"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrOffset"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrAcc"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrEarlyDecel"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrLateDecel"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrVariableDecel"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrSynchedDecel"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrSinusoid"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelPreTime"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelDecTime"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelDuration"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelAccTime"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelSlope"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelDepth"].Obj);
                phase.ParamCol.Add(_presetParameters["FhrCustomDecelSmooth"].Obj);

                phase.ParamCol.Add(_presetParameters["LTVGain"].Obj);
                phase.ParamCol.Add(_presetParameters["LTVFreq"].Obj);
                phase.ParamCol.Add(_presetParameters["STVGain"].Obj);

                phase.ParamCol.Add(_presetParameters["UaBaseline"].Obj);
                phase.ParamCol.Add(_presetParameters["UaOffset"].Obj);
                phase.ParamCol.Add(_presetParameters["UaInterval"].Obj);
                phase.ParamCol.Add(_presetParameters["UaDuration"].Obj);
                phase.ParamCol.Add(_presetParameters["UaHeight"].Obj);
                

                return phase;
            }
        }

        /// <summary>
        /// Command handler; only the strings "Fixed" and "Random" have an effect, and any other
        /// parameter, including null or a non-string, is ignored.
        /// </summary>
        private void DurationTypeExecute(object o)
        {
            string typeOfDuration = o as string;
            if (typeOfDuration != null)
            {
                if (typeOfDuration == "Fixed")
                {
                    IsFixedDuration = true;
                }
                else if (typeOfDuration == "Random")
                {
                    IsFixedDuration = false;
                }
            }
        }

        public ICommand DurationTypeCommand
        {
            get
            {
                // A new RelayCommand is built on every get, so bindings that read the property
                // twice receive different instances.
                return new RelayCommand(o => DurationTypeExecute(o));
            }
        }

        /// <summary>
        /// Simple Xml-data comparison to determine equality
        /// </summary>
        /// <param name="phase">Other phase for comparison</param>
        /// <returns></returns>
        public bool IsEqual(CtgPatternPhase_VM phase)
        {
            // Both sides go through the Obj getter, so the custom decel depth side effect applies
            // to each phase, and excluded groups do not affect the result; a null phase throws
            // NullReferenceException.
            return Obj.ToXml() == phase.Obj.ToXml();
        }
    }
}
