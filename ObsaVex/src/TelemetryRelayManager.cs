/*
 * Stores telemetry events as JSON files in a cache folder and hands them out one at a time through
 * a small request and reply protocol. SendEvent and the Send*Event helpers wrap data in an Event
 * envelope and write it to the cache. OnRelayRequestChangedOnServer answers a RequestToSend with
 * the oldest usable cached file, and deletes that file once a successful Sent reply arrives.
 * OnRelayRequestChangedOnClient passes received data to a sender callback and builds that Sent
 * reply. The cache is trimmed by file count and total size only when an instance is constructed.
 */
using Zalrevel.Events.Models;
using Zalrevel.Events.Models.Base;
using Zalrevel.Events.Models.Common;
using Zalrevel.Events.Models.Enums;
using ObsaVex;
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NRL = NetRpcLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnifiedTools;
using static ObsaVex.TelemetryRelayManager;
using NetDataLib;
using System.Threading.Tasks;

namespace ObsaVex
{
	/// <summary>
	/// A single message type carries every relay message, and any fields a message kind does not
	/// use keep their defaults. ID is the cached file name without ".json".
	/// </summary>
	[Serializable]
	internal class TelemetryRelayData
	{
        /// <summary>
        /// On the server side, RequestToSend is answered with DataToSend. The client answers
        /// DataToSend with Sent, and a successful Sent deletes the cached file.
        /// </summary>
        public enum MessageType
        {
            RequestToSend, //Server sends to client
            DataToSend, //Client sends as response to RequestToSend
            Sent //Server sends to client to indicate whether remove cache item
        }
        public string ID { get; set; }
        public MessageType Message { get; set; }
        public String EventData { get; set; }
        public String EventType { get; set; }
        /// <summary>
        /// Set to false in a DataToSend when there was nothing to send, and in a Sent when the
        /// sender callback failed.
        /// </summary>
        public Boolean IsSuccess { get; set; } = true; //Optional value for protocol
    }

    public class TelemetryRelayManager
    {
        private static TelemetryRelayManager _instance;
        /// <summary>
        /// The first call runs the constructor, which queries WMI, creates the cache folder and
        /// trims it.
        /// </summary>
        public static TelemetryRelayManager Get()
        {
            if (_instance == null)
            {
                _instance = new TelemetryRelayManager();
            }
            return _instance;
        }

        /// <summary>
        /// Both limits are applied only by ClearOldFiles, when an instance is constructed.
        /// </summary>
        private const int MAX_CACHE_NUM = 10000;
        private const int MAX_CACHE_SIZE_BYTES = 25000000;
        private const string MAIN_APPLICATION = "ri_app";
        private const string MAIN_APPLICATION_NAMESPACE = "LLEAP";
        private const string NOT_APPLICABLE_TEXT = "N/A";
        /// <summary>
        /// Cache files are named TypeName_Guid.json, e.g. "SystemDisk_&lt;guid&gt;.json". The
        /// server splits the name on this character to get the type back.
        /// </summary>
        private const char TYPE_SEPARATOR = '_';
        /// <summary>
        /// This is a relative path, resolved against the process's current directory.
        /// </summary>
        private const string VER_FILENAME = "ver.txt";

        /// <summary>
        /// One session id per instance, stamped on every event this instance writes.
        /// </summary>
        private string _applicationSessionId;
        private string _applicationVersion;
        private string _cacheFolder;
        private Device _deviceObject;
        private Context _contextObject;
        /// <summary>
        /// Values are copied into _contextObject only by the SharedContext setter.
        /// </summary>
        private Dictionary<string, string> _sharedContext;

        public string CacheFolder
        {
            get
            {
                return _cacheFolder;
            }
        }

        public Dictionary<string, string> SharedContext
        {
            get
            {
                return _sharedContext;
            }
            set
            {
                _sharedContext = value;
                // The context is rebuilt only when the dictionary is assigned. Changing the
                // current dictionary in place does not reach later events.
                _contextObject = CreateContextData();
            }
        }

