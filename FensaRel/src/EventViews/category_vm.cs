/*
 * Builds the view model for one event-view category from a CategoryType: it sets the icon, key and
 * colour, creates one SubCategory_VM per non-empty ViewItems entry, and then translates the
 * display names. The category listens to each sub-category's PropertyChanged. When one reports
 * Empty, the first empty slot is nulled, the two slot flags are recomputed, and the category
 * itself becomes Empty once every slot is null. RemoveSubCategory follows the same
 * null-and-recompute path when called directly. The flags read slot 0 and slot 1 through
 * CorrectTreatment and RelatedEvents, and HasCorrectTreatmentAndRelatedEvents follows them.
 */
using Zalrevel.ScenarioFileLib;
using System;
using System.Collections.ObjectModel;
using Zalrevel.ValidationLib;
using System.Linq;
using System.Linq.Expressions;
using SapsCommonResources;

namespace FensaRel.EventViews
{
    /// <summary>
    /// One category: its translated name, colour and sub-categories. Slot 0 is the correct
    /// treatment and slot 1 the related events.
    /// </summary>
    public class Category_VM : Base_VM
    {
        protected string rawDisplayName = "";
        private bool isSelected;
        private int number = 1;
        private bool expanded = true;

        private bool hasRelatedEvents = true;

        /// <summary>
        /// Starts true and is recomputed from slot 1 in the constructor, in RemoveSubCategory and
        /// whenever a sub-category reports Empty.
        /// </summary>
        public bool HasRelatedEvents
        {
            get { return hasRelatedEvents; }
            set
            {
                if (hasRelatedEvents == value) { return; }
                hasRelatedEvents = value;
                // The combined flag is kept equal to the AND of both flags on every change.
                this.HasCorrectTreatmentAndRelatedEvents = this.hasCorrectTreatment && this.hasRelatedEvents;
                NotifyPropertyChanged("HasRelatedEvents");
            }
        }

        private bool hasCorrectTreatment = true;

        public bool HasCorrectTreatment
        {
            get { return hasCorrectTreatment; }
            set
            {
                if (hasCorrectTreatment == value) { return; }
                hasCorrectTreatment = value;
                this.HasCorrectTreatmentAndRelatedEvents = this.hasCorrectTreatment && this.hasRelatedEvents;
                NotifyPropertyChanged("HasCorrectTreatment");
            }
        }

        /// <summary>
        /// The setter is public, but the value is recomputed from the two flags whenever either of
        /// them changes.
        /// </summary>
        private bool hasCorrectTreatmentAndRelatedEvents = true;

        public bool HasCorrectTreatmentAndRelatedEvents
        {
            get { return hasCorrectTreatmentAndRelatedEvents; }
            set
            {
                if (hasCorrectTreatmentAndRelatedEvents == value) { return; }
                hasCorrectTreatmentAndRelatedEvents = value;
                NotifyPropertyChanged("HasCorrectTreatmentAndRelatedEvents");
            }
        }

        public int Number
        {
            get { return number; }
            set
            {
                if (number == value) { return; }
                number = value;
                this.NotifyPropertyChanged(() => this.Number);
            }
        }

        /// <summary>
        /// Unlike Number and IsSelected, this notifies even when the value is unchanged.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                expanded = value;
                this.NotifyPropertyChanged(() => this.Expanded);
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private string _alias;
        public string Alias
        {
            get => _alias;
            set {
                _alias = value;
                NotifyPropertyChanged("Alias");
            }
        }

        private bool empty;
        /// <summary>
        /// Only PropertyHasChanged sets this, and only to true. Nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool Empty
        {
            get { return empty; }
            private set { empty = value; NotifyPropertyChanged("Empty"); }
        }

        /// <summary>
        /// Stays 0 when the source key is invalid. Categories_VM.Parse uses 0 for "no previous
        /// selection", so such a category matches that value and gets preselected.
        /// </summary>
        private uint key;
        public uint Key
        {
            get { return key; }
            set { if (key != value) { key = value; NotifyPropertyChanged("Key"); } }
        }

