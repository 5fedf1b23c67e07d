/*
 * Stateless helpers for the contraction countdown, and they share only the ids in
 * BirthingConstants. They decide whether the countdown has reached its target contraction. They
 * read and write the uterine-activity interval, duration and intensity on the first phase of a CTG
 * preset. They turn timeline data into target times in centiseconds, returning -1 when no target
 * can be computed. They also build the "contractions left" text.
 */
using CtgGUI;
using CtgStreaming;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using FensaRel.Obstetrics.Timeline;
using FensaRel.Properties;

namespace FensaRel.Obstetrics
{
    static class BirthingFunctions
    {
        /// <summary>
        /// True once the count is at or below the target. It is also true one contraction early,
        /// while the mother is relaxing and the count is about to drop, so that last relaxation
        /// already counts as being in the target.
        /// </summary>
        internal static bool IsInContractionTargetOrRelaxingBefore(int deliverInXContractions, int targetCount, bool willDecreaseCount, ContractionPhaseEnum contractionPhase)
        {
            return deliverInXContractions <= targetCount || IsRelaxingBeforeContractionTarget(deliverInXContractions, targetCount, willDecreaseCount, contractionPhase);
        }

        internal static bool IsRelaxingBeforeContractionTarget(int deliverInXContractions, int targetCount, bool willDecreaseCount, ContractionPhaseEnum contractionPhase)
        {
            // Example: target 0, deliverInXContractions 1, willDecreaseCount true and phase
            // Relaxing give true. The same values in the Contracting phase give false.
            return deliverInXContractions == targetCount + 1 && willDecreaseCount && contractionPhase == ContractionPhaseEnum.Relaxing;
        }

        /// <summary>
        /// Only PhaseCol[0] is read. Any id that is absent keeps its 0, and when no preset or
        /// pattern exists the result is (0, 0, 0). int.Parse and double.Parse throw on text that is
        /// not a number.
        /// </summary>
        public static (int interval, int duration, double intensity) ExtractCurrentCtgVariables(CtgLibraryViewModel ctgLibrary, CtgLibraryPattern current = null, bool returnOnFirstNonZero = false)
        {
            int interval = 0;
            int duration = 0;
            double intensity = 0;
            if (current == null)
            {
                // If no preset is passed in, the preset currently selected in the CTG library is
                // used.
                current = ctgLibrary.SelectedUaPreset;
            }

            if (current == null || current.Pattern == null)
            {
                return (0, 0, 0);
            }
            foreach (CtgParam param in current.Pattern.PhaseCol[0].ParamCol)
            {
                if (param.Id == BirthingConstants.CTGPARAM_UAINTERVAL)
                {
                    interval = int.Parse(param.PrimitiveValue);
                }
                else if (param.Id == BirthingConstants.CTGPARAM_UADURATION)
                {
                    duration = int.Parse(param.PrimitiveValue);
                }
                else if (param.Id == BirthingConstants.CTGPARAM_UAINTENSITY)
                {
                    intensity = double.Parse(param.PrimitiveValue);
                }

                // Early exit for callers that only need timing: the loop stops as soon as interval
                // and duration are both above 0. Intensity stays 0 if its parameter comes later in
                // the list.
                if (returnOnFirstNonZero && interval > 0 && duration > 0)
                {
                    return (interval, duration, intensity);
                }
            }
            return (interval, duration, intensity);
        }