        public TelemetryRelayManager()
        {
            _applicationSessionId = Guid.NewGuid().ToString();
            // If ver.txt is missing, _applicationVersion stays null and every envelope carries a
            // null ApplicationVersion.
            if (File.Exists(VER_FILENAME))
            {
                _applicationVersion = File.ReadAllText(VER_FILENAME);
            }

            _sharedContext = new Dictionary<string, string>();
            // The device description is built once and reused for each start event. Manufacturer,
            // Model and SerialNumber are fixed to "N/A".
            _deviceObject = new Device()
            {
                Type = DeviceType.Computer,
                Manufacturer = NOT_APPLICABLE_TEXT,
                Model = NOT_APPLICABLE_TEXT,
                Os = GetOSFriendlyName(),
                OsVersion = Environment.OSVersion.VersionString,
                Locale = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                ScreenSize = new ScreenSize(),
                SerialNumber = NOT_APPLICABLE_TEXT,
                Architecture = Environment.Is64BitOperatingSystem ? Architecture.X64.ToString() : Architecture.X86.ToString()
            };

            // The cache folder lies under the configured data folder, at IoTData\Cache, and is
            // created if it does not exist.
            _cacheFolder = Path.Combine(new ConfigStore().Build<IBaseFolders>().DataFolder, "IoTData", "Cache");
            if (Directory.Exists(_cacheFolder) == false) {
                Directory.CreateDirectory(_cacheFolder);
            }

            // Trimming happens here only. Files written later are not counted against the limits
            // until the next construction.
            ClearOldFiles();
        }

        private static string GetOSFriendlyName()
        {
            string result = string.Empty;
            // Takes the Caption of the first WMI result, or returns an empty string if the query
            // returns nothing.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject os in searcher.Get())
            {
                result = os["Caption"].ToString();
                break;
            }
            return result;
        }

        /// <summary>
        /// Only writes the event to the cache. Delivery happens later through the relay handlers. A
        /// null or empty application name falls back to the main application name.
        /// </summary>
        public void SendEvent<T>(T data, string applicationName = MAIN_APPLICATION) where T : class
        {
            if (String.IsNullOrEmpty(applicationName))
            {
                applicationName = MAIN_APPLICATION;
            }
            this.Create3GRelayRequest(data, applicationName);
        }

        public void SendApplicationStartEvent(long startTimestamp, long readyTimestamp, string app)
        {
            var applicationStart = new Zalrevel.Events.Models.ApplicationSessionStart();
            // A timestamp of 0 is treated as "not provided" and sent as null.
            applicationStart.Application = new Zalrevel.Events.Models.Common.Application
            {
                Locale = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName,
                ApplicationStartTimestamp = startTimestamp != 0 ? startTimestamp : (long?)null,
                ApplicationReadyTimestamp = readyTimestamp != 0 ? readyTimestamp : (long?)null
            };

            // _contextObject is null until SharedContext has been assigned, so events sent before
            // then carry no context.
            applicationStart.Context = _contextObject;
            applicationStart.Device = _deviceObject;


            SendEvent<ApplicationSessionStart>(applicationStart, app);
        }

        public void SendApplicationEndEvent(bool dueToError, string app)
        {
            var applicationEnd = new Zalrevel.Events.Models.ApplicationSessionEnd();
            applicationEnd.Context = _contextObject;
            applicationEnd.AppEndCause = dueToError ? AppEndCause.Crash : AppEndCause.Normally;
            SendEvent<ApplicationSessionEnd>(applicationEnd, app);
        }

