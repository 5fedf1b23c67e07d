/*
 * Keeps a session log view model in step with two server-mirrored text parameters: one carries the
 * whole log as XML and rebuilds every list, the other carries one changed element that is merged
 * in. The Parse overloads turn each XML element into a typed log item view model, and ParseOne and
 * AddItem place it into three shared structures. _allItems holds top-level items in arrival order,
 * _idList maps ids to view models, and _items holds only what the current filter shows. Event,
 * drug and composite-start items that arrive while a composite is open are attached to that
 * composite until an event with its event id closes it. SetupParamters must run before any server
 * data can arrive, and UpdateGUIFromCapabilities sets the manikin used for value mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetParamLibCS;
using NetClientLib;
using Lleap.Ui.Base.Tools;
using System.Windows.Input;
using ObsaVex;
using Zalrevel.UnifiedLogLib;
using Zalrevel.ManikinCapabilitiesLib;
using Zalrevel.ScenarioFileLib;
using Zalrevel.ManikinCapabilitiesHelper;
using System.Windows;
using static Zalrevel.UnifiedLogLib.Enumerations;
using EventType = Zalrevel.UnifiedLogLib.EventType;
using DrugEventType = Zalrevel.UnifiedLogLib.DrugEventType;
using System.Windows.Media;

namespace FensaRel.LogView
{
    /// <summary>
    /// Log view model fed by server parameters; it parses log XML into item view models and keeps
    /// the full, filtered and id-indexed lists consistent with each other and with the selected log
    /// filter.
    /// </summary>
    [Serializable]
    public class LogElements_VM : LogBase_VM
    {
        /// <summary>
        /// Name of the parameter list that all four log parameters are created in, resolved once
        /// per type from the session manager.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Holds the last inputted log string, to facilitate cloning of this log
        /// </summary>
        private string _lastLog = "";

        /// <summary>
        /// Holds all scenario log events
        /// </summary>
        private List<LogElementBase_VM> _allItems = new List<LogElementBase_VM>();

        /// <summary>
        /// Holds only the filtered log events
        /// </summary>
        private RangeEnabledObservableCollection<LogElementBase_VM> _items = new RangeEnabledObservableCollection<LogElementBase_VM>();

        /// <summary>
        /// Holds the log itesm by their id:s, to facilitate updates and deletions of logelements.
        /// </summary>
        private Dictionary<int, LogElementBase_VM> _idList = new Dictionary<int, LogElementBase_VM>();

        /// <summary>
        /// Holds the single param that carries all log records
        /// </summary>
        private ParameterDocValue<string> archiveReload;

        /// <summary>
        /// Holds the single param that determines which record(s), if any, that needs to be added to the log model
        /// </summary>
        private ParameterDocValue<string> archiveChanges;

        /// <summary>
        /// Keeps track of chagnes in agent label choice
        /// </summary>
        private ParameterDocValue<int> agtLabel;

        /// <summary>
        /// Holds the param to trigger report requests
        /// </summary>
        private ParameterDocEvent archiveRequestReload;

        /// <summary>
        /// Event to use to acquire all logging info from DCD, when changing instructors
        /// </summary>
        public Action TriggerNeedAttention;

        /// <summary>
        /// Refreshed on every full reload from the trace warning behaviour; AddItem writes an item
        /// to the system log only when this is true and the item arrives as an incremental change.
        /// </summary>
        private bool writeChangesToSystemLog = false;

        /// <summary>
        /// Gets the add comment text
        /// </summary>
        public string AddCommentText
        {
            // Looked up through the translator on every read, so the button text follows the
            // current language without extra notification.
            get
            {
                return SapsCommonResources.Translator.gettextTranslate("AddCommentButtonText", false);
            }
        }

        #region event and events model

        /// <summary>
        /// Parameterless delegate type used for ScrollToBottomEvent.
        /// </summary>
        public delegate void MyEventAction();

        /// <summary>
        /// Raised after AddItem appends an item and after UpdateLogFilter rebuilds _items, so the
        /// view can move to the newest entry.
        /// </summary>
        public event MyEventAction ScrollToBottomEvent;

        /// <summary>
        /// Created lazily by AddCommentCommand and then reused.
        /// </summary>
        private RelayCommand addCommentCommand;

        /// <summary>
        /// Wires the log to the server; the listeners must be attached before the reload request is
        /// triggered so that the reply reaches OnAllRecordsDocUpdate.
        /// </summary>
        public void SetupParamters()
        {
            // Full-log parameter; each new value replaces everything held in the lists.
            archiveReload = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "logArchiveReload", ParameterType.protocol) as ParameterDocValue<string>;
            archiveReload.AddValueListener(OnAllRecordsDocUpdate);

            // Single-change parameter; each new value is one log element merged into the existing
            // lists.
            archiveChanges = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "logArchiveChanges", ParameterType.protocol) as ParameterDocValue<string>;
            archiveChanges.AddValueListener(OnChangedRecordsDocUpdate);

            // Ask for a report right away.
            archiveRequestReload = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "logArchiveRequestReload", ParameterType.protocol) as ParameterDocEvent;
            // Asks the server to resend the full log, which arrives through archiveReload.
            archiveRequestReload.TriggerEvent(this, null);

            // Agent label choice; the listener updates the translator's label whenever the server
            // value changes.
            agtLabel = ParameterMaker.sGet().createServerMirrorParameter(ParameterListName, "agent Label/agentLabel", ParameterType.protocol) as ParameterDocValue<int>;
            agtLabel.AddValueListener(OnAgentLabelUpdated);

            // Applies the label once at setup with the current value, since the listener only
            // fires on later changes.
            OnAgentLabelUpdated(this, null);
        }

        /// <summary>
        /// Re-requests the full log; does nothing before SetupParamters has created the parameter.
        /// </summary>
        public void ArchiveRequestReload()
        {
            if (archiveRequestReload != null)
            {
                archiveRequestReload.TriggerEvent(this, null);
            }
        }

        /// <summary>
        /// Handles a full log document: under the lock on _items it clears all three collections
        /// and parses the document, then rebuilds the visible list.
        /// </summary>
        private void OnAllRecordsDocUpdate(Object sender, EventArgs args)
        {
            lock (_items)
            {
                try
                {
                    // Any failure reading the warning behaviour leaves the previous flag value in
                    // place.
                    writeChangesToSystemLog = NetDataLib.ClientWarningManager.get().warningBehaviours.LogWarning("PRIO_TRACE");
                }
                catch
                {
                    // make sure we don't crash
                }
                string logDoc = archiveReload.paramValue;

                // All three collections are cleared together so that no id in _idList points at an
                // item from the previous document.
                _items.Clear();
                _idList.Clear();
                _allItems.Clear();

                // ParseMany passes addToItemsList false, so _items stays empty while parsing and
                // is filled only by UpdateLogFilter below.
                ParseMany(logDoc);
            }
            UpdateLogFilter();
        }

        /// <summary>
        /// Recomputes visibility of the items in _items and alternates row colours over the visible
        /// ones only. Example: visible A, hidden B, visible C gives A white and C light gray,
        /// because a hidden item does not flip the colour.
        /// </summary>
        protected void UpdateLogStripes()
        {
            bool showWhiteBg = true;
            foreach (LogElementBase_VM item in _items)
            {
                // An item without a valid level is tested as level 999.
                item.ShowInLog = UnifiedTools.LogFilterManager.Get().IsLogItemShown(item.LogElementType.LogItem.ChoiceSelectedElement, item.LogElementType.IsValidLevel ? item.LogElementType.Level : 999);
                if (item.ShowInLog)
                {
                    item.BackgroundColor = showWhiteBg ? Colors.White : Colors.LightGray;
                    showWhiteBg = !showWhiteBg;
                }
            }
        }

        /// <summary>
        /// Handles one changed element: parses it, merges it through ParseOne with addToItemsList
        /// true so visible new items go straight into _items, and signals attention when anything
        /// visible was produced.
        /// </summary>
        private void OnChangedRecordsDocUpdate(Object sender, EventArgs args)
        {
            lock (_items)
            {
                string fragmentsXml = archiveChanges.paramValue;
                try
                {
                    // A malformed fragment throws here and is only written to the console; nothing
                    // is merged.
                    LogElementType logElement = new LogElementType();
                    logElement.FromXml(fragmentsXml);

                    List<LogElementBase_VM> changes = new List<LogElementBase_VM>();
                    // changes receives the added or updated item, or the open composite when the
                    // item was attached to it.
                    ParseOne(logElement, ref changes);

                    // Also make sure we notify about audible warnings on this log item, in case someone
                    // else parses our log
                    LogEventNotification.Notify(changes, false);

                    // Make count how many new items we have here
                    int newItems = 0;
                    // Only items that pass the filter count; hidden changes never raise
                    // TriggerNeedAttention.
                    foreach (LogElementBase_VM item in changes)
                    {
                        if (item.ShowInLog)
                        {
                            newItems++;
                        }
                    }

                    // Let the view know there's something new here
                    if (newItems > 0 && TriggerNeedAttention != null)
                    {
                        TriggerNeedAttention();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            // Only stripes are refreshed here; the filtered list itself is not rebuilt after an
            // incremental change.
            UpdateLogStripes();
        }

        /// <summary>
        /// Maps the server's agent label number to the label string used by the translator; sender
        /// and args are ignored, so it can be called directly with null.
        /// </summary>
        private void OnAgentLabelUpdated(object sender, EventArgs args)
        {
            switch (agtLabel.paramValue)
            {
                case 2:
                    {
                        UnifiedTranslation.Translator.AGT_LabelUsed = "HAL";
                        break;
                    }

                case 3:
                    {
                        UnifiedTranslation.Translator.AGT_LabelUsed = "ISO";
                        break;
                    }

                case 4:
                    {
                        UnifiedTranslation.Translator.AGT_LabelUsed = "ENF";
                        break;
                    }

                case 5:
                    {
                        UnifiedTranslation.Translator.AGT_LabelUsed = "SEV";
                        break;
                    }

                case 6:
                    {
                        UnifiedTranslation.Translator.AGT_LabelUsed = "DES";
                        break;
                    }

                default:
                    {
                        // Any number other than 2 to 6, including 0 and unknown values, selects
                        // this label.
                        UnifiedTranslation.Translator.AGT_LabelUsed = "AGT";
                        break;
                    }
            }
        }

        #endregion event and events model

        #region Properties

        /// <summary>
        /// Gets the adapted log items
        /// </summary>
        public RangeEnabledObservableCollection<LogElementBase_VM> Items
        {
            // Filtered list bound by the view; it is the object locked during parsing.
            get { return _items; }
        }

        /// <summary>
        /// Gets all log items for saving.
        /// </summary>
        public List<LogElementBase_VM> AllItems
        {
            // Every top-level item regardless of filter; composite sub items and composite base
            // events are not in it.
            get { return _allItems; }
        }

        /// <summary>
        /// Raised by AddCommentCommand; the view model itself does not create the comment.
        /// </summary>
        public event Action AddCommentEvent;

        /// <summary>
        /// Raises the request to add a comment
        /// </summary>
        private void AddComment()
        {
            if (AddCommentEvent != null)
            {
                AddCommentEvent();
            }
        }

        /// <summary>
        /// Gets a command that triggers the add comment prompt
        /// </summary>
        public ICommand AddCommentCommand
        {
            get
            {
                // The command parameter is ignored; each execution just raises AddCommentEvent.
                if (addCommentCommand == null)
                {
                    addCommentCommand = new RelayCommand(a => AddComment());
                }
                return addCommentCommand;
            }
        }

        /// <summary>
        /// Builds a new list on every read, pairing each filter's display name as Key with its
        /// filter name as Value.
        /// </summary>
        public List<KeyValuePair<string, string>> LogFilters
        {
            get
            {
                List<KeyValuePair<string, string>> addMe = new List<KeyValuePair<string, string>>();
                foreach (string filterName in UnifiedTools.LogFilterManager.Get().Filters.Keys)
                {
                    // Starts as the filter name, so if TranslatePresentation supplies no
                    // translation the raw name is shown.
                    string name = filterName;
                    SapsCommonResources.SessionResources.Get().TranslatePresentation(filterName, ref name);
                    addMe.Add(new KeyValuePair<string, string>(name, filterName));
                }
                return addMe;
            }
        }

        /// <summary>
        /// Stored in the shared filter manager, so the selection is not held by this instance.
        /// </summary>
        public string SelectedLogFilter
        {
            get
            {
                return UnifiedTools.LogFilterManager.Get().SelectedFilter;
            }
            set
            {
                // Setting the filter immediately re-evaluates every item and rebuilds _items when
                // the result differs.
                UnifiedTools.LogFilterManager.Get().SelectedFilter = value;
                UpdateLogFilter();
            }
        }

        #endregion Properties

        /// <summary>
        /// Updates the log filter and patches the view accordingly
        /// </summary>
        protected void UpdateLogFilter()
        {
            // Make sure we have the right filter model
            List<LogElementBase_VM> applicableItems = new List<LogElementBase_VM>();
            // Visibility is recomputed on every item in _allItems, so applicableItems keeps
            // arrival order.
            foreach (LogElementBase_VM item in _allItems)
            {
                item.ShowInLog = UnifiedTools.LogFilterManager.Get().IsLogItemShown(item.LogElementType.LogItem.ChoiceSelectedElement, item.LogElementType.IsValidLevel ? item.LogElementType.Level : 999);
                if (item.ShowInLog)
                {
                    applicableItems.Add(item);
                }
            }

            // Do we have the applicable items in this list?
            bool needUpdate = applicableItems.Count != _items.Count;
            // Equal counts still need a per-position check: any item whose displayed fields differ
            // from the one in _items at the same position forces a rebuild. The check compares
            // only the listed display fields, not object identity.
            if (!needUpdate)
            {
                for (int i = 0; i < applicableItems.Count; i++)
                {
                    LogElementBase_VM foundInFilter = applicableItems[i];
                    LogElementBase_VM foundInCurrent = _items[i];
                    // Example: _allItems holds A shown, B hidden and C shown, and _items holds A
                    // and C; counts match, all fields match, so nothing is rebuilt and only
                    // stripes are refreshed.
                    if (foundInFilter.ShowInLog != foundInCurrent.ShowInLog ||
                        foundInFilter.Text != foundInCurrent.Text ||
                        foundInFilter.IsOpen != foundInCurrent.IsOpen ||
                        foundInFilter.Highlight != foundInCurrent.Highlight ||
                        foundInFilter.IsVideoBookmark != foundInCurrent.IsVideoBookmark ||
                        foundInFilter.GradeString != foundInCurrent.GradeString ||
                        foundInFilter.GradeValue != foundInCurrent.GradeValue)
                    {
                        needUpdate = true;
                        break;
                    }
                }
            }

            // The whole list is replaced in one range insert instead of item by item.
            if (needUpdate)
            {
                _items.Clear();
                _items.InsertRange(applicableItems);
                this.NotifyPropertyChanged(() => Items);
                if (ScrollToBottomEvent != null)
                {
                    ScrollToBottomEvent();
                }
                GC.Collect();
            }

            UpdateLogStripes();
        }

        /// <summary>
        /// Stores the current manikin type; Parse(ParameterValuesType) uses it for enum maps and
        /// value choices, so it should be set before parameter items are parsed.
        /// </summary>
        public void UpdateGUIFromCapabilities()
        {
            manikin = SessionManager.get().ManikinType;
        }

        /// <summary>
        /// Every item except composites is parsed again from its stored LogElementType so its texts
        /// follow the new language. The new view models replace the old ones, and _idList is
        /// pointed at them.
        /// </summary>
        public void LanguageUpdated()
        {
            // Settle language change
            List<LogElementBase_VM> languageUpdatedList = new List<LogElementBase_VM>();
            // Items are rebuilt from the stored LogElementType, which Parse(LogElementType) sets
            // on every item it returns.
            foreach (LogElementBase_VM item in _allItems)
            {
                // Composites are kept, since their stored element does not carry their sub items
                // or base item.
                languageUpdatedList.Add(item is LogElementComposite_VM ? item : Parse(item.LogElementType));
            }
            // _allItems is replaced rather than edited, and _items is left to UpdateLogFilter to
            // bring into line.
            _allItems = languageUpdatedList;
            foreach (LogElementBase_VM item in _allItems)
            {
                // Re-pointing _idList makes later updates by id reach the new objects; ids of
                // composite sub items and base events keep their existing objects.
                _idList[item.Id] = item;
            }
            UpdateLogFilter();
            this.NotifyPropertyChanged(() => Items);
        }

        #region new for unified log

        /// <summary>
        /// Adds a new item or merges an update into the stored one with the same id. Returns the
        /// stored item on a merge, the given item when a composite base is updated, the given item
        /// when it is new, and null when the id is known but belongs to neither a top-level item
        /// nor a composite base.
        /// </summary>
        public LogElementBase_VM AddItem(LogElementBase_VM item, bool addToItemsList = true)
        {
            // Perhaps we just need to update an existing item?
            if (_idList.ContainsKey(item.Id))
            {
                // A known id missing from _allItems means the item sits inside a composite, either
                // as its base event or as a sub item.
                int index = _allItems.IndexOf(_idList[item.Id]);
                if (index < 0)
                {
                    // Perhaps it's a part of a composite?
                    foreach (LogElementBase_VM elem in _allItems)
                    {
                        // Only a composite base is merged here; a known sub item id matches no
                        // composite and ends with null.
                        if (elem != null && elem is LogElementComposite_VM && (elem as LogElementComposite_VM).CompositeBaseVM.Id == item.Id)
                        {
                            // The stored base receives the new data and is reassigned so the
                            // composite sees the update, then Invalidate refreshes the composite.
                            _idList[item.Id].CloneFromElement(item);
                            (elem as LogElementComposite_VM).CompositeBaseVM = _idList[item.Id];
                            elem.Invalidate();
                            return item;
                        }
                    }
                    return null;
                }
                else
                {
                    // Cloning into the stored object keeps the instance already bound in _items,
                    // so the view updates without a list change.
                    _allItems[index].CloneFromElement(item);
                    return _allItems[index];
                }
            }

            // Perhaps we have a video bookmark here?
            if (item.Text.ToUpperInvariant() == "BOOKMARK")
            {
                item.Text = "Bookmark";
                item.Image = "/FensaRel;component/Resources/marker_bookmark.png";
                item.IsVideoBookmark = true;
                item.IsGradeable = false;
            }

            // Write to file, if shall
            try
            {
                // Full reloads pass addToItemsList false, so only incremental changes are written
                // to the system log; write failures are swallowed.
                if (writeChangesToSystemLog && addToItemsList)
                {
                    ElteNoPublic.Tools.Log.Info("LOG: " + item.ToLogString());
                }
            }
            catch
            {
                // make sure we don't crash
            }

            // If not, let's add it            
            _allItems.Add(item);
            // During a full reload _items is skipped and later filled by UpdateLogFilter.
            if (item.ShowInLog && addToItemsList)
            {
                _items.Add(item);
            }
            // The indexer adds or overwrites, so the id always maps to the newest added item.
            _idList[item.Id] = item;

            // Scroll down to newest comment
            if (ScrollToBottomEvent != null)
            {
                ScrollToBottomEvent();
            }
            // Every newly added item is highlighted, including items from a full reload.
            item.Highlight = true;

            this.NotifyPropertyChanged(() => Items);
            return item;
        }

        /// <summary>
        /// Composite start that is currently collecting sub items; it is shared across ParseMany
        /// and incremental changes, so an element arriving later can still join a composite opened
        /// by a full reload.
        /// </summary>
        LogElementComposite_VM composite = null;

        /// <summary>
        /// Manikin used when looking up enum maps and value choices for parameter items; set by
        /// UpdateGUIFromCapabilities.
        /// </summary>
        private Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum manikin;

        /// <summary>
        /// Parses a full log document into the lists without touching _items; null or empty input
        /// leaves everything unchanged.
        /// </summary>
        public void ParseMany(string xml)
        {            
            if (xml == null)
            {
                return;
            }
            if (xml == "")
            {
                // Just a reload request, and we have nothing to display
                return;
            }

            try
            {
                // Build beginning of document
                LogElementsType logs = new LogElementsType();
                // A document that fails to parse here throws into the catch below, so none of its
                // elements are added.
                logs.FromXml(xml);

                if (logs.LogElementCol == null)
                {
                    return;
                }

                // Any composite left open by earlier input is discarded, so a new document starts
                // with no open composite.
                composite = null;
                List<LogElementBase_VM> tobeadded = new List<LogElementBase_VM>();
                foreach (LogElementType element in logs.LogElementCol)
                {
                    // Each element has its own catch in ParseOne, so one bad element does not stop
                    // the rest.
                    ParseOne(element, ref tobeadded, false);
                }
                LogEventNotification.Notify(tobeadded, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Routes one element: comments, instructor feedback (also used for fast-forward entries)
        /// and parameter items are added directly, while other items join the open composite or are
        /// added and may open one. changes receives the resulting item.
        /// </summary>
        public void ParseOne(LogElementType element, ref List<LogElementBase_VM> changes, bool addToItemsList = true)
        {
            if (element == null)
            {
                return;
            }
            try
            {
                // Parse the log item and add to list
                LogElementBase_VM item = Parse(element);
                LogElementBase_VM vm = null;
                // Parse returns null for element kinds it does not handle; those are dropped.
                if (item != null)
                {
                    // These kinds never join a composite, even while one is open.
                    if (item is LogElementComment_VM)
                    {
                        vm = AddItem(item, addToItemsList);
                    }
                    else if (item is LogElementInstructorFeedback_VM)
                    {
                        vm = AddItem(item, addToItemsList);
                    }
                    else if (item is LogElementParameters_VM)
                    {
                        vm = AddItem(item, addToItemsList);
                    }
                    else
                    {
                        // Example: composite start C for event X, then drug D, then event E with
                        // event id X. C is added and opened; D becomes a sub item and changes gets
                        // C; E becomes C's base, C takes E's text and C is closed.
                        if (composite != null)
                        {
                            // The closing event is stored only as the composite base and in
                            // _idList, never in _allItems.
                            if (item is LogElementEvent_VM && (item as LogElementEvent_VM).EventId == composite.EventId)
                            {
                                composite.CompositeBaseVM = item;
                                composite.Text = item.Text;
                                composite = null;
                                _idList[item.Id] = item;
                            }
                            else
                            {
                                // Any other item, including another composite start, is nested
                                // under the open composite instead of opening its own.
                                composite.AddSubItem(item);
                                _idList[item.Id] = item;
                            }
                        }
                        else
                        {
                            // With no open composite, AddItem either adds the item or merges it
                            // into the stored one.
                            vm = AddItem(item, addToItemsList);
                        }
                        // A composite returned by AddItem, new or merged, becomes the open
                        // composite that collects the following items.
                        if (vm is LogElementComposite_VM)
                        {
                            composite = vm as LogElementComposite_VM;
                        }
                    }
                    // When the item went into a composite, vm is null and the open composite is
                    // reported instead; after a closing event the composite is already cleared, so
                    // nothing is reported.
                    if (vm != null)
                    {
                        changes.Add(vm);
                    }
                    else if (composite != null)
                    {
                        changes.Add(composite);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Builds the view model for the element's chosen kind, then sets timestamp, level, id,
        /// visibility and the source element on it; unknown kinds give null.
        /// </summary>
        private LogElementBase_VM Parse(LogElementType element)
        {
            LogElementBase_VM vm = null;

            switch (element.LogItem.ChoiceSelectedElement)
            {
                case "InitialParameterValues":
                    {
                        vm = ParseParameters(element.LogItem.InitialParameterValues, "EVENTLOG_INITIAL_PARAMETER_VALUES");
                        break;
                    }

                case "FinalParameterValues":
                    {
                        vm = ParseParameters(element.LogItem.FinalParameterValues, "EVENTLOG_FINAL_PARAMETER_VALUES");
                        break;
                    }

                case "ParameterValues":
                    {
                        vm = Parse(element.LogItem.ParameterValues);
                        break;
                    }

                case "InitialUdvValues":
                    {
                        vm = ParesUdvValues(element.LogItem.InitialUdvValues, "EVENTLOG_INITIAL_UDV_VALUES");
                        break;
                    }

                case "FinalUdvValues":
                    {
                        vm = ParesUdvValues(element.LogItem.FinalUdvValues, "EVENTLOG_FINAL_UDV_VALUES");
                        break;
                    }

                case "Comment":
                    {
                        vm = Parse(element.LogItem.Comment);
                        break;
                    }

                case "InstructorFeedback":
                    {
                        vm = Parse(element.LogItem.InstructorFeedback);
                        break;
                    }

                case "CompositeEventStart":
                    {
                        vm = Parse(element.LogItem.CompositeEventStart);
                        break;
                    }

                case "event_":
                    {
                        vm = Parse(element.LogItem.event_);
                        break;
                    }

                case "DrugEvent":
                    {
                        vm = Parse(element.LogItem.DrugEvent);
                        break;
                    }

                case "FastForwardStop":
                    {
                        vm = Parse(element.LogItem.FastForwardStop);
                        break;
                    }

                case "FastForwardStart":
                    {
                        vm = Parse(element.LogItem.FastForwardStart);
                        break;
                    }
            }

            // Bind common properties
            if (vm != null)
            {
                // The timestamp is built as an offset from DateTime's zero value so it can be
                // formatted as a clock.
                System.DateTime time = new System.DateTime();
                time = time.AddMilliseconds(element.When_msec);
                vm.TimestampMs = (int)element.When_msec;
                vm.Timestamp = time.ToString("m:ss");
                // Example: 75000 ms is shown as 1:15, and 3725000 ms exceeds the hour limit and is
                // shown as 1:02:05.
                if (element.When_msec > (1000 * 60 * 60) /* 60 minutes */)
                {
                    vm.Timestamp = time.ToString("H:mm:ss");
                }

                vm.Level = element.Level;
                vm.Id = element.Id;
                // Visibility uses the same rule as UpdateLogFilter, with level 999 when the
                // element has no valid level.
                vm.ShowInLog = UnifiedTools.LogFilterManager.Get().IsLogItemShown(element.LogItem.ChoiceSelectedElement, element.IsValidLevel ? element.Level : 999);
                // The stored element lets LanguageUpdated rebuild the item later.
                vm.LogElementType = element;
            }
            return vm;
        }

        /// <summary>
        /// Builds feedback text from the feedback key and its arguments.
        /// </summary>
        private LogElementBase_VM Parse(InstructorFeedbackType item)
        {
            LogElementInstructorFeedback_VM vm = new LogElementInstructorFeedback_VM();
            string resValue = "";
            Dictionary<string, string> args = new Dictionary<string, string>();
            if (item.Arguments != null)
            {
                foreach (NameValueType arg in item.Arguments.NameValueCol)
                {
                    // A repeated argument name overwrites the earlier value.
                    args[arg.Name] = arg.Value;
                }
            }
            LogTranslator.TranslateInstructorFeedback(item.Feedback.PrimitiveValue, args, ref resValue);

            // This comparison is case-sensitive; a bookmark replaces the translated text with its
            // own resource and becomes a non-gradeable video bookmark.
            if (item.Feedback.PrimitiveValue == "BOOKMARK")
            {
                LogTranslator.Translate("InstructorFeedback_BOOKMARK", null, out resValue);
                // Special video bookmark icon
                vm.Image = "/FensaRel;component/Resources/marker_bookmark.png";
                vm.IsVideoBookmark = true;
                vm.IsGradeable = false;
            }
            vm.Text = resValue;
            return vm;
        }

        /// <summary>
        /// Creates a composite whose text is replaced later by its base event's text when ParseOne
        /// closes it.
        /// </summary>
        private LogElementBase_VM Parse(CompositeEventStartType item)
        {
            LogElementComposite_VM vm = new LogElementComposite_VM();
            ParseGrades(vm, item as IGradeableLogItemType);
            // ParseOne closes the composite when an event with this event id arrives.
            vm.EventId = item.EventId;
            string resource = null;
            string translatation = "";
            // Passing a null resource translates by event id alone.
            LogTranslator.TranslateEvent(item.EventId, resource, out translatation);
            vm.Text = translatation;
            return vm;
        }

        /// <summary>
        /// Builds event text from its translated id and appends a single value when present.
        /// </summary>
        private LogElementBase_VM Parse(EventType item)
        {
            LogElementEvent_VM vm = new LogElementEvent_VM();
            ParseGrades(vm, item as IGradeableLogItemType);
            vm.IsNotInScenario = false;
            // The flag becomes true only when it is both present and set.
            if (item.IsValidNotInScenario && item.NotInScenario)
            {
                vm.IsNotInScenario = item.NotInScenario;
            }

            vm.EventId = item.EventId;
            vm.Alias = item.IsValidAlias ? item.Alias : null;
            // The alias, when present, selects the translation resource.
            string resource = item.IsValidAlias ? item.Alias : null;
            string translatation = "";
            LogTranslator.TranslateEvent(item.EventId, resource, out translatation);
            vm.Text = translatation;

            // Also handle event values
            string units = "";
            LogTranslator.TranslateEventValueUnit(item.EventId, out units);

            // Each value is translated, then temperature, CO2 and ICP alarm values are replaced by
            // a number converted to the profile's unit; a value that is not an invariant-culture
            // number throws and the item is dropped by ParseOne's catch.
            foreach (string value in item.EventValueCol)
            {
                string evValue = "";
                LogTranslator.TranslateEventValue(item.EventId, value, out evValue);
                if (item.EventId.Contains("Zalrevel.Event.Tperi alarm high limit") ||
                    item.EventId.Contains("Zalrevel.Event.Tperi alarm low limit") ||
                    item.EventId.Contains("Zalrevel.Event.Tblood alarm high limit") ||
                    item.EventId.Contains("Zalrevel.Event.Tblood alarm low limit"))
                {
                    // Must convert temperature
                    evValue = ProfileManager.get().ConvertTemperature(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetTemperatureUnitName();
                }
                else if (item.EventId.Contains("Zalrevel.Event.etCO2 alarm") || item.EventId.Contains("Zalrevel.Event.imCO2 alarm"))
                {
                    // Must convert CO2
                    evValue = ProfileManager.get().ConvertCO2(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetCO2UnitName();
                }
                else if (item.EventId.Contains("Zalrevel.Event.ICP alarm"))
                {
                    // Must convert icp
                    evValue = ProfileManager.get().ConvertICP(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetICPUnitName();
                }
                vm.AddValue(evValue);
            }

            // Example: text T with one value 5 becomes "T = 5"; an empty single value leaves the
            // text unchanged.
            if (vm.Values.Count == 1)
            {
                vm.SingleItem = true;
                if (vm.Values[0].Length > 0)
                {
                    vm.Text += " = " + vm.Values[0];
                }
            }
            return vm;
        }

        /// <summary>
        /// Marks the item gradeable only when the source type implements the grade interface,
        /// copies grades that are present, and builds the grade choice list.
        /// </summary>
        private void ParseGrades(LogElementBase_VM vm, IGradeableLogItemType item)
        {            
            if (item != null)
            {
                vm.IsGradeable = true;

                // Process grades
                if (item.IsValidStringGrade)
                {
                    vm.GradeString = item.StringGrade;
                }
                if (item.IsValidNumericGrade)
                {
                    vm.GradeValue = item.NumericGrade;
                }

                vm.GradeStringChoices.Clear();
                // The clear entry is offered only when a grade string is already set.
                if (vm.GradeString != null && vm.GradeString != "")
                {
                    vm.GradeStringChoices.Add(new KeyValuePair<string, string>(Properties.Resources.GradeChoices_Clear, ""));
                }
                // The current grade is left out of the choices. Example: grade B with scales A, B
                // and C gives clear, A, C.
                foreach (KeyValuePair<string, string> pair in SapsCommonResources.SessionResources.Get().CommentScales)
                {
                    if (pair.Key != vm.GradeString)
                    {
                        vm.GradeStringChoices.Add(pair);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a parameter change item, converting values for units and showing a translated
        /// mapped choice when the manikin's enum map maps a choice onto the raw value.
        /// </summary>
        private LogElementBase_VM Parse(ParameterValuesType item)
        {
            LogElementParameters_VM vm = new LogElementParameters_VM();
            ParseGrades(vm, item as IGradeableLogItemType);

            string rValue = "EVENTLOG_PARAMETER_VALUES_CHANGED";
            LogTranslator.TranslatePresentation(rValue, ref rValue);
            vm.Text = rValue;

            foreach (ParameterValueType paramValue in item.ParameterValueCol)
            {
                string paramid = paramValue.ParamId;
                LogTranslator.TranslateResponse(paramid, ref paramid);
                // The unit conversion uses the raw id, while the displayed name uses the
                // translated id from the line above.
                string value = TranslateAndConvertForUnits(paramValue.ParamId, paramValue.ParamValue);

                // Add mapped value, if applicable
                string fullParamName;
                // Map and choices are looked up for the current manikin; with no choices the
                // converted value is kept as it is.
                IEnumMap theEnumMap = ManikinCapabilitiesModel.get().GetEnumMap(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumFromString(paramValue.ParamId), out fullParamName, manikin);
                List<string> valueChoices = ManikinCapabilitiesModel.get().GetChoices(Zalrevel.ScenarioFileLib.Enumerations.AllResponsesEnumFromString(paramValue.ParamId), manikin, null);
                if (valueChoices != null)
                {
                    foreach (string choice in valueChoices)
                    {
                        // Only a choice that maps to the raw value and differs from it rewrites
                        // the value; if several match, the last one wins.
                        string mapped = theEnumMap.LookUp(choice);
                        if (mapped == paramValue.ParamValue && mapped != choice)
                        {
                            string mappingValue = "";
                            LogTranslator.TranslateResponseValue(paramValue.ParamId + "_Mapping", choice, false, ref mappingValue);
                            // Example: mapping text M for value 40 on an id ending in _Percent
                            // gives "M (40 %)".
                            string units = paramValue.ParamId.EndsWith("_Percent") ? " %" : "";
                            value = mappingValue + " (" + value + units + ")";
                        }
                    }
                }

                vm.AddParameter(paramid, value, paramValue.ParamId, paramValue.ParamValue);
            }
            // A single parameter is shown inline as "name = value".
            if (vm.Parameters.Count == 1)
            {
                vm.SingleItem = true;
                vm.Text = vm.Parameters[0].Item1 + " = " + vm.Parameters[0].Item2;
            }
            // Items with one or two parameters start expanded; three or more start collapsed.
            vm.IsOpen = vm.Parameters.Count <= 2;
            return vm;
        }

        /// <summary>
        /// Builds an initial or final parameter snapshot titled by the translated resource key; it
        /// is not graded, has no enum mapping and starts collapsed.
        /// </summary>
        private LogElementBase_VM ParseParameters(ParameterValuesType item, string text)
        {
            LogElementParameters_VM vm = new LogElementParameters_VM();
            LogTranslator.Translate(text, null, out text);
            vm.Text = text;
            vm.IsNotInScenario = false;

            foreach (ParameterValueType paramValue in item.ParameterValueCol)
            {
                string value = TranslateAndConvertForUnits(paramValue.ParamId, paramValue.ParamValue);
                string paramId = paramValue.ParamId;                
                LogTranslator.TranslateResponse(paramId, ref paramId);                
                vm.AddParameter(paramId, value, paramValue.ParamId, paramValue.ParamValue);
            }
            vm.IsOpen = false;
            return vm;
        }

        /// <summary>
        /// Builds an initial or final user-defined variable snapshot; ids and values are shown
        /// untranslated and the item starts collapsed.
        /// </summary>
        private LogElementBase_VM ParesUdvValues(UserDefinedVariablesType item, string text)
        {
            LogElementParameters_VM vm = new LogElementParameters_VM();
            LogTranslator.Translate(text, null, out text);
            vm.Text = text;
            vm.IsNotInScenario = false;

            foreach (UserDefinedVariableType paramValue in item.UDVCol)
            {                
                vm.AddParameter(paramValue.Id, paramValue.Value, paramValue.Id, paramValue.Value);
            }
            vm.IsOpen = false;
            return vm;
        }

        /// <summary>
        /// Builds comment text from the message key and its arguments, lists translatable
        /// arguments, and derives a grade from correctness when no numeric grade is given.
        /// </summary>
        private LogElementBase_VM Parse(CommentType item)
        {
            LogElementComment_VM vm = new LogElementComment_VM();
            ParseGrades(vm, item as IGradeableLogItemType);

            // Parse text
            string text;
            Dictionary<string, string> args = new Dictionary<string, string>();
            if (item.Arguments != null)
            {
                foreach (NameValueType arg in item.Arguments.NameValueCol)
                {
                    args[arg.Name] = arg.Value;
                }
            }
            // Arguments are substituted while translating the message.
            LogTranslator.TranslateSessionWithArgs(item.Message.PrimitiveValue, args, out text);
            
            if (item.Arguments != null)
            {
                foreach (NameValueType arg in item.Arguments.NameValueCol)
                {
                    string argValue = arg.Value;
                    LogTranslator.TranslateSession(argValue, out argValue);

                    // An argument is listed only if a translation exists for its name key,
                    // detected by the translation differing from the key.
                    string argName = "ARGUMENT_" + arg.Name;
                    string argNameTranslation;
                    LogTranslator.TranslateSession(argName, out argNameTranslation);
                    if (argName != argNameTranslation)
                    {
                        vm.Arguments.Add(new Tuple<string, string>(argNameTranslation, argValue));
                    }
                }
            }

            vm.Text = text;
            vm.Correctness = CorrectnessEnum.Unset;
            if (item.IsValidCommentType)
            {
                vm.Correctness = item.CommentTypeA;
            }
            // Without a numeric grade, correctness sets the grade: correct gives 1, incorrect
            // gives -1, anything else 0. A numeric grade copied by ParseGrades is kept.
            if (!item.IsValidNumericGrade)
            {
                vm.IsGradeable = true;
                if (vm.Correctness == CorrectnessEnum.Correct)
                {
                    vm.GradeValue = 1;
                }
                else if (vm.Correctness == CorrectnessEnum.Incorrect)
                {
                    vm.GradeValue = -1;
                }
                else
                {
                    vm.GradeValue = 0;
                }
            }
            return vm;
        }

        /// <summary>
        /// Builds drug text from drug, route, dose, concentration, start state, cap total and alias
        /// through the formatted drug translation.
        /// </summary>
        private LogElementBase_VM Parse(DrugEventType item)
        {
            LogElementDrug_VM vm = new LogElementDrug_VM();
            ParseGrades(vm, item as IGradeableLogItemType);

            vm.DrugId = item.DrugId;
            vm.RouteId = item.RouteEnumId;
            vm.IsStartedValid = item.IsValidStarted;
            vm.IsCapTotalSecondsValid = item.IsValidCapTotalSeconds;
            vm.IsNotInScenario = false;
            if (item.IsValidNotInScenario && item.NotInScenario)
            {
                vm.IsNotInScenario = item.NotInScenario;
            }
            // A missing cap total is passed on as 0.
            if (item.IsValidCapTotalSeconds)
            {
                vm.CapTotal = item.CapTotalSeconds;
            }
            else
            {
                vm.CapTotal = 0;
            }
            // HasStarted is set only when the start flag is present; otherwise it keeps its
            // default.
            if (item.IsValidStarted)
            {
                if (item.Started)
                {
                    vm.HasStarted = true;
                }
                else
                {
                    vm.HasStarted = false;
                }
            }

            // Handle dose and unit
            string dose = "unspecified";
            if (item.IsValidDoseAndUnit)
            {
                dose = item.DoseAndUnit;
                // Example: "0.5 mg" becomes "0,5 mg" when the current culture uses a comma as
                // decimal separator.
                if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
                {
                    dose = dose.Replace(".", ","); 
                }
            }
            else if (item.IsValidDose_ISO)
            {
                // Used only without a dose-and-unit string; formatted with the current culture.
                dose = item.Dose_ISO.ToString();
            }

            // Assemble representative string
            string concentration = "";
            if (item.IsValidConcentrationAndUnit)
            {
                concentration = item.ConcentrationAndUnit;
                // Same separator rule as the dose; a missing concentration stays empty.
                if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
                {
                    concentration = concentration.Replace(".", ","); 
                }
            }

            string resvalue = "";
            string ua = null;
            if (item.IsValidAlias)
            {
                ua = item.Alias;
            }
            // The alias is passed only when present, otherwise null.
            LogTranslator.TranslateFormattedDrug(vm.DrugId, vm.RouteId, dose, concentration, vm.IsStartedValid, vm.HasStarted, vm.CapTotal, ua, ref resvalue);
            vm.Text = resvalue;

            return vm;
        }

        /// <summary>
        /// Fast-forward stop is shown as a fixed translated text using the feedback view model, so
        /// ParseOne adds it directly.
        /// </summary>
        private LogElementBase_VM Parse(FastForwardStopType item)
        {
            LogElementInstructorFeedback_VM vm = new LogElementInstructorFeedback_VM();
            string rValue = "FastForwardStopLogText";
            LogTranslator.Translate(rValue, null, out rValue);
            vm.Text = rValue;
            vm.IsNotInScenario = false;
            return vm;
        }

        /// <summary>
        /// Builds fast-forward start text from translated hour, minute and second formats, leaving
        /// out zero parts.
        /// </summary>
        private LogElementBase_VM Parse(FastForwardStartType item)
        {
            LogElementInstructorFeedback_VM vm = new LogElementInstructorFeedback_VM();

            string resFormat = "";
            // Example: 3725 seconds gives 1 hour, 2 minutes and 5 seconds.
            int hours = item.Seconds / 3600;
            int minutes = (item.Seconds - hours * 60 * 60) / 60;
            int seconds = item.Seconds - hours * 60 * 60 - minutes * 60;

            string hfmt = "";
            LogTranslator.Translate("FastForwardStartLogHoursFormatting", null, out hfmt);
            hfmt = string.Format(hfmt, hours) + " ";

            string mfmt = "";
            LogTranslator.Translate("FastForwardStartLogMinutesFormatting", null, out mfmt);
            mfmt = string.Format(mfmt, minutes) + " ";
            
            string sfmt = "";
            LogTranslator.Translate("FastForwardStartLogSecondsFormatting", null, out sfmt);
            sfmt = string.Format(sfmt, seconds) + " ";
            LogTranslator.Translate("FastForwardStartLogFormattingText", null, out resFormat);

            // Each non-zero part carries a trailing space; with 0 seconds the outer format
            // receives an empty string.
            resFormat = string.Format(resFormat, ((hours > 0 ? hfmt : "") + (minutes > 0 ? mfmt : "") + (seconds > 0 ? sfmt : "")));
            // Values of 65535 or more replace the text with the infinite resource.
            if (item.Seconds >= 65535)
            {
                LogTranslator.Translate("FastForwardStartInfiniteText", null, out resFormat);
            }
            vm.Text = resFormat;
            vm.IsNotInScenario = false;
            return vm;
        }

        /// <summary>
        /// Converts temperature, CO2 and ICP values to the profile's unit with its unit name; other
        /// values go through response value translation. Conversion parses the value as an
        /// invariant-culture number and throws if it is not one.
        /// </summary>
        private string TranslateAndConvertForUnits(string paramId, string value)
        {
            string translatedValue = value;
            // Ids are matched by substring, so any id containing these fragments is converted.
            if (paramId.Contains("Zalrevel.Response.Temp.TBlood") || paramId.Contains("Zalrevel.Response.Temp.TPeri"))
            {
                // Must convert temperature
                translatedValue = ProfileManager.get().ConvertTemperature(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetTemperatureUnitName();
            }
            else if (paramId.Contains("Zalrevel.Response.etCO2.Value") || paramId.Contains("Zalrevel.Response.inCO2.Value"))
            {
                // Must convert CO2
                translatedValue = ProfileManager.get().ConvertCO2(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetCO2UnitName();
            }
            else if (paramId.Contains("Zalrevel.Response.ICP"))
            {
                // Must convert ICP
                translatedValue = ProfileManager.get().ConvertICP(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)) + " " + ProfileManager.get().GetICPUnitName();
            }
            else
            {
                // The untranslated value is passed in and the result is written back to the same
                // variable.
                LogTranslator.TranslateResponseValue(paramId, translatedValue, false, ref translatedValue);
            }
            return translatedValue;
        }

        #endregion new for unified log
    }
}