        private string displayName = "";
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyPropertyChanged("DisplayName"); }
        }

        private string icon = "";
        public string Icon
        {
            get { return icon; }
            set { icon = value; NotifyPropertyChanged("Icon"); }
        }

        /// <summary>
        /// The default colour is 9, but the constructor always replaces it with 11 plus HasColor
        /// false when the source gives no colour.
        /// </summary>
        private int _colorIndex = 9;
        public int ColorIndex
        {
            get { return _colorIndex; }
            set {
                _colorIndex = value;
                this.NotifyPropertyChanged(() => this.ColorIndex);
            }
        }

        private bool _hasColor = true;
        public bool HasColor
        {
            get
            {
                return _hasColor;
            }
            set
            {
                _hasColor = value;
                this.NotifyPropertyChanged(() => this.HasColor);
            }
        }

        private ObservableCollection<SubCategory_VM> subCategories = new ObservableCollection<SubCategory_VM>();
        public ObservableCollection<SubCategory_VM> SubCategories => subCategories;

        public Category_VM(CategoryType cat)
        {
            // The raw name is shown first and is replaced by the translated text when
            // RefreshCategoryText runs at the end of the constructor. cat.DisplayName must not be
            // null.
            DisplayName = cat.DisplayName.PrimitiveValue;
            this.rawDisplayName = cat.DisplayName.PrimitiveValue;

            if (cat.IsValidIconId)
            {
                Icon = cat.IconId;
            }
            if (cat.IsValidKey)
            {
                Key = cat.Key;
            }
            // The colour is settled before the sub-category loop, so a sub-category with a
            // negative colour inherits either the source colour or 11.
            if (cat.IsValidColorIndex)
            {
                ColorIndex = (int)cat.ColorIndex;
            }
            else
            {
                ColorIndex = 11;
                HasColor = false;
            }

            SubCategories.Clear();

            // colIdx counts every ViewItems entry, including empty ones that are skipped. This
            // keeps each sub-category's column index tied to its position in the source.
            int colIdx = 0;
            if (cat.ViewItemsCol != null && cat.ViewItemsCol.Count > 0)
            {
                foreach (ViewItemsType vi in cat.ViewItemsCol)
                {
                    if (vi.ViewItemCol != null && vi.ViewItemCol.Count > 0)
                    {
                        // Because empty entries are skipped but still counted, slot and column
                        // differ. For example, if entry 0 is empty and entry 1 has items, slot 0
                        // (CorrectTreatment) holds the sub-category with column index 1.
                        SubCategory_VM subCat = new SubCategory_VM(vi, colIdx);
                        // A negative sub-category colour means it inherits the category colour.
                        if (subCat.ColorIndex < 0) { subCat.ColorIndex = ColorIndex; }
                        // This subscription is how an emptied sub-category reaches
                        // PropertyHasChanged. Sub-categories that are nulled or replaced stay
                        // subscribed.
                        subCat.PropertyChanged += this.PropertyHasChanged;

                        SubCategories.Add(subCat);
                    }
                    colIdx++;
                }
            }


            // Slot positions decide which flag each sub-category drives, so removing a slot would
            // change what slot 0 and slot 1 mean.
            HasRelatedEvents = this.RelatedEvents != null && !this.RelatedEvents.Empty && this.RelatedEvents.Events.Count != 0;
            HasCorrectTreatment = this.CorrectTreatment != null && !this.CorrectTreatment.Empty && this.CorrectTreatment.Events.Count != 0;

            // Must run after the loop, because it also refreshes the text of every sub-category
            // created above.
            RefreshCategoryText();
        }

        /// <summary>
        /// Translates rawDisplayName, not the current DisplayName, so repeated calls never
        /// translate an already translated string.
        /// </summary>
        private void RefreshCategoryText()
        {
            SessionResources.Get().Translate(this.rawDisplayName, null, out string catgeoryName);
            // If the session resources leave the name untranslated and the session language isn't
            // English, a second translation lookup is tried.
            if (this.rawDisplayName == catgeoryName && SessionResources.Get().GetSessionLanguage().TwoLetterISOLanguageName != "en")
            {
                catgeoryName = Translator.gettextTranslateSpecific(this.rawDisplayName, SessionResources.Get().GetSessionLanguage(), false, true);
            }

            DisplayName = catgeoryName;

            foreach (var subCat in SubCategories)
            {
                // Slots are nulled only after construction, and this method is called only from
                // the constructor, so no null slot is reached here.
                subCat.RefreshCategoryText();
            }
        }

        /// <summary>
        /// The sender is not used, so the slot cleared is the first empty one rather than
        /// necessarily the sender. For example, with slots [A, B] both empty when B notifies, A is
        /// nulled and B stays until another Empty notification arrives.
        /// </summary>
        private void PropertyHasChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Empty")
            {
                // Only the first empty sub-category is cleared to null on each notification.
                for (int i = 0; i < SubCategories.Count; i++)
                {
                    if (SubCategories[i] != null && SubCategories[i].Empty)
                    {
                        SubCategories[i] = null;
                        break;
                    }
                }

                HasCorrectTreatment = this.CorrectTreatment != null && !this.CorrectTreatment.Empty && this.CorrectTreatment.Events.Count != 0;
                HasRelatedEvents = this.RelatedEvents != null && !this.RelatedEvents.Empty && this.RelatedEvents.Events.Count != 0;

                // Checks the null slots rather than the sub-categories' own Empty values, so Empty
                // turns true only after every slot has been nulled.
                if (SubCategories.All(s => s == null))
                { Empty = true; }
            }
        }

        /// <summary>
        /// Returns whatever is in slot 0, which may be a null placeholder. Callers such as the flag
        /// checks test for null first.
        /// </summary>
        public SubCategory_VM CorrectTreatment
        {
            get
            {
                if (SubCategories.Count > 0)
                {
                    return SubCategories[0];
                }
                return null;
            }
        }
        /// <summary>
        /// Needs at least two slots. A category built from a single non-empty ViewItems entry has
        /// no RelatedEvents, so HasRelatedEvents is false.
        /// </summary>
        public SubCategory_VM RelatedEvents
        {
            get
            {
                if (SubCategories.Count > 1)
                {
                    return SubCategories[1];
                }
                return null;
            }
        }

        /// <summary>
        /// A sub-category not in the collection is ignored, with no notification. IndexOf finds the
        /// first equal entry, so only one slot is nulled per call.
        /// </summary>
        public void RemoveSubCategory(SubCategory_VM subCat)
        {
            var iIndex = SubCategories.IndexOf(subCat);
            if (iIndex >= 0)
            {
                // The slot is set to null instead of removed, so CorrectTreatment and
                // RelatedEvents keep their positions. Code that walks SubCategories must skip
                // nulls.
                SubCategories[iIndex] = null;

                HasCorrectTreatment = this.CorrectTreatment != null && !this.CorrectTreatment.Empty && this.CorrectTreatment.Events.Count != 0;
                HasRelatedEvents = this.RelatedEvents != null && !this.RelatedEvents.Empty && this.RelatedEvents.Events.Count != 0;

                // Raised in addition to the collection's own replace notification, for bindings on
                // the SubCategories property itself.
                NotifyPropertyChanged("SubCategories");
            }
        }

        /// <summary>
        /// The value is stored first and then passed to each non-null sub-category in slot order.
        /// If one of them throws, the exception is swallowed and the sub-categories after it keep
        /// their old time.
        /// </summary>
        public void EventsViewTimeChanged(int val)
        {
            EventsViewTime = val;
            try
            {
                foreach (SubCategory_VM s in subCategories)
                {
                    if (s != null)
                    {
                        s.EventsViewTimeChanged(val);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
