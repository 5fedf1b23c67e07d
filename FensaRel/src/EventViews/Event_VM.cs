/*
 * Holds the display and instructor state of one scenario event and raises a property-change
 * notification from its setters. ParseInstructorProperties fills the flags and colour from an
 * optional model element, UpdateValues copies state from another instance, and RefreshEventText
 * swaps EventText for a translation keyed by Id and Alias. Drug events take a separate lookup
 * path. Most setters notify on every assignment. BrowserMedia, VideoSoundMedia, IsHighlighted,
 * Checkable and Checked return early when the value is unchanged. ImageMedia, MediaHeight and
 * MediaWidth have no public setter, so they change only through their protected fields and raise
 * no notification.
 */
using System.Web;
using System.Xml.Serialization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using FensaRel.Controls;
using LiquidTechnologies.Runtime;
using Zalrevel.ScenarioFileLib;
using static Zalrevel.ScenarioFileLib.Enumerations;
using SapsCommonResources;

namespace FensaRel.EventViews
{
    #region GUI EventView objects
    /// <summary>
    /// View model for one scenario event: its text, category, colour, instructor flags and media.
    /// </summary>
    public class Event_VM : Base_VM
    {
        private string _id = ""; // "orgid:id" from SimulatorDefinition-file.xml
        private string _eventType = ""; // "event_", "value_", "value_command_", "value_command_free_text_"

        /// <summary>
        /// Plain auto-property with no notification. UpdateValues copies it along with the other
        /// state.
        /// </summary>
        public string Xml { get; set; }

        /// <summary>
        /// Copies the shared state from another event. For SubCategory and Critical it only raises
        /// change notifications; their values are not copied.
        /// </summary>
        public virtual void UpdateValues(Event_VM from)
        {
            // Count is a string, so a null left by ParseInstructorProperties for an absent count
            // is copied as null.
            Count = from.Count;
            Alias = from.Alias;

            AutoSet = from.AutoSet;
            AutoSetTo = from.AutoSetTo;
            CanAutoTrigger = from.CanAutoTrigger;
            EventInfo = from.EventInfo;
            // Only a notification is raised for EventsViewTime. No value is copied for it here.
            NotifyPropertyChanged("EventsViewTime");
            EventText = from.EventText;
            EventType = from.EventType;

            // Setting Id does not retranslate, so the EventText copied just above stays as it was.
            Id = from.Id;
            Key = from.Key;
            IsSelected = from.IsSelected;
            StopAdmin = from.StopAdmin;
            Checked = from.Checked;
            Checkable = from.Checkable;
            // The colour is copied as it is rather than derived again, so the copy shows the
            // source's colour even though Critical is not copied.
            ColorIndex = from.ColorIndex;
            NotifyPropertyChanged("SubCategory");
            NotifyPropertyChanged("Critical");
            Trigger = from.Trigger;
            Xml = from.Xml;
        }

        /// <summary>
        /// Id and Alias setters do not refresh the text themselves, so this must be called again
        /// after either changes.
        /// </summary>
        public virtual void RefreshEventText()
        {
            // Drug events are translated through the drug table, so the type check sends them
            // there first.
            if (this is ValueEvent_Drug_VM)
            {
                RefreshEventText_Drug();
                return;
            }
            string translation = "";
            SessionResources sr = SessionResources.Get();
            // The existing text is kept when there is no Id or no translation.
            if (Id != null && sr.TranslateEvent(Id, Alias, out translation))
                EventText = translation;
        }
        /// <summary>
        /// Reached from RefreshEventText for ValueEvent_Drug_VM instances. Because it is protected
        /// virtual, derived classes can also call or replace it.
        /// </summary>
        protected virtual void RefreshEventText_Drug()
        {
            string translation = "";
            SessionResources sr = SessionResources.Get();
            // Only a null Id skips the lookup. An empty Id is still passed to TranslateDrug.
            if (Id != null && sr.TranslateDrug(Id, Alias, out translation))
                EventText = translation;
        }