        public void SendSystemDiskEvent(SmartDriveStatusManager.SmartDiskData smartDriveData)
        {
            // Missing numeric values become -1 and missing booleans become false. time_collected,
            // is_ok and unsafe_shutdown_count are not copied into the event.
            var m = new Zalrevel.Events.Models.Modules.SystemDisk();

            m.DeviceModel = smartDriveData.device_model;
            m.FirmWareVersion = smartDriveData.firmware_version;
            m.HaveSmartSupport = smartDriveData.smart_support_is == SmartDriveStatusManager.SmartDiskData.SMART_SUPPORT_AVAILABLE;
            m.HostWrites32Mib = smartDriveData.host_writes_32MiB ?? -1;
            m.IsRepairRequired = smartDriveData.is_repair_required ?? false;
            m.ModelFamily = smartDriveData.model_family;
            m.ModuleEventSendingTrigger = Zalrevel.Events.Models.Enums.Module.ModuleEventSendingTrigger.Scheduled;
            m.PowerOnHours = smartDriveData.power_on_hours ?? -1;
            m.RemainingLifetimePercentage = smartDriveData.remaining_lifetime_perc ?? -1;
            m.SerialNumber = smartDriveData.serial_number;
            m.SmartSupportEnabled = smartDriveData.smart_support_enabled ?? false;
            m.SpareBlockCount = smartDriveData.spare_block_count ?? -1;
            m.TemperatureCelsius = smartDriveData.temperature_celsius ?? -1;
            m.TotalBadBlockCount = smartDriveData.total_bad_block_count ?? -1;
            m.Uid = smartDriveData.uuid;

            SendEvent<Zalrevel.Events.Models.Modules.SystemDisk>(m, MAIN_APPLICATION);
        }

        /// <summary>
        /// Each public property of Context is filled from SharedContext. The lookup uses the
        /// property's JSON name when it has one, and the property name otherwise.
        /// </summary>
        private Context CreateContextData()
        {
            Context context = new Context();

            var allProps = typeof(Context).GetProperties();
            foreach (var prop in allProps)
            {
                // Get name of json property
                string key = prop.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? prop.Name;

                // The value is a string. A matching key on a property of any other type makes
                // SetValue throw, and that exception reaches the SharedContext setter.
                if (SharedContext.TryGetValue(key, out var value))
                {
                    // If found in shared context, set property value
                    prop.SetValue(context, value);
                }
            }

            return context;
        }

