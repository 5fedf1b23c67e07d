// Stand-in for the outside library SimulatorService (its EyeService): the eye actions FensaRel's airway manikin
// asks for. Plain stand-in (simulator): the action is an event parameter of the shared in-memory store.
using NetParamLibCS;

namespace SimulatorService
{
    public class EyeService : ServiceBase
    {
        public EyeService(object settings)
        {
        }

        /// <summary>Makes the manikin close its eyes as on a sneeze.</summary>
        public void CloseEyesOnSneeze_EasterEgg()
        {
            ((ParameterDocEvent)Mirror("CloseEyesOnSneeze")).TriggerEvent(this, System.EventArgs.Empty);
        }
    }
}
