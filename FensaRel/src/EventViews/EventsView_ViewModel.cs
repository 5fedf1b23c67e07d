/*
 * Mirrors two integer server parameters and exposes the events view XML to WPF bindings. A change
 * to one parameter makes the view model fetch the events view XML from the client manager; the
 * other parameter's value is copied into the bindable EventsViewTime. The fetched text goes
 * through the XML setter into UpdateData, which parses it into a new XmlDocument on the Data
 * provider and raises change notification. Nodes assigned to ValueEventNode and EnumEventNode are
 * copied into their own providers. The apply commands then read that copy's AA:Id attribute and
 * raise events carrying the entered value or the selected enum strings. SetupParameters has to be
 * called for any server data to arrive.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows.Data;
using System.Windows.Input;

using System.Windows;
using NetDataLib;
using NetParamLibCS;
using NetClientLib;

namespace FensaRel.EventViews
{
    public class EventsView_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Mirror whose value itself is not used here; its listener treats each change as a signal
        /// to refetch the events view XML.
        /// </summary>
        private ParameterDocValue<int> eventsViewUpdatedDoc;
        /// <summary>
        /// Mirror whose value is copied into EventsViewTime on every change.
        /// </summary>
        private ParameterDocValue<int> eventsViewTimeDoc;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by EventClick with the clicked node, only when the command parameter is an
        /// XmlNode.
        /// </summary>
        public event Action<XmlNode> EventOccurred;
        /// <summary>
        /// Action that fires of when Event with one parameter occurs.
        /// </summary>
        public event Action<String, String> EventWithParamOccurred;

        /// <summary>
        /// Action that fires of when Event with multiple parameters occur
        /// </summary>
        public event Action<String, String[]> EventWithParamsOccurred;

        #region General manager methods
        public EventsView_ViewModel()
        {}

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Both mirrors are created through the ParameterMaker singleton. Each listener is also
        /// called once right away with null arguments, so current server values load without
        /// waiting for a change. An exception, including a failed cast, is reported and skips
        /// whatever setup remains, so if the first mirror fails the time mirror is never created.
        /// </summary>
        public void SetupParameters()
        {
            ParameterMaker parGen = NetClientLib.ParameterMaker.sGet();
            try
            {
                eventsViewUpdatedDoc = (ParameterDocValue<int>)parGen.createServerMirrorParameter(
                        "EventsView", "Updating_EventsView",
                        ParameterType.PARAMETER_INT, SendBehavior.SEND_ONLY_ON_CHANGE);
                // A null mirror gets no listener, and GetEventsViewAsXML then keeps yielding an
                // empty string.
                if (eventsViewUpdatedDoc != null)
                {
                    eventsViewUpdatedDoc.AddValueListener(EventsViewChanged);
                    // Update initial values
                    EventsViewChanged(null, null);
                }

                eventsViewTimeDoc = (ParameterDocValue<int>)parGen.createServerMirrorParameter(
                    "EventsView", "MainScenarioEventsViewTime",
                    ParameterType.PARAMETER_INT, SendBehavior.SEND_ONLY_ON_CHANGE);
                if (eventsViewTimeDoc != null)
                {
                    eventsViewTimeDoc.AddValueListener(EventsViewTimeChanged);
                    // Update initial values
                    EventsViewTimeChanged(null, null);
                }
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// The read sits inside the try, so a failing read is reported and the fetch is skipped.
        /// </summary>
        protected void EventsViewChanged(object sender, EventArgs args)
        {
            try
            {
                Int32 test = eventsViewUpdatedDoc.paramValue;
                GetEventsViewAsXML();
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// Sender and args are ignored, which lets SetupParameters call this with nulls.
        /// </summary>
        protected void EventsViewTimeChanged(object sender, EventArgs args)
        {
            try
            {
                EventsViewTime = eventsViewTimeDoc.paramValue;
            }
            catch (Exception e)
            {
                ClientWarningManager.get().reportException(e);
            }
        }

        /// <summary>
        /// The result is assigned through the XML setter, so non-empty text reparses Data, while an
        /// empty string leaves the current document in place.
        /// </summary>
        protected string GetEventsViewAsXML()
        {
            if (eventsViewUpdatedDoc != null)
            {
                XML = NetClientManager.sGet().getEventsViewAsXML();
            }
            else
            {
                XML = "";
            }
            return XML;
        }
        #endregion

        #region bindable properties

        /// XmlDataProvider which contains xml data definition and preview
        XmlDataProvider _data;

        /// <summary>
        /// Gets an XmlDataProvider with the events view data.
        /// </summary>
        public XmlDataProvider Data
        {
            get
            {
                if (_data == null)
                {
                    // _data is assigned before GetEventsViewAsXML runs, so UpdateData's access to
                    // Data reuses this instance instead of re-entering this branch.
                    _data = new XmlDataProvider();
                    XmlDocument doc = new XmlDocument();
                    GetEventsViewAsXML();
                    _data.Document = doc;

                    // Registers the AA prefix so bindings can use AA-qualified XPath against this
                    // document.
                    _data.XmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
                    _data.XmlNamespaceManager.AddNamespace("AA", "http://www.zalrevel.com/Scenario");
                }

                return _data;
            }
        }

        /// <summary>
        /// Gets a string containing the current XML content
        /// </summary>
        string _xml;

        public string XML
        {
            get
            {
                // Never returns null; an unset value reads as an empty string.
                if (_xml == null)
                {
                    _xml = "";
                }
                return _xml;
            }

            set
            {
                // Every assignment, even of the same text, goes through UpdateData.
                _xml = value;
                UpdateData(value);
            }
        }

        XmlDataProvider _valueEvent;
        /// <summary>
        /// Provides data for the currently selected value event node
        /// </summary>
        public XmlDataProvider IntEvent
        {
            get
            {
                if (_valueEvent == null)
                {
                    _valueEvent = new XmlDataProvider();
                }

                return _valueEvent;
            }
        }

        XmlDataProvider _enumEvent;
        /// <summary>
        /// Provides data for the currently selected enum event node
        /// </summary>
        public XmlDataProvider EnumEventProvider
        {
            get
            {
                if (_enumEvent == null)
                {
                    _enumEvent = new XmlDataProvider();
                }

                return _enumEvent;
            }
        }
        
        private int _eventsViewTime;
        /// <summary>
        /// Time elapsed used to update some values
        /// </summary>
        public int EventsViewTime
        {
            get
            {
                return _eventsViewTime;
            }
            set
            {
                _eventsViewTime = value;
                NotifyPropertyChanged("EventsViewTime");
            }
        } 
        #endregion

        #region properties + private stuff
        /// <summary>
        /// Null or empty input is ignored and the previous document stays. XmlResolver is null, so
        /// external resources are not resolved while parsing. Malformed XML makes LoadXml throw to
        /// the caller; when the call comes from EventsViewChanged, the exception is caught and
        /// reported.
        /// </summary>
        private void UpdateData(string xml)
        {
            if (xml != "" && xml != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                Data.Document = doc;
                NotifyPropertyChanged("Data");
            }
        }

        TranslationConverter _translationConverter;
        /// <summary>
        /// Converter for translation.
        /// </summary>
        public IValueConverter Translate
        {
            get
            {
                if (_translationConverter == null)
                {
                    _translationConverter = new TranslationConverter();
                }
                return _translationConverter;
            }
        }

        RelayCommand _EventClick;
        /// <summary>
        /// Gets the EventClick corresponding to events that fire off without
        /// parameters
        /// </summary>
        public ICommand EventClick
        {
            get
            {
                if (_EventClick == null)
                {
                    // No CanExecute predicate is given, so the command is always enabled.
                    _EventClick = new RelayCommand(param => EventClicked(param));
                }
                return _EventClick;
            }
        }

        private void EventClicked(Object param)
        {
            XmlNode node = param as XmlNode;
            if (node != null && EventOccurred != null)
            {
                EventOccurred(node);
            }
        }

        /// <summary>
        /// Write-only. The node's outer XML is reparsed into a new document, so the provider does
        /// not hold the caller's node, and the namespace manager is rebuilt from that document's
        /// NameTable. The value must not be null.
        /// </summary>
        public XmlNode ValueEventNode
        {
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value.OuterXml);
                if (_valueEvent == null)
                {
                    _valueEvent = new XmlDataProvider();
                }

                _valueEvent.Document = doc;
                _valueEvent.XmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
                _valueEvent.XmlNamespaceManager.AddNamespace("AA", "http://www.zalrevel.com/Scenario");
            }
        }

        RelayCommand _IntEventApply;
        /// <summary>
        /// Gets the IntEventApply corresponding to events that fire off with
        /// one parameter
        /// </summary>
        public ICommand IntEventApply
        {
            get
            {
                if (_IntEventApply == null)
                {
                    _IntEventApply = new RelayCommand(param => ValueEventApplied(param),
                        param => ValueEventCanApply(param));
                }
                return _IntEventApply;
            }
        }

        /// <summary>
        /// The param's string form is the value. The Id comes from the AA:Id attribute of the first
        /// child of the copied document, so ValueEventNode must have been set and param must be
        /// non-null. For example, a node with AA:Id="E1" and param 42 raises
        /// EventWithParamOccurred("E1", "42"); an empty value raises nothing.
        /// </summary>
        private void ValueEventApplied(Object param)
        {
            string newValue = param.ToString();
            string Id = _valueEvent.Document.FirstChild.Attributes["AA:Id"].Value;

            if (newValue != "")
            {
                if (EventWithParamOccurred != null)
                {
                    EventWithParamOccurred( Id, newValue );
                }
            }
        }
        
        /// <summary>
        /// Always true, so applying a value is never disabled.
        /// </summary>
        private Boolean ValueEventCanApply(Object param)
        {
            return true;
        }

        /// <summary>
        /// Cleared and refilled each time EnumEventNode is set; it holds nodes of the copied
        /// document, not of the caller's node.
        /// </summary>
        ObservableCollection<XmlNode> _selectedValues = new ObservableCollection<XmlNode>();
        public XmlNode EnumEventNode
        {
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value.OuterXml);

                if (_enumEvent == null)
                {
                    _enumEvent = new XmlDataProvider();    
                }

                _enumEvent.Document = doc;

                _enumEvent.XmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);
                _enumEvent.XmlNamespaceManager.AddNamespace("AA", "http://www.zalrevel.com/Scenario");

                #region find matching selections and populate SelectedValues
                // For each DefaultValue, every EnumValue with identical inner XML is added, and a
                // DefaultValue that appears twice adds its match twice. For example, DefaultValue
                // "Red" with EnumValues "Red" and "Blue" leaves SelectedValues holding only the
                // "Red" node.
                XmlNodeList defaultValueNode = doc.GetElementsByTagName("DefaultValue");
                XmlNodeList enumList = doc.GetElementsByTagName("EnumValue");
                _selectedValues.Clear();
                foreach (XmlNode node in defaultValueNode)
                {
                    string tmpValue = node.InnerXml;
                    foreach (XmlNode n in from XmlNode enumNode in enumList
                                          where enumNode.InnerXml == tmpValue
                                          select enumNode)
                    {
                        _selectedValues.Add(n);
                    }
                }
                #endregion find matching selections and populate SelectedValues

                #region lets the ReportWithoutValue be dectected
                // Only the exact lowercase text "true" on the first child enables applying an
                // empty selection; a missing attribute or any other text disables it.
                XmlAttribute attribute = doc.FirstChild.Attributes["AllowReportWithoutValue"];
                if (attribute != null && attribute.Value == "true")
                {
                    _allowAny = true;
                }
                else
                {
                    _allowAny = false;
                }
                #endregion
            }
        }

        public ObservableCollection<XmlNode> SelectedValues
        {
            get
            {
                return _selectedValues;
            }
        }

        RelayCommand _EnumEventApply;
        /// <summary>
        /// Gets the EnumEventApply corresponding to events firing off with
        /// multiple parameters
        /// </summary>
        public ICommand EnumEventApply
        {
            get
            {
                if (_EnumEventApply == null)
                {
                    _EnumEventApply = new RelayCommand(param => EnumEventApplied(param),
                        param => EnumEventCanApply(param));
                }
                return _EnumEventApply;
            }
        }

        /// <summary>
        /// Set by EnumEventNode; when true, EnumEventApply runs even with nothing selected.
        /// </summary>
        bool _allowAny = false;
        /// <summary>
        /// param must be an IList, such as a list of selected items. Entries that are not
        /// XmlElements are skipped, but the array keeps the full list length, so the unused
        /// trailing slots stay null. For example, [element "A", string "x"] yields ["A", null].
        /// </summary>
        private void EnumEventApplied(Object param)
        {
            IList enumList = (IList)param;

            string[] StringList = new string[enumList.Count];

            int index = 0;
            foreach (object EventName in enumList)
            {
                XmlElement EventElement = EventName as System.Xml.XmlElement;
                if (EventElement != null)
                {
                    StringList[index] = EventElement.InnerXml;
                    index++;
                }
            }
            // Requires EnumEventNode to have been set, since the Id is read from the copied
            // document.
            string Id = _enumEvent.Document.FirstChild.Attributes["AA:Id"].Value;

            if (EventWithParamsOccurred != null)
            {
                EventWithParamsOccurred( Id, StringList );
            }
        }

        /// <summary>
        /// A non-IList param makes the cast throw. A null list disables the command unless an empty
        /// selection is allowed.
        /// </summary>
        private Boolean EnumEventCanApply(Object param)
        {
            IList enumList = (IList)param;
            if (_allowAny)
            {
                return true;
            }
            return enumList != null && enumList.Count > 0;
        } 
        #endregion properties + private stuff
    }
}
