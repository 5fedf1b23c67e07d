/*
 * Builds and serves the data behind an events panel: a searchable library of standard and drug
 * events, the current scenario's event categories laid out in columns, and the running frame's
 * name, time and description. SetupParameters builds the static standard-event library once per
 * process and creates server mirror parameters. It attaches value listeners to them and fires most
 * listeners once by hand. EventsViewChanged fetches the events-view XML and hands it to the XML
 * property, whose setter reparses the categories and lays them out again in columns. It also marks
 * the search list dirty. That list is rebuilt lazily on read by merging the standard library with
 * the scenario's events. Clicks and triggers raise EventOccurred, which the constructor wires to
 * ReportEvent.
 */
using Lleap.Ui.Base.Tools;
using Zalrevel;
using System.Windows;
using ManikinCapabilitiesHelperCsNet;
using Zalrevel.ManikinCapabilitiesLib;
using System.Timers;
using System.Windows.Input;
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using NetClientLib;
using System.Collections.ObjectModel;
using FensaRel.Properties;
using System.Threading;
using System.Runtime.CompilerServices;
using ElteNoPublic.Tools;
using System.ComponentModel;
using NetParamLibCS;
using NetDataLib;
using SapsCommonResources;
using ObsaVex;
using System.Windows.Controls;
using NetCommonLib;
using EventType = Zalrevel.ScenarioFileLib.EventType;
using Log = ElteNoPublic.Tools.Log;

namespace FensaRel.EventViews
{
    /// <summary>
    /// Shared state to keep in mind: the static standardEvents and standardAliases dictionaries,
    /// the prevXml and _xml caches that decide whether a fetch or a parse is skipped, and the
    /// searchEventListNeedsUpdating flag that decides when the search list is rebuilt.
    /// </summary>
    public class EventsView_VM : Base_VM
    {
        /// <summary>
        /// One entry in the search list: an event together with its scenario category and
        /// subcategory, or nulls for a standard library event that is not in the current scenario.
        /// ToString returns text cached by UpdateSearchEventText, so the shown text only changes
        /// when that method runs again.
        /// </summary>
        public class SearchEvent
        {
            private Event_VM evnt;
            private Category_VM category;
            private SubCategory_VM subCategory;
            private ObservableCollection<Categories_VM> dynamicCategories;
            /// <summary>
            /// Category names longer than this are cut to the first 20 characters plus "...", so a
            /// 25-character name becomes 23 characters.
            /// </summary>
            private const int MaxCategoryNameLength = 20;

            /// <summary>
            /// Cached display text returned by ToString; rebuilt only by UpdateSearchEventText.
            /// </summary>
            private string tostring;

            public Event_VM Event { get { return evnt; } }
            public Category_VM Category { get { return category; } }
            public SubCategory_VM SubCategory { get { return subCategory; } }
            public ObservableCollection<Categories_VM> DynamicCategories { get { return dynamicCategories; } }

            /// <summary>
            /// Every standard library entry is built with all three location arguments null, which
            /// later marks it as "not in scenario" both here and in SelectedSearchEvent.
            /// </summary>
            public SearchEvent(Event_VM evnt, 
                               Category_VM category, 
                               SubCategory_VM subCategory, 
                               ObservableCollection<Categories_VM> dynamicCategories)
            {
                this.evnt = evnt;
                this.category = category;
                this.subCategory = subCategory;
                this.dynamicCategories = dynamicCategories;

                // Computes the display text immediately so ToString has a value from construction
                // on.
                UpdateSearchEventText();
            }
            /// <summary>
            /// Refreshes the event's translated EventText from the session resources and then
            /// rebuilds the cached display text. When a translation lookup fails, EventText keeps
            /// whatever value it already had.
            /// </summary>
            public void UpdateSearchEventText()
            {
                var resources = SessionResources.Get();
                if (Event != null)
                {
                    // Stop events also match this prefix, because "Zalrevel.Drug.Stop." begins
                    // with "Zalrevel.Drug."; the StopAdmin flag is what separates them.
                    if (Event.Id.StartsWith("Zalrevel.Drug."))//is drug event
                    {
                        if (Event.StopAdmin)//is stop drug
                        {
                            // Stop events carry the "Zalrevel.Drug.Stop." prefix, so stripping it
                            // and adding "Zalrevel.Drug." looks up the base drug's name.
                            string drugId = Event.Id.Substring("Zalrevel.Drug.Stop.".Length);

                            string drugTranslation;
                            if (resources.TranslateDrug("Zalrevel.Drug." + drugId, Event.Alias, out drugTranslation))
                            {
                                string stopTranslation = "";
                                // The stop description is appended in parentheses, so a drug
                                // translated as "A" is shown as "A (stop text)".
                                SessionResources.Get().TranslateDrug("Drug_StopInfusionDescription", null, out stopTranslation);

                                drugTranslation = drugTranslation + " (" + stopTranslation + ")";

                                Event.EventText = drugTranslation;
                            }
                        }
                        else
                        {
                            string translation;
                            if (resources.TranslateDrug(Event.Id, Event.Alias, out translation))
                            {
                                Event.EventText = translation;
                            }
                        }
                    }
                    else
                    {
                        string eventText;

                        // Every other event is translated by its own id and alias.
                        if (Event != null && resources.TranslateEvent(Event.Id, Event.Alias, out eventText))
                        {
                            Event.EventText = eventText;
                        }
                    }
                }

                // Events outside the scenario get the not-in-scenario resource text as their
                // suffix, and that text is also subject to the length cut below.
                string categoryName = category != null ? category.DisplayName : Properties.Resources.NotInScenarioText;
                if(categoryName.Length > MaxCategoryNameLength)
                {
                    categoryName = categoryName.Substring(0, MaxCategoryNameLength) + "...";
                }

                // Scenario events show their category in brackets, e.g. "Event text [Airway]";
                // standard events show the suffix after a space and without brackets.
                if (category != null)
                {
                    tostring = evnt.EventText + " [" + categoryName + "]";
                }
                else
                {
                    tostring = evnt.EventText + " " + categoryName;
                }
            }
            public override string ToString()
            {
                return tostring;
            }
        }
        /// <summary>
        /// Resolved once, when the type is initialized, and shared by every parameter created
        /// below.
        /// </summary>
        private static string ParameterListName = SessionManager.GetApplicationParameterListName("CL");

