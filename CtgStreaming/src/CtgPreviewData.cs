using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CtgStreaming
{
    /// <summary>
    /// CTG curves made on this machine instead of received: a preview of patterns, or a generated
    /// history. SetValue sets the values that hold where no pattern phase gives one; Generate steps
    /// the patterns' phases with CtgGenerationPattern and fills "FHR" and "UA" from 0 to the given
    /// length.
    ///
    /// The traces (s = time in seconds, values by parameter id):
    ///   contraction c(s) = sin^2(pi * p / UaDuration) while p = s mod UaInterval is below
    ///                      UaDuration, else 0
    ///   UA  = UaBaseline + UaOffset + UaHeight * c(s)
    ///   FHR = FhrBaseline + FhrOffset + variability
    ///         + 25 * FhrAcc * (20 s bump halfway between contractions)
    ///         - 30 * FhrEarlyDecel * c(s) - 45 * FhrSynchedDecel * c(s)
    ///         - 30 * FhrLateDecel * c(s - 30)             (late: 30 s after the contraction)
    ///         - 60 * FhrVariableDecel * (30 s V at each contraction start)
    ///         - 60 * FhrCustomDecelDepth * (custom decel): it starts
    ///           FhrCustomDecelPreTime after the contraction start, falls for FhrCustomDecelDecTime, holds for
    ///           FhrCustomDecelDuration and recovers for FhrCustomDecelAccTime, all in units of
    ///           the contraction duration
    ///   variability = LTVGain * sin(2 pi LTVFreq s) + STVGain * (random - 0.5), or, with
    ///                 FhrSinusoid, 5 * sin(2 pi s / 20) alone.
    /// </summary>
    public class CtgPreviewData : ICtgData
    {
        public const int SamplePeriod = 250;

        readonly CurveBuffer _fhr = new CurveBuffer(0, SamplePeriod);
        readonly CurveBuffer _ua = new CurveBuffer(0, SamplePeriod);

        // The pattern editor's defaults.
        readonly Dictionary<string, double> _values = new Dictionary<string, double>
        {
            { "FhrBaseline", 140 },
            { "UaBaseline", 15 },
            { "LTVFreq", 0.05 },
            { "UaInterval", 60 },
            { "FhrCustomDecelDuration", 1 },
        };

        public ICurveBuffer GetBuffer(string id)
        {
            switch (id)
            {
                case "FHR": return _fhr;
                case "UA": return _ua;
                default: return null;
            }
        }

        /// <summary>Sets a value by parameter id: a number in invariant culture, or True/False.</summary>
        public void SetValue(string id, string value)
        {
            double number;
            if (!TryParse(value, out number))
                throw new FormatException("CTG value " + id + " is not a number: " + value);
            _values[id] = number;
        }

        /// <summary>
        /// Replaces both curves with length ms made from the given pattern XMLs (CtgPatternType).
        /// Each pattern steps through its own phases; a later pattern's value wins over an earlier
        /// one's for the same id.
        /// </summary>
        public void Generate(IList<string> patternXmls, int length)
        {
            var patterns = patternXmls.Select(x => new CtgGenerationPattern(x)).ToList();
            var phaseValues = new Dictionary<string, double>[patterns.Count];
            var values = new Dictionary<string, double>(_values);
            var random = new Random(1);

            double[] fhr = new double[length / SamplePeriod];
            double[] ua = new double[fhr.Length];
            for (int i = 0; i < fhr.Length; i++)
            {
                int time = i * SamplePeriod;
                bool changed = false;
                for (int p = 0; p < patterns.Count; p++)
                {
                    var phase = patterns[p].Tick(time);
                    if (phase == null)
                        continue;
                    phaseValues[p] = new Dictionary<string, double>();
                    foreach (var param in phase.ParamCol)
                    {
                        double number;
                        if (TryParse(param.PrimitiveValue, out number))
                            phaseValues[p][param.Id] = number;
                    }
                    changed = true;
                }
                if (changed)
                {
                    values = new Dictionary<string, double>(_values);
                    foreach (var phase in phaseValues.Where(v => v != null))
                        foreach (var kv in phase)
                            values[kv.Key] = kv.Value;
                }

                double s = time / 1000.0;
                ua[i] = Get(values, "UaBaseline") + Get(values, "UaOffset") + Get(values, "UaHeight") * Contraction(values, s);
                fhr[i] = Fhr(values, s, random);
            }

            _fhr.ClearData();
            _ua.ClearData();
            _fhr.AddData(0, fhr);
            _ua.AddData(0, ua);
        }

        static double Fhr(Dictionary<string, double> v, double s, Random random)
        {
            double interval = Math.Max(Get(v, "UaInterval"), 1);
            double duration = Get(v, "UaDuration");
            double inCycle = Mod(s, interval);

            double variability = Get(v, "FhrSinusoid") != 0
                ? 5 * Math.Sin(2 * Math.PI * s / 20)
                : Get(v, "LTVGain") * Math.Sin(2 * Math.PI * Get(v, "LTVFreq") * s) + Get(v, "STVGain") * (random.NextDouble() - 0.5);

            double fhr = Get(v, "FhrBaseline") + Get(v, "FhrOffset") + variability;
            fhr += 25 * Get(v, "FhrAcc") * Bump(inCycle - interval / 2, 20);
            fhr -= (30 * Get(v, "FhrEarlyDecel") + 45 * Get(v, "FhrSynchedDecel")) * Contraction(v, s);
            fhr -= 30 * Get(v, "FhrLateDecel") * Contraction(v, s - 30);
            if (duration > 0 && inCycle < 30)
                fhr -= 60 * Get(v, "FhrVariableDecel") * (1 - Math.Abs(inCycle - 15) / 15);
            if (duration > 0)
                fhr -= 60 * Get(v, "FhrCustomDecelDepth") * CustomDecel(v, inCycle / duration);
            return fhr;
        }

        /// <summary>0 to 1 over a custom deceleration, x in units of the contraction duration.</summary>
        static double CustomDecel(Dictionary<string, double> v, double x)
        {
            double start = Get(v, "FhrCustomDecelPreTime");
            double fall = Get(v, "FhrCustomDecelDecTime");
            double hold = Get(v, "FhrCustomDecelDuration");
            double rise = Get(v, "FhrCustomDecelAccTime");
            if (x < start)
                return 0;
            x -= start;
            if (x < fall)
                return x / fall;
            x -= fall;
            if (x < hold)
                return 1;
            x -= hold;
            return x < rise ? 1 - x / rise : 0;
        }

        static double Contraction(Dictionary<string, double> v, double s)
        {
            double duration = Get(v, "UaDuration");
            double inCycle = Mod(s, Math.Max(Get(v, "UaInterval"), 1));
            if (s < 0 || duration <= 0 || inCycle >= duration)
                return 0;
            double x = Math.Sin(Math.PI * inCycle / duration);
            return x * x;
        }

        static double Bump(double fromCentre, double width)
        {
            if (Math.Abs(fromCentre) >= width / 2)
                return 0;
            double x = Math.Cos(Math.PI * fromCentre / width);
            return x * x;
        }

        static double Mod(double a, double b)
        {
            double m = a % b;
            return m < 0 ? m + b : m;
        }

        static double Get(Dictionary<string, double> values, string id)
        {
            double value;
            return values.TryGetValue(id, out value) ? value : 0;
        }

        static bool TryParse(string text, out double number)
        {
            bool flag;
            if (bool.TryParse(text, out flag))
            {
                number = flag ? 1 : 0;
                return true;
            }
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
