/*
 * Collects manikin hardware statistics from two server-mirrored string parameters and keeps them
 * in one shared HardwareStatistics object. HardwareStatisticsCollector subscribes to both
 * parameters in ConnectionObtained, and that has to run first, since until then requests just
 * return the cached object. One parameter carries an XML document that Parse3GData turns into
 * numeric values, text values and an RTF summary. The other carries JSON whose lifetime counters
 * are copied into a fresh HardwareStatistics. RequestStatistics asks for new XML by writing a
 * request value to the parameter, then blocks for up to ten seconds on a ManualResetEvent that
 * only the XML change handler sets.
 */
using ObsaVex;
using NetClientLib;
using NetDataLib;
using NetParamLibCS;
using Newtonsoft.Json.Linq;
using SapsCommonResources;
using Translator = SapsCommonResources.Translator;
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace InstructorApplication.Misc
{
    /// <summary>
    /// Holds one snapshot of parsed statistics: entries whose text parses as a number go to Values
    /// and the rest go to Texts, so a key is found only in the dictionary that matches its type.
    /// </summary>
    class HardwareStatistics
    {
        private Dictionary<string, double> _values = new Dictionary<string, double>();

        public Dictionary<string, double> Values { get => _values; }

        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        public Dictionary<string, string> Texts { get => _texts; }

        /// <summary>
        /// Returns null when the key is absent from Values, which includes keys held only in Texts;
        /// otherwise it casts to int, truncating toward zero, so 12.9 becomes 12 and -3.7 becomes
        /// -3.
        /// </summary>
        public int? ValueIntOrNull(string key)
        {
            double doubleValue = -1D;
            bool foundValue = Values.TryGetValue(key.ToString(), out doubleValue);

            if (foundValue)
            {
                return (int)doubleValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for keys missing from Texts; numeric entries live only in Values, so a key
        /// whose text was 1234 gives null here.
        /// </summary>
        public string TextOrNull(string key)
        {
            string stringValue = null;
            bool foundValue = Texts.TryGetValue(key, out stringValue);

            if (foundValue)
            {
                return stringValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The last complete RTF summary built by Parse3GData; it is replaced only at the end of a
        /// successful parse, so a failed parse leaves the previous summary.
        /// </summary>
        public string Rtf = "";

        /// <summary>
        /// Walks a flat document of the form &lt;root&gt;&lt;Name
        /// limit="L"&gt;value&lt;/Name&gt;...&lt;/root&gt;, one child element per statistic,
        /// refilling both dictionaries and building one RTF line per statistic. Example:
        /// &lt;Stats&gt;&lt;CompNum limit="5000"&gt;1,234&lt;/CompNum&gt;&lt;/Stats&gt; gives
        /// Values["CompNum"]=1234, Values["CompNum.limit"]=5000 and the line "&lt;translated
        /// description&gt;=1,234 (5000)\par ".
        /// </summary>
        public void Parse3GData(string data)
        {
            // These are the request values the collector writes itself, not data, so they leave
            // the previous snapshot untouched.
            if (data == "?" || data == "" || data == "*")
            {
                return;
            }
            try
            {
                Log.Info("Hardware stats received");
                var xmlReader = new XmlTextReader(new StringReader(data));
                // With no resolver, external resources referenced from the received text are not
                // fetched.
                xmlReader.XmlResolver = null;

                var rtfText = "";
                // The dictionaries are cleared only once parsing starts; if an exception is thrown
                // midway, they keep the entries parsed up to that point and Rtf keeps its old
                // text.
                Texts.Clear();
                Values.Clear();

                string lastElementParsed = "";
                xmlReader.Read(); // This is the outer node
                while (xmlReader.Read())
                {
                    // GetAttribute returns null when the element has no limit attribute, and the
                    // null check below relies on that; the empty start value is overwritten for
                    // every element that reaches that check.
                    string optionalLimitAttributeValue = "";
                    switch (xmlReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only the description goes through RTF escaping; the element text and
                            // the limit are appended as read.
                            rtfText += GetRtfUnicodeEscapedString(GetHardwareStatDescription(xmlReader.Name) + "=");
                            lastElementParsed = xmlReader.Name;
                            optionalLimitAttributeValue = xmlReader.GetAttribute("limit");
                            break;

                        // Whitespace between elements and end tags of elements already handled
                        // produce no output.
                        case XmlNodeType.Whitespace:
                            continue;

                        case XmlNodeType.EndElement:
                            continue;

                        default:
                            // Any other node type, such as a comment or text directly under the
                            // root, is reported and skipped.
                            ClientWarningManager.get().reportError("Malformed statistics XML");
                            continue;
                    }

                    // Moves to the element's content; a statistic is recorded only when this next
                    // node is text.
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        rtfText += xmlReader.Value;
                        AddParsedParameter(lastElementParsed, xmlReader.Value);

                        if (optionalLimitAttributeValue != null)
                        {
                            rtfText += " (" + optionalLimitAttributeValue + ")";
                            // The limit is stored under its own key with a .limit suffix and goes
                            // to Values or Texts by the same number test as the value.
                            AddParsedParameter(lastElementParsed + ".limit", optionalLimitAttributeValue);
                        }
                        rtfText += @"\par ";
                        // Expects the closing tag right after the text; anything else is reported,
                        // but parsing goes on from the following node.
                        xmlReader.Read();
                        if (xmlReader.NodeType != XmlNodeType.EndElement)
                        {
                            ClientWarningManager.get().reportError("Malformed statistics XML");
                        }
                    }
                }
                Rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1053\deflangfe1053\deftab1304{\fonttbl{\f0\fscript\fprq2\fcharset0 Tahoma;}{\f1\froman\fprq2\fcharset0 Times New Roman;}}\viewkind4\uc1\pard\f0\fs20 " + rtfText + @"\f1\par}";
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error parsing hardware stats");
            }
        }

        private void AddParsedParameter(String key, String value)

        {
            // AllowThousands lets a comma group digits, so "1,234.5" is stored as 1234.5, while
            // "n/a" goes to Texts; a repeated key overwrites the earlier entry.
            double doubleValue = -1D;
            // Parses with the invariant culture, so a dot is always the decimal separator.
            if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleValue))
            {
                Values[key] = doubleValue;
            }
            else
            {
                Texts[key] = value;
            }
        }

        private static string GetRtfUnicodeEscapedString(string s)
        {
            var sb = new StringBuilder();
            foreach (var c in s)
            {
                if (c <= 0x7f)
                    sb.Append(c);
                else
                    sb.Append("\\u" + Convert.ToUInt32(c) + "?");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps the known element names to translated descriptions; any other name is passed to the
        /// translator unchanged.
        /// </summary>
        private string GetHardwareStatDescription(string name)
        {
            switch (name)
            {
                case "OnTimeBatt":
                    return Translator.gettextTranslate("Number of minutes powered from battery");
                case "OnTimePwr":
                    return Translator.gettextTranslate("Number of minutes powered on from mains");
                case "PwrOnNum":
                    return Translator.gettextTranslate("Number of times powered on");
                case "CompNum":
                    return Translator.gettextTranslate("Number of compressions");
                case "VentNum":
                    return Translator.gettextTranslate("Number of ventilations");
                case "DrugsAmnt":
                    return Translator.gettextTranslate("Amount of drugs given (uL)");
                case "DrugsTrip":
                    return Translator.gettextTranslate("Amount of drugs since last trip reset (filter change) (mL)");
                case "DrugTrpRes":
                    return Translator.gettextTranslate("Number of trip resets (filter changes)");
                case "FluidAmnt":
                    return Translator.gettextTranslate("Amount of fluid used through system (mL)");
                case "BloodAmnt":
                    return Translator.gettextTranslate("Amount of blood used through system (mL)");
                case "Shock1Num":
                    return Translator.gettextTranslate("Number of defib shocks 0-100 joule");
                case "Shock2Num":
                    return Translator.gettextTranslate("Number of defib shocks 100-200 joule");
                case "Shock3Num":
                    return Translator.gettextTranslate("Number of defib shocks 200-300 joule");
                case "Shock4Num":
                    return Translator.gettextTranslate("Number of defib shocks over 300 joule");
                case "CompressorOnTime":
                    return Translator.gettextTranslate("Internal compressor number of running minutes");
                default:
                    return Translator.gettextTranslate(name);
            }
        }
    }  

    /// <summary>
    /// Owns the subscriptions to both statistics parameters and the single
    /// currentHardwareStatistics object that both change handlers write and that requests return.
    /// </summary>
    class HardwareStatisticsCollector
    {
        public delegate void HardwareStatisticsCallbackDelegate(HardwareStatistics stats);

        /// <summary>
        /// Upper bound for both RequestStatistics and WaitForPendingData: 10 * 1000 ms = 10 s.
        /// </summary>
        private const int hardwareStatsCollectionTimeoutMs = 10 * 1000;

        /// <summary>
        /// Manual-reset, so once the XML handler sets it, it stays signalled for every waiter until
        /// RequestStatistics resets it on the next request.
        /// </summary>
        private readonly ManualResetEvent hardwareStatisticsReceivedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Null until the first statistics arrive; the XML handler reparses into the same instance,
        /// while the JSON handler replaces it with a new one.
        /// </summary>
        private HardwareStatistics currentHardwareStatistics = null;

        /// <summary>
        /// Raised only from the XML change handler, which passes the shared instance itself.
        /// </summary>
        public event HardwareStatisticsCallbackDelegate hardwareStatisticsChangedEvent = null;

        private ParameterDocValue<string> simMan3GHardwareStatsDoc;
        private ParameterDocValue<string> linkboxHardwareStatsDoc;
        /// <summary>
        /// In RequestStatistics, decides between asking the device for new XML and returning the
        /// cached statistics.
        /// </summary>
        public bool IsCollectingFrom3G { get; set; }

        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Each subscription sits in its own try block, so a failure on one parameter still lets
        /// the other subscribe. After each listener is added, its handler is called once directly,
        /// so a value already present is picked up without waiting for a change.
        /// </summary>
        public void ConnectionObtained(INetClient initializedNetClient)
        {
            try
            {
                // The cast throws if the created parameter is not a ParameterDocValue<string>; the
                // catch below then logs the error and the field keeps its earlier value.
                simMan3GHardwareStatsDoc = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName,
                    "SAPS_ManikinStatistics", ParameterType.String, SendBehavior.ReliableOrderedOnServerUpdates);
                simMan3GHardwareStatsDoc?.AddValueListener(SimMan3GHardwareStatisticsChanged);
                SimMan3GHardwareStatisticsChanged(null, new EventArgs());
            }
            catch (Exception e)
            {
                ClientWarningManager.get().addDataToLocalLog("Error subscribing to SAPS_ManikinStatistics: " + e.ToString());
            }

            try
            {
                linkboxHardwareStatsDoc = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "MM manikinLifetimeData", ParameterType.String, SendBehavior.ReliableOrderedOnServerUpdates);
                linkboxHardwareStatsDoc?.AddValueListener(LinkboxHardwareStatisticsChanged);
                LinkboxHardwareStatisticsChanged(null, new EventArgs());
            }
            catch (Exception)
            {
                ClientWarningManager.get().addDataToLocalLog("Error subscribing to MM manikinLifetimeData");
            }
        }

        /// <summary>
        /// Awaits the task from RequestStatistics; the result is null after a timeout or an error.
        /// </summary>
        public async Task<HardwareStatistics> RequestStatisticsAsync()
        {
            return await RequestStatistics();
        }

        /// <summary>
        /// In 3G mode the task resets the event, writes the request and blocks for up to ten
        /// seconds for the XML handler; otherwise it returns the cached statistics at once, which
        /// may be null.
        /// </summary>
        public Task<HardwareStatistics> RequestStatistics()
        {
            var timeoutMs = hardwareStatsCollectionTimeoutMs;
            return Task<HardwareStatistics>.Factory.StartNew(() =>
            {
                try
                {
                    if (IsCollectingFrom3G && simMan3GHardwareStatsDoc != null)
                    {
                        // The lock makes concurrent requests take turns, so one request's Reset
                        // cannot clear a signal that another request is still waiting for.
                        lock (hardwareStatisticsReceivedEvent)
                        {
                            hardwareStatisticsReceivedEvent.Reset();
                            ClientWarningManager.get().addDataToLocalLog("Hardware stats requested");
                            // Writing "*" and then "?" makes the value change even if it already
                            // held "?"; the change handler ignores both values, so only a
                            // different value written back gets parsed.
                            simMan3GHardwareStatsDoc.paramValue = "*";
                            simMan3GHardwareStatsDoc.paramValue = "?";
                            if (hardwareStatisticsReceivedEvent.WaitOne(TimeSpan.FromMilliseconds(timeoutMs)))
                            {
                                ClientWarningManager.get().addDataToLocalLog("Hardware stats received");
                                // Returns the shared instance that the handler has just parsed
                                // into.
                                return currentHardwareStatistics;
                            }
                        }
                    }
                    else
                    {
                        return currentHardwareStatistics;
                    }
                }
                catch (Exception e)
                {
                    ClientWarningManager.get().addDataToLocalLog("Hardware stats error : " + e.ToString());
                }
                // Reached after a timeout and also after an exception, so both cases log this line
                // and return null.
                ClientWarningManager.get().addDataToLocalLog("Hardware stats timed out");
                return null;
            });
        }

        /// <summary>
        /// Also called directly with a null sender from ConnectionObtained. Empty, "?" and "*"
        /// values return early, so they neither touch the snapshot nor wake waiters.
        /// </summary>
        private void SimMan3GHardwareStatisticsChanged(object sender, EventArgs args)
        {
            if (simMan3GHardwareStatsDoc == null || simMan3GHardwareStatsDoc?.paramValue == "?" || simMan3GHardwareStatsDoc?.paramValue == "" || simMan3GHardwareStatsDoc?.paramValue == "*")
            {
                return;
            }
            ClientWarningManager.get().addDataToLocalLog("Hardware stats received");
            if (currentHardwareStatistics == null)
            {
                currentHardwareStatistics = new HardwareStatistics();
            }
            currentHardwareStatistics.Parse3GData(simMan3GHardwareStatsDoc?.paramValue);

            // Subscribers are notified before the event is set, so they see the new values before
            // a blocked RequestStatistics returns.
            hardwareStatisticsChangedEvent?.Invoke(currentHardwareStatistics);
            hardwareStatisticsReceivedEvent.Set();
        }

        
        /// <summary>
        /// Property names read from the JSON in the linkbox parameter; all except the first are
        /// looked up inside the manikin_lifetime_data object.
        /// </summary>
        const string VS2_MANIKIN_LIFETIME_DATA = "manikin_lifetime_data";
        const string VS2_LIFETIME_COMPRESSION_COUNTER = "lifetime_compression_counter";
        const string VS2_LIFETIME_VENTILATION_COUNTER = "lifetime_ventilation_counter";
        const string VS2_LIFETIME_SESSION_COMPRESSION_COUNTER = "lifetime_training_session_compression_counter";
        const string VS2_LIFETIME_SESSION_VENTILATION_COUNTER = "lifetime_training_session_ventilation_counter";
        const string VS2_TRAINING_SESSION_TIME = "lifetime_training_session_time_s";
        const string VS2_LIFETIME_UPTIME = "lifetime_uptime_s";

        /// <summary>
        /// Parses the JSON on each change and copies up to six counters: CompNum, VentNum and
        /// OnTimePwr under the same keys the XML path uses, plus three keys of its own. It neither
        /// raises hardwareStatisticsChangedEvent nor sets the wait handle. Example:
        /// {"manikin_lifetime_data":{"lifetime_compression_counter":42}} leaves only
        /// Values["CompNum"]=42.
        /// </summary>
        private void LinkboxHardwareStatisticsChanged(object sender, EventArgs args)
        {
            if (!String.IsNullOrEmpty(linkboxHardwareStatsDoc?.paramValue))
            {
                // Replaced before the JSON is read, so earlier XML values are dropped, and a
                // payload without manikin_lifetime_data leaves an empty snapshot.
                currentHardwareStatistics = new HardwareStatistics();
                
                var data = JObject.Parse(linkboxHardwareStatsDoc.paramValue);

                JToken obj = null;
                if (data.TryGetValue(VS2_MANIKIN_LIFETIME_DATA, out obj) )
                {
                    var manikinLifetimeData = obj as JObject;
                    if (manikinLifetimeData != null)
                    {
                        SetHardwareStatFromLinkboxData("LifetimeSessionTime", manikinLifetimeData, VS2_TRAINING_SESSION_TIME);
                        SetHardwareStatFromLinkboxData("CompNum", manikinLifetimeData, VS2_LIFETIME_COMPRESSION_COUNTER);
                        SetHardwareStatFromLinkboxData("VentNum", manikinLifetimeData, VS2_LIFETIME_VENTILATION_COUNTER);
                        SetHardwareStatFromLinkboxData("LifetimeCompNum", manikinLifetimeData, VS2_LIFETIME_SESSION_COMPRESSION_COUNTER);
                        SetHardwareStatFromLinkboxData("LifetimeVentNum", manikinLifetimeData, VS2_LIFETIME_SESSION_VENTILATION_COUNTER);
                        SetHardwareStatFromLinkboxData("OnTimePwr", manikinLifetimeData, VS2_LIFETIME_UPTIME);
                    }
                }
            }
        }
        /// <summary>
        /// Missing properties and non-scalar tokens such as nested objects are skipped; a scalar
        /// that cannot convert to double throws, and the catch logs it so the remaining keys are
        /// still copied.
        /// </summary>
        private void SetHardwareStatFromLinkboxData(string key, JObject jsonObject, string parameterName)
        {
            try
            {
                JToken serial = null;
                if (jsonObject.TryGetValue(parameterName, out serial))
                {
                    var serialVal = serial as JValue;
                    if (serialVal != null)
                    {
                        currentHardwareStatistics.Values[key.ToString()] = serialVal.Value<double>();
                    }
                }
            }
            catch (Exception exception)
            {
                ClientWarningManager.get().addDataToLocalLog("Error setting hardware data from manikin lifetime: " + exception.ToString());
            }
        }

        /// <summary>
        /// Waits on the same event without resetting it, so it returns true at once if the XML
        /// handler has set it since the last request, and false after ten seconds otherwise.
        /// </summary>
        public bool WaitForPendingData()
        {
            ClientWarningManager.get().addDataToLocalLog("Waiting for pending hardware stats");
            var ret = hardwareStatisticsReceivedEvent.WaitOne(TimeSpan.FromMilliseconds(hardwareStatsCollectionTimeoutMs));
            ClientWarningManager.get().addDataToLocalLog("Pending hardware stats returned: " + ret);
            return ret;
        }
    }
}