        /// <summary>
        /// Loads instructor flags from an optional element. A null element or a missing field
        /// resets that field to its default, so values from an earlier parse do not carry over.
        /// </summary>
        protected void ParseInstructorProperties(InstructorPropertiesType ip)
        {

            // Each optional field has an IsValid flag that marks whether it was present. Checking
            // ip first means a null element resets every field instead of throwing.
            if (ip != null && ip.IsValidEventInfo)
                EventInfo = ip.EventInfo;
            else
                EventInfo = null;

            // An absent count becomes null, not the empty string the field starts with.
            if (ip != null && ip.IsValidCount)
                Count = ip.Count.ToString();
            else
                Count = null;

            // An absent value resets to 0, the same as the field's initial value.
            if (ip != null && ip.IsValidHideWhenTimeInView_Seconds)
                HideWhenTimeInView_Seconds = ip.HideWhenTimeInView_Seconds;
            else
                HideWhenTimeInView_Seconds = 0;

            if (ip != null && ip.IsValidCritical)
                Critical = ip.Critical;
            else
                Critical = false;

            if (ip != null && ip.IsValidTrigger)
                Trigger = ip.Trigger;
            else
                Trigger = false;

            if (ip != null && ip.IsValidHighlight)
                Highlight = ip.Highlight;
            else
                Highlight = false;

            if (ip != null && ip.IsValidCanAutoTrigger)
                CanAutoTrigger = ip.CanAutoTrigger;
            else
                CanAutoTrigger = false;

            if (ip != null && ip.IsValidCheckable)
                Checkable = ip.Checkable;
            else
                Checkable = false;

            if (ip != null && ip.IsValidChecked)
                Checked = ip.checked_;
            else
                Checked = false;

            // The model value is cast to int with no range check, so any index the model holds
            // reaches ColorIndex.
            if (ip != null && ip.IsValidColorIndex)
                ColorIndex = (int)ip.ColorIndex; // 0 = red (critical), 2 = orange (autotrigger)
            else
            {
                // Without an explicit colour, Critical overrides CanAutoTrigger, which overrides
                // the default. The order of the checks sets the priority.
                ColorIndex = 11; // 11 = black , 1 = green (trigger), 10= yellow (hightlight)
                // These read the CanAutoTrigger and Critical properties set above, so those two
                // must be parsed before the colour. For example, with both true and no explicit
                // colour, the index goes 11, then 2, then 0.
                if (CanAutoTrigger)
                    ColorIndex = 2;
                if (Critical)
                    ColorIndex = 0;
            }
        }
        /// <summary>
        /// The base version has no effect, so calling it on a plain event does nothing.
        /// </summary>
        public virtual void RegisterEvent()
        {
            // Some eventsviews like AdultValues ECGView must set model.Register = true to be sent to client
        }

        /// <summary>
        /// Stores and notifies on every set, even when the value is unchanged, and does not update
        /// EventText.
        /// </summary>
        public string Id
        {
            set
            {
                _id = value;
                NotifyPropertyChanged(() => this.Id);
            }
            get { return _id; }
        }
        private uint _key = 0;
        /// <summary>
        /// Starts at 0 and is copied by UpdateValues. Nothing in this class derives it from Id.
        /// </summary>
        public uint Key
        {
            set
            {
                _key = value;
                NotifyPropertyChanged(() => this.Key);
            }
            get { return _key; }
        }

        private string _eventText = "";
        public string EventText
        {
            set
            {
                _eventText = value;
                NotifyPropertyChanged(() => this.EventText);
            }
            get { return _eventText; }
        }

        private string _alias = "";
        public string Alias
        {
            set
            {
                _alias = value;
                NotifyPropertyChanged(() => this.Alias);
            }
            get { return _alias; }
        }

