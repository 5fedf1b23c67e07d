using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Base;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using Zalrevel.EventHub.Manager;
using Zalrevel.EventHub.Manager.Services.ZalrevelEventHubClientService;
using Lleap.EventHub.Handler.Exceptions;
using Lleap.EventHub.Handler.FromUpdateService.Wlan;
using Lleap.EventHub.Handler.Model;
using Lleap.EventHub.Handler.Services.SecurityData;
using Lleap.EventHub.Handler.Services.SecurityData.Windows;
using Microsoft.Win32;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;

namespace Lleap.EventHub.Handler.Services.LleapEventHubHandler
{
    /// <summary>
    ///     LleapEventHub handler in order to use all benefits of EventHub
    /// </summary>
    public class LleapEventHubHandlerService: ILleapEventHubHandlerService
    {
        // ReSharper disable once InconsistentNaming
        /// <summary>
        ///     Lock object used to create the singleton
        /// </summary>
        protected static readonly object syncRoot = new object();

        /// <summary>
        ///     Instance of class logger used by the service
        /// </summary>
        protected ILogger _logger;

        /// <summary>
        ///     AppMetadata used to store information about the application
        /// </summary>
        protected static ApplicationMetadata _applicationMetadata;

        /// <summary>
        ///     Event hub client that communicates with the EventHub API
        /// </summary>
        protected readonly IZalrevelEventHubClient _zalrevelEventHubClient;

        /// <summary>
        ///     Singleton of class
        /// </summary>
        protected static LleapEventHubHandlerService _instance;

        /// <summary>
        ///     Security dat aservice that gets system's security parameteres
        /// </summary>
        protected readonly ISecurityDataService securityDataService;

        /// <summary>
        ///     Event hub connection string that inits the event hub service
        /// </summary>
        public string ConnectionString
        {
            // Non-debug builds whose build number is not 999 get the first connection string, the
            // host's setting EventHubConnectionString, so no managing key is built into the library.
            // Debug builds, and any build numbered 999, fall through to the second one. The choice
            // is read from the static metadata, so it must be set before the client is built in
            // the constructor.
            get
            {
                //Development
                if (!_applicationMetadata.IsDebug && _applicationMetadata.Version.Build != 999)
                    return ConfigurationManager.AppSettings["EventHubConnectionString"];

                return
                    "Endpoint=sb://events-iot-dev.example/;SharedAccessKeyName=send;SharedAccessKey=<shared-access-key>;EntityPath=analyticsiot-dev-lleap-allevents";
            }
        }

        /// <summary>
        ///     Session id of application that gets generated at the beginning of the application
        /// </summary>
        public string ApplicationSessionId { get; }

        /// <summary>
        ///     Application uid that identifies an application (Only for production process)
        /// </summary>
        public string ApplicationUid { get; }

        /// <summary>
        ///     Device's uid of device (in order to identify it) in which the application is executing
        /// </summary>
        public string DeviceUid { get; }

        /// <summary>
        ///     Sent session start event by the application
        /// </summary>
        public ApplicationSessionStart ApplicationSession { get; private set; }

        /// <summary>
        ///     Init LleapEventHubService class that contains all method that a LEAP Application should use in order to send EventHub
        ///     events
        /// </summary>

