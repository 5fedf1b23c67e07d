/*
 * Carries blood-loss figures in millilitres or ml per minute, plus a callback for attention, as
 * plain settable properties.
 */
using System;


namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    public class BloodLossData
    {
        public Action AttentionAction { get; set; }
        public int BloodTankLossMl { get; set; }
        public int BloodTankFilledVolumeMl { get; set; }
        public int BleedingRateMlPerMin { get; set; }
        public int BloodLossMl { get; set; }
    }
}
