using System;
using System.Reflection;
using System.Threading.Tasks;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Common;
using Lleap.EventHub.Handler.Exceptions;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;

namespace Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler
{
    /// <summary>
    ///     LleapEventHub handler of a simulation application: the base events plus the manikin and
    ///     training session events
    /// </summary>
    public class LleapSimulationEventHubHandlerService : LleapEventHubHandlerService, ILleapSimulationEventHubHandlerService
    {
        /// <summary>
        ///     Training session of the last start event; its end event reports the same object
        /// </summary>
        private TrainingSession _trainingSession;

        protected LleapSimulationEventHubHandlerService(Assembly assembly) : base(assembly)
        {
        }

        /// <summary>
        ///     Last connected manikin. Its Context is the current context of every simulation event, so
        ///     whatever the caller writes into it travels with the later events
        /// </summary>
        public ManikinConnected ManikinInfo { get; private set; }

        /// <summary>
        ///     Gets the singleton. It is the base's singleton too, so a later
        ///     LleapEventHubHandlerService.Instance() returns this same object
        /// </summary>
        public new static LleapSimulationEventHubHandlerService Instance(Assembly assembly = null)
        {
            if (assembly == null && _instance == null)
                throw new ObjectNotProvidedException(TextConstants.MissingAssemblyExceptionText);
            if (assembly != null && _instance != null)
                throw new ObjectAlreadyProvidedException(TextConstants.AssemblyAlreadyProvidedExceptionText);

            if (_instance == null)
                lock (syncRoot)
                {
                    if (_instance == null) _instance = new LleapSimulationEventHubHandlerService(assembly);
                }

            return (LleapSimulationEventHubHandlerService)_instance;
        }

        public async Task SendManikinConnectedEventAsync(ManikinConnected manikinConnected)
        {
            CheckSession();
            ManikinInfo = manikinConnected ?? throw new ArgumentNullException(nameof(manikinConnected));
            await SendEventAsync(manikinConnected).ConfigureAwait(false);
        }

        public async Task SendManikinDisconnectEventAsync(bool? isDisconnectedFromUser = false)
        {
            CheckSession();
            await SendEventAsync(new ManikinDisconnected
            {
                Context = ManikinInfo?.Context,
                Manikin = ManikinInfo?.Manikin,
                IsDisconnectedFromUser = isDisconnectedFromUser
            }).ConfigureAwait(false);
        }

        public async Task SendTrainingSessionStartEventAsync(TrainingSession trainingSession)
        {
            CheckSession();
            _trainingSession = trainingSession ?? throw new ArgumentNullException(nameof(trainingSession));
            await SendEventAsync(new TrainingSessionStart
            {
                Context = ManikinInfo?.Context,
                Manikin = ManikinInfo?.Manikin,
                TrainingSession = trainingSession
            }).ConfigureAwait(false);
        }

        /// <summary>
        ///     Each CPR part may be null (no guidelines or no CPR data in the session)
        /// </summary>
        public async Task SendTrainingSessionEndEventAsync(CprScoringGuidelines cprGuidelines, CprSettings cprSettings, CprScore cprScoring, CprTrainingStatistics cprStatistics)
        {
            CheckSession();
            await SendEventAsync(new TrainingSessionEnd
            {
                Context = ManikinInfo?.Context,
                Manikin = ManikinInfo?.Manikin,
                TrainingSession = _trainingSession,
                CprScoringGuidelines = cprGuidelines,
                CprSettings = cprSettings,
                CprScore = cprScoring,
                CprTrainingStatistics = cprStatistics
            }).ConfigureAwait(false);
        }

        public async Task SendManikinLifetimeEventAsync(ManikinLifetimeMetrics manikinLifetimeMetrics)
        {
            CheckSession();
            if (manikinLifetimeMetrics == null) throw new ArgumentNullException(nameof(manikinLifetimeMetrics));
            await SendEventAsync(new ManikinLifetime
            {
                Context = ManikinInfo?.Context,
                Manikin = ManikinInfo?.Manikin,
                ManikinLifetimeMetrics = manikinLifetimeMetrics
            }).ConfigureAwait(false);
        }

        /// <summary>
        ///     Simulation events are rejected outside an application session, like the base's typed senders
        /// </summary>
        private void CheckSession()
        {
            if (ApplicationSession == null)
                throw new ObjectNotProvidedException(TextConstants.ApplicationSessionStartNotRegisteredText);
        }
    }
}
