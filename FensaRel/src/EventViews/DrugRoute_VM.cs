/*
 * Builds the view model for one drug administration route from a DrugAdminType record and the
 * patient weight. The constructor turns the registered dose range into up to four dosage sliders
 * (amount, volume, amount per kg, volume per kg) that share one dose: a Value change on any slider
 * is copied to the others as DoseOrRate, and AllowAdjustingCol decides which sliders are shown and
 * which starts selected. For infusions it also keeps an optional cap, a total volume over a time
 * in minutes, which UpdateValue ties to the selected rate so that editing the rate, the volume or
 * the time recomputes the others. Display strings such as DoseString and RouteDescription are
 * derived from the model and the selected slider, and re-entry flags stop the change handlers from
 * looping.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using FensaRel.Controls;
using LiquidTechnologies.Runtime;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using System.ComponentModel;
using SapsCommonResources;
using NetDataLib;

namespace FensaRel.EventViews
{   
    #region DrugRoute_VM
    public class DrugRoute_VM : Base_VM
    {
        /// <summary>
        /// Minutes per infusion-rate time unit, set by the constructor from InfusionRateUnit; stays
        /// 1.0 when the model has no infusion unit, so rates are then treated as per minute.
        /// </summary>
        double convertToMinutes = 1.0f;
        /// <summary>
        /// Overwritten by the constructor; used by SetDose to turn an absolute dose back into a
        /// per-kg one.
        /// </summary>
        double patientWeightValue = 75;

        /// <summary>
        /// The source record; most getters read it directly, and IsSelected writes back into it.
        /// </summary>
        DrugAdminType model;

        #region CapTotal
        double minCapTotalVolume = 0;
        double maxCapTotalVolume = 100;
        double capTotalVolumeLargeTick = 0;
        double capTotalVolumeSmallTick = 0;
        double capTotalVolumeMediumTick = 0;
        string capTotalVolumeUnit = null;
        /// <summary>
        /// Cap volume is kept in the selected slider's primary unit and cap time in minutes; volume
        /// ≈ time × rate / convertToMinutes.
        /// </summary>
        bool isCapTotal = false;
        double capTotalVolume = 0;
        double capTotalTime = DefaultCapTotalTime;

        /// <summary>
        /// The CapTotalVolume getter depends on this flag, so its change is announced along with
        /// DoseString.
        /// </summary>
        public bool IsCapTotal
        {
            set
            {
                if (isCapTotal == value)
                    return;
                isCapTotal = value;
                NotifyPropertyChanged(() => this.IsCapTotal);
                NotifyPropertyChanged(() => this.CapTotalVolume);
                NotifyPropertyChanged(() => this.DoseString);
            }

            get { return isCapTotal; }
        }
        /// <summary>
        /// Derives the cap-volume slider range from a rate range: smallest rate × 1 min and largest
        /// rate × 60 min, each divided by convertToMinutes. Example: 1–10 mL/hr (convertToMinutes
        /// 60) gives about 0.0167–10 mL.
        /// </summary>
        private void SetCapTotal(double minimum, double maximum, string volumeUnit)
        {
            CapTotalVolumeUnit = volumeUnit;
            double minTmp = minimum * (MinCapTotalTime / convertToMinutes);
            double maxTmp = maximum * (MaxCapTotalTime / convertToMinutes);
            double roundSmallTick, roundLargeTick;
            // Asks for ticks over roughly 11 steps; the lower bound is then raised to at least one
            // small tick so the cap volume cannot start at zero.
            VerticalSlider.CalculateTicks(11, minTmp, maxTmp, out roundSmallTick, out roundLargeTick);
            if (minTmp < roundSmallTick)
                minTmp = roundSmallTick;
            MinCapTotalVolume = minTmp;
            MaxCapTotalVolume = maxTmp;
            CapTotalVolumeSmallTick = roundSmallTick;
            // The medium tick is fixed at five small ticks here, unlike AddSelector, which shrinks
            // it when it would reach the large tick.
            CapTotalVolumeMediumTick = roundSmallTick * 5;
            CapTotalVolumeLargeTick = roundLargeTick;
            // Computes the initial cap volume from the default 10-minute time and the current
            // rate.
            UpdateValue(ValueType.Value);
        }

        /// <summary>
        /// Tells UpdateValue which of the three linked quantities the user changed, so that one is
        /// kept and the others are recomputed.
        /// </summary>
        enum ValueType
        {
            Value,
            CapTotalVolume,
            CapTotalTime,
        }
        /// <summary>
        /// Re-entry flag: the setters UpdateValue calls trigger UpdateValue again, and those nested
        /// calls return at once.
        /// </summary>
        bool isUpdateValue = false;
        /// <summary>
        /// Keeps rate, cap volume and cap time consistent. A rate change recomputes the volume,
        /// e.g. 6 mL/hr over 10 min gives 10 × 6 / 60 = 1 mL. A volume or time change derives a
        /// rate, clamps it to the selected slider's range, then recomputes whichever quantity was
        /// edited so all three agree with the clamped rate.
        /// </summary>
        private void UpdateValue(ValueType changed)
        {
            if (isUpdateValue)
                return;
            isUpdateValue = true;
            if (changed == ValueType.Value)
                CapTotalVolume = CapTotalTime * Selector.Value / convertToMinutes;
            else if (changed == ValueType.CapTotalVolume
                     || changed == ValueType.CapTotalTime)
            {
                // Example: 5 mL over 10 min at convertToMinutes 60 gives 60 × 5 / 10 = 30 mL/hr;
                // with a slider maximum of 20 the rate becomes 20, and a time edit then yields 5 /
                // 20 × 60 = 15 min.
                double val = convertToMinutes * CapTotalVolume / CapTotalTime;
                if (val > Selector.Maximum)
                    val = Selector.Maximum;
                else if (val < Selector.Minimum)
                    val = Selector.Minimum;
                if (changed == ValueType.CapTotalVolume)
                    CapTotalVolume = CapTotalTime * val / convertToMinutes;
                else
                    CapTotalTime = CapTotalVolume / val * convertToMinutes;
                // Writing the slider value fires SelectorPropertyChanged, which copies the dose to
                // the other sliders; its own UpdateValue call returns early because the flag is
                // still set.
                Selector.Value = val;
            }
            isUpdateValue = false;
            NotifyPropertyChanged(() => this.DoseString);
        }

        public double MaxCapTotalVolume
        {
            set
            {
                if (maxCapTotalVolume == value)
                    return;
                maxCapTotalVolume = value;
                NotifyPropertyChanged(() => MaxCapTotalVolume);
            }
            get { return maxCapTotalVolume; }
        }

        public double MinCapTotalVolume
        {
            set
            {
                if (minCapTotalVolume == value)
                    return;
                minCapTotalVolume = value;
                NotifyPropertyChanged(() => MinCapTotalVolume);
            }
            get { return minCapTotalVolume; }
        }

        public double CapTotalVolumeLargeTick
        {
            set
            {
                if (capTotalVolumeLargeTick == value)
                    return;
                capTotalVolumeLargeTick = value;
                NotifyPropertyChanged(() => CapTotalVolumeLargeTick);
            }
            get { return capTotalVolumeLargeTick; }
        }

        public double CapTotalVolumeSmallTick
        {
            set
            {
                if (capTotalVolumeSmallTick == value)
                    return;
                capTotalVolumeSmallTick = value;
                NotifyPropertyChanged(() => CapTotalVolumeSmallTick);
            }
            get { return capTotalVolumeSmallTick; }
        }

        public double CapTotalVolumeMediumTick
        {
            set
            {
                if (capTotalVolumeMediumTick == value)
                    return;
                capTotalVolumeMediumTick = value;
                NotifyPropertyChanged(() => CapTotalVolumeMediumTick);
            }
            get { return capTotalVolumeMediumTick; }
        }

        public string CapTotalVolumeUnit
        {
            set
            {
                if (capTotalVolumeUnit == value)
                    return;
                capTotalVolumeUnit = value;
                NotifyPropertyChanged(() => this.CapTotalVolumeUnit);
            }
            get { return capTotalVolumeUnit; }
        }

        /// <summary>
        /// Values are checked by Tools.ThrowIfNotValid before they are stored; every accepted
        /// change re-syncs the rate through UpdateValue.
        /// </summary>
        public double CapTotalVolume
        {
            set
            {
                Tools.ThrowIfNotValid(value);
                if (capTotalVolume == value)
                    return;
                capTotalVolume = value;
                NotifyPropertyChanged(() => CapTotalVolume);
                UpdateValue(ValueType.CapTotalVolume);
            }
            get
            {
                // Reads as 0 while the cap is off, although the stored volume keeps tracking the
                // rate, so it is ready when the cap is switched on.
                if (!isCapTotal)
                    return 0;
                return capTotalVolume;
            }
        }

        /// <summary>
        /// Cap time converted from minutes to whole seconds, truncated, e.g. the default 10 min
        /// gives 600; 0 when the cap is off.
        /// </summary>
        public int CapTotalSeconds => (isCapTotal) ? (int)(CapTotalTime * 60) : 0;

        #endregion

        /// <summary>
        /// A fixed dose uses the registered default; otherwise the selected slider's DoseOrRate.
        /// Either is scaled by the model's ISO conversion factor.
        /// </summary>
        public double DoseOrRateISO
        {
            get
            {
                if (IsRegisteredWithFixedDose)
                    return (model.DoseOrRate.DefaultValue * model.DoseOrRate.ConversionFactorToISO);
                return (Selector.DoseOrRate * model.DoseOrRate.ConversionFactorToISO);
            }
        }
        /// <summary>
        /// Returns null when no dose is registered, and for a fixed dose the default value with the
        /// amount unit. Otherwise it returns the selected slider's value rounded to
        /// DisplayDecimals, with its unit.
        /// </summary>
        public string DoseAndUnitAsRegistered
        {
            get
            {
                double val = 0;
                if (IsRegisteredWithoutDose)
                    return null;
                if (IsRegisteredWithFixedDose)
                { // Fixed volume, use DefaultValue
                    val = model.DoseOrRate.DefaultValue;
                    string unit = model.Concentration.DividendUnit;
                    return val.ToString() + " " + unit;
                }
                int decimals = (int)model.DoseOrRate.DisplayDecimals;
                val = Math.Round(Selector.Value, decimals);
                // Example: 0.004 at 2 decimals rounds to 0, so a third decimal gives 0.004; the
                // search stops at 4 decimals.
                while (val == 0 && decimals < 4)
                {
                    decimals++;
                    val = Math.Round(Selector.Value, decimals); // More decimals if value is too small to be displayed       
                }
                string unit2 = Selector.Unit;  // ml/min
                return val.ToString() + " " + unit2;
            }
        }

        /// <summary>
        /// Converts a measured volume in microlitres into the selected slider's unit. Does nothing
        /// for routes with no dose or a fixed dose.
        /// </summary>
        public void SetDose(double microL)
        {
            if (!IsRegisteredWithoutDose && !IsRegisteredWithFixedDose)
            {
                double val = 0;
                // Only mL and L divisor units are converted; for any other unit the value stays 0.
                if (model.Concentration.DivisorUnit == "mL")
                    val = (double)microL / (double)1000.0;
                else if (model.Concentration.DivisorUnit == "L")
                    val = (double)microL / (double)1000000.0;

                // For a slider measured in amount rather than volume, the volume is multiplied by
                // the concentration, e.g. 2000 µL → 2 mL × 5 mg/mL = 10 mg.
                if (model.Concentration.DivisorUnit != Selector.PrimaryUnit
                    && model.Concentration.DivisorUnit + "/kg" != Selector.PrimaryUnit)
                    val *= model.Concentration.ConcentrationValue;

                // Weight division follows the model's weight-relative flag, not the selected
                // slider's unit.
                if (model.DoseOrRate.IsValidIsRelativePatientWeight
                    && model.DoseOrRate.IsRelativePatientWeight)
                    val /= patientWeightValue;
                Selector.Value = val;
                NotifyPropertyChanged(() => DoseAndUnitAsRegistered);
            }
        }

        public string CapTotalVolumeString
        {
            // Rounded to the slider's small tick so the text matches a slider position.
            get { return VerticalSlider.RoundToTick(CapTotalVolume, CapTotalVolumeSmallTick).ToString() + " " + CapTotalVolumeUnit; }
        }

        public string CapTotalTimeString
        {
            get { return VerticalSlider.RoundToTick(CapTotalTime, CapTotalTimeSmallTick).ToString() + " " + CapTotalTimeUnit; }
        }

        public string ConcAndUnitAsRegistered
        {
            get { return model.Concentration.ConcentrationValue.ToString() + " " + model.Concentration.DividendUnit + "/" + model.Concentration.DivisorUnit; }
        }

        /// <summary>
        /// Empty for routes with no dose or a fixed dose. Infusions show either the cap ("cap to
        /// volume over time") or the rate; other routes show the dose. Label words come from the
        /// translation table.
        /// </summary>
        public string DoseString
        {
            get
            {
                if (IsRegisteredWithoutDose || IsRegisteredWithFixedDose)
                    return "";
                if (IsInfusion)
                {
                    if (IsCapTotal)
                        return Translator.gettextTranslate("DrugRoute_Cap to", false) + " " + CapTotalVolumeString + " " + Translator.gettextTranslate("DrugRoute_over", false) + " " + CapTotalTimeString;
                    else
                        return Translator.gettextTranslate("DrugRoute_Rate", false) + ": " + DoseAndUnitAsRegistered;
                }
                else
                    return Translator.gettextTranslate("DrugRoute_Dose", false) + ": " + DoseAndUnitAsRegistered;
            }
        }

        #region CapTotalTime
        /// <summary>
        /// Cap time is kept in minutes; its slider runs 1–60 with ticks of 1, 5 and 10.
        /// </summary>
        const double DefaultCapTotalTime = 10.0; //  10 * 60 sec
        public double MaxCapTotalTime { get { return 60; } }
        public double MinCapTotalTime { get { return 1; } }
        public double CapTotalTimeSmallTick { get { return 1; } }
        public double CapTotalTimeMediumTick { get { return 5; } }
        public double CapTotalTimeLargeTick { get { return DefaultCapTotalTime; } }
        public string CapTotalTimeUnit { get { return "min"; } }
        /// <summary>
        /// Like CapTotalVolume, a change re-derives the rate, which may be clamped so that the time
        /// itself is adjusted.
        /// </summary>
        public double CapTotalTime
        {
            set
            {
                Tools.ThrowIfNotValid(value);
                if (capTotalTime == value)
                    return;
                capTotalTime = value;
                NotifyPropertyChanged(() => CapTotalTime);
                UpdateValue(ValueType.CapTotalTime);
            }
            get { return capTotalTime; }
        }
        #endregion

        /// <summary>
        /// Marks the preselect flag as valid so the written value is kept in the model.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                model.IsValidPreselectInView = true;
                model.PreselectInView = value;
                NotifyPropertyChanged(() => this.IsSelected);
            }
            get
            {
                return model.PreselectInView;
            }
        }

        ObservableCollection<DrugDosageSelector_VM> selectors = new ObservableCollection<DrugDosageSelector_VM>();

        /// <summary>
        /// Picks the translation overload by dose kind: a fixed dose passes its amount and unit, a
        /// route without a dose passes only the route, and others pass the concentration.
        /// </summary>
        public string RouteDescription
        {
            get
            {
                String description = "";
                if (IsRegisteredWithFixedDose)
                    SessionResources.Get().TranslateDrugRoute(Route, model.DoseOrRate.MinValue.ToString(), model.Concentration.DividendUnit, ref description);
                else if (IsRegisteredWithoutDose)
                    SessionResources.Get().TranslateDrugRoute(Route, ref description);
                else
                    SessionResources.Get().TranslateDrugRoute(Route, model.Concentration.ConcentrationValue.ToString(), model.Concentration.DividendUnit, model.Concentration.DivisorUnit, ref description);
                return description;
            }
        }
        public string Route { get { return model.RouteEnumId; } }

        /// <summary>
        /// False unless the model marks StopAdmin as valid.
        /// </summary>
        public bool StopAdmin
        {
            get { return (model.IsValidStopAdmin) ? model.StopAdmin : false; }
        }

        public ObservableCollection<DrugDosageSelector_VM> Selectors
        {
            get { return selectors; }
        }
        bool isInfusion = false;
        public bool IsInfusion
        {
            set
            {
                isInfusion = value;
                NotifyPropertyChanged(() => IsInfusion);
            }
            get { return isInfusion; }
        }
        bool _supportsCapTotal = false;
        public bool SupportsCapTotal
        {
            set
            {
                _supportsCapTotal = value;
                NotifyPropertyChanged(() => SupportsCapTotal);
            }
            get { return _supportsCapTotal; }
        }
        /// <summary>
        /// Selectors stays empty when DoseOrRate is null, the concentration is 0, or min equals
        /// max. A fixed dose also has min equal to max, so the second test tells it apart: equal
        /// bounds with a zero default count as no dose.
        /// </summary>
        public bool IsRegisteredWithoutDose
        {
            get
            {
                if (Selectors.Count == 0 && !IsRegisteredWithFixedDose)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// A dose counts as fixed when its range collapses to one value and the default is
        /// non-zero.
        /// </summary>
        public bool IsRegisteredWithFixedDose
        {
            get
            {
                if (model.DoseOrRate != null && model.DoseOrRate.MinValue == model.DoseOrRate.MaxValue && model.DoseOrRate.DefaultValue != 0.0)
                    return true;
                return false;
            }
        }
        public bool ShowPatientWeight
        {
            get { return (model.IsValidShowPatientWeight) ? model.ShowPatientWeight : false; }
        }
        /// <summary>
        /// Builds one slider whose range and default are the absolute dose divided by
        /// conversionFactor, e.g. 10–100 mg at 5 mg/mL gives 2–20 mL. A range that collapses after
        /// division adds no slider.
        /// </summary>
        void AddSelector(string unit, string infusionRateUnit, double min, double max, double defaultDoseOrRate, double conversionFactor)
        {
            // A zero or negative factor would give a broken or infinite range.
            if (conversionFactor <= 0.0)
                throw new ApplicationException("Conversion factor cannot be null");
            DrugDosageSelector_VM selector = new DrugDosageSelector_VM();
            selector.PrimaryUnit = unit;
            selector.Unit = (infusionRateUnit != null) ? unit + "/" + infusionRateUnit : unit;
            double minTmp = min / conversionFactor;
            double maxTmp = max / conversionFactor;
            if (minTmp == maxTmp)
                return; // zero range
            double roundSmallTick, roundLargeTick;
            VerticalSlider.CalculateTicks(11, minTmp, maxTmp, out roundSmallTick, out roundLargeTick);
            double roundMediumTick = roundSmallTick * 5;
            // Medium tick falls back from 5 to 2 to 1 small ticks so it stays below the large
            // tick.
            if (roundMediumTick >= roundLargeTick)
                roundMediumTick = roundSmallTick * 2;
            if (roundMediumTick >= roundLargeTick)
                roundMediumTick = roundSmallTick;

            // Bounds snap to the small tick; the minimum is at least one tick and the maximum at
            // least two, so the slider never spans zero width.
            double roundMin = VerticalSlider.RoundToTick(minTmp, roundSmallTick);
            if (roundMin < roundSmallTick)
                roundMin = roundSmallTick;
            double roundMax = VerticalSlider.RoundToTick(maxTmp, roundSmallTick);
            if (roundMax < 2 * roundSmallTick)
                roundMax = 2 * roundSmallTick;
            selector.Minimum = roundMin;
            selector.Maximum = roundMax;
            selector.ConversionFactor = (double)conversionFactor;
            selector.LargeTick = roundLargeTick;
            selector.MediumTick = roundMediumTick;
            selector.SmallTick = roundSmallTick;
            // The default position is in this slider's unit; ResetToDefaultDose restores it.
            selector.Value = (defaultDoseOrRate / conversionFactor);
            selector.DefaultValue = selector.Value;
            // Hidden until AllowAdjustingCol lists its kind.
            selector.Visible = false;
            selector.PropertyChanged += new PropertyChangedEventHandler(SelectorPropertyChanged);
            selector.SelectedChanged += new Action<DrugDosageSelector_VM>(SelectorChanged);
            selectors.Add(selector);
        }
        /// <summary>
        /// Radio-button behaviour: only the sender stays selected, and the dose text follows the
        /// new selection.
        /// </summary>
        void SelectorChanged(DrugDosageSelector_VM sender)
        {
            foreach (DrugDosageSelector_VM selector in selectors)
                selector.IsSelected = (selector == sender);
            NotifyPropertyChanged(() => Selector);
            NotifyPropertyChanged(() => DoseString);
        }

        /// <summary>
        /// Each reset fires SelectorPropertyChanged, which copies the dose to the other sliders and
        /// re-syncs the cap.
        /// </summary>
        public void ResetToDefaultDose()
        {
            foreach (DrugDosageSelector_VM selector in selectors)
                selector.Value = selector.DefaultValue;
        }
        /// <summary>
        /// Re-entry flag: copying DoseOrRate into the other sliders raises their Value changes,
        /// which must not propagate again.
        /// </summary>
        bool inSelectorPropertyChanged = false;

        void SelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                if (inSelectorPropertyChanged)
                    return;
                inSelectorPropertyChanged = true;
                DrugDosageSelector_VM changed = sender as DrugDosageSelector_VM;
                foreach (DrugDosageSelector_VM selector in Selectors)
                {
                    // Sliders share one dose through DoseOrRate, so changing one moves all the
                    // others to the matching position.
                    if (selector != changed)
                        selector.DoseOrRate = changed.DoseOrRate;
                }
                UpdateValue(ValueType.Value);
                inSelectorPropertyChanged = false;
            }
        }

        /// <summary>
        /// The selected slider, or the first added one when none is selected; null only when there
        /// are no sliders.
        /// </summary>
        DrugDosageSelector_VM Selector
        {
            get
            {
                if (Selectors.Count == 0)
                    return null;
                foreach (DrugDosageSelector_VM selector in selectors)
                {
                    if (selector.IsSelected)
                        return selector;
                }
                return selectors.First<DrugDosageSelector_VM>(); // Default
            }
        }

        /// <summary>
        /// Normalises the registered range and then adds the sliders in a fixed order (amount,
        /// volume, amount/kg, volume/kg), because AllowAdjustingCol values are cast to indexes into
        /// that order.
        /// </summary>
        void AddSelectors(double patientWeightValue)
        {
            double concentration = model.Concentration.ConcentrationValue;
            double doseOrRate = model.DoseOrRate.DefaultValue;
            double min = model.DoseOrRate.MinValue;
            double max = model.DoseOrRate.MaxValue;

            // A zero concentration or a one-value range adds no sliders, which leaves the route as
            // fixed-dose or without a dose.
            if (concentration == 0.0)
                return;
            if (max == min)
                return;
            // Reversed bounds are reported and swapped rather than rejected.
            if (max < min)
            {
                ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.SW_PARSING_ERROR, "%msg=DrugRoute (" + model.RouteEnumId + ") : Maximum must be larger than minimum");
                double tmp = max;
                max = min;
                min = tmp;
            }
            // A default above the maximum is reported and swapped with the maximum, e.g. min 1,
            // max 5, default 8 becomes max 8, default 5.
            if (max < doseOrRate)
            {
                ClientWarningManager.get().reportWarning(ClientWarningManager.warning_enum.SW_PARSING_ERROR, "%msg=DrugRoute (" + model.RouteEnumId + ") : Maximum must be larger than default");
                double tmp = max;
                max = doseOrRate;
                doseOrRate = tmp;
            }

            string muMol = model.Concentration.DividendUnit;
            string l = model.Concentration.DivisorUnit;

            string muMolPerKg = muMol + "/kg";
            string lPerKg = l + "/kg";
            // Per-kg registered values are made absolute, e.g. 0.1 mg/kg × 75 kg = 7.5 mg; the
            // per-kg slider later divides by the weight again.
            if (model.DoseOrRate.IsValidIsRelativePatientWeight
                && model.DoseOrRate.IsRelativePatientWeight)
            {
                min *= patientWeightValue;
                max *= patientWeightValue;
                doseOrRate *= patientWeightValue;
            }
            string infusionRateUnit = null;
            if (model.DoseOrRate.IsValidInfusionRateUnit)
            {
                IsInfusion = true;
                // Only the route id "MEDICINE_INFUSION" offers the cap.
                SupportsCapTotal = Route == "MEDICINE_INFUSION";

                infusionRateUnit = model.DoseOrRate.InfusionRateUnit;
            }
            AddSelector(muMol, infusionRateUnit, min, max, doseOrRate, 1.0);
            AddSelector(l, infusionRateUnit, min, max, doseOrRate, model.Concentration.ConcentrationValue);
            AddSelector(muMolPerKg, infusionRateUnit, min, max, doseOrRate, (patientWeightValue));
            AddSelector(lPerKg, infusionRateUnit, min, max, doseOrRate, model.Concentration.ConcentrationValue * (patientWeightValue));

            bool first = true;
            // The first listed kind starts selected, and for infusions its range seeds the
            // cap-volume slider.
            foreach (DoseAdjustEnum type in model.AllowAdjustingCol)
            {
                int selectorIndex = (int)type;
                DrugDosageSelector_VM selector = Selectors[selectorIndex];
                selector.Visible = true;
                selector.IsSelected = first;
                if (first && IsInfusion)
                    SetCapTotal(selector.Minimum, selector.Maximum, selector.PrimaryUnit);
                first = false;
            }
            // A preselect stored in the model overrides the default selection state.
            if (model.IsValidPreselectInView)
                IsSelected = model.PreselectInView;
        }



        /// <summary>
        /// The rate unit is resolved before the sliders are built, since SetCapTotal, called from
        /// AddSelectors, divides by convertToMinutes.
        /// </summary>
        public DrugRoute_VM(DrugAdminType model, double patientWeightValue)
        {
            this.model = model;
            this.patientWeightValue = patientWeightValue;
            if (model.DoseOrRate != null)
            {
                if (model.DoseOrRate.IsValidInfusionRateUnit)
                    this.convertToMinutes = ConvertToMinutes(model.DoseOrRate.InfusionRateUnit);
                AddSelectors(patientWeightValue);
            }
        }

        /// <summary>
        /// Returns minutes per rate time unit: "hr" gives 60, "s" gives 1/60, "min" gives 1,
        /// ignoring case and surrounding spaces; any other unit throws.
        /// </summary>
        private static double ConvertToMinutes(string unit)
        {
            string tmp = unit.ToLower().Trim();
            if (tmp == "hr")
                return 60.0;
            else if (tmp == "s")
                return 1.0 / 60.0;
            else if (tmp == "min")
                return 1.0;
            throw new ApplicationException("StringToSeconds(): expected hr, s, or min");
        }
    }
    #endregion //DrugRoute_VM
}