        /// <summary>
        /// IsSimple compares this against "event_" exactly, so a different case or spacing makes an
        /// event not simple unless AutoSet is on.
        /// </summary>
        public string EventType
        {
            set
            {
                _eventType = value;
                NotifyPropertyChanged(() => this.EventType);
            }
            get { return _eventType; }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            set
            {
                _isSelected = value;
                NotifyPropertyChanged(() => this.IsSelected);
            }
            get { return _isSelected; }
        }
        private bool _stopAdmin = false;
        public bool StopAdmin
        {
            set
            {
                _stopAdmin = value;
                NotifyPropertyChanged(() => this.StopAdmin);
            }
            get { return _stopAdmin; }
        }

        /// <summary>
        /// Computed on each read and never notified. A binding sees a change only if EventType or
        /// AutoSet raise their own notifications and the view reads this again.
        /// </summary>
        public bool IsSimple
        {
            get
            {
                // Plain events and auto-set events count as simple.
                if (EventType == "event_" || AutoSet)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// UpdateValues does not copy this value. It only raises a notification for it.
        /// </summary>
        private string _subCategory = "";
        public string SubCategory
        {
            set
            {
                _subCategory = value;
                NotifyPropertyChanged(() => SubCategory);
            }
            get { return _subCategory; }
        }

        /// <summary>
        /// Starts as "C". Neither ParseInstructorProperties nor UpdateValues sets it.
        /// </summary>
        private string _subCategoryCode = "C";
        public string SubCategoryCode
        {
            set
            {
                _subCategoryCode = value;
                NotifyPropertyChanged(() => SubCategoryCode);
            }
            get { return _subCategoryCode; }
        }

        /// <summary>
        /// Not set by ParseInstructorProperties or copied by UpdateValues, so it keeps whatever was
        /// last assigned directly.
        /// </summary>
        private bool _allowReportWithoutValue = false;
        public bool AllowReportWithoutValue
        {
            set
            {
                _allowReportWithoutValue = value;
                NotifyPropertyChanged(() => AllowReportWithoutValue);
            }
            get { return _allowReportWithoutValue; }
        }

        private string explanation = null;
        /// <summary>
        /// Notifies by the string name instead of an expression, so a rename must update the
        /// literal too.
        /// </summary>
        public string Explanation
        {
            set
            {
                explanation = value;
                NotifyPropertyChanged("Explanation");
            }
            get { return explanation; }
        }

        /// <summary>
        /// Read-only to callers. A derived class sets the field directly, and no change
        /// notification is raised.
        /// </summary>
        protected string imageMedia = null;
        public string ImageMedia
        {
            get { return imageMedia; }
        }

        protected string browserMedia = null;
        public string BrowserMedia
        {
            set
            {
                // Assigning the same string again returns early without notifying, unlike most
                // setters here.
                if (value == browserMedia)
                    return;
                browserMedia = value;
                NotifyPropertyChanged(() => this.BrowserMedia);
            }
            get { return browserMedia; }
        }

        protected string videoSoundMedia = null;
        public string VideoSoundMedia
        {
            set
            {
                if (value == videoSoundMedia)
                    return;
                videoSoundMedia = value;
                NotifyPropertyChanged(() => this.VideoSoundMedia);
            }
            get { return videoSoundMedia; }
        }

        /// <summary>
        /// Both sizes default to 100 and can change only through the protected fields.
        /// </summary>
        protected int mediaHeight = 100;
        public int MediaHeight
        {
            get { return mediaHeight; }
        }
        protected int mediaWidth = 100;
        public int MediaWidth
        {
            get { return mediaWidth; }
        }


        private string _eventInfo = "";
        public string EventInfo
        {
            set
            {
                _eventInfo = value;
                NotifyPropertyChanged(() => this.EventInfo);
            }
            get { return _eventInfo; }
        }

        private string _count = "";
        public string Count
        {
            set
            {
                _count = value;
                NotifyPropertyChanged(() => Count);
            }
            get { return _count; }
        }

        private bool _trigger = false;
        public bool Trigger
        {
            set
            {
                _trigger = value;
                NotifyPropertyChanged(() => this.Trigger);
            }
            get { return _trigger; }
        }

        private uint _hideWhenTimeInView_Seconds = 0;
        /// <summary>
        /// Unsigned, so it cannot be negative. ParseInstructorProperties sets it to 0 when the
        /// field is absent.
        /// </summary>
        public uint HideWhenTimeInView_Seconds
        {
            set
            {
                _hideWhenTimeInView_Seconds = value;
                NotifyPropertyChanged(() => this.HideWhenTimeInView_Seconds);
            }
            get { return _hideWhenTimeInView_Seconds; }
        }

        private bool _critical = false;
        /// <summary>
        /// UpdateValues does not copy this value, but ParseInstructorProperties reads it back to
        /// pick the colour.
        /// </summary>
        public bool Critical
        {
            set
            {
                _critical = value;
                NotifyPropertyChanged(() => this.Critical);
            }
            get { return _critical; }
        }

        /// <summary>
        /// The default 9 applies only until ParseInstructorProperties runs, which always sets a
        /// colour.
        /// </summary>
        private int _colorIndex = 9;
        /// <summary>
        /// Any int is accepted without checks. ParseInstructorProperties uses 0, 2 and 11 when it
        /// derives a colour.
        /// </summary>
        public int ColorIndex
        {
            set
            {
                _colorIndex = value;
                NotifyPropertyChanged(() => this.ColorIndex);
            }
            get { return _colorIndex; }
        }

        private bool _highlight = false;
        // highlight == true == yellow, highlight == False == normal color (critical == red, can autotrigger == orange)
        public bool Highlight
        {
            set
            {
                _highlight = value;
                NotifyPropertyChanged(() => this.Highlight);
            }
            get { return _highlight; }
        }


        private bool _canAutoTrigger = false;
        /// <summary>
        /// Read back by ParseInstructorProperties to choose the fallback colour, so it must be set
        /// before ColorIndex is derived.
        /// </summary>
        public bool CanAutoTrigger
        {
            set
            {
                _canAutoTrigger = value;
                NotifyPropertyChanged(() => this.CanAutoTrigger);
            }
            get { return _canAutoTrigger; }
        }

        private bool _autoSet = false;
        /// <summary>
        /// When true, IsSimple reports the event as simple whatever its EventType is.
        /// </summary>
        public bool AutoSet
        {
            set
            {
                _autoSet = value;
                NotifyPropertyChanged(() => this.AutoSet);
            }
            get { return _autoSet; }
        }
        private bool _autoSetTo = false;
        public bool AutoSetTo
        {
            set
            {
                _autoSetTo = value;
                NotifyPropertyChanged(() => this.AutoSetTo);
            }
            get { return _autoSetTo; }
        }

        /// <summary>
        /// Separate from Highlight. Neither ParseInstructorProperties nor UpdateValues sets it.
        /// </summary>
        bool isHighlighted = false;
        public bool IsHighlighted
        {
            set
            {
                if (isHighlighted == value)
                    return;
                isHighlighted = value;
                NotifyPropertyChanged(() => this.IsHighlighted);
            }
            get { return isHighlighted; }
        }

        bool checkable = false;
        /// <summary>
        /// Returns early on an unchanged value, so reparsing with the same flag raises no
        /// notification.
        /// </summary>
        public bool Checkable
        {
            set
            {
                if (checkable == value)
                    return;
                checkable = value;
                NotifyPropertyChanged(() => this.Checkable);
            }
            get { return checkable; }
        }

        bool checked_ = false;
        /// <summary>
        /// ParseInstructorProperties fills this from the model's checked_ field, or false when that
        /// field is absent.
        /// </summary>
        public bool Checked
        {
            set
            {
                if (checked_ == value)
                    return;
                checked_ = value;
                NotifyPropertyChanged(() => this.Checked);
            }
            get { return checked_; }
        }
 

    }
    #endregion

}