        //create ParameterDocs
        private ParameterDocValue<int> eventsViewUpdatedDoc;
        /// <summary>
        /// Server mirror parameters created in SetupParameters. Each gets a value listener that
        /// copies its value into a bound property or, for the drug override, marks the search list
        /// dirty.
        /// </summary>
        private ParameterDocValue<string> frameNameDoc;
        private ParameterDocValue<int> frameTimeDoc;
        private ParameterDocValue<string> frameDescDoc;
        private ParameterDocValue<int> eventsViewTimeDoc;
        private ParameterDocValue<int> scenarioPhasesCount;
        private ParameterDocValue<string> drugNameOverride;

        /// <summary>
        /// Every raised event goes through ReportEvent, so TriggerEvent and clicks both may open a
        /// value dialog before anything is registered.
        /// </summary>
        public EventsView_VM()
        {
            EventOccurred += ReportEvent;
        }

        /// <summary>
        /// Reports a raised event to the simulator; a value event first asks for its value in its dialog
        /// and is reported only when that dialog is applied.
        /// </summary>
        private static void ReportEvent(Event_VM evnt)
        {
            ValueEvent_VM valueEvent = evnt as ValueEvent_VM;
            // Plain events (Type Event) and value events marked AutoSet skip the dialog and are
            // registered directly.
            if (valueEvent != null && valueEvent.Type != EventTypes.Event && !valueEvent.AutoSet)
            {
                // Result is cleared first so that a true left over from an earlier edit cannot let
                // this report through; only a Result of true after the command runs continues to
                // RegisterEvent.
                valueEvent.Result = null;
                valueEvent.EditValueCommand.Execute(null);
                if (valueEvent.Result != true)
                    return;
            }
            evnt.RegisterEvent();
        }

        /// <summary>
        /// Standard library event picked from the search that is shown to the user. Setting a
        /// non-null value starts the 3000 ms hide timer from zero, and setting null stops it.
        /// </summary>
        private SearchEvent _selectedStandardLibraryEvent;
        public SearchEvent SelectedStandardLibraryEvent
        {
            get
            {
                return _selectedStandardLibraryEvent;
            }
            set
            {
                _selectedStandardLibraryEvent = value;
                SetSelectedStandardLibraryEventTimer(_selectedStandardLibraryEvent != null);

                NotifyPropertyChanged(() => SelectedStandardLibraryEvent);
            }
        }
        public string StandardEventText => Properties.Resources.StandardEventText;

