using Zalrevel.Events;
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Base;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.metadata;
using Zalrevel.Events.Models.metadata.extensions;
using Zalrevel.Events.Models.Models.Common;
using Zalrevel.Events.Models.Modules;
using Zalrevel.UnifiedLogLib;
using ElteNoPublic.SimulatorDiscovery;
using ElteNoPublic.Tools;
using Log = ElteNoPublic.Tools.Log;
using Application = System.Windows.Application;
using FensaRel.Manikin_PC_Status;
using ObsaVex;
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Lleap.EventHub.Handler.Services;
using Lleap.EventHub.Handler.Services.LleapSimulationEventHubHandler;
using NetClientLib;
using NetParamLibCS;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimStore.SimStore2020;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace InstructorApplication.Misc
{
  class SimulationEventsHandler
  {
    /// <summary>
    /// The member name is the session type text, because SendTrainingSessionStartEventAsync stores
    /// sessionType.ToString() in TrainingSession.Type.
    /// </summary>
    public enum TrainingSessionTypeEnum
    {
      Scenario,
      Theme,
      Model
    };

    /// <summary>
    /// Resolved once when the type is first used and shared by every instance; both mirrored IoT
    /// parameters are created in this list.
    /// </summary>
    private static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");

    private readonly HardwareStatisticsCollector _hardwareStatisticsCollector = new HardwareStatisticsCollector();
    /// <summary>
    /// Starts at construction time and is reset by SendTrainingSessionStartEventAsync; the end
    /// event subtracts it from the current time to get DurationMs.
    /// </summary>
    private DateTime _sessionStartTime = DateTime.Now;
    private HardwareStatistics _hardwareStatisticsAtSessionStart;
    /// <summary>
    /// Created at session start and kept so the end event can fill in DurationMs; it stays null
    /// until a session has been started.
    /// </summary>
    private Zalrevel.Events.Models.Common.TrainingSession _trainingSession;
    private ITimeouts _timeouts;

    private readonly LleapSimulationEventHubHandlerService _handler = LleapSimulationEventHubHandlerService.Instance();

    /// <summary>
    /// Mirrored parameter for the relay request exchange; it stays null unless ConnectionObtained
    /// found new enough firmware and creation succeeded.
    /// </summary>
    private ParameterDocValue<string> _iotRelayRequest;
    private ParameterDocValue<string> _iotManikinSystemMetrics;
    /// <summary>
    /// Boot times taken from the metrics parameter; both stay null until a payload longer than two
    /// characters has been parsed, and they go into Manikin.SystemMetrics unchanged.
    /// </summary>
    private int? _manikinBiosBootTimeMs;
    private int? _manikinWinBootTimeMs;

    private const string CONNECTIONTYPE_LAN = "LAN";
    private const string CONNECTIONTYPE_WLAN = "WLAN";

    /// <summary>
    /// Local copy of the shared context groups. It is replaced by the return value of every
    /// UpdateSharedContextGroups call and by the change event, and read when a Context object is
    /// built for the connected event.
    /// </summary>
    private Dictionary<string, string> _localContextMap = [];

    /// <summary>
    /// Settings used for every relayed event payload.
    /// </summary>
    private JsonSerializerSettings _jsonSettings;

    /// <summary>
    /// If 3G data is being collected.
    /// </summary>
    public bool IsCollectingFrom3G
    {
      // Passes straight through to the statistics collector, which also decides how
      // WaitForPendingData behaves.
      get { return _hardwareStatisticsCollector.IsCollectingFrom3G; }
      set { _hardwareStatisticsCollector.IsCollectingFrom3G = value; }
    }

    public SimulationEventsHandler()
    {
      // Timeouts are built from the config store when the handler is created.
      _timeouts = new ConfigStore().Build<ITimeouts>();

      _jsonSettings = new JsonSerializerSettings()
      {
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        Error = HandleDeserializationError
      };

      // Whenever the shared groups change, the local map is swapped for the new one and copied
      // into the handler's current manikin context. If the handler has no manikin info yet, the
      // null context makes UpdateContextObjectFromMap return at once.
      ObsaVex.SessionManager.get().IoTSharedContextGroupsChanged += (map) =>
      {
        _localContextMap = map;
        UpdateContextObjectFromMap(map, _handler.ManikinInfo?.Context); 
      };
    }

    /// <summary>
    /// Entry point once the net client is ready; the collector receives the client first so
    /// statistics requests work afterwards.
    /// </summary>
    public void ConnectionObtained(INetClient initializedNetClient)
    {
      _hardwareStatisticsCollector.ConnectionObtained(initializedNetClient);

      Log.Info("Updating ZalrevelConnect context");
      // The dictionary keys are the JSON names of the Context properties, not their CLR names; the
      // merged map that comes back replaces the local copy.
      _localContextMap = ObsaVex.SessionManager.get().UpdateSharedContextGroups(new Dictionary<string, string>()
      {
        { GetContextPropertyJsonKey(nameof(Context.ZalrevelConnectUserId)), SimStore2020Manager.Get().GetUserID() },
        { GetContextPropertyJsonKey(nameof(Context.ZalrevelConnectOrganisationId)), SimStore2020Manager.Get().GetOrganzationID()}
      });

      var firmwareSupportsIoTTraces = new Version(major: 8, minor: 6, build: 0, revision: 0);
      var firmwareVersionText = ElteNoPublic.SimulatorDiscovery.Simulator.ConnectionResult?.Simulator?.ApplicationVersion;
      var highEnoughFirmwareForHh = Version.TryParse(firmwareVersionText, out var firmwareVersion);

      if (highEnoughFirmwareForHh && firmwareVersion >= firmwareSupportsIoTTraces)
      {
        try
        {
          // The as-cast leaves the field null if the created parameter is not a string document
          // value, which is why the listener call below uses ?. .
          _iotManikinSystemMetrics = ParameterMaker.sGet().createServerMirrorParameter(
            paramListName: ParameterListName ,
            paramName: "iotManikinSystemMetrics" ,
            paramType: ParameterType.PARAM_TYPE_STRING ,
            sendBehavior: SendBehavior.SEND_BEHAVIOR_MIRROR_SEND_ONCE) as ParameterDocValue<string>;

          _iotManikinSystemMetrics?.AddValueListener(OnIotManikinSystemMetricsChanged);
          // Called once by hand so a value already mirrored from the server is read without
          // waiting for a change event.
          OnIotManikinSystemMetricsChanged();
        }
        catch (Exception _)
        {
          Log.Info("Error setting up subscription of _iotRelayRequest");
        }

        try
        {
          // Created separately from the metrics parameter, so a failure here still leaves the
          // metrics subscription in place.
          _iotRelayRequest = ParameterMaker.sGet().createServerMirrorParameter(
            paramListName: ParameterListName ,
            paramName: "iotRelayRequest" ,
            paramType: ParameterType.PARAM_TYPE_STRING ,
            sendBehavior: SendBehavior.SEND_BEHAVIOR_MIRROR_SEND_ONCE) as ParameterDocValue<string>;

          _iotRelayRequest?.AddValueListener(OnIoTRelayRequestChanged);
        }
        catch (Exception _)
        {
          Log.Info("Error setting up subscription of _iotRelayRequest");
        }
      }
    }

    /// <summary>
    /// A follow-up relay request that is created when more data is asked for; it is written to the
    /// parameter on a later change, and then cleared.
    /// </summary>
    private string? _pendingRequestForMoreRelayData = null;

    /// <summary>
    /// Runs on every change of the relay parameter. TelemetryRelayManager reads the request and
    /// hands each relayed item to the callback as its JSON text and a type name. The call returns a
    /// value to write back and a flag asking for more data.
    /// </summary>
    private void OnIoTRelayRequestChanged(object? sender, EventArgs e)
    {
      try
      {
        // Only the master client relays, so several connected clients do not send the same events.
        if(!ObsaVex.SessionManager.get().isMasterClient())
        {
          return;
        }

        // Both parameters must exist; they are only created together in ConnectionObtained on new
        // enough firmware.
        if(_iotManikinSystemMetrics == null || _iotRelayRequest == null)
        {
          return;
        }

        var (toReturn, requestMoreRelayData) = ObsaVex.TelemetryRelayManager.Get().OnRelayRequestChangedOnClient(_iotRelayRequest.paramValue, (data, dataType) =>
        {
          try
          {
            // Each known type name is deserialized into its matching generic Event and passed to
            // the handler; the returned task is not awaited, so only exceptions thrown while
            // starting the send reach the catch blocks.
            switch (dataType)
            {
              case "ApplicationSessionStart":
                _handler.SendEventAsync(
                  evt: JsonConvert.DeserializeObject<Event<ApplicationSessionStart>>(data, _jsonSettings)
                );

                break;
              case "ApplicationSessionEnd":
                _handler.SendEventAsync(
                  evt: JsonConvert.DeserializeObject<Event<ApplicationSessionEnd>>(data, _jsonSettings)
                );
                break;
              case "SystemDisk":
                _handler.SendEventAsync(
                 evt: JsonConvert.DeserializeObject<Event<SystemDisk>>(data, _jsonSettings)
                );
                break;
              // Unknown types return true, the same as a successful send, so the item counts as
              // handled rather than as failed.
              default:
                Log.Info("Unkown data type: " + dataType);
                return true;
            }
            return true;
          }
          catch (JsonSerializationException e)
          {
            Log.Info($"Error deserializing relayed data : {e}");
            return true;
          }
          catch (Exception e)
          {
            Log.Info($"Error sending relayed data : {e}");
            return false;
          }
        });

        // Worked trace: a result ("A", true) creates request R and stores it as pending, then
        // queues A. A later result ("B", false) queues R and then B, so the parameter gets R and
        // then B. A result (null, false) with nothing pending writes nothing.
        if(toReturn != null && requestMoreRelayData)
        {
          _pendingRequestForMoreRelayData = ObsaVex.TelemetryRelayManager.Get().Create3GRelaySendRequest();
        }
        else if(!string.IsNullOrEmpty(_pendingRequestForMoreRelayData))
        {
          // The pending value is copied into a local and the field is cleared before queuing, so
          // the queued lambda writes this value even if the field is set again before it runs.
          string msg =_pendingRequestForMoreRelayData;
          _pendingRequestForMoreRelayData = null;
          // Parameter writes are queued on the WPF dispatcher; when Dispatcher is null, the ?.
          // skips the write.
          Application.Current.Dispatcher?.BeginInvoke(() =>
          {
            _iotRelayRequest.paramValue = msg;
          });
        }

        if(toReturn != null)
        {
          Application.Current.Dispatcher?.BeginInvoke(() =>
          {
            _iotRelayRequest.paramValue = toReturn;
          });
        }
      }
      catch (Exception ex)
      {
        Log.Info($"Error: {ex}");
      }
    }

    /// <summary>
    /// The default arguments let ConnectionObtained call this directly as well as through the value
    /// listener.
    /// </summary>
    private void OnIotManikinSystemMetricsChanged(object? sender = null, EventArgs? args = null)
    {
      try
      {
        // Payloads of two characters or fewer, such as "{}", carry no metrics and are skipped, so
        // the cached boot times stay as they are.
        if (_iotManikinSystemMetrics == null || _iotManikinSystemMetrics.paramValue?.Length <= 2)
        {
          return;
        }

        // Parsed as dynamic JSON; each indexed value is converted to int? when it is assigned, and
        // any failure, including a missing or non-numeric value, ends in the catch below.
        var data = JsonConvert.DeserializeObject<dynamic>(_iotManikinSystemMetrics.paramValue);
        _manikinBiosBootTimeMs = data["biosBootTimeMs"];
        _manikinWinBootTimeMs = data["winBootTimeMs"];
      }
      catch (Exception _)
      {
        Log.Info("Failed to deserialize iotManikinSystemMetrics");
      }
    }

    /// <summary>
    /// Marking the error handled makes Json.NET skip the failing member and continue, so a partly
    /// bad relayed payload still gives an event object.
    /// </summary>
    private void HandleDeserializationError(object? sender, ErrorEventArgs errorArgs)
    {
      var currentError = errorArgs.ErrorContext.Error.Message;
      errorArgs.ErrorContext.Handled = true;
    }

    /// <summary>
    /// A new connect id is made only for a master client on a physical 3G-type manikin. The
    /// training session id is reset at the same time to Guid.Empty's text, so the new connection
    /// starts with no session attached.
    /// </summary>
    private void CreateConnectId()
    {
      if (Manikin_PC_StatusManager.Instance.IsSimMan3GType && ObsaVex.SessionManager.get().isMasterClient() && !Manikin_PC_StatusManager.Instance.IsVirtualManikin)
      {
        var connectId = Guid.NewGuid();
        Log.Info("Updating manikin_connect_id to " + connectId);
        _localContextMap = ObsaVex.SessionManager.get().UpdateSharedContextGroups(new Dictionary<string, string>()
          {
            { GetContextPropertyJsonKey(nameof(Context.ManikinConnectId)), connectId.ToString() },
            { GetContextPropertyJsonKey(nameof(Context.TrainingSessionId)), Guid.Empty.ToString()},
          });
      }
    }

    /// <summary>
    /// Maps a Context property name to the name in its JsonProperty attribute. It returns null when
    /// the property does not exist or has no attribute. Every caller in this class uses the result
    /// as a dictionary key, and a null key would make the dictionary initializer throw.
    /// </summary>
    private static string GetContextPropertyJsonKey(string contextProperty)
    {
      var attribute = typeof(Context).GetProperty(contextProperty);
      if (attribute == null)
      {
        return null;
      }

      return attribute.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName;
    }

    /// <summary>
    /// Copies map values into the matching Context properties by reflection; properties with no
    /// entry in the map keep their current values.
    /// </summary>
    private void UpdateContextObjectFromMap(Dictionary<string, string> map, Context context)
    {
      if (context == null)
      {
        return;
      }

      var properties = typeof(Context).GetProperties();

      foreach (var prop in properties)
      {
        var attr = prop.GetCustomAttribute<JsonPropertyAttribute>();

        string value = "";
        // The CLR property name is tried first and the JSON name second, so if the map holds both,
        // the value under the CLR name wins. SetValue writes a string, so it only works for
        // string-typed properties.
        if (map.TryGetValue(prop.Name, out value))
        {
          prop.SetValue(context, value);
        }
        else if (attr != null && map.TryGetValue(attr.PropertyName, out value))
        {
          prop.SetValue(context, value);
        }
      }
    }

    /// <summary>
    /// Builds the manikin description from the status view model, the discovery connection result
    /// and the cached boot times; it reads state only and changes nothing.
    /// </summary>
    private Manikin CreateManikinObject()
    {
        Manikin manikin = new Manikin();

        Manikin_PC_StatusManager manikinStatusManager = Manikin_PC_StatusManager.Instance;

        ManikinStatus_ViewModel.ConnectionModes connectionMode = manikinStatusManager.manikinStatus_ViewModel.ConnectionMode;
        // Only the two WLAN modes count as wireless; every other connection mode, including ones
        // added later, is reported as LAN.
        if ((connectionMode == ManikinStatus_ViewModel.ConnectionModes.M11_WLAN) ||
            (connectionMode == ManikinStatus_ViewModel.ConnectionModes.M11_AP_WLAN))
        {
            manikin.ConnectionType = CONNECTIONTYPE_WLAN;
        }
        else
        {
          manikin.ConnectionType = CONNECTIONTYPE_LAN;
        }

        ManikinStatus_ViewModel manikinStatus_VM = manikinStatusManager.manikinStatus_ViewModel;

        manikin.HostAddress = manikinStatus_VM.SimulatorIp;

        // A link box reports its protocol version and anything else reports its application
        // version; when there is no connection result, the value is null.
        manikin.MainApplicationVersion = (ElteNoPublic.SimulatorDiscovery.Simulator.ConnectionResult?.Simulator?.IsSimPadLinkBox == true) ?
                                         ElteNoPublic.SimulatorDiscovery.Simulator.ConnectionResult?.Simulator?.ProtocolVersion :
                                         ElteNoPublic.SimulatorDiscovery.Simulator.ConnectionResult?.Simulator?.ApplicationVersion;

        manikin.Name = manikinStatus_VM.SimulatorName;
        manikin.SerialNumber = manikinStatus_VM.SimulatorSerial;
        // When no connection result exists, the connect time is 0.
        manikin.TimeToConnectMs = ElteNoPublic.SimulatorDiscovery.Simulator.ConnectionResult?.ConnectionTimeMs ?? 0;

        manikin.Type = GetIoTSimulatorName(ObsaVex.SessionManager.get().ManikinType);

        manikin.Uid = null;

        manikin.EthernetMacAddress = Manikin_PC_StatusManager.Instance.GetSimulatorMAC();

        // Both boot times stay null until the metrics parameter has delivered a payload.
        manikin.SystemMetrics = new SystemMetrics
        {
          BiosBootTimeMs = _manikinBiosBootTimeMs,
          OsBootTimeMs = _manikinWinBootTimeMs, 
        };
        return manikin;
    }

    /// <summary>
    /// Manikin lifetime metrics event
    /// <summary/>
    public async Task SendManikinLifetimeEventAsync()
    {
      // The returned Manikin object is not used here.
      CreateManikinObject();

      Log.Info("SendManikinLifetimeEventAsync");

      // The event is sent inside the continuation, and Wait blocks that continuation until the
      // send completes. Awaiting this method therefore also waits for the send.
      await _hardwareStatisticsCollector.RequestStatisticsAsync().ContinueWith(res =>
      {
        // Only counters the statistics expose by key are filled. A null statistics result gives
        // null counters and zero for the summed fields.
        _handler.SendManikinLifetimeEventAsync(new ManikinLifetimeMetrics
        {
          VentilationCounter = res.Result?.ValueIntOrNull("VentNum"),
          BabyCriesCounter = null,
          BatteryChangeCounter = null,
          CompressionCounter = res.Result?.ValueIntOrNull("CompNum"),
          ForeignObjectsRemovedCounter = null,
          PowerOnCounter = res.Result?.ValueIntOrNull("PwrOnNum"),
          PowerButtonPressCounter = null,
          SkillguideButtonPressCounter = null,
          SkillguideRuntimeS = null,
          UptimeS = (res.Result?.ValueIntOrNull("OnTimePwr")).GetValueOrDefault() + (res.Result?.ValueIntOrNull("OnTimeBatt")).GetValueOrDefault(),
          TrainingSessionTimeS = (res.Result?.ValueIntOrNull("LifetimeSessionTime")).GetValueOrDefault(),
          TrainingSessionCompressionCounter = (res.Result?.ValueIntOrNull("LifetimeCompNum")).GetValueOrDefault(),
          TrainingSessionVentilationCounter = (res.Result?.ValueIntOrNull("LifetimeVentNum")).GetValueOrDefault(),
        }).Wait();
      });
    }

    /// <summary>
    /// Training session connected event
    /// <summary/>
    public async Task SendTrainingSessionConnectedEventAsync()
    {
      // The wait loop runs for at most 30000 / 1000 = 30 rounds. That is roughly 30 seconds while
      // the live simulator name still equals the name of a freshly created view model, and it
      // stops as soon as they differ.
      var awayFromNameMillisecs = 1000;
      var timeoutMillisecs = 30 * 1000;

      var name = new ManikinStatus_ViewModel().SimulatorName;
      var maxIterations = timeoutMillisecs / awayFromNameMillisecs;

      for (var currentIteration = 0; currentIteration < maxIterations; ++currentIteration)
      {
        if (Manikin_PC_StatusManager.Instance.manikinStatus_ViewModel.SimulatorName != name)
        {
          break;
        }

        // Thread.Sleep blocks the calling thread between checks.
        System.Threading.Thread.Sleep(awayFromNameMillisecs);
      }

      // A new Context is filled from the local map after CreateConnectId, so a newly made connect
      // id is already in the map when the context is copied.
      var context = new Context();
      if(ObsaVex.SessionManager.get().isMasterClient())
      {
        CreateConnectId();
      }

      UpdateContextObjectFromMap(_localContextMap, context);

      await _handler.SendManikinConnectedEventAsync(new ManikinConnected
      {
        Context = context,
        Manikin = CreateManikinObject(),
      });
    }

    /// <summary>
    /// Training session start event
    /// <summary/>
    public async Task SendTrainingSessionStartEventAsync(TrainingSessionTypeEnum sessionType, string name, string scenarioCloudId, MasterManager.DebriefSystemTypeEnum debriefer, Zalrevel.Events.Models.Enums.CprProtocol cprProtocol)
    {
      Log.Info("SendTrainingSessionStartEventAsync");
      // Recorded before anything else so the end event measures duration from the moment the start
      // was requested.
      _sessionStartTime = DateTime.Now;

      CreateManikinObject();

      // Scenario, run id, user and organisation are pushed into the shared context before the
      // statistics are requested.
      _localContextMap = ObsaVex.SessionManager.get().UpdateSharedContextGroups(new Dictionary<string,string>()
      {
        { GetContextPropertyJsonKey(nameof(Context.TrainingScenarioId)), scenarioCloudId },
        { GetContextPropertyJsonKey(nameof(Context.TrainingSessionId)), ObsaVex.SessionManager.get().SessionRunID },
        { GetContextPropertyJsonKey(nameof(Context.ZalrevelConnectUserId)), SimStore2020Manager.Get().GetUserID() },
        { GetContextPropertyJsonKey(nameof(Context.ZalrevelConnectOrganisationId)), SimStore2020Manager.Get().GetOrganzationID()}
      });

      // The session object and the statistics snapshot are set inside the continuation, so both
      // are ready once this await finishes. The start event itself is not awaited.
      await _hardwareStatisticsCollector.RequestStatisticsAsync().ContinueWith(res =>
      {
        _hardwareStatisticsAtSessionStart = res.Result;
        _trainingSession = new Zalrevel.Events.Models.Common.TrainingSession()
        {
          Type = sessionType.ToString(),
          Name = name,
          DurationMs = null,
          ExpectedDurationS = 0,
          Debriefer = (debriefer == ObsaVex.MasterManager.DebriefSystemTypeEnum.None) ? null : debriefer.ToString(),
          NumberOfParticipants = null,
          CprProtocol = cprProtocol
        };

        _handler.SendTrainingSessionStartEventAsync(trainingSession: _trainingSession).ConfigureAwait(continueOnCapturedContext: false);
      });

      // Writing a fresh send request to the relay parameter starts the relay exchange for this
      // session; when the firmware is too old, the parameter is null and nothing is written.
      if (_iotRelayRequest != null)
      {
        _iotRelayRequest.paramValue = ObsaVex.TelemetryRelayManager.Get().Create3GRelaySendRequest();
      }
    }

    /// <summary>
    /// Training session end event
    /// <summary/>
    public async Task SendTrainingSessionEndEventAsync(string cprEventDataString, string cprGuidelinesString)
    {
      // Any failure while parsing the XML or sending is logged and swallowed, so callers never see
      // an exception from this method.
      try
      {
        CreateManikinObject();
        
        Log.Info("SendTrainingSessionEndEventAsync");
        Zalrevel.UnifiedLogLib.Evt cprEvent = null;
        Zalrevel.UnifiedLogLib.Evt cprScore = null;

        if(!string.IsNullOrEmpty(cprEventDataString))
        {
          var cprEventList = new Zalrevel.UnifiedLogLib.EventList();
          cprEventList.FromXml(cprEventDataString);

          var events = cprEventList.EvtCol;

          // Every event is checked, so if the XML holds several objective events of the same type,
          // the last one of each type is used.
          foreach(var ev in events)
          {
            if(ev.Type == Zalrevel.UnifiedLogLib.Enumerations.TYPEEvent.OBJECTIVE_DATA.ToString())
            {
              cprScore = ev;
            }
            else if(ev.Type == Zalrevel.UnifiedLogLib.Enumerations.TYPEEvent.OBJECTIVE_REPORT.ToString())
            {
              cprEvent = ev;
            }
          }
        }

        GuideLineSettings cprGuidelines = null;
        if (!string.IsNullOrEmpty(cprGuidelinesString))
        {
          cprGuidelines = new Zalrevel.UnifiedLogLib.GuideLineSettings();
          cprGuidelines.FromXml(cprGuidelinesString);
        }

        if (_trainingSession != null)
        {
          // Duration is now minus the recorded start; a session started at 10:00:00.000 and ended
          // at 10:05:30.500 gives 330500 ms.
          _trainingSession.DurationMs = (int)(DateTime.Now - _sessionStartTime).TotalMilliseconds;
        }

        var score = (cprGuidelines == null) ? null : new CprScoringGuidelines()
        {
          Compressions = new CprScoringGuidelinesCompressions()
          {
            MinDepthMm = GetCprGuidelinesIntValue(cprGuidelines.CompressionDepthMin?.Value) / 100,
            MaxDepthMm = GetCprGuidelinesIntValue(cprGuidelines.CompressionDepthMax?.Value) / 100,
            MinRateCompPerMinute = GetCprGuidelinesIntValue(cprGuidelines.CompressionRateMin?.Value),
            MaxRateCompPerMinute = GetCprGuidelinesIntValue(cprGuidelines.CompressionRateMax?.Value),
            TooDeepCompressionActive = GetCprGuidelinesIntValue(cprGuidelines.CompressionTooDeepSetting?.Value).HasValue ? (GetCprGuidelinesIntValue(cprGuidelines.CompressionTooDeepSetting?.Value) == 1) : (bool?)null
          },
          Ventilations = new CprScoringGuidelinesVentilations()
          {
            MinVolumeMl = GetCprGuidelinesIntValue(cprGuidelines.VentilationVolumeMin?.Value),
            MaxVolumeMl = GetCprGuidelinesIntValue(cprGuidelines.VentilationVolumeMax?.Value),
            MinRateVentPerMinute = GetCprGuidelinesIntValue(cprGuidelines.VentilationRateMinDuringCPR?.Value),
            MaxRateVentPerMinute = GetCprGuidelinesIntValue(cprGuidelines.VentilationRateMaxDuringCPR?.Value)
          }
        };

        // Only hand position comes from the guidelines; the scoring mode is fixed to moving
        // average.
        var settings = (cprGuidelines == null) ? null : new CprSettings()
        {
          IsHandpositionActive = GetCprGuidelinesIntValue(cprGuidelines.UsingHandPosForScore?.Value) > 0,
          HigherLimitScoreLevelPercentage = null,
          IsTraining5InitialBreathsActive = null,
          IsTrainingFeedbackActive = null,
          IsVentilationAudioAlertsActive = null,
          LowerLimitScoreLevelPercentage = null,
          MovingAverageScoringMode = null,
          ScoringMode = Zalrevel.Events.Enums.ScoringMode.MOVING_AVERAGE,
          UserSelectedCompressionDepthUnits = null
        };

        // The score is built from the OBJECTIVE_DATA event and the statistics from the
        // OBJECTIVE_REPORT event; if either event is missing, its block is sent as null.
        var cprsScore = (cprScore == null) ? null : 
          new CprScore
          {
            CompressionScorePercentage = GetCprEventIntValue(cprScore, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_RECENTAVG_COMPRESSIONSCORE),
            FlowFractionPercentage = GetCprEventIntValue(cprScore, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_CCQ),
            HintForImprovement = null,
            IsSessionPassed = null,
            TotalScorePercentage = GetCprEventIntValue(cprScore, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_TOTALSCORE),
            VentilationScorePercentage = GetCprEventIntValue(cprScore, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_VENTILATIONSCORE)
          };

        // Fields that the report event does not provide are sent as explicit nulls.
        var statistics = (cprEvent == null) ? null :
          new CprTrainingStatistics
          {
            Compressions = new CprTrainingStatisticsCompressions
            {
              AdequateCompressionRatePercentage = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AMOUNTRATE),
              AdequateCompressionReleasePercentage = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AMOUNTRELEASE),
              AdequateDepthPercentage = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AMOUNTDEPTH),
              AdequateHandPositionPercentage = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AMOUNTHANDPOSITION),
              AverageCompressionRate = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AVERAGECOMPRESSIONRATE),
              AverageCompressionsPerCycleCount = GetCprEventIntValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AVERAGECOMPRESSIONSBETWEENVENTILATIONS),

              AverageDepthMm = (GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AVERAGEDEPTH) / 100),
              AveragePauseTimeMs = (int?)(GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AVERAGEPAUSE) * 1000),

              CompressionCount = GetCprEventIntValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_COMPRESSIONCOUNT),
              CompressionDecompressionRatio = null,
              LongestPauseInSeconds = null,
              NumberOfHandsOffPauses = null,
              TooDeepDepthPercentage = null,
              TooFastCompressionRatePercentage = null,
              TooShallowDepthPercentage = null,
              TooSlowCompressionRatePercentage = null
            },
            Ventilations = new CprTrainingStatisticsVentilations
            {
              AdequateVolumePercentage = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AMOUNTVOLUME),

              AverageVentilationPauses = null,
              AverageVentilationsPerCycleCount = null,
              AverageVolumeMl = GetCprEventDoubleValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_AVERAGEVOLUME),
              PercentageVentilationPauses = null,
              TooLowVolumePercentage = null,
              VentilationCount = GetCprEventIntValue(cprEvent, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam.TID_EVENTPARAM_VENTILATIONCOUNT),
            },
            Others = new CprTrainingStatisticsOthers
            {
              AverageShockPauses = null,
              AverageTimeOfOtherPauses = null,
              BabyCriesCount = null,
              ForeignObjectsRemovedCount = null,
              PercentageOfOtherPauses = null,
              PercentageShockPauses = null
            }
          };

        // The four blocks may each be null on their own, depending on which inputs were present.
        await _handler.SendTrainingSessionEndEventAsync(cprGuidelines: score, cprSettings: settings, cprScoring: cprsScore, cprStatistics: statistics).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Log.Info("Error sending ssession end: " + ex.ToString());
      }
    }

    /// <summary>
    /// Get an int value from a CPR event
    /// <summary/>
    private static int? GetCprEventIntValue(Zalrevel.UnifiedLogLib.Evt e, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam? type)
    {
      // Returns the first parameter whose type text matches. A match that does not parse as an
      // int, such as "12.5", returns null at once instead of going on to later matches.
      if (type == null)
      {
        return null;
      }

      var strType = Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParamToString((Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam)type);
      foreach(var param in e.ParamCol)
      {
        if (param.Type == strType)
        {
          int retVal = 0;
          if (int.TryParse(param.Value, out retVal))
          {
            return retVal;
          }
          else
          {
            return null;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Get a double value from a CPR event
    /// <summary/>
    private static double? GetCprEventDoubleValue(Zalrevel.UnifiedLogLib.Evt e, Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam? type)
    {
      if (type == null)
      {
        return null;
      }

      // Same search as the int version. AllowThousands also accepts grouped input, so "1,234.5"
      // parses as 1234.5.
      var strType = Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParamToString((Zalrevel.UnifiedLogLib.Enumerations.TYPEEventParam)type);
      foreach (var param in e.ParamCol)
      {
        if (param.Type == strType)
        {
          double retVal = 0.0;
          // The value is parsed with the invariant culture, so a dot is always the decimal separator.
          if (double.TryParse(param.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retVal))
          {
            return retVal;
          }
          else
          {
            return null;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Get an int value from a CPR guideline setting
    /// <summary/>
    private static int? GetCprGuidelinesIntValue(string value)
    {
      // A null, empty or non-integer guideline value gives null, and callers keep that null
      // through their arithmetic.
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }

      int retVal = 0;
      if (int.TryParse(value, out retVal))
      {
        return retVal;
      }
      else
      {
        return null;
      }
    }

    public static string GetIoTSimulatorName(Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum name)
    {
      // Maps each known manikin enum value to its IoT simulator name; three enum values share one
      // IoT name.
      switch (name)
      {
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.ALS_SIMULATOR:
          return IoTSimulatorName.Get(IoTSimulator.ALS_Simulator);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.MEGACODE_KELLY_ADVANCED:
          return IoTSimulatorName.Get(IoTSimulator.MegaCode_Kelly_Advanced);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.MEGACODE_KELLY_BASIC:
          return IoTSimulatorName.Get(IoTSimulator.MegaCode_Kelly_Basic);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.MEGACODE_KID:
          return IoTSimulatorName.Get(IoTSimulator.MegaCode_Kid);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NURSING_ANNE:
          return IoTSimulatorName.Get(IoTSimulator.Nursing_Anne);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NURSING_ANNE_SIMULATOR:
          return IoTSimulatorName.Get(IoTSimulator.Nursing_Anne_Simulator);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.NURSING_BABY:
          return IoTSimulatorName.Get(IoTSimulator.Nursing_Baby);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.PREMATURE_ANNE:
          return IoTSimulatorName.Get(IoTSimulator.Premature_Anne);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.RESUSCI_ANNE_ADVANCED_SKILLTRAINER:
          return IoTSimulatorName.Get(IoTSimulator.Resusci_Anne_Advanced_Skilltrainer);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.RESUSCI_ANNE_QCPR:
          return IoTSimulatorName.Get(IoTSimulator.Resusci_Anne_QCPR);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.RESUSCI_ANNE_SIMULATOR:
          return IoTSimulatorName.Get(IoTSimulator.Resusci_Anne_Simulator);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMBABY:
          return IoTSimulatorName.Get(IoTSimulator.SimBaby);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMJUNIOR:
          return IoTSimulatorName.Get(IoTSimulator.SimJunior);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMMAN_ALS:
          return IoTSimulatorName.Get(IoTSimulator.SimMan_ALS);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMMOM_BLACK_LIGHT_SKIN:
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMMOM_BLACK_SMALL:
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMMOM_DARK_SKIN:
          return IoTSimulatorName.Get(IoTSimulator.SimMom);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMNEWB:
          return IoTSimulatorName.Get(IoTSimulator.SimNewB);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SIMNEWB_CLASSIC:
          return IoTSimulatorName.Get(IoTSimulator.SimNewB_Classic);
        case Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum.SOUNDS_TRAINER:
          return IoTSimulatorName.Get(IoTSimulator.Sounds_Trainer);
        // Unlisted enum values fall back to their own enum member name.
        default:
          return name.ToString();
      }
    }


    /// <summary>
    /// Returns null when 3G collection is off, so callers can tell "not applicable" apart from the
    /// collector's true or false.
    /// </summary>
    public bool? WaitForPendingData()
    {
      if (_hardwareStatisticsCollector.IsCollectingFrom3G)
      {
        return _hardwareStatisticsCollector.WaitForPendingData();
      }
      return null;
    }
  }
}
