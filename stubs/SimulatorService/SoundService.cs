// Stand-in for the outside library SimulatorService (its Sound namespace): the auscultation locations and areas
// FensaRel's body-sound window names. Plain stand-in (simulator). The order of AuscultationLocation is the order
// of BodySoundWindow's popup list, which reads a popup's index as its location.
namespace SimulatorService.Sound
{
    public enum AuscultationLocation
    {
        AorticR, Pulmonic, Tricuspid, Mitral, Bowel,
        RUpperAnt, RMiddleAnt, LUpperAnt, RUpperPost, RLowerPost, LUpperPost, LLowerPost, RLowerAnt, LLowerAnt,
        Heart, LWholeAnt, LWholePost, RWholeAnt, RWholePost,
        ULeft, LLeft, URight, LRight,
    }

    public enum AuscultationArea
    {
        Heart,
        Lungs,
        Bowel,
    }

    public class SoundService
    {
        /// <summary>The body area whose sound is heard at the location.</summary>
        public static AuscultationArea GetAreaForLocation(AuscultationLocation location)
        {
            switch (location)
            {
                case AuscultationLocation.AorticR:
                case AuscultationLocation.Pulmonic:
                case AuscultationLocation.Tricuspid:
                case AuscultationLocation.Mitral:
                case AuscultationLocation.Heart:
                    return AuscultationArea.Heart;
                case AuscultationLocation.Bowel:
                case AuscultationLocation.ULeft:
                case AuscultationLocation.LLeft:
                case AuscultationLocation.URight:
                case AuscultationLocation.LRight:
                    return AuscultationArea.Bowel;
                default:
                    return AuscultationArea.Lungs;
            }
        }
    }
}