        private System.Timers.Timer _hideSelectedStandardLibraryEventTimer;
        /// <summary>
        /// The timer is created on first use only. Each call stops it before optionally starting it
        /// again, so a new selection always gets the full interval rather than the remainder of the
        /// previous one.
        /// </summary>
        private void SetSelectedStandardLibraryEventTimer(bool start)
        {
            if(_hideSelectedStandardLibraryEventTimer == null)
            {
                _hideSelectedStandardLibraryEventTimer = new System.Timers.Timer();
                //this is so that the text disapear after a little while
                _hideSelectedStandardLibraryEventTimer.Elapsed += (o, e) =>
                {
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // If the shown event is still highlighted when it times out, focus
                            // goes back to the search box before the selection is cleared.
                            if (SelectedStandardLibraryEvent != null && SelectedStandardLibraryEvent.Event != null && SelectedStandardLibraryEvent.Event.IsHighlighted)
                            {
                                Messenger.Publish(EventSearchEnum.SearchFocus);//focus on searchbox
                            }

                            SelectedStandardLibraryEvent = null;
                        });
                    }
                    catch
                    { }
                };
                _hideSelectedStandardLibraryEventTimer.Interval = 3000;
            }

            _hideSelectedStandardLibraryEventTimer.Stop();
            if (start)
            {
                _hideSelectedStandardLibraryEventTimer.Start();
            }
        }

        /// <summary>
        /// Subscribed by the constructor with ReportEvent; TriggerEvent and EventClicked raise it.
        /// </summary>
        public event Action<Event_VM> EventOccurred;

        /// <summary>
        /// Builds the static standard library on the first call only, while standardEvents is
        /// empty, then creates the mirror parameters and loads the current values. The order
        /// matters: base.SetupParameters must run before the first EventsViewChanged call, as noted
        /// below. Failures inside the try block are reported to ClientWarningManager and do not
        /// stop the reporter-roles subscription at the end.
        /// </summary>
        public override void SetupParameters()
        {
            try
            {
                if (standardEvents.Count == 0)
                {
                    foreach (AnyViewItemType eventtype in EventLibraryManager.Get().StandardEventTypeList)
                    {
                        // Composite items flagged to show as simple get a synthetic plain
                        // EventType carrying the composite's id before parsing.
                        if (eventtype.CompositeViewItem != null
                           && eventtype.CompositeViewItem.IsValidShowAsSimple && eventtype.CompositeViewItem.ShowAsSimple)
                        {
                            EventType type = new EventType();
                            type.Id = eventtype.CompositeViewItem.Id;
                            eventtype.event_ = type;
                        }

                        Event_VM evnt = ValueEventFactory.ParseAnyViewItem(eventtype);

                        // Entries are keyed by event id, so a later item with the same id replaces
                        // an earlier one.
                        standardEvents[evnt.Id] = new SearchEvent(evnt, null, null, null);

                        try
                        {
                            // Bool events are checked first; an enum unset event is added only
                            // when there is no bool unset event. Each unset event becomes a plain
                            // event of type "event_" in the library.
                            if (eventtype.BoolEvent != null && eventtype.BoolEvent.UnsetEvent != null)
                            {
                                Event_VM unsetEvent = new Event_VM();
                                unsetEvent.Id = eventtype.BoolEvent.UnsetEvent.Id;
                                unsetEvent.EventType = "event_";

                                standardEvents[unsetEvent.Id] = new SearchEvent(unsetEvent, null, null, null);
                            }
                            else if (eventtype.EnumEvent != null && eventtype.EnumEvent.UnsetEvent != null)
                            {
                                Event_VM unsetEvent = new Event_VM();
                                unsetEvent.Id = eventtype.EnumEvent.UnsetEvent.Id;
                                unsetEvent.EventType = "event_";

                                standardEvents[unsetEvent.Id] = new SearchEvent(unsetEvent, null, null, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.ToString());
                        }
                    }

                    foreach (var drug in DrugManager.get().AllDrugs.getDrugs())
                    {
                        if (drug == null)
                        {
                            continue;
                        }

                        try
                        {
                            DrugEventType drugevent = new DrugEventType();
                            drugevent.Id = "Zalrevel.Drug." + drug.getIdAsString();

                            // drugConcentrations receives every concentration and feeds the admin
                            // routes. baseDrugConcentrations keeps only intravenous and
                            // intramuscular ones and is used only to decide whether a stop event
                            // is created.
                            List<Concentration> baseDrugConcentrations = new List<Concentration>();
                            List<Concentration> drugConcentrations = new List<Concentration>();
                            foreach (Concentration type in drug.getConcentrations())
                            {
                                drugConcentrations.Add(type);

                                if (type.getRoute() == NetCommonLib.AdminType.INTRAVENOUS ||
                                    type.getRoute() == NetCommonLib.AdminType.INTRAMUSCULARLY)
                                {
                                    baseDrugConcentrations.Add(type);
                                }
                            }

                            addDrugAdminsToDrug(drug, drugevent, drugConcentrations);

                            // Marks the admin whose route matches the drug's default concentration
                            // as preselected, and gives it the plain drug name. This replaces the
                            // "name, route" text that addDrugAdminsToDrug set. Only the first
                            // match is used.
                            string defaultRoute = drug.getDefaultConcentration().getRoute().ToString();
                            foreach (DrugAdminType admin in drugevent.DrugAdminCol)
                            {
                                if(admin.RouteEnumId == defaultRoute)
                                {
                                    admin.PreselectInView = true;
                                    admin.VSIITmpDisplayName = string.Format("{0}", drug.getName());
                                    break;
                                }
                            }

                            var drugEvent_VM = new ValueEvent_Drug_VM(drugevent);
                            // An empty drug name gives a null alias.
                            drugEvent_VM.Alias = drug.getName().Length > 0 ? drug.getName() : null;
                            drugEvent_VM.Drug = "Zalrevel.Drug." + drug.getIdAsString();
                            drugEvent_VM.EventType = "DrugEvent"; //not same as DrugEventType
                            drugEvent_VM.StopAdmin = false;
                            // Only the start event allows reporting without a value; the stop
                            // event built below does not set this.
                            drugEvent_VM.AllowReportWithoutValue = true;
                            standardEvents[drugEvent_VM.Id] = new SearchEvent(drugEvent_VM, null, null, null);

                            // A stop event is added only for drugs with an intravenous or
                            // intramuscular concentration; its id and Drug both carry the
                            // "Zalrevel.Drug.Stop." prefix, which UpdateSearchEventText relies on.
                            if (baseDrugConcentrations.Count > 0)
                            {
                                //since stop admins are no longer part of the drug event will they not be stored in the EventLibrary that we can rely on
                                //so will we create them here in clientside.

                                drugEvent_VM = new ValueEvent_Drug_VM(drugevent);
                                // The stop event is a second view model built from the same
                                // DrugEventType. Its id is derived from the start event's id, e.g.
                                // "Zalrevel.Drug.A" loses the "Zalrevel.Drug." prefix to give "A",
                                // and becomes "Zalrevel.Drug.Stop.A".
                                drugEvent_VM.Alias = drug.getName().Length > 0 ? drug.getName() : null;
                                drugEvent_VM.EventType = "DrugEvent"; //not same as DrugEventType
                                drugEvent_VM.StopAdmin = true;
                                string drugName = drugEvent_VM.Id.Substring("Zalrevel.Drug.".Length);
                                drugEvent_VM.Id = "Zalrevel.Drug.Stop." + drugName;
                                drugEvent_VM.Drug = "Zalrevel.Drug.Stop." + drugName;
                                standardEvents[drugEvent_VM.Id] = new SearchEvent(drugEvent_VM, null, null, null);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex.ToString());
                        }
                    }
                }

                base.SetupParameters(); //allow base to create parameters.. //it will fail when trying to find a value parameter thats not findable.. which we dont know if exist..

                var parameterMaker = ParameterMaker.sGet();

                // Each mirror parameter is cast to its value type and used only when not null.
                eventsViewUpdatedDoc = (ParameterDocValue<int>)(parameterMaker.createServerMirrorParameter(ParameterListName, "Updating_EventsView",
                                                                                                                              NetClientLibSapsParameterKeys.EVENT_VIEW_UPDATED_PARAMETER_SCOPE));
                if (eventsViewUpdatedDoc != null)
                {
                    // The hand-made call below passes a null sender, which bypasses the -1 guard
                    // in EventsViewChanged, so the initial load always fetches the XML.
                    eventsViewUpdatedDoc.AddValueListener(EventsViewChanged);

                    //fire once to load eventsview into ViewModel - must be after parsings of Base has been done
                    EventsViewChanged(null, null);
                }

                // Frame name, time, description and phase count each get a listener plus one
                // immediate call, so the bound properties hold current values before the first
                // change arrives.
                frameNameDoc = (ParameterDocValue<string>)(parameterMaker.createServerMirrorParameter(ParameterListName,
                                                                                                      "frameName",
                                                                                                      NetClientLibSapsParameterKeys.FRAME_NAME_PARAMETER_SCOPE));
                if (frameNameDoc != null)
                {
                    frameNameDoc.AddValueListener(FrameNameChanged);
                    FrameNameChanged(null, null);
                }

                frameTimeDoc = (ParameterDocValue<int>)(parameterMaker.createServerMirrorParameter(ParameterListName, 
                                                                                                   "frameTime",
                                                                                                   NetClientLibSapsParameterKeys.FRAME_TIME_PARAMETER_SCOPE));
                if (frameTimeDoc != null)
                {
                    frameTimeDoc.AddValueListener(FrameTimeChanged);
                    FrameTimeChanged(null, null);
                }

                frameDescDoc = (ParameterDocValue<string>)(parameterMaker.createServerMirrorParameter(ParameterListName, "FrameDescription",
                                                                                                         NetClientLibSapsParameterKeys.FRAME_DESCRIPTION_PARAMETER_SCOPE));
                if (frameDescDoc != null)
                {
                    frameDescDoc.AddValueListener(FrameDescriptionChanged);
                    FrameDescriptionChanged(null, null);
                }
 
                scenarioPhasesCount = (ParameterDocValue<int>)(parameterMaker.createServerMirrorParameter(ParameterListName,
                                                                                                           "ScenarioPhasesCount",
                                                                                                           NetClientLibSapsParameterKeys.SCENARIO_PHASES_COUNT_PARAMETER_SCOPE));
                if (scenarioPhasesCount != null)
                {
                    scenarioPhasesCount.AddValueListener(ScenarioPhasesCountChanged);
                    ScenarioPhasesCountChanged(null, null);
                }
 
                // Unlike the parameters above, these two are created only while still null, so a
                // repeated SetupParameters call does not attach a second listener to them.
                if(eventsViewTimeDoc == null)
                {
                    eventsViewTimeDoc = (ParameterDocValue<int>)(parameterMaker.createServerMirrorParameter(ParameterListName,
                                                                                                            "MainScenarioEventsViewTime",
                                                                                                            NetClientLibSapsParameterKeys.EVENTS_VIEW_TIME_PARAMETER_SCOPE));
                    eventsViewTimeDoc.AddValueListener(EventsViewTimeChanged);
                }

                if (drugNameOverride == null)
                {
                    drugNameOverride = (ParameterDocValue<string>)(parameterMaker.createServerMirrorParameter(ParameterListName,
                                                                                                              "SAPS_DrugNameOverride",
                                                                                                              NetClientLibSapsParameterKeys.DRUG_EVENT_OVERRIDES_PARAMETER_SCOPE));
                    drugNameOverride.AddValueListener(DrugNameOverrideChanged);
                }

                // Pushes the current events-view time into the categories loaded by the first
                // EventsViewChanged call.
                EventsViewTimeChanged(null, null); //fire when parameters are set
            }
            catch (System.Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }

            // Subscribed after the try block, so role changes trigger reloads even if parameter
            // setup failed.
            SessionManager.get().ReporterRolesUpdated += ReporterRolesChanged;
        }

        /// <summary>
        /// Fills drugEvent.DrugAdminCol with one admin per route name, reusing an existing admin
        /// when the route is already present. Two concentrations with the same route therefore
        /// share one admin, and the later one overwrites its concentration and dose settings. An
        /// empty list leaves the collection untouched.
        /// </summary>
        private static void addDrugAdminsToDrug(ObsaVex.Drug drug, DrugEventType drugEvent, List<Concentration> concentrations)
        {
            if (concentrations.Count == 0)
            {
                return;
            }

            foreach (Concentration type in concentrations)
            {
                string adminname = type.getRoute().ToString();
                DrugAdminType admin = null;
                foreach (DrugAdminType tempAdmin in drugEvent.DrugAdminCol)
                {
                    if (tempAdmin.RouteEnumId == adminname)
                    {
                        admin = tempAdmin;
                        break;
                    }
                }
                if (admin == null)
                {
                    admin = new DrugAdminType
                    {
                        RouteEnumId = adminname
                    };
                    drugEvent.DrugAdminCol.Add(admin);
                }

                if (type != null)
                {
                    admin.Concentration = new DrugConcentrationType
                    {
                        ConcentrationValue = type.getValue(),
                        DividendUnit = type.getConcentrationUnitDividend(),
                        DivisorUnit = type.getConcentrationUnitDivisor()
                    };

                    // A concentration unit with a dividend but no divisor gets "dose" as divisor,
                    // so a bare "mg" reads as "mg/dose".
                    if (!string.IsNullOrEmpty(admin.Concentration.DividendUnit)
                        && string.IsNullOrEmpty(admin.Concentration.DivisorUnit))
                    {
                        admin.Concentration.DivisorUnit = "dose";
                    }

                    AdminType route = type.getRoute();
                    // Intravenous and intramuscular routes are treated as infusions: they get an
                    // infusion rate unit and may only be adjusted by rate.
                    bool intAdmin = route == AdminType.INTRAVENOUS || route == AdminType.INTRAMUSCULARLY;
                    
                    double defaultDose = type.getDefaultDose();
                    // MinValue takes the dose increment, and the limits are widened below so the
                    // default always lies inside them.
                    admin.DoseOrRate = new DrugDoseOrRateType
                    {
                        DefaultValue = defaultDose,
                        MaxValue = type.getMaxDose(),
                        MinValue = type.getDoseIncrement(),
                        DisplayDecimals = (double)type.getDoseDecimals()
                    };
                    
                    // For example, default 5 with max 2 raises max to 5, and default 5 with
                    // increment 10 lowers min to 5.
                    if (admin.DoseOrRate.MaxValue < defaultDose)
                    {
                        admin.DoseOrRate.MaxValue = defaultDose;
                    }

                    if (admin.DoseOrRate.MinValue > defaultDose)
                    {
                        admin.DoseOrRate.MinValue = defaultDose;
                    }

                    if (intAdmin)
                    {
                        Unit unit = type.getRateUnit();
                        // The infusion rate unit is the divisor part of the concentration's rate
                        // unit elements.
                        admin.DoseOrRate.InfusionRateUnit = Concentration.divisor(unit.elements).ToString();

                        UnitValue test = new UnitValue(defaultDose, unit);
                    }
                    else
                    {
                        UnitValue test = new UnitValue(defaultDose, type.getRateUnit());
                    }

                    // Cleared first so rerunning for a shared route does not add duplicate
                    // entries. Non-infusion routes allow Dose and Rate; infusion routes allow Rate
                    // only.
                    admin.AllowAdjustingCol.Clear();
                    if (!intAdmin)
                    {
                        admin.AllowAdjustingCol.Add(DoseAdjustEnum.Dose);
                    }
                    admin.AllowAdjustingCol.Add(DoseAdjustEnum.Rate);

                    admin.DoseOrRate.ConversionFactorToISO = type.getConversionFactorToISO();

                }
                // A NaN conversion factor is stored as 0.
                if(double.IsNaN(admin.DoseOrRate.ConversionFactorToISO))
                {
                    admin.DoseOrRate.ConversionFactorToISO = 0;
                }
                // Display name "drug name, route name"; for the default route it is replaced with
                // the plain name in SetupParameters.
                admin.VSIITmpDisplayName = string.Format("{0}, {1}", drug.getName(), DrugManager.get().AllDrugs.getRouteName(type.getRoute()));
            }
        }

        //sent to server when gui is loaded
        protected void FrameNameChanged(object sender, EventArgs args)
        {
            if (frameNameDoc != null)
            {
                try
                {
                    string translated;
                    // The frame name from the server is passed through the session translation
                    // before it is shown.
                    SessionResources.Get().TranslateSession(frameNameDoc.paramValue, out translated);

                    FrameName = translated;
                }
                catch (Exception ex)
                {
                    ClientWarningManager.get().reportException(ex);
                }
            }
        }

        //sent to server when gui is loaded
        protected void FrameTimeChanged(object sender, EventArgs args)
        {
            try
            {
                // The parameter holds seconds. Under one hour it is shown as m:ss, so 75 gives
                // "1:15"; otherwise h:mm:ss, so 3725 gives "1:02:05".
                TimeSpan ts = TimeSpan.FromSeconds(frameTimeDoc.paramValue);
                if (ts.Hours == 0)
                {
                    FrameTime = ts.ToString(@"m\:ss");
                }
                else
                {
                    FrameTime = ts.ToString(@"h\:mm\:ss");
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        //sent to server when gui is loaded
        protected void FrameDescriptionChanged(object sender, EventArgs args)
        {
            try
            {
                FrameDescription = frameDescDoc.paramValue;
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        //sent to server when gui is loaded
        protected void ScenarioPhasesCountChanged(object server, EventArgs args)
        {
            // The phase name is shown only when the scenario has more than one phase; a count of 0
            // or 1 hides it.
            ShowPhaseName = scenarioPhasesCount.paramValue > 1;
        }

        /// <summary>
        /// Last XML that was loaded and parsed. A new fetch equal to it is skipped; ReloadEvents
        /// and LanguageUpdated reset it to force a reload.
        /// </summary>
        private string prevXml = string.Empty;
        protected void EventsViewChanged(object sender, EventArgs args) //signal sent from server when mainScenarioPlayerControl succefully created last return string
        {
            // Nothing is fetched while reporter roles are pending. ReporterRolesChanged calls
            // ReloadEvents once roles arrive, so the view still loads then.
            if (SessionManager.get().IsWaitingForReporterRoles)
            {
                return;
            }

            string xml = string.Empty;
            if (eventsViewUpdatedDoc != null)
            {
                // Only listener calls (non-null sender) honour -1; direct calls with a null sender
                // always fetch.
                if (sender != null && eventsViewUpdatedDoc.paramValue == -1) //is sent when returning default value when manikin is not connected, so we must keep old xml
                {
                    return;
                }

                // The lock serializes fetch-and-parse when listener and direct calls overlap, so
                // two threads cannot load and parse at the same time.
                lock (eventsViewUpdatedDoc)
                {
                    xml = NetClientManager.sGet().getEventsViewAsXML(); // <-- this will take very long time and BLOCK
                    // An empty result keeps the current view, and an unchanged one skips both
                    // loading and parsing.
                    if (!String.IsNullOrEmpty(xml) && xml != prevXml)//no need to recreate if nothing has changed..
                    {
                        // first load all event, drugs e.t.c from manikin
                        EventLibraryManager.Get().LoadScenarioEvents(xml);

                        //convert all events from manikin to UI and saves them in the viewmodel
                        ParseEventViewChanged(xml);
                        // Recorded after loading and parsing, so the next identical XML is
                        // skipped.
                        prevXml = xml;
                    }
                }
            }
        }

        #region DistributedSimulation sync
        public void ReporterRolesChanged(System.Collections.Generic.List<uint> roles)
        {
            // A null role list does not trigger a reload.
            if (roles != null)
            {
                ReloadEvents();
            }
        }

        public void ReloadEvents()
        {
            // Clearing prevXml makes the next fetch count as changed even when the server returns
            // the same XML.
            prevXml = null;
            EventsViewChanged(null, null);
        }
        #endregion

        public void PrepareToClose()
        {
        }
        
        /// <summary>
        /// Assigning XML first runs the category reparse in the XML setter, which only happens when
        /// the value changed. The root element is then read for the phase header: the DisplayName
        /// child becomes PhaseName, and the ColorIndex attribute (default "0") becomes PhaseIndex.
        /// Parse errors are reported, not thrown.
        /// </summary>
        protected void ParseEventViewChanged(string xml) //parses incoming xml from simulator library
        {
            try
            {
                XML = xml;

                if (!string.IsNullOrEmpty(xml))
                {

                    XDocument eventView = XDocument.Parse(xml);
                    if (eventView != null)
                    {
                        XElement eventsViewElement = eventView.Root;
                        XElement displayNameElement = eventsViewElement.Element("DisplayName");

                        if (displayNameElement != null)
                        {
                            PhaseName = displayNameElement.Value;
                        }
                        string phaseSchema = "Standard";
                        XAttribute phaseSchemaAttribute = eventsViewElement.Attribute("ColorSchema");
                        if (phaseSchemaAttribute != null && !string.IsNullOrEmpty(phaseSchemaAttribute.Value))
                        {
                            phaseSchema = phaseSchemaAttribute.Value;

                        }
                        string phaseIndex = "0";
                        XAttribute phaseIndexAttribute = eventsViewElement.Attribute("ColorIndex");
                        if (phaseIndexAttribute != null && !string.IsNullOrEmpty(phaseIndexAttribute.Value))
                        {
                            phaseIndex = phaseIndexAttribute.Value;
                        }

                        int phase = 0;
                        // A ColorIndex that is not an integer leaves PhaseIndex and ShowPhaseName
                        // unchanged.
                        if (int.TryParse(phaseIndex, out phase))
                        {
                            PhaseIndex = phase;

                            // Recomputes phase-name visibility with the same more-than-one-phase
                            // rule as ScenarioPhasesCountChanged.
                            if (scenarioPhasesCount != null)
                            {
                                ShowPhaseName = scenarioPhasesCount.paramValue > 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }
        protected void EventsViewTimeChanged(object sender, EventArgs args)
        {
            try
            {
                // The new time is stored and passed to each category in the main list and in every
                // dynamic column. Errors from the category loops are swallowed, while an error
                // reading the parameter is reported.
                int time = eventsViewTimeDoc.paramValue;
                EventsViewTime = time;

                try
                {
                    foreach (Category_VM cat in categories.Categories)
                    {
                        cat.EventsViewTimeChanged(time);
                    }
                    foreach(Categories_VM category in DynamicCategoriesColumns)
                    {
                        foreach(Category_VM cat in category.Categories)
                        {
                            cat.EventsViewTimeChanged(time);
                        }
                    }
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }


        protected void DrugNameOverrideChanged(object sender, EventArgs args)
        {
            try
            {
                // Only marks the search list dirty; the overrides are applied on the next
                // SearchEventList read or UpdateSearchIfNeeded call.
                searchEventListNeedsUpdating = true;
            }
            catch (Exception ex)
            {
                ClientWarningManager.get().reportException(ex);
            }
        }

        /// <summary>
        /// Synchronized takes a lock on this instance for the whole call. Setting XML here also
        /// triggers the category reparse when the fetched text differs; without an events-view
        /// parameter XML becomes empty, which leaves the categories as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected string GetEventsViewAsXML() //gets eventviewxml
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

        /// <summary>
        /// Created in the signaled state and exposed through Idle.
        /// </summary>
        ManualResetEvent idle = new ManualResetEvent(true);
        public ManualResetEvent Idle
        {
            get
            {
                return idle;
            }
        }

        /// <summary>
        /// One categories object is reparsed in place for the whole lifetime. The dynamic columns
        /// hold its Category_VM objects rather than copies made here.
        /// </summary>
        Categories_VM categories = new Categories_VM();

        public Categories_VM Categories
        {
            get
            {
                return categories;
            }
        }

        private string _xml;
        /// <summary>
        /// The getter never returns null. The setter ignores an equal value and otherwise calls
        /// Parse with the previous and new XML before storing the new one, so categories.Parse can
        /// compare both.
        /// </summary>
        public string XML
        {
            get
            {
                if (_xml == null)
                {
                    _xml = "";
                }
                
                return _xml;
            }
            set
            {
                if (_xml == value)
                {
                    return;
                }

                Parse(_xml, value);

                _xml = value;

                NotifyPropertyChanged("XML");
            }
        }

        private string phaseName;
        /// <summary>
        /// Set only from ParseEventViewChanged, from the DisplayName element of the events-view
        /// XML.
        /// </summary>
        public string PhaseName
        {
            get
            {
                return phaseName;
            }
            private set
            {
                if (phaseName != value)
                {
                    phaseName = value;
                    NotifyPropertyChanged("PhaseName");
                }
            }
        }

        private int phaseIndex;
        /// <summary>
        /// Set only from the ColorIndex attribute; it stays 0 until a parsed index arrives.
        /// </summary>
        public int PhaseIndex
        {
            get
            {
                return phaseIndex;
            }
            private set
            {
                if (phaseIndex != value)
                {
                    phaseIndex = value;
                    NotifyPropertyChanged("PhaseIndex");
                }
            }
        }

        private bool showPhaseName;
        /// <summary>
        /// True only while the scenario reports more than one phase.
        /// </summary>
        public bool ShowPhaseName
        {
            get
            {
                return showPhaseName;
            }
            private set
            {
                if (showPhaseName != value)
                {
                    showPhaseName = value;
                    NotifyPropertyChanged("ShowPhaseName");
                }
            }
        }

        private bool isPaused;
        /// <summary>
        /// PauseText depends on this value, so both properties are notified together.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return isPaused;
            }
            set
            {
                if (isPaused != value)
                {
                    isPaused = value;
                    NotifyPropertyChanged("IsPaused");
                    NotifyPropertyChanged("PauseText");
                }
            }
        }

        private string frameName;
        public string FrameName
        {
            get
            {
                return frameName;
            }
            set
            {
                if (frameName != value)
                {
                    frameName = value;
                    NotifyPropertyChanged("FrameName");
                }
            }
        }

        private string frameTime = "0:00";
        /// <summary>
        /// Starts in the same m:ss format that FrameTimeChanged produces for times under one hour.
        /// </summary>
        public string FrameTime
        {
            get
            {
                return frameTime;
            }
            set
            {
                if (frameTime != value)
                {
                    frameTime = value;
                    NotifyPropertyChanged("FrameTime");
                }
            }
        }

        private string frameDesc = "";
        public string FrameDescription
        {
            get
            {
                return frameDesc;
            }
            set
            {
                if (frameDesc != value)
                {
                    frameDesc = value;
                    NotifyPropertyChanged("FrameDescription");
                }
            }
        }
        /// <summary>
        /// Empty when running, the pause resource text when paused.
        /// </summary>
        public string PauseText
        {
            get
            {
                if (IsPaused == false)
                {
                    return "";
                }

                return Properties.Resources.EventViewPauseText;
            }
        }

        /// <summary>
        /// Column view models rebuilt by SetDynamicColumns; each holds a slice of the categories
        /// from the single categories object.
        /// </summary>
        private ObservableCollection<Categories_VM> dynamicCategoriesColumns = new ObservableCollection<Categories_VM>();
        public ObservableCollection<Categories_VM> DynamicCategoriesColumns
        {
            get
            {
                return dynamicCategoriesColumns;
            }
        }

        private bool isDynamicView;
        public bool IsDynamicView
        {
            get
            {
                return isDynamicView;
            }
            set
            {
                if (isDynamicView != value)
                {
                    isDynamicView = value;
                    NotifyPropertyChanged(() => IsDynamicView);
                }
            }
        }

        /// <summary>
        /// Starts at one column and changes only in SetDynamicColumns; Parse reuses it to lay out
        /// again after each reparse.
        /// </summary>
        private int columnCount = 1;
        public int ColumnCount
        {
            get
            {
                return columnCount;
            }
        }

        /// <summary>
        /// Spreads the categories over cols columns, filling one column after another. It does
        /// nothing if the count is unchanged, unless force is set, which Parse uses after the
        /// categories change.
        /// </summary>
        public void SetDynamicColumns(int cols, bool force = false)
        {
            if (!force && dynamicCategoriesColumns.Count == cols)
            {
                return;
            }

            // Expanded states are collected by display name before the old columns are cleared. A
            // duplicate name keeps the state of the last category seen.
            Dictionary<string, bool> expanded = new Dictionary<string, bool>();
            foreach (Categories_VM column in dynamicCategoriesColumns)
            {
                foreach(Category_VM cat in column.Categories)
                {
                    string s = cat.DisplayName;

                    expanded.Remove(s);
                    expanded.Add(s, cat.Expanded);
                }
            }

            dynamicCategoriesColumns.Clear();
            for (int i = 0; i < cols; i++)
            {
                Categories_VM newcat = new Categories_VM();
                newcat.ColumnIndex = i;
                dynamicCategoriesColumns.Add(newcat);
            }

            var cats = categories.Categories;
            int ncats = cats.Count;
            // With 10 categories and 3 columns: numInRow = ceil(10/3) = 4 and normalrows = 10 -
            // 3*3 = 1. The first column takes 4 and the other two take 3 each, giving 10.
            int numInRow = (int)Math.Ceiling(((double)ncats) / cols);
            int normalrows = ncats - (numInRow - 1) * cols;
            int pos = 0;

            for (int x = 0; x < cols; x++)
            {
                int numInCol = x < normalrows ? numInRow : numInRow - 1;

                for (int y = 0; y < numInCol; y++)
                {
                    Category_VM cat = cats[pos];
                    // Numbers run from 1 across all columns in fill order.
                    cat.Number = pos + 1;

                    string s = cat.DisplayName;

                    bool expended;
                    // A category not seen in the old columns starts expanded.
                    if (!expanded.TryGetValue(s, out expended))
                    {
                        expended = true;
                    }

                    cat.Expanded = expended;

                    dynamicCategoriesColumns[x].Categories.Add(cat);

                    pos++;
                }
            }

            // Stored only after the layout, and ColumnCount is notified since it has no setter of
            // its own.
            columnCount = cols;

            NotifyPropertyChanged(() => ColumnCount);
        }

        /// <summary>
        /// Called from the XML setter. A null or empty new XML leaves the categories as they were.
        /// Otherwise the categories are reparsed with the docked state, laid out again with the
        /// current column count, and the search list is marked dirty.
        /// </summary>
        private void Parse(string origXML, string newXML)
        {
            if (newXML == "" || newXML == null)
            {
                return;
            }

            categories.Parse(origXML, newXML, IsDocked);
            SetDynamicColumns(columnCount, true);

            searchEventListNeedsUpdating = true;
            NotifyPropertyChanged("Categories");
        }

        /// <summary>
        /// Starts true so the first SearchEventList read builds the list.
        /// </summary>
        private bool searchEventListNeedsUpdating = true;
        /// <summary>
        /// Rebuilds searchEventList from the scenario's events plus the standard library entries
        /// whose ids are not in the scenario. Override aliases are applied to the standard entries,
        /// their text is refreshed, and the result is ordered by event id.
        /// </summary>
        private void SetSearchEventList(Categories_VM categories)
        {
            SortedDictionary<string, SearchEvent> res = new SortedDictionary<string, SearchEvent>();
            Dictionary<string, SearchEvent> scenarioEvents = new Dictionary<string, SearchEvent>();

            //add all events in scenario with information in last arg that it is in sceanrio
            foreach (Category_VM category in categories.Categories)
            {
                foreach (SubCategory_VM sub in category.SubCategories)
                {
                    if(sub == null)
                    {
                        continue;
                    }
                    foreach (Event_VM evnt in sub.Events)
                    {
                        // Highlight flags of scenario events are cleared on every rebuild.
                        evnt.IsHighlighted = false;
                        scenarioEvents[evnt.Id] = new SearchEvent(evnt, category, sub, dynamicCategoriesColumns);
                    }
                }

            }

            //add all standard events
            //put thisoutside of loop, so u just need todo it once
            var drugOverridesRaw = new Dictionary<string, string>();
            if (drugNameOverride != null && !string.IsNullOrEmpty(drugNameOverride.paramValue))
            {
                // The override text is a comma-separated list of id=alias pairs. For
                // "Zalrevel.Drug.A = Foo, X" the first item maps "Zalrevel.Drug.A" to "Foo" after
                // trimming, and " X" has no "=" and is skipped. For "a=b=c" only "b" is kept.
                string[] overrides = drugNameOverride.paramValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string o in overrides)
                {
                    if (o.Contains("="))
                    {
                        string[] parts = o.Split('=');
                        drugOverridesRaw[parts[0].Trim()] = parts[1].Trim();
                    }
                }
            }

            //since we have CB events with same Id, but different name for alias in scenario, we must handle scenario events first.
            //and then check if standardEvent Id with same value are in alias

            foreach (var item in standardEvents)
            {
                if (!scenarioEvents.ContainsKey(item.Key))
                {
                    // The static map records each standard event's alias the first time it is
                    // seen, before any override, and keeps it for the life of the process.
                    if (!standardAliases.ContainsKey(item.Key))
                    {
                        standardAliases[item.Key] = item.Value.Event.Alias;
                    }
                    if (drugOverridesRaw.ContainsKey(item.Value.Event.Id))
                    {
                        item.Value.Event.Alias = drugOverridesRaw[item.Value.Event.Id];
                    }
                    else
                    {
                        // Standard events without an override get their setup alias back, so an
                        // override that was removed stops applying on the next rebuild.
                        item.Value.Event.Alias = standardAliases[item.Key];
                    }
                    // Refreshed after the alias is set, because the translation lookup uses the
                    // alias.
                    item.Value.UpdateSearchEventText();

                    res[item.Key] = item.Value;
                }
            }

            foreach (var item in scenarioEvents)
            {
                // Scenario events are added to the sorted result after the standard ones; the
                // result is a SortedDictionary, so the final list is ordered by id with the
                // default string comparer.
                res[item.Key] = item.Value;
            }

            // The same collection instance is cleared and refilled, so views bound to it stay
            // attached.
            searchEventList.Clear();
            foreach (SearchEvent evnt in res.Values)
            {
                searchEventList.Add(evnt);
            }
        }

        private ObservableCollection<SearchEvent> searchEventList = new ObservableCollection<SearchEvent>();
        public ObservableCollection<SearchEvent> SearchEventList
        {
            get
            {
                // Built lazily on read whenever Parse or a drug override change has marked it
                // dirty.
                if (searchEventListNeedsUpdating)
                {
                    SetSearchEventList(categories);

                    searchEventListNeedsUpdating = false;
                }
                return searchEventList;
            }
        }

        /// <summary>
        /// Raised for every non-null search selection, whether or not the event is in the scenario.
        /// </summary>
        public event Action<SearchEvent> RequestBringEventIntoView; //will scroll to item and highlight it

        private SearchEvent selectedSearchEvent;
        /// <summary>
        /// The setter never keeps a non-null value; it is reset to null and then notified. A
        /// standard event without a category becomes SelectedStandardLibraryEvent, which starts the
        /// hide timer. A scenario event clears that selection instead.
        /// </summary>
        public SearchEvent SelectedSearchEvent
        {
            get
            {
                return selectedSearchEvent;
            }
            set
            {
                selectedSearchEvent = value;
                if (selectedSearchEvent != null)
                {
                    if (selectedSearchEvent.Category == null)
                    {
                        RequestBringEventIntoView?.Invoke(selectedSearchEvent);
                        SelectedStandardLibraryEvent = selectedSearchEvent;
                        selectedSearchEvent = null;
                    }
                    else
                    {
                        RequestBringEventIntoView?.Invoke(selectedSearchEvent);
                        selectedSearchEvent = null;
                        SelectedStandardLibraryEvent = null;
                    }
                }
                NotifyPropertyChanged(() => SelectedSearchEvent);
            }
        }
        public ICommand EventClick
        {
            get
            {
                // A new command instance is returned on each read.
                return new RelayCommand((object param) =>
                {
                    EventClicked(param);
                });
            }
        }

        //this is called when clicking on event in list, or when clicking on a search selected event... will later also be used to deligate editing events remotely..
        private void EventClicked(object param)
        {
            // The highlight state is read before raising, because it is cleared afterwards.
            // Nothing is raised for a non-event parameter or while DragBehavior.ClickEnabled is
            // false.
            Event_VM evnt = param as Event_VM;
            bool highlight = evnt != null && evnt.IsHighlighted;
            if (evnt != null && EventOccurred != null && DragBehavior.ClickEnabled)
            {
                EventOccurred(evnt);
                // A highlighted event came from the search, so focus returns to the search box and
                // the highlight is removed.
                if(highlight)
                {
                    Messenger.Publish(EventSearchEnum.SearchFocus);//focus on searchbox
                    evnt.IsHighlighted = false;
                }
            }
            // Clicking always clears the shown standard event, which also stops its hide timer.
            SelectedStandardLibraryEvent = null;
        }

        public event Action RequestClose;

        private void Close()
        {
            RequestClose?.Invoke();
        }

        /// <summary>
        /// Starts docked; the value is passed to categories.Parse on each reparse.
        /// </summary>
        private bool isDocked = true;
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Close();
                });
            }
        }

        public bool IsDocked
        {
            get
            {
                return isDocked;
            }
            set
            {
                if (isDocked == value)
                {
                    return;
                }
                isDocked = value;
                NotifyPropertyChanged(() => IsDocked);
            }
        }

        /// <summary>
        /// Only events in the current scenario categories are found.
        /// </summary>
        public bool TriggerEvent(string eventId)
        {
            // A successful trigger goes through EventOccurred and so through ReportEvent, which
            // may open a value dialog first.
            Event_VM evnt = FindEvent(eventId);
            if (evnt == null)
            {
                return false;
            }

            EventOccurred(evnt);
            return true;
        }
        /// <summary>
        /// Returns the first event with this id in category order, skipping null subcategories;
        /// null when none matches.
        /// </summary>
        public Event_VM FindEvent(string eventId)
        {
            foreach (Category_VM cat in categories.Categories)
            {
                foreach (SubCategory_VM sub in cat.SubCategories)
                {
                    if (sub == null) { continue; }
                    foreach (Event_VM evnt in sub.Events)
                    {
                        if (evnt.Id == eventId)
                        {
                            return evnt;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Filters by the DisplayName of category and subcategory with exact, case-sensitive
        /// comparison. A null argument means no filter at that level, so (null, null) returns every
        /// scenario event.
        /// </summary>
        public List<Event_VM> GetAllEvents(string categoryId, string subCategoryId)
        {
            List<Event_VM> res = new List<Event_VM>();
            foreach (Category_VM cat in categories.Categories)
            {
                if (categoryId == null || cat.DisplayName.Equals(categoryId))
                {
                    foreach (SubCategory_VM sub in cat.SubCategories)
                    {
                        if (sub != null && (subCategoryId == null || sub.DisplayName.Equals(subCategoryId)))
                        {
                            foreach (Event_VM evnt in sub.Events)
                            {
                                res.Add(evnt);
                            }
                        }
                    }
                }
            }

            return res;
        }
        /// <summary>
        /// Starts true; only notifies when the value actually changes.
        /// </summary>
        private bool isCustomEnabled = true;
        public bool IsCustomEnabled
        {
            get
            {
                return isCustomEnabled;
            }
            set
            {
                if (isCustomEnabled == value)
                {
                    return;
                }
                isCustomEnabled = value;
                NotifyPropertyChanged(() => IsCustomEnabled);
            }
        }

        /// <summary>
        /// Static, so every instance shares the library built by the first SetupParameters call,
        /// and the aliases recorded before overrides are kept for the life of the process.
        /// </summary>
        private static Dictionary<string, SearchEvent> standardEvents = new Dictionary<string, SearchEvent>();
        private static Dictionary<string, string> standardAliases = new Dictionary<string, string>();
        public void LanguageUpdated()
        {
            // Reading SearchEventList may rebuild the list first if it is dirty; every entry is
            // then translated again.
            foreach (SearchEvent evnt in SearchEventList)
            {
                evnt.UpdateSearchEventText();
            }

            //Refreash special eventviews
            FrameNameChanged(null, null);

            // Clearing both caches forces the next fetch to be loaded and the XML setter to
            // reparse, even if the server returns the same XML.
            prevXml = string.Empty;
            _xml = string.Empty;
            EventsViewChanged(null, null);
        }

        public void UpdateSearchIfNeeded()
        {
            // Same rebuild as the SearchEventList getter, for callers that only need the list
            // refreshed.
            if (searchEventListNeedsUpdating)
            {
                SetSearchEventList(categories);
                searchEventListNeedsUpdating = false;
            }
        }

        /// <summary>
        /// Sends the text as a comment message through Messenger.
        /// </summary>
        public void AddComment(string p)
        {
            Messenger.Publish(new AddCommentMessage {Comment = p});
        }
    }
}
