/*
 * Keeps an observable list of category view models in step with an events-view XML document. Parse
 * compares the previous and new XML. When nothing was added it patches the existing sub-categories
 * event by event, removing emptied sub-categories and categories. When an item was added, when
 * there is no previous XML, or when an incremental update throws, it rebuilds every category from
 * the new XML, filtering by reporter role and restoring the previous selection by key. The
 * GetViewItems overloads collect matching view items from every category of a parsed
 * EventViewType, and a private comparer matches ViewItem elements by the attributes of their first
 * child.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zalrevel.ScenarioFileLib;
using LiquidTechnologies.Runtime;
using NetDataLib;

namespace FensaRel.EventViews
{
    public class Categories_VM : Base_VM
    {
        /// <summary>
        /// Backing field for SelectedCategory; the full rebuild reads its key and then resets it
        /// directly, without notification.
        /// </summary>
        private Category_VM selectedCategory;
        private string _alias;
        private ObservableCollection<Category_VM> categories = new ObservableCollection<Category_VM>();

        public int ColumnIndex { get; set; }

        /// <summary>
        /// Any exception that escapes both paths, including a malformed document, is caught at the
        /// end and reported as a single error, leaving Categories as far as it got.
        /// </summary>
        public void Parse(string origXML, string newXML, bool isDocked = true)
        {
            bool fullParse = false;
            try
            {
                if (string.IsNullOrEmpty(origXML))
                {
                    fullParse = true;
                }
                else
                {
                    XDocument origDoc = XDocument.Load(new StringReader(origXML));
                    XDocument newDoc = XDocument.Load(new StringReader(newXML));

                    // Both lists hold every ViewItem element at any depth, compared in document
                    // order.
                    List<XNode> origItems = origDoc.Descendants("ViewItem").Cast<XNode>().ToList();
                    List<XNode> newItems = newDoc.Descendants("ViewItem").Cast<XNode>().ToList();
                    // Structural equality makes this the original items that were edited or
                    // dropped: each one with no exact twin in the new document.
                    List<XNode> changedItems = origItems.Except(newItems, new XNodeEqualityComparer()).ToList();

                    // Keyed comparison finds new items whose key never occurred before. For
                    // example, if the original has keys 5 and 7 and the new XML has an edited 5
                    // only, nothing is new, so the incremental path runs: key 5 is reapplied and
                    // key 7 is removed.
                    if (newItems.Except(origItems, new ViewItemXNodeKeyComparer()).ToList().Count > 0)
                    {
                        fullParse = true;
                    }
                    else
                    {
                        EventViewType eventView = new EventViewType();
                        eventView.FromXml(newXML);

                        // The keys come from the original items, so a dropped item still yields
                        // its key and is then found missing in the new view.
                        foreach (XNode node in changedItems)
                        {
                            XElement element = node as XElement;
                            if (element == null) { continue; }

                            // Every attribute named "key" in any letter case, on any descendant of
                            // the changed item, is treated as an event key.
                            IEnumerable<string> keyValues = element.Descendants().Attributes()
                                .Where(attr => attr.Name.LocalName.ToLowerInvariant() == "key")
                                .Select(attr => attr.Value);

                            foreach (string keyValue in keyValues)
                            {
                                // A non-numeric or out-of-range value throws here and ends in the
                                // outer catch.
                                uint eventKey = uint.Parse(keyValue);
                                // An empty result means the event no longer exists anywhere in the
                                // new view.
                                List<AnyViewItemType> viewItems = GetViewItems(eventView, eventKey);

                                foreach (Category_VM category in Categories)
                                {
                                    if (category.SubCategories == null) { continue; }

                                    foreach (SubCategory_VM subCategory in category.SubCategories)
                                    {
                                        if (subCategory == null) { continue; }

                                        if (viewItems.Count == 0)
                                        {
                                            subCategory.RemoveEventByKey(eventKey);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                subCategory.SetFromItem(eventKey, viewItems);
                                            }
                                            catch
                                            {
                                                // If a sub-category cannot apply the new items, the
                                                // whole view is rebuilt from the new XML and the
                                                // partial incremental work is abandoned.
                                                Parse(null, newXML, isDocked);
                                                return;
                                            }
                                        }

                                        if (subCategory.Events == null || subCategory.Events.Count() == 0)
                                        {
                                            category.RemoveSubCategory(subCategory);
                                            // Leaves the sub-category loop as soon as one
                                            // sub-category has been removed, so the loop does not
                                            // go on over the collection it has just changed.
                                            break;
                                        }
                                    }

                                    if (category.SubCategories.Where(s => s != null).Count() == 0)
                                    {
                                        // Categories is the collection being enumerated, so the
                                        // loop must stop right after this removal; continuing
                                        // would throw because the collection was modified.
                                        Categories.Remove(category);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (fullParse)
                {
                    bool categorySelected = false;
                    // selectedKey holds the key of the previously selected category, or 0 when
                    // none, and that category is preselected when it still exists. Otherwise the
                    // first category is selected.
                    uint selectedKey = 0;
                    if (selectedCategory != null)
                    {
                        selectedKey = selectedCategory.Key;
                        // Clearing the field without notification means the SelectedCategory
                        // assignment below always sees a change and raises its notification.
                        selectedCategory = null;
                    }
                    Categories.Clear();

                    EventViewType eventView = new EventViewType();
                    eventView.FromXml(newXML);

                    if (eventView.Categories != null && eventView.Categories.CategoryCol != null)
                    {
                        foreach (CategoryType categoryType in eventView.Categories.CategoryCol)
                        {
                            // A category with no reporter role list is always shown; one with a
                            // list is shown only when the session manager accepts those role ids.
                            if (categoryType.ReporterRoleIds != null)
                            {
                                List<uint> roleIds = new List<uint>();
                                foreach (uint roleId in categoryType.ReporterRoleIds.ReporterRoleIdCol)
                                {
                                    roleIds.Add(roleId);
                                }
                                if (!ObsaVex.SessionManager.@get().ShowForReporterRole(roleIds))
                                {
                                    continue;
                                }
                            }

                            Category_VM category = new Category_VM(categoryType);
                            Categories.Add(category);
                            // The previously selected category is found again by key, because the
                            // rebuild creates new view model instances.
                            if (category.Key == selectedKey)
                            {
                                category.IsSelected = true;
                                categorySelected = true;
                                SelectedCategory = category;
                            }
                        }
                    }

                    // Falls back to the first category when the old one is gone or none was
                    // selected; an empty result leaves the selection null.
                    if (!categorySelected && Categories.Count > 0)
                    {
                        SelectedCategory = Categories[0];
                    }
                }
            }
            catch (Exception)
            {
                ClientWarningManager.@get().reportError("Failed to parse events view");
            }
        }

        /// <summary>
        /// Returns the first view item whose event id matches, searching categories in order, or
        /// null when none does.
        /// </summary>
        public AnyViewItemType GetViewItem(EventViewType source, string eventId)
        {
            List<AnyViewItemType> items = GetViewItems(source, eventId);
            if (items.Count == 0)
            {
                return null;
            }
            return items[0];
        }

        /// <summary>
        /// Walks every category and every view-item group, skipping null groups, and returns all
        /// items whose event id equals eventId, in document order.
        /// </summary>
        public List<AnyViewItemType> GetViewItems(EventViewType source, string eventId)
        {
            List<AnyViewItemType> items = new List<AnyViewItemType>();
            if (source.Categories != null)
            {
                foreach (CategoryType category in source.Categories.CategoryCol)
                {
                    if (category.ViewItemsCol == null) { continue; }
                    foreach (ViewItemsType viewItems in category.ViewItemsCol)
                    {
                        if (viewItems.ViewItemCol != null && viewItems.ViewItemCol.Count > 0)
                        {
                            foreach (AnyViewItemType viewItem in viewItems.ViewItemCol)
                            {
                                if (Extensions.EventId(viewItem, null) == eventId)
                                {
                                    items.Add(viewItem);
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Same walk as the string overload, but matches on the numeric event key; Parse uses it to
        /// decide between removing and refreshing an event.
        /// </summary>
        public List<AnyViewItemType> GetViewItems(EventViewType source, uint eventKey)
        {
            List<AnyViewItemType> items = new List<AnyViewItemType>();
            if (source.Categories != null)
            {
                foreach (CategoryType category in source.Categories.CategoryCol)
                {
                    if (category.ViewItemsCol == null) { continue; }
                    foreach (ViewItemsType viewItems in category.ViewItemsCol)
                    {
                        if (viewItems.ViewItemCol != null && viewItems.ViewItemCol.Count > 0)
                        {
                            foreach (AnyViewItemType viewItem in viewItems.ViewItemCol)
                            {
                                if (Extensions.EventKey(viewItem) == eventKey)
                                {
                                    items.Add(viewItem);
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }

        public Category_VM SelectedCategory
        {
            get { return selectedCategory; }
            // Only a real change raises the notification, so reassigning the same category is
            // silent.
            set
            {
                if (selectedCategory != value)
                {
                    selectedCategory = value;
                    NotifyPropertyChanged("SelectedCategory");
                }
            }
        }

        public string Alias
        {
            get { return _alias; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _alias = value;
                NotifyPropertyChanged("Alias");
            }
        }

        public ObservableCollection<Category_VM> Categories
        {
            get { return categories; }
        }

        /// <summary>
        /// Matches ViewItem elements by the attribute values of their first child rather than by
        /// content, so Parse can tell an edited item from an added one.
        /// </summary>
        private class ViewItemXNodeKeyComparer : IEqualityComparer<XNode>
        {
            public bool Equals(XNode x, XNode y)
            {
                // Equality is decided by the derived hash alone, so two items whose concatenated
                // attribute strings are equal count as the same item.
                return GetHashCode(x) == GetHashCode(y);
            }

            public int GetHashCode(XNode obj)
            {
                try
                {
                    // Assume that the first attribute of the first node is the key:
                    IEnumerable<XAttribute> attributes = (((obj as XElement).FirstNode) as XElement).Attributes();
                    string s = "";
                    foreach (XAttribute a in attributes)
                    {
                        // Values are joined in attribute order with no separator; a first child
                        // like key="12" type="3" gives "123".
                        s += a.Value;
                    }

                    return s.GetHashCode();
                }
                catch
                {
                    // When the node is not an element or its first child is not an element, the
                    // cast fails and the node's structural hash is used instead.
                    return new XNodeEqualityComparer().GetHashCode(obj);
                }
            }
        }
    }
}
