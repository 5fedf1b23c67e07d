/*
 * Subscribes a manikin to an airway service's events. Issue and airflow events go through lambdas
 * that pass the given mode along, while breath and resistance events go straight to manikin
 * handlers. Nothing is ever unsubscribed, so each call adds another set of handlers.
 */
using SimulatorService;


namespace FensaRel.Airway
{
    public static class AirwayManikinEventHelper
    {
        public static void WireUpEvents(AirwayManikin manikin, AirwayService airwayService, AirwayManikinMode mode)
        {
            airwayService.AirwayIssueChange += (args =>
            {
                manikin.AirwayIssueParamChange(args, mode);
            });
            airwayService.AirFlowBlockedChanged += (arg =>
            {
                manikin.AirFlowBlockedChange(arg, mode);
            });
            airwayService.BreathAnimationStepChange += manikin.BreathAnimationStepChange;
            airwayService.ResistanceComplianceChange += manikin.ResistanceComplianceChange;
            // Stomach, right-stem, bag-mask and stoma events are wired only in Apneic mode.
            if (mode == AirwayManikinMode.Apneic)
            {
                airwayService.StomachInflationDetectedChange += manikin.StomachInflationDetectedChange;
                airwayService.RightStemIntubationDetectedChange += manikin.RightStemIntubationDetectedChange;
                airwayService.BagMaskVentilationRunningChange += manikin.BagMaskVentilationChange;
                airwayService.StomaChanged += manikin.StomaChange;
            }
        }
    }
}
