/*
 * Backs a numeric event built from either a double or an int scenario node, and reports the chosen
 * value as invariant-culture text. Both constructors follow the same order: the
 * report-without-value flag, explanation, preselected value, unit, clamping the value into the
 * node's range, fixing the event when the range is empty or simple display is requested, then
 * slider ticks and rounded bounds from VerticalSlider. The int constructor also forces
 * whole-number, ordered ticks. The properties raise change notifications for binding.
 */
using FensaRel.Controls;
using ObsaVex;
using NetClientLib;
using SapsCommonResources;
using Zalrevel.ScenarioFileLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FensaRel.EventViews
{
    public class ValueEvent_Numeric_VM : ValueEvent_VM
    {
        private double _value = 0;
        private string _ValueUnit;
        private double _minValue;
        private double _maxValue;
        private double _mediumTick;
        private double _largeTick;
        private double _smallTick;

        public ValueEvent_Numeric_VM(DoubleEventType node) : base(node)
        {
            Type = EventTypes.DoubleEvent;
            if (node.IsValidAllowReportWithoutValue && node.AllowReportWithoutValue)
            {
                AllowReportWithoutValue = true;
            }
            else
            {
                AllowReportWithoutValue = false;
            }
            Explanation = node.Explanation != null ? node.Explanation.PrimitiveValue : null;
            if (node.IsValidPreselectedValue)
            {
                Value = node.PreselectedValue;
            }
            // A unit given on the node is registered with SessionResources under this event's Id.
            // Otherwise the unit is looked up there and may come back empty.
            if (node.IsValidUnit && node.Unit != null && node.Unit != "")
            {
                ValueUnit = node.Unit;
                SessionResources.Get().AddCustomEventValueUnit(Id, ValueUnit);
            }
            else
            {
                string valueUnit = "";
                SessionResources.Get().TranslateEventValueUnit(Id, out valueUnit);
                ValueUnit = valueUnit;
            }
            double minValue = node.MinValue;
            double maxValue = node.MaxValue;
            // Clamping uses the raw node bounds, before tick rounding. Value starts at 0, so with
            // no preselection and a range of 5 to 20 it becomes 5.
            if (Value < minValue)
            {
                Value = minValue;
            }
            else if (Value > maxValue)
            {
                Value = maxValue;
            }
            // A range with no width (min >= max) leaves nothing to choose. Unless reporting
            // without a value is allowed, the event is then fixed and set automatically.
            if ((minValue >= maxValue && !AllowReportWithoutValue) || (node.IsValidShowAsSimple && node.ShowAsSimple))
            {
                IsUserChangeable = false;
                AutoSet = true;
            }
            // Ticks are derived from the raw bounds, and medium ticks fall every five small ticks.
            // The bounds shown on the slider are then rounded to the small tick.
            VerticalSlider.CalculateTicks(11U, minValue, maxValue, out double smallTick, out double largeTick);
            SmallTick = smallTick;
            MediumTick = (smallTick * 5);
            LargeTick = largeTick;
            MinValue = VerticalSlider.RoundToTick(minValue, smallTick);
            MaxValue = VerticalSlider.RoundToTick(maxValue, smallTick);
        }
        public ValueEvent_Numeric_VM(IntEventType node) : base(node)
        {
            Type = EventTypes.IntEvent;
            if (node.IsValidAllowReportWithoutValue && node.AllowReportWithoutValue)
            {
                AllowReportWithoutValue = true;
            }
            else
            {
                AllowReportWithoutValue = false;
            }
            Explanation = node.Explanation != null ? node.Explanation.PrimitiveValue : null;
            if (node.IsValidPreselectedValue)
            {
                Value = node.PreselectedValue;
            }
            if (node.IsValidUnit && node.Unit != null && node.Unit != "")
            {
                ValueUnit = node.Unit;
                SessionResources.Get().AddCustomEventValueUnit(Id, ValueUnit);
            }
            else
            {
                string valueUnit = "";
                SessionResources.Get().TranslateEventValueUnit(Id, out valueUnit);
                ValueUnit = valueUnit;
            }
            double minValue = node.MinValue;
            double maxValue = node.MaxValue;
            if (Value < minValue)
            {
                Value = minValue;
            }
            else if (Value > maxValue)
            {
                Value = maxValue;
            }
            if ((minValue >= maxValue && !AllowReportWithoutValue) || (node.IsValidShowAsSimple && node.ShowAsSimple))
            {
                IsUserChangeable = false;
                AutoSet = true;
            }
            VerticalSlider.CalculateTicks(11U, minValue, maxValue, out double smallTick, out double largeTick);
            // Integer events need whole-number steps. For example, a small tick of 0.4 becomes 1,
            // and 2.6 rounds to 3.
            if (smallTick < 1)
            {
                smallTick = 1;
            }
            smallTick = Math.Round(smallTick);
            SmallTick = smallTick;
            MediumTick = (smallTick * 5);
            // Keeps small <= medium <= large. With small 1 and large 0.5, both medium and large
            // become 1. With small 2 (so medium 10) and large 5, medium drops to 5.
            if (largeTick < smallTick)
            {
                largeTick = smallTick;
                MediumTick = smallTick;
            }
            if (largeTick < MediumTick)
            {
                MediumTick = largeTick;
            }
            LargeTick = largeTick;
            MinValue = VerticalSlider.RoundToTick(minValue, smallTick);
            MaxValue = VerticalSlider.RoundToTick(maxValue, smallTick);
        }
        public override Tuple<string, string[]> GetEvent()
        {
            List<string> stringList = new List<string>();
            if (!ReportWithoutValue)
            {
                // Invariant culture keeps the decimal point fixed, so 2.5 is reported as "2.5" on
                // every locale.
                stringList.Add(Value.ToString(CultureInfo.InvariantCulture));
            }
            return new Tuple<string, string[]>(Id, stringList.ToArray());
        }
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged(() => Value);
                }
            }
        }
        public string ValueUnit
        {
            get
            {
                return _ValueUnit;
            }
            set
            {
                if (_ValueUnit != value)
                {
                    _ValueUnit = value;
                    NotifyPropertyChanged(() => ValueUnit);
                }
            }
        }

        /// <summary>
        /// Unlike the tick properties, MinValue and MaxValue notify on every set, even when the
        /// value is unchanged.
        /// </summary>
        public double MinValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                NotifyPropertyChanged(() => MinValue);
            }
        }

        public double MaxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                NotifyPropertyChanged(() => MaxValue);
            }
        }

        public double MediumTick
        {
            get => _mediumTick;
            set
            {
                if (_mediumTick == value) return;
                _mediumTick = value;
                NotifyPropertyChanged(() => MediumTick);
            }
        }

        public double LargeTick
        {
            get => _largeTick;
            set
            {
                if (_largeTick == value) return;
                _largeTick = value;
                NotifyPropertyChanged(() => LargeTick);
            }
        }

        public double SmallTick
        {
            get => _smallTick;
            set
            {
                if (_smallTick == value) return;
                _smallTick = value;
                NotifyPropertyChanged(() => SmallTick);
            }
        }
    }
}