        /// <summary>
        /// Forwards an HTTP POST described by a JSON request on a background task, and hands the
        /// reply to callback as JSON. It returns without doing anything when paramValue is empty,
        /// when the ApplicationInsight registry entry is "None" or empty, or when httpContent is
        /// null.
        /// </summary>
        public static void LinkboxRequestChanged(string paramValue, Action<string> callback)
        {
            LinkboxRelayRequest lbRelay;
            if (String.IsNullOrEmpty(paramValue))
            {
                return;
            }

            try
            {
                try
                {
                    // If this lookup throws, the exception is swallowed and the relay goes ahead.
                    string appinsights = InstallationManager.Instance.GetInstallation(InstallationManager.InstallationEnum.CES_APPLICATION).GetProductRegistryEntry("ApplicationInsight");
                    if (appinsights == "None" || appinsights == "")
                    {
                        return;
                    }
                }
                catch { }

                // A malformed paramValue throws here and is logged by the outer catch. In that
                // case callback is never invoked.
                lbRelay = JsonConvert.DeserializeObject<LinkboxRelayRequest>(paramValue);
                if (lbRelay.httpContent != null)
                {
                    //Do the call in a task to not stall the caller
                    Task task = new Task(() =>
                    {
                        try
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(lbRelay.httpContent);

                            WebRequest request = WebRequest.Create(lbRelay.httpUrl);
                            // Timeout is in milliseconds, so this is 3 seconds.
                            request.Timeout = 3000;
                            request.Method = "POST";
                            request.ContentType = "application/json";
                            request.ContentLength = bytes.Length;

                            // The whole body is written and the stream closed before the response
                            // is requested.
                            Stream requestStream = request.GetRequestStream();
                            requestStream.Write(bytes, 0, bytes.Length);

                            requestStream.Close();

                            //We need carety, target API might not be available and will hang Linkbox
                            request.BeginGetResponse(o =>
                            {
                                try
                                {
                                    // This pattern is from https://docs.microsoft.com/en-us/dotnet/api/system.net.httpwebrequest.begingetresponse
                                    var req = (o.AsyncState as HttpWebRequest);
                                    // When EndGetResponse throws, the catch below only logs it and
                                    // callback is not invoked.
                                    HttpWebResponse httpResponse = req.EndGetResponse(o) as HttpWebResponse;
                                    string content = "";
                                    // If the body cannot be read, content stays empty, but the
                                    // status code is still replied.
                                    try
                                    {
                                        StreamReader read = new StreamReader(httpResponse.GetResponseStream());
                                        content = read.ReadToEnd();
                                        read.Close();
                                    }
                                    catch { }

                                    //Reply content back that will be sent back to Hardware
                                    LinkboxRelayResponse lbResponse = new LinkboxRelayResponse();
                                    lbResponse.httpContent = content;
                                    lbResponse.httpStatusCode = (int)httpResponse.StatusCode;
                                    // The request's keys are echoed back so the receiver can match
                                    // this reply to its request.
                                    lbResponse.keys = lbRelay.keys;
                                    
                                    callback(JsonConvert.SerializeObject(lbResponse));
                                    httpResponse.Close();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "Error reading relay stream");
                                }
                            }, request);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error sending routed data");

                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error deserializing linkbox hardware data");
            }
        }

        /// <summary>
        /// Serializes the data inside an Event envelope and writes it as a new cache file. Nothing
        /// is sent here. DeviceUid runs a WMI query on every call.
        /// </summary>
        public void Create3GRelayRequest<T>(T data, string applicationName) where T : class
        {
            string json = JsonConvert.SerializeObject(new Event<T>
            {
                EventUid = Guid.NewGuid().ToString(),
                EventTimestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                DeviceUid = GetBiosUuid(),
                // EventMajorVersion is left out as we rely on its default value of 1
                ApplicationName = applicationName,
                ApplicationNamespace = MAIN_APPLICATION_NAMESPACE,
                ApplicationSessionId = _applicationSessionId,
                ApplicationVersion = _applicationVersion,
                Data = data
            });
            // E.g. T = ApplicationSessionEnd gives "ApplicationSessionEnd_<guid>.json". The GUID
            // text has hyphens but no underscores, so the first part after splitting is the type
            // name.
            File.WriteAllText(Path.Combine(_cacheFolder, $"{typeof(T).Name}{TYPE_SEPARATOR}{Guid.NewGuid().ToString()}.json"), json);
        }

        /// <summary>
        /// Returns the first non-empty UUID in lower case. It returns "N/A" when there is none or
        /// when the WMI query throws.
        /// </summary>
        private string GetBiosUuid()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select UUID From Win32_ComputerSystemProduct");
            try
            {
                foreach (ManagementObject mObject in searcher.Get())
                {
                    string uuid = mObject["UUID"].ToString().ToLower();
                    if (!String.IsNullOrEmpty(uuid))
                        return uuid;
                }
            }
            catch (Exception)
            {
                NetDataLib.Log.Info("No buis uuid found");
            }
            return NOT_APPLICABLE_TEXT;
        }
        
        /// <summary>
        /// Returns the reply to send back and whether delivery succeeded. Only DataToSend is
        /// handled. Every other message, and any failure, gives (null, false).
        /// </summary>
        public (String, bool) OnRelayRequestChangedOnClient(string data, Func<string, string, bool> sender)
        {
            if (!String.IsNullOrEmpty(data)) 
            {
                try
                {
                    var relayObject = JsonConvert.DeserializeObject<TelemetryRelayData>(data);
                    switch (relayObject.Message)
                    {
                        case TelemetryRelayData.MessageType.DataToSend:
                            try
                            {
                                // IsSuccess false means the server had nothing to send, so no Sent
                                // reply is produced.
                                if (relayObject.IsSuccess)
                                {
                                    // sender receives the event JSON and its type name. Its result
                                    // decides whether the server deletes the cached file (true) or
                                    // keeps it (false).
                                    if (sender(relayObject.EventData, relayObject.EventType))
                                    {
                                        return (Create3GRelaySendSuccess(relayObject.ID), true);
                                    }
                                    else
                                    {
                                        return (Create3GRelaySendError(relayObject.ID), false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If sender throws, no Sent reply is produced, so the cached file
                                // stays on the server.
                                Log.Info($"Error when receiving data to send: {ex}");
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Info($"Error deserializing {nameof(OnRelayRequestChangedOnClient)}: {ex}");
                }
            }
            return (null, false);
        }
        /// <summary>
        /// Handle incoming requests to send 3g telemetry and response with retrieved data
        /// </summary>
        /// <param name="data">Serialized Relay object</param>
        /// <returns>Response object for sender, expected to be sendt to other end of channel</returns>
        public string OnRelayRequestChangedOnServer(string data)
        {
            if (!String.IsNullOrEmpty(data))
            {
                try
                {
                    var relayObject = JsonConvert.DeserializeObject<TelemetryRelayData>(data);
                    switch (relayObject.Message)
                    {
                        // Picks the oldest cached file that passes the size and name checks. It
                        // answers with its contents, or with an IsSuccess=false DataToSend when
                        // none qualifies.
                        case TelemetryRelayData.MessageType.RequestToSend:
                            //oldest first
                            try
                            {

                                FileInfo selectedFile = null;
                                string fileID = null;
                                string fileType = null;
                                DirectoryInfo directory = new DirectoryInfo(_cacheFolder);
                                // Files are ordered by creation time, oldest first.
                                List<FileInfo> candidates = directory.GetFiles().OrderBy(p => p.CreationTime).ToList();
                                // i stays 0. Removing the head on each pass walks the list from
                                // oldest to newest until one file is accepted.
                                int i = 0;
                                while (candidates.Count > i && selectedFile == null)
                                {
                                    selectedFile = candidates[i];
                                    candidates.RemoveAt(i);

                                    // Do not send really large files (noying people have linkbox in debug)
                                    if (selectedFile.Length > 50000)
                                    {
                                        Log.Info($"Cached IoT data too big for transfer: {selectedFile.FullName} is {selectedFile.Length} b");
                                        File.Delete(selectedFile.FullName);
                                        selectedFile = null;
                                        continue;
                                    }

                                    fileID = Path.GetFileNameWithoutExtension(selectedFile.Name);
                                    // E.g. "SystemDisk_<guid>" gives the type "SystemDisk". fileID
                                    // keeps the full name so that a later Sent can find the file.
                                    var fileIDsplit = fileID.Split(TYPE_SEPARATOR);
                                    fileType = fileIDsplit[0];
                                    // Rejected files are skipped but left in the cache.
                                    if (String.IsNullOrEmpty(fileID) || String.IsNullOrEmpty(fileType))
                                    {
                                        //This should never happend
                                        Log.Info($"Cached item without id or type: {selectedFile.Name}");
                                        selectedFile = null;
                                    }
                                }
                                if (selectedFile == null)
                                {
                                    return Create3GRelaySendRequestError();
                                }
                                // The file contents are sent unchanged as EventData.
                                string jsonData = File.ReadAllText(selectedFile.FullName);

                                return Create3GRelaySendRequestData(fileID, jsonData, fileType);
                            }
                            catch (Exception ex)
                            {
                                Log.Info($"Error when receiving request to send: {ex}");
                            }
                            // After an exception, execution falls through to return null, so no
                            // reply is sent.
                            break;
                        // Only a successful Sent deletes the file. A failed Sent leaves it in
                        // place, so it is picked again as the oldest candidate on the next
                        // request.
                        case TelemetryRelayData.MessageType.Sent:
                            try
                            {
                                if (relayObject.IsSuccess)
                                {
                                    // ID plus ".json" rebuilds the name that Create3GRelayRequest
                                    // wrote.
                                    var fileName = Path.Combine(_cacheFolder, relayObject.ID + ".json");
                                    if (File.Exists(fileName))
                                    {
                                        File.Delete(fileName);
                                    }
                                    else
                                    {
                                        //Try removing any weird file fragments
                                        Log.Info($"Missing file or info for {relayObject.ID}, removing by pattern instead");
                                        // Falls back to deleting every file whose name starts with
                                        // the ID and has any extension.
                                        var files = Directory.GetFiles(_cacheFolder, relayObject.ID + ".*");
                                        foreach (var f in files)
                                        {
                                            File.Delete(f);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Info($"Error when removing cached data: {ex}");
                            }
                            break;
                    }
                }
                catch (Exception ex) 
                {
                    Log.Info($"Error deserializing {nameof(OnRelayRequestChangedOnServer)}: {ex}");
                }
            }
            // null means there is no reply to send.
            return null;
        }

        /// <summary>
        /// Builds the RequestToSend message with no other fields set. This is the message the
        /// server handler answers.
        /// </summary>
        public string Create3GRelaySendRequest()
        {
            return JsonConvert.SerializeObject(new TelemetryRelayData() { Message = TelemetryRelayData.MessageType.RequestToSend });
        }

        /// <summary>
        /// The DataToSend reply used when the server has no usable cached file.
        /// </summary>
        public string Create3GRelaySendRequestError()
        {
            return JsonConvert.SerializeObject(new TelemetryRelayData() { Message = TelemetryRelayData.MessageType.DataToSend, IsSuccess = false });
        }

        public string Create3GRelaySendRequestData(string id, string data, string type)
        {
            return JsonConvert.SerializeObject(new TelemetryRelayData() { 
                Message = TelemetryRelayData.MessageType.DataToSend, 
                IsSuccess = true, 
                EventData = data, 
                EventType = type, 
                ID = id 
            });
        }

        /// <summary>
        /// The Sent reply that makes the server delete the cached file with this ID.
        /// </summary>
        public string Create3GRelaySendSuccess(string id)
        {
            return JsonConvert.SerializeObject(new TelemetryRelayData() { Message = TelemetryRelayData.MessageType.Sent, IsSuccess = true, ID= id});
        }

        /// <summary>
        /// The Sent reply that leaves the cached file in place for a later retry.
        /// </summary>
        public string Create3GRelaySendError(string id)
        {
            return JsonConvert.SerializeObject(new TelemetryRelayData() { Message = TelemetryRelayData.MessageType.Sent, IsSuccess = false, ID = id });
        }

        /// <summary>
        /// Deletes the oldest files until the count is at most MAX_CACHE_NUM and the total size is
        /// at most MAX_CACHE_SIZE_BYTES. For example, 10003 small files lose the 3 oldest: the loop
        /// stops once 10003 - 3 is no longer above 10000.
        /// </summary>
        private void ClearOldFiles()
        {
            DirectoryInfo directory = new DirectoryInfo(_cacheFolder);
            //Oldest first
            FileInfo[] files = directory.GetFiles().OrderBy(p => p.CreationTime).ToArray();
            // Determine number of files that exceeds size
            int num = files.Length;
            int i = 0;
            long totalSize = 0;
            // Store size
            foreach (var file in files)
            {
                totalSize += file.Length;
            }
            int tries = 0;
            // tries caps the loop at 100 passes. That also ends it when every file has been tried
            // but the size is still over the limit.
            while (tries<100 && (num - i > MAX_CACHE_NUM || totalSize > MAX_CACHE_SIZE_BYTES))
            {
                ++tries;
                try
                {
                    if (i < files.Length)
                    {
                        var file = files[i];
                        // i advances before the delete, so a file that fails to delete is skipped
                        // rather than retried, and its size stays in totalSize.
                        i++;
                        File.Delete(file.FullName);
                        totalSize -= file.Length;
                    }
                }
                catch(Exception ex)
                {
                    Log.Info($"Error deleting cache file: {ex}");
                }
            }
        }
    }
}
