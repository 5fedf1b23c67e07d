/*
 * Holds one group of event view models built from a ViewItemsType, with a translated display name,
 * a color index and a list of events that the UI can bind to and watch for changes. The
 * constructor sets Index before it loads any events, because AddEvent reads Index to label each
 * event. Events with a positive HideWhenTimeInView_Seconds are also kept in countDownEvents,
 * sorted by that delay. When EventsViewTime changes, PropertyHasChanged drops the events whose
 * delay has passed. Other methods find events by Id or Key so they can remove them, update them or
 * set their counter.
 */
using Zalrevel.ScenarioFileLib;
using ElteNoPublic.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Tuple = System.Tuple;
using Translator = SapsCommonResources.Translator;

namespace FensaRel.EventViews
{
    public class SubCategory_VM : Base_VM
    {
        private string _alias;
        public string Alias
        {
            get { return this._alias; }
            set 
            {   
                this._alias = value;
                NotifyPropertyChanged("Alias");
            }
        }

        private int _colorIndex = -1;

        public int ColorIndex
        {
            get { return _colorIndex; }
            set
            {
                _colorIndex = value;
                this.NotifyPropertyChanged(() => ColorIndex);
            }
        }

        /// <summary>
        /// Pairs of hide delay and event, kept in ascending delay order so expired entries are
        /// always at the front; an event whose delay equals an existing one goes after it.
        /// </summary>
        private List<Tuple<uint, Event_VM>> countDownEvents = new List<Tuple<uint, Event_VM>>(); 

        public SubCategory_VM(ViewItemsType subCat, int subCatIndex)
        {
            SetupParameters();

            #region names

            if (subCat.DisplayName != null)
            {
                this.DisplayName = subCat.DisplayName.PrimitiveValue;
                this.rawDisplayName = DisplayName;
            }

            if (subCat.IsValidColorIndex)
            {
                this.ColorIndex = (int)subCat.ColorIndex;
            }

            #endregion

            #region events loading

            // Must be set before the loop: AddEvent gives code "C" to events added while Index is
            // 0 and "R" to all others.
            this.Index = subCatIndex;
            foreach (AnyViewItemType aEvent in subCat.ViewItemCol)
                AddEvent(aEvent);
            #endregion

            // The handler only acts on EventsViewTime changes, so notifications raised earlier in
            // the constructor have no effect.
            this.PropertyChanged += PropertyHasChanged;
        }

        /// <summary>
        /// Keeps the untranslated name, so each refresh translates from the source text and never
        /// from an earlier translation.
        /// </summary>
        protected string rawDisplayName = "";

        public void RefreshCategoryText()
        {
            var translatedDisplayName = "";
            SapsCommonResources.SessionResources.Get().Translate(rawDisplayName, null, out translatedDisplayName);
            // If the session lookup returns the text unchanged and the session language is not
            // English, the gettext-based translator is tried as a fallback.
            if (rawDisplayName == translatedDisplayName && SapsCommonResources.SessionResources.Get().GetSessionLanguage().TwoLetterISOLanguageName != "en")
            {
                translatedDisplayName = Translator.gettextTranslateSpecific(rawDisplayName, SapsCommonResources.SessionResources.Get().GetSessionLanguage(), false, true);
            }
            this.DisplayName = translatedDisplayName;
        }

        private void PropertyHasChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(this.EventsViewTime))
                return;
        
            // The list is sorted, so the loop stops at the first delay still in the future; for
            // example, with delays [3, 8] and EventsViewTime 5, only the 3-second event is
            // removed.
            while (this.countDownEvents.Count > 0 && this.countDownEvents[0].Item1 <= this.EventsViewTime)
            {
                this.Events.Remove(this.countDownEvents[0].Item2);
                this.countDownEvents.RemoveAt(0);
            }

            // Empty is only ever set to true, and only here.
            if (this.Events.Count == 0)
                this.Empty = true;

