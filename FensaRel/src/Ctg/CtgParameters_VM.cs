using System;
using System.Globalization;

namespace FensaRel.Ctg
{
    /// <summary>
    /// A numeric pattern parameter with its range. Loading a value selects the parameter when the
    /// value is not 0; an unselected or hidden parameter is written as "0" (feature off).
    /// </summary>
    public class CtgParameterDouble_VM : CtgParameter_VM
    {
        private readonly double _default;
        private double _value;

        public CtgParameterDouble_VM(string id, double defaultValue, double min, double max)
            : this(id, defaultValue, min, max, (max - min) <= 1.0 ? 0.01 : (max - min) <= 20 ? 0.1 : 1)
        {
        }

        public CtgParameterDouble_VM(string id, double defaultValue, double min, double max, double step) : base(id)
        {
            Min = min;
            Max = max;
            Step = step;
            _default = defaultValue;
            _value = defaultValue;
        }

        public double Min { get; }
        public double Max { get; }
        public double Step { get; }

        public double Value
        {
            get { return _value; }
            set
            {
                double clamped = Math.Max(Min, Math.Min(Max, value));
                if (_value == clamped)
                    return;
                _value = clamped;
                NotifyPropertyChanged("Value");
                NotifyPropertyChanged("ValueString");
            }
        }

        public override string ValueString
        {
            get { return (IsSelected && IsVisible ? Value : 0).ToString(CultureInfo.InvariantCulture); }
            set
            {
                double v = double.Parse(value, CultureInfo.InvariantCulture);
                Value = v;
                IsSelected = v != 0;
            }
        }

        public override string DefaultString
        {
            get { return _default.ToString(CultureInfo.InvariantCulture); }
        }

        protected override void ResetToDefault()
        {
            Value = _default;
        }
    }

    /// <summary>A yes/no pattern parameter; it is selected exactly when it is on.</summary>
    public class CtgParameterBool_VM : CtgParameter_VM
    {
        private readonly bool _default;

        public CtgParameterBool_VM(string id, bool defaultValue) : base(id)
        {
            _default = defaultValue;
            IsSelected = defaultValue;
        }

        public bool Value
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        public override string ValueString
        {
            get { return (IsSelected && IsVisible).ToString(); }
            set { IsSelected = bool.Parse(value); }
        }

        public override string DefaultString
        {
            get { return _default.ToString(); }
        }

        protected override void ResetToDefault()
        {
            IsSelected = _default;
        }
    }

    /// <summary>
    /// A titled set of parameters chosen together (automatic contractions, custom deceleration):
    /// selecting or clearing the group selects or clears its parameters.
    /// </summary>
    public class CtgParameterGroup_VM : CtgParameter_VM
    {
        public CtgParameterGroup_VM(string id, string title) : base(id)
        {
            Title = title;
        }

        public System.Collections.ObjectModel.ObservableCollection<CtgParameter_VM> SubParams { get; } = new System.Collections.ObjectModel.ObservableCollection<CtgParameter_VM>();

        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                base.IsSelected = value;
                foreach (var param in SubParams)
                    param.IsSelected = value;
            }
        }
    }

    /// <summary>
    /// One part of a pattern phase (FHR, BV, UA, baselines, delivery) with its parameters; only
    /// the parts included in the pattern are written to it.
    /// </summary>
    public class CtgPatternGroup_VM : CtgBase_VM
    {
        private bool _isIncludedInPattern;

        public CtgPatternGroup_VM(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public System.Collections.ObjectModel.ObservableCollection<CtgParameter_VM> Parameters { get; } = new System.Collections.ObjectModel.ObservableCollection<CtgParameter_VM>();

        public bool IsIncludedInPattern
        {
            get { return _isIncludedInPattern; }
            set
            {
                if (_isIncludedInPattern == value)
                    return;
                _isIncludedInPattern = value;
                NotifyPropertyChanged("IsIncludedInPattern");
                NotifyPropertyChanged("IsEnabled");
            }
        }

        /// <summary>The group's controls are enabled while it is part of the pattern.</summary>
        public bool IsEnabled
        {
            get { return _isIncludedInPattern; }
        }
    }
}
