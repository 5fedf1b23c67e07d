/*
 * Declares the contract for publishing events: a generic sender, a factory that wraps typed data
 * with an app name and version, and dedicated senders for session, user interaction, log and
 * module lifetime events, each returning a Task to await.
 */
using System;
using System.Threading.Tasks;
using Zalrevel.Events.Models.Base;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;

namespace Lleap.EventHub.Handler.Services.LleapEventHubHandler
{
    public interface ILleapEventHubHandlerService
    {
        /// <summary>
        /// The separate first parameter plus the params array means a call needs at least one
        /// event, and all events share payload type T.
        /// </summary>
        Task SendEventAsync<T>(Event<T> evt, params Event<T>[] events) where T : class;

        Event<T> GenerateNewEvent<T>(string appName, string appVersion, T data) where T : class;

        Task SendApplicationSessionStartEventAsync();

        Task SendApplicationSessionEndEventAsync(AppEndCause appEndCause = AppEndCause.Normally, Context context = null);

        Task SendUserInteractionEventAsync(Zalrevel.Events.Models.UserInteraction userInteraction);

        Task SendUserInteractionEventAsync(string pageContext, string pageElementName, UserInteractionTransitionData userInteractionTransitionData);

        Task SendClickUserInteractionEventAsync(object uiElement, Type callerType);

        /// <summary>
        /// The caller details are ordinary optional parameters, so they stay null or 0 unless
        /// passed explicitly.
        /// </summary>
        Task SendGenericLogEventAsync(LogLevel logLevel, string message, Exception exception = null, object additionalObject = null, string callerMemberName = null, string callerFilePath = null, int callerLineNumber = 0);

        Task SendModuleLifetimeEventAync<T>(T moduleLifetime) where T : ModuleLifetime;
    }
}