        /// <summary>
        /// Mirror of ExtractCurrentCtgVariables. It writes the three values into the first phase of
        /// the preset, falls back to the selected preset, and does nothing when there is no
        /// pattern.
        /// </summary>
        public static void SetCurrentCtgVariables(CtgLibraryViewModel ctgLibrary, CtgLibraryPattern current, int interval, int duration, double intensity)
        {
            if (current == null)
            {
                current = ctgLibrary.SelectedUaPreset;
            }
            if (current == null || current.Pattern == null)
            {
                return;
            }
            foreach (CtgParam param in current.Pattern.PhaseCol[0].ParamCol)
            {
                if (param.Id == BirthingConstants.CTGPARAM_UAINTERVAL)
                {
                    param.PrimitiveValue = string.Format("{0}", interval);
                }
                else if (param.Id == BirthingConstants.CTGPARAM_UADURATION)
                {
                    param.PrimitiveValue = string.Format("{0}", duration);
                }
                else if (param.Id == BirthingConstants.CTGPARAM_UAINTENSITY)
                {
                    // The "{0}" format uses the current culture, which is the culture double.Parse
                    // reads back with.
                    param.PrimitiveValue = string.Format("{0}", intensity);
                }
            }
        }

        /// <summary>
        /// Gives the time the next contraction reaches its hold, one interval after the last hold.
        /// Example: hold 12000 plus interval 18000 gives 30000. It returns -1 when there is no
        /// duration or no hold has been recorded yet.
        /// </summary>
        public static int CalculateTargetContractedTimeCentiSeconds(TimeLineUpdateData data, int sessionTimeCentiseconds)
        {
            if (data.DurationCentiSeconds <= 0)
            {
                return -1;
            }
            if (data.LastContractionHoldCentiSeconds < 0)
            { 
                return -1; 
            }

            return data.LastContractionHoldCentiSeconds + data.IntervalCentiSeconds;
        }

        /// <summary>
        /// num counts contractions ahead. Until a contraction has ended the result is a preview
        /// built from duration. Once one has ended, it steps whole intervals from the last relaxing
        /// or hold mark.
        /// </summary>
        public static int CalculateTargetTimeCentiSeconds(TimeLineUpdateData data, int num, int sessionTimeCentiseconds, bool toRelaxing)
        {
            if (data.DurationCentiSeconds <= 0)
            {
                return -1;
            }
            // Preview mode
            if (data.LastContractionEndCentiSeconds < 0) 
            { 
                if (data.LastContractionStartCentiSeconds < 0)
                {
                    //Last contraction start hasn't started yet so this is the preview of the first one
                    return sessionTimeCentiseconds + (num - 1) * data.IntervalCentiSeconds + data.DurationCentiSeconds - 30;
                }

                // Last contraction start has started but not finished yet so we have a contraction on the way
                return data.LastContractionStartCentiSeconds + (num - 1) * data.IntervalCentiSeconds + data.DurationCentiSeconds - 30;
            }

            // Relaxing phase only
            if (toRelaxing)
            {
                // Here num is not reduced by one. With relaxing at 20000, num 3 and interval 6000,
                // the result is 38000.
                return (data.LastContractionRelaxingCentiSeconds + (num * data.IntervalCentiSeconds));
            }
            // Contracting phase only
            return (data.LastContractionHoldCentiSeconds + (num * data.IntervalCentiSeconds));
        }

        /// <summary>
        /// A count of 1 gets the singular text. The one exception is an active, non-pre-active
        /// session in the Starting or Relaxing phase, which gets an empty string. Every other
        /// count, including 0, goes through the format resource.
        /// </summary>
        public static string FormatContractionsLeft(int contractionsUntilNext,  string phase, bool isActive, bool isPreActive)
        {
            if (contractionsUntilNext == 1)
            {
                // A null phase, or a phase that does not parse, fails TryParse and falls through
                // to the singular text.
                if (System.Enum.TryParse(phase, out ContractionPhaseEnum contractionPhaseEnum) &&
                    (contractionPhaseEnum == ContractionPhaseEnum.Starting ||
                     contractionPhaseEnum == ContractionPhaseEnum.Relaxing) &&
                    isActive && !isPreActive)
                {
                    return string.Empty;
                }
                return Resources.Obstetrics_ContractionsLeftOne;
            }

            return string.Format(Resources.Obstetrics_ContractionsLeftFormat, contractionsUntilNext);
        }
    }
}