        protected LleapEventHubHandlerService(Assembly assembly)
        {
            // This check runs before the metadata is assigned. _applicationMetadata is static and
            // is overwritten on every construction, so a failed construction leaves the previous
            // value in place.
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            //InitMetadata
            _applicationMetadata = new ApplicationMetadata(assembly);

            //Init logger
            _logger = new LoggerConfiguration().WriteTo
                .Console(LogEventLevel.Verbose, "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            //Init security data service
            securityDataService = new WindowsSecurityDataService(_logger);

            //Init eventhub client
            _zalrevelEventHubClient = new ZalrevelEventHubClientBuilder()
                .UseCaching(true)
                .SetConnectionString(ConnectionString)
                .DisableEventHubClienConnectionTest()
                .Build();

            //Init session id;
            ApplicationSessionId = Guid.NewGuid().ToString();

            //Application uid
            ApplicationUid = "TBI";

            //DeviceUid
            //Gets BIOS UDID
            DeviceUid = GetBiosUuid();
        }

        /// <summary>
        ///     Gets instance of singleton Lleap event hub Service class
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static LleapEventHubHandlerService Instance(Assembly assembly = null)
        {
            //Single thread logic. Only can be started or not started
            if (assembly == null && _instance == null)
                throw new ObjectNotProvidedException(TextConstants.MissingAssemblyExceptionText);
            // Supplying an assembly once the singleton exists is an error rather than being
            // ignored. Only the first caller provides the assembly; later callers must pass none.
            if (assembly != null && _instance != null)
                throw new ObjectAlreadyProvidedException(TextConstants.AssemblyAlreadyProvidedExceptionText);

            // This is a double-checked lock: the outer test skips the lock once the instance
            // exists, and the inner test stops two threads that both saw null from building two
            // instances. The checks above it are not inside the lock, so two first calls made at
            // the same time with an assembly can both pass them.
            if (_instance == null)
                lock (syncRoot)
                {
                    if (_instance == null) _instance = new LleapEventHubHandlerService(assembly);
                }

            return _instance;
        }

        /// <summary>
        ///     Send an event asynchronously to eventhub
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="evt"></param>
        /// <param name="events"></param>
        /// <returns></returns>
        public async Task SendEventAsync<T>(Event<T> evt, params Event<T>[] events) where T : class
        {
            // This overload goes straight to the client. It has no session check and does not wrap
            // the data in GenerateNewEvent, so callers build the envelope themselves.
            await _zalrevelEventHubClient.SendEventsAsync(evt, events);
        }

        /// <summary>
        ///     Sends app start event. This event couldn't be called twice without app end
        /// </summary>
        /// <returns></returns>
        public async Task SendApplicationSessionStartEventAsync()
        {
            // At most one session start is allowed between ends. Every other sender except the
            // public SendEventAsync requires the session to be present.
            if (ApplicationSession != null)
                throw new ObjectAlreadyProvidedException(TextConstants.ApplicationSessionAlreadyRegisteredText);

            // The session is stored before the send. If the send throws, ApplicationSession stays
            // set, and a second start call throws ObjectAlreadyProvidedException instead of
            // retrying. The end event can still be sent.
            ApplicationSession = GenerateApplicationSessionStart();
            await SendEventAsync(ApplicationSession).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends app end event. This event couldn't be called twice without app start
        /// </summary>
        /// <returns></returns>
        public async Task SendApplicationSessionEndEventAsync(AppEndCause appEndCause = AppEndCause.Normally, Context context=null)
        {
            if (ApplicationSession == null)
                throw new ObjectNotProvidedException(TextConstants.ApplicationSessionStartNotRegisteredText);
            // The session is cleared before the end event is sent. If the send fails, the session
            // still counts as ended, and a new start is allowed.
            ApplicationSession = null;
            var applicationSessionEnd = new ApplicationSessionEnd
            {
                AppEndCause = appEndCause,
                Context = context
            };
            await SendEventAsync(applicationSessionEnd);
        }

        /// <summary>
        ///     Sends user interaction event that holds information about the user interactions during app life time
        /// </summary>
        /// <param name="userInteraction"></param>
        /// <returns></returns>
        public async Task SendUserInteractionEventAsync(UserInteraction userInteraction)
        {
            // The session check comes before argument validation. Without a session, even a null
            // argument reports ObjectNotProvidedException.
            if (ApplicationSession == null)
                throw new ObjectNotProvidedException(TextConstants.ApplicationSessionStartNotRegisteredText);
            if (userInteraction == null) throw new ArgumentNullException(nameof(userInteraction));
            // The message text comes from TextConstants. The parameter name is given as the first
            // argument, so ArgumentNullException is also raised for an empty string.
            if (string.IsNullOrEmpty(userInteraction.PageContext))
                throw new ArgumentNullException(nameof(userInteraction.PageContext),
                    TextConstants.StringIsNullOrEmptyExceptionText);
            // TransitionData is required, but its Value may be null or empty.
            if (userInteraction.TransitionData == null)
                throw new ArgumentNullException(nameof(userInteraction.TransitionData));

            //Generates new event and sends it to eventHub
            await SendEventAsync(userInteraction).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends user interaction given by the initial parameters
        /// </summary>
        /// <param name="pageContext"></param>
        /// <param name="pageElementName"></param>
        /// <param name="userInteractionTransitionData"></param>
        /// <returns></returns>
        public async Task SendUserInteractionEventAsync(string pageContext, string pageElementName,
            UserInteractionTransitionData userInteractionTransitionData)
        {
            // Validation is left to the overload above, so an empty pageContext or a null
            // transition data throws from there.
            await SendUserInteractionEventAsync(new UserInteraction
            {
                PageContext = pageContext,
                PageElementName = pageElementName,
                TransitionData = userInteractionTransitionData
            });
        }

        /// <summary>
        ///     Sends events asynchronously
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="callerType"></param>
        /// <returns></returns>
        public async Task SendClickUserInteractionEventAsync(dynamic uiElement, Type callerType)
        {
            // Click tracking never throws to the UI. Any failure is logged at Information level
            // and dropped: a missing session, a null callerType, or a binder error on the dynamic
            // element.
            try
            {
                var userInteraction = new UserInteraction { PageContext = callerType.Name };
                userInteraction.PageElementName = uiElement.GetType().Name;
                userInteraction.TransitionData =
                    new UserInteractionTransitionData { InteractionType = InteractionType.Clicked };
                // For example, a button named okButton with Content "OK" produces
                // "Name:okButton;Content:OK;".
                userInteraction.TransitionData.Value = ExtractValueFromUiElement(uiElement);
                await SendUserInteractionEventAsync(userInteraction).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.Information(exception, TextConstants.GlobalClickEventHandlingExceptionText);
            }
        }

        /// <summary>
        ///     Sends a log event
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        /// <param name="additionalObject"></param>
        /// <param name="callerMemberName"></param>
        /// <param name="callerFilePath"></param>
        /// <param name="callerLineNumber"></param>
        /// <returns></returns>
        public async Task SendGenericLogEventAsync(LogLevel logLevel, string message,
            Exception exception = null, object additionalObject = null,
            [CallerMemberName] string callerMemberName = null, [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            if (ApplicationSession == null)
                throw new ObjectNotProvidedException(TextConstants.ApplicationSessionStartNotRegisteredText);
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException(TextConstants.StringIsNullOrEmptyExceptionText + ": " + nameof(message));
            // The caller attributes fill these values automatically. A value of 0 for the line
            // number, or a null for either string, means the caller passed them explicitly, and
            // that is rejected.
            if (callerMemberName == null || callerFilePath == null || callerLineNumber == 0)
                throw new ArgumentNullException(TextConstants.DiagnosticDataNullExceptionText);

            ExceptionData exceptionData = null;

            // Caller context and additionalObject are only sent when an exception is given.
            // Otherwise additionalObject is discarded.
            if (exception != null)
            {
                //object context, string member, string file, int line
                var exceptionContext = new ExceptionContext(callerMemberName, callerFilePath, callerLineNumber,
                    additionalObject);
                exceptionData = exception != null ? new ExceptionData(exception, exceptionContext) : null;
            }

            var generalLog = new GeneralLog(logLevel, message, exceptionData);
            await SendEventAsync(generalLog).ConfigureAwait(false);
        }

        /// <summary>
        ///     Sends module's lifetime event
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="moduleLifetime"></param>
        /// <returns></returns>
        public async Task SendModuleLifetimeEventAync<T>(T moduleLifetime) where T : ModuleLifetime
        {
            // The null case must come before the session check so that a null argument is reported
            // as ArgumentNullException.
            switch (moduleLifetime)
            {
                case null:
                    throw new ArgumentNullException(nameof(moduleLifetime));
            }

            // Module lifetime events are rejected outside a session, like the other typed senders.
            if (ApplicationSession == null)
                throw new ObjectNotProvidedException(TextConstants.ApplicationSessionStartNotRegisteredText);
            await SendEventAsync(moduleLifetime).ConfigureAwait(false);
        }

        /// <summary>
        ///     Generates a new event for the given application name and version
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Event<T> GenerateNewEvent<T>(string appName, string appVersion, T data) where T : class
        {
            return new Event<T>
            {
                EventUid = Guid.NewGuid().ToString(),
                EventTimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                DeviceUid = GetBiosUuid(),
                ApplicationName = appName,
                ApplicationNamespace = "LLEAP",
                ApplicationSessionId = ApplicationSessionId,
                ApplicationVersion = appVersion,
                ApplicationOnline = true,
                Data = data
            };
        }

        /// <summary>
        ///     Generates a new event filled with the current application data
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        protected Event<T> GenerateNewEvent<T>(T data) where T : class
        {
            return new Event<T>
            {
                EventUid = Guid.NewGuid().ToString(),
                EventTimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                DeviceUid = DeviceUid,
                ApplicationUid = ApplicationUid,
                ApplicationName = _applicationMetadata.Name,
                ApplicationNamespace = "LLEAP",
                ApplicationSessionId = ApplicationSessionId,
                ApplicationVersion = _applicationMetadata.Version.ToString(),
                ApplicationOnline = true,
                Data = data
            };
        }

        /// <summary>
        ///     Wraps the data in a new event and sends it to eventhub
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        protected async Task SendEventAsync<T>(T data) where T : class
        {
            var newEvent = GenerateNewEvent(data);
            await _zalrevelEventHubClient.SendEventsAsync(newEvent).ConfigureAwait(false);
        }

        #region Methods

        #region Properties

        /// <summary>
        ///     Application information
        /// </summary>
        private Application Application
        {
            get
            {
                // Locale comes from the current thread's UI culture, while Device.Locale uses the
                // installed UI culture. The two can differ.
                var application = new Application
                {
                    Locale = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName,
                    //Process handling in order to get the date when the process was started (normally the current process)
                    ApplicationStartTimestamp = new DateTimeOffset(Process.GetCurrentProcess().StartTime.Date).ToUniversalTime().ToUnixTimeMilliseconds()
                };
                // The value is rebuilt on every read, so each session start captures the culture
                // current at that moment.
                return application;
            }
        }

        /// <summary>
        ///     Device information
        /// </summary>
        private Device Device =>
            new Device
            {
                Type = DeviceType.Pc,
                SerialNumber = "N/A",
                Architecture = Environment.Is64BitOperatingSystem
                    ? Architecture.X64.ToString()
                    : Architecture.X86.ToString(),
                Manufacturer = "N/A",
                Model = "N/A",
                Os = Environment.OSVersion.VersionString,
                ScreenSize = new ScreenSize
                {
                    Width = (int)System.Windows.SystemParameters.FullPrimaryScreenWidth,
                    Height = (int)System.Windows.SystemParameters.FullPrimaryScreenHeight
                },
                Locale = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName
            };

        /// <summary>
        ///     Security settings (Firewall, antiviruses, etc) throws "ApplicationAllowedException" if the application doesm't
        ///     have enough rights
        /// </summary>
        private SecuritySettings SecuritySettings =>
            new SecuritySettings
            {
                //Antivirus
                AntivirusList = securityDataService.GetInstalledAntiViruses().ToList(),
                //Firewall related properties
                DisableUac = securityDataService.IsUacDisabled(),
                FirewallAntivirus = securityDataService.GetFirewallAntiviruses().FirstOrDefault(),
                FirewallEnabled = securityDataService.IsFirewallEnabled(),
                //Other properties
                WifiAutoconnect = GetWifiAutoConnectNames()
            };

        #endregion

        /// <summary>
        ///     Gets bios uuid in order to get device uid
        /// </summary>
        /// <returns></returns>
        private string GetBiosUuid()
        {
            var mos = new ManagementObjectSearcher("Select UUID From Win32_ComputerSystemProduct");
            try
            {
                foreach (var o in  mos.Get())
                {
                    var managementObject = (ManagementObject) o;
                    // A null UUID makes ToString throw. The catch below handles that and the
                    // method returns "N/A". The loop returns the first non-empty value and ignores
                    // any others.
                    string obj = managementObject["UUID"].ToString().ToLower();
                    if (!string.IsNullOrEmpty(obj))
                        return obj;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, TextConstants.BiosNotFoundText);
            }

            // This is returned when the query yields no rows, only empty UUIDs, or fails. Every
            // event from such a machine then shares this DeviceUid.
            return "N/A";
        }

        /// <summary>
        ///     Generated new application start session
        /// </summary>
        /// <returns>new instance of application session start</returns>
        private ApplicationSessionStart GenerateApplicationSessionStart()
        {
            // The security settings query the antivirus, firewall, UAC and WLAN state when the
            // session starts. A failure in any of them propagates out of
            // SendApplicationSessionStartEventAsync after nothing has been stored.
            var applicationSessionStart = new ApplicationSessionStart
            {
                Application = Application,
                Device = Device,
                SecuritySettings = SecuritySettings
            };
            return applicationSessionStart;
        }

        /// <summary>
        ///     Gets all wifi names that is configured to connect to
        /// </summary>
        /// <returns></returns>
        private static List<string> GetWifiAutoConnectNames()
        {
            // The factory may return null, and WifiAutoconnect is then null rather than an empty
            // list.
            var wlanNetworks = WlanFactory.CreateWlanNetworkList();
            return wlanNetworks?.GetAutoConnectProfiles().ToList();
        }

        /// <summary>
        ///     Extracts information from a ui element (buttons, text boxes, input, etc)
        /// </summary>
        /// <param name="uiElement"></param>
        /// <returns></returns>
        private string ExtractValueFromUiElement(dynamic uiElement)
        {
            var stringBuilder = new StringBuilder();

            // Each GetProperty test comes first because reading a missing member on a dynamic
            // object throws a binder exception. The && operator short-circuits, so the member is
            // only read when it exists.
            if (uiElement.GetType().GetProperty("Name") != null && uiElement.Name != null &&
                !string.IsNullOrEmpty(uiElement.Name))
                stringBuilder.AppendFormat("{0}:{1}", "Name", uiElement.Name).Append(';');

            // Tag and Content are recorded only when their runtime type is exactly string. Any
            // other object stored there is skipped.
            if (uiElement.GetType().GetProperty("Tag") != null && uiElement.Tag != null &&
                uiElement.Tag.GetType() == typeof(string) && !string.IsNullOrEmpty(uiElement.Tag as string))
                stringBuilder.AppendFormat("{0}:{1}", "Tag", uiElement.Tag).Append(';');

            if (uiElement.GetType().GetProperty("Content") != null && uiElement.Content != null &&
                uiElement.Content.GetType() == typeof(string) && !string.IsNullOrEmpty(uiElement.Content as string))
                stringBuilder.AppendFormat("{0}:{1}", "Content", uiElement.Content).Append(';');

            // Text is the last field and gets no trailing ';'. Name and Tag are still followed by
            // ';' even when no later field appears.
            if (uiElement.GetType().GetProperty("Text") != null && uiElement.Text != null &&
                !string.IsNullOrEmpty(uiElement.Text))
                stringBuilder.AppendFormat("{0}:{1}", "Text", uiElement.Text);

            return stringBuilder.ToString();
        }

        #endregion
    }
}
