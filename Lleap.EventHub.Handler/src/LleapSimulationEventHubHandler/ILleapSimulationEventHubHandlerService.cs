/*
 * Extends the general event contract with senders for manikin connection, training session and
 * manikin lifetime events, so one implementation serves both sets.
 */
using System.Threading.Tasks;
using Zalrevel.Events.Models.Common;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler
{
    public interface ILleapSimulationEventHubHandlerService : ILleapEventHubHandlerService
    {
        Task SendManikinConnectedEventAsync(Zalrevel.Events.Models.ManikinConnected manikinConnected);

        /// <summary>
        /// The parameter is nullable with a default of false, so omitting it differs from passing
        /// null.
        /// </summary>
        Task SendManikinDisconnectEventAsync(bool? isDisconnectedFromUser = false);

        Task SendTrainingSessionStartEventAsync(TrainingSession trainingSession);

        /// <summary>
        /// Takes the CPR guidelines, settings, score and statistics as separate arguments.
        /// </summary>
        Task SendTrainingSessionEndEventAsync(CprScoringGuidelines cprGuidelines, CprSettings cprSettings, CprScore cprScoring, CprTrainingStatistics cprStatistics);

        Task SendManikinLifetimeEventAsync(ManikinLifetimeMetrics manikinLifetimeMetrics);
    }
}