            // Countdown events that are still shown receive the new time.
            foreach (var aEvent in this.countDownEvents)
                aEvent.Item2.EventsViewTime = EventsViewTime;
        }

        private bool empty = false;
        public bool Empty
        {
            get { return this.empty; }
            private set 
            { 
                this.empty = value;
                this.NotifyPropertyChanged("Empty");
            }
        }

        private int index;
        public int Index
        {
            get { return this.index; }
            set
            {
                this.index = value;
                this.NotifyPropertyChanged("Index");
            }
        }

        private string displayName = "";
        public string DisplayName
        {
            get { return displayName; }
            set
            {
                this.displayName = value;
                this.NotifyPropertyChanged("DisplayName");
            }
        }

        private MTObservableCollection<Event_VM> events = new MTObservableCollection<Event_VM>();
        public MTObservableCollection<Event_VM> Events { get { return this.events; } }

        #region Recommanded

        public void AddEvent(AnyViewItemType aEvent)
        {
            try
            {
                // If parsing throws, the catch below logs the error and the event is neither
                // tracked nor added.
                Event_VM eVM = ValueEventFactory.ParseAnyViewItem(aEvent);
                if (this.Index == 0)
                {
                    string translated = "";
                    Resources.Resources.TranslatePresentation("Correct treatment", ref translated);
                    eVM.SubCategory = translated;
                    eVM.SubCategoryCode = "C";
                }
                else
                {
                    string translated = "";
                    Resources.Resources.TranslatePresentation("Related events", ref translated);
                    eVM.SubCategory = translated;
                    eVM.SubCategoryCode = "R";
                }

                if (eVM.HideWhenTimeInView_Seconds > 0)
                {
                    // Insertion sort: the new entry goes before the first entry with a strictly
                    // larger delay, or at the end if there is none; for example, adding 7 to [5,
                    // 10] gives [5, 7, 10].
                    if (this.countDownEvents.Count == 0)
                        this.countDownEvents.Add(new Tuple<uint, Event_VM>(eVM.HideWhenTimeInView_Seconds, eVM));
                    else
                    {
                        bool inserted = false;
                        for (int i = 0; i < this.countDownEvents.Count; i++)
                        {
                            if (this.countDownEvents[i].Item1 > eVM.HideWhenTimeInView_Seconds)
                            {
                                countDownEvents.Insert(i, new Tuple<uint, Event_VM>(eVM.HideWhenTimeInView_Seconds, eVM));
                                inserted = true;
                                break;
                            }
                        }
                        if (!inserted)
                            this.countDownEvents.Add(new Tuple<uint, Event_VM>(eVM.HideWhenTimeInView_Seconds, eVM));
                    }
                }

                // Every parsed event is added to Events, whether or not it has a countdown.
                this.events.Add(eVM);
            }
            catch (Exception ex)
            {
                NetDataLib.ClientWarningManager.@get().reportTrace("SubCategory_VM : " + ex + "\n" + ex.StackTrace);
            }
        }
        #endregion

        #region AnyEvent_Update
        /// <summary>
        /// Only one event should have "Id", but this method will go through all to verify if there is a match.
        /// If not, you have an error made elsewhere in the code.
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public bool RemoveEventById(string Id)
        {
            // Removes only the first event whose Id matches and returns false if none matches.
            bool ret = false;
            Event_VM eventVM = null;
            foreach (Event_VM e in this.events)
            {
                if (e.Id == Id)
                {
                    eventVM = e;
                    break;
                }
            }
            if (eventVM != null)
            {
                this.events.Remove(eventVM);
                ret = true;
            }
            return ret;

        }

        /// <summary>
        /// Only one event should have "Key", but this method will go through all to verify if there is a match.
        /// If not, you have an error made elsewhere in the code.
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public bool RemoveEventByKey(UInt32 Key)
        {
            // Same as RemoveEventById, but matches on Key.
            bool ret = false;
            Event_VM eventVM = null;
            foreach (Event_VM e in this.events)
            {
                if (e.Key == Key)
                {
                    eventVM = e;
                    break;
                }
            }
            if (eventVM != null)
            {
                this.events.Remove(eventVM);
                ret = true;
            }
            return ret;

        }

        public bool SetFromItem(string Id, List<AnyViewItemType> items)
        {
            bool ret = false;
            // Each matching event uses the next entry of items in turn, so with two matches
            // items[0] and items[1] are used; items needs at least as many entries as there are
            // matches.
            int i = 0;
            foreach (Event_VM e in this.events)
            {
                if (e.Id == Id)
                {
                    Event_VM eventVM = e;
                    // The parsed item is used only as a source of values; the existing instance is
                    // updated in place, so bindings to it stay valid.
                    Event_VM newEventVM = ValueEventFactory.ParseAnyViewItem(items[i]);
                    eventVM.UpdateValues(newEventVM);
                    ret = true;
                    i++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same as the Id overload, but matches on Key.
        /// </summary>
        public bool SetFromItem(UInt32 Key, List<AnyViewItemType> items)
        {
            bool ret = false;
            int i = 0;
            foreach (Event_VM e in this.events)
            {
                if (e.Key == Key)
                {
                    Event_VM eventVM = e;
                    Event_VM newEventVM = ValueEventFactory.ParseAnyViewItem(items[i]);
                    eventVM.UpdateValues(newEventVM);
                    ret = true;
                    i++;
                }
            }
            return ret;
        }


        #endregion

        #region EventCounter
        /// <summary>
        /// Only one event should have "Id", but this method will go through all to verify if there is a match.
        /// If not, you have an error made elsewhere in the code
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool SetCounter(string Id, int count)
        {
            bool ret = false;
            Event_VM eventVM = null;
            foreach (Event_VM e in this.events)
            {
                if (e.Id == Id)
                {
                    eventVM = e;
                    break;
                }
            }
            if (eventVM != null)
            {
                // Count is stored as text.
                eventVM.Count = count.ToString();
                ret = true;
            }
            return ret;
        }
        #endregion

        public void EventsViewTimeChanged(int val)
        {
            // The value is assigned to this object first and then copied to every event in the
            // loop below.
            this.EventsViewTime = val;
            lock (countDownEvents)
            {
                try
                {
                    // Any exception thrown in the loop is discarded, and the events after that
                    // point keep their old time.
                    foreach (var item in this.Events)
                    {
                        item.EventsViewTime = val;
                    }
                }
                catch { }
            }
        }
    }
}
