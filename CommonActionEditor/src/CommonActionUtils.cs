/*
 * Builds and edits the lists of CommonActionItem that the common action editor shows. The three
 * GetEventsBy*Category methods pick the probable events that belong to one category under one of
 * three schemes, order them by that scheme's stored order, and renumber that order from 1 as a
 * side effect. BuildUpActions calls them for every category of tree indexes 0, 1 and 2. Other
 * helpers find, copy, trim and remove items by Key, turn a tag or an "event, route" string into a
 * ProbEvent, and build the dash-padded labels for the groups '!', '#', '1'-'9' and 'A'-'Z'.
 */
using System;
using System.Collections.Generic;
using CommonActionModel;

namespace CommonActionEditor
{
	public static class CommonActionUtils
	{
		/// <summary>
		/// Cache for MinusString: null until the property is first read, then 200 dashes.
		/// </summary>
		private static string minusString = null;

		/// <summary>
		/// Returns display items for the events whose user category equals category.Key, in user
		/// order. It also writes a new user order back into each matched ProbEvent, so the caller's
		/// event objects change.
		/// </summary>
		public static List<CommonActionItem> GetEventsByUserCategory(CommonActionItem category, List<ProbEvent> probEventList)
		{
			//get the list of  ProbableEvent by category
			SortedList<int, ProbEvent> sortList = new SortedList<int, ProbEvent>();
			foreach (ProbEvent probEvent in probEventList)
			{
				if (probEvent.getUserCategory() == category.Key)
				{
					int sortOrder = probEvent.getUserOrder();
					while (sortList.ContainsKey(sortOrder)) sortOrder++;
					sortList.Add(sortOrder, probEvent);
				}
			}

			//resequence sortOrder
			int sortId = 0;
			//now build CommonActionItem list
			List<CommonActionItem> outList = new List<CommonActionItem>();
			foreach (ProbEvent probEvent in sortList.Values)
			{
				string displayName = probEvent.getTag();

				// An event with an invalid tag stays in the list, but its name gets the
				// "InvalidTag" resource text appended.
				if (!probEvent.HasValidTag) displayName += " " + Translator.resNoTranslate( "InvalidTag" );

				outList.Add(new CommonActionItem(displayName));
				sortId++;
				// Closes gaps and removes duplicates in the stored order. For example, keys 3, 4,
				// 5 are written back as 1, 2, 3.
				probEvent.setUserOrder(sortId);
			}

			return outList;
		}


		/// <summary>
		/// Same steps as GetEventsByUserCategory, but it uses the ABC category and rewrites the ABC
		/// order.
		/// </summary>
		public static List<CommonActionItem> GetEventsByAbcCategory(CommonActionItem category, List<ProbEvent> probEventList)
		{
			//get the list of  ProbableEvent by category
			SortedList<int, ProbEvent> sortList = new SortedList<int, ProbEvent>();
			foreach (ProbEvent probEvent in probEventList)
			{
				if (probEvent.getABCCategory() == category.Key)
				{
					int sortOrder = probEvent.getABCOrder();
					while (sortList.ContainsKey(sortOrder)) sortOrder++;
					sortList.Add(sortOrder, probEvent);
				}
			}

			//resequence sortOrder
			int sortId = 0;
			//now build CommonActionItem list
			List<CommonActionItem> outList = new List<CommonActionItem>();
			foreach (ProbEvent probEvent in sortList.Values)
			{
				string displayName = probEvent.getTag();

				if (!probEvent.HasValidTag) displayName += " " + Translator.resNoTranslate( "InvalidTag" );

				outList.Add(new CommonActionItem(displayName));
				sortId++;
				probEvent.setABCOrder(sortId);
			}
			return outList;
		}

		/// <summary>
		/// Same steps as GetEventsByUserCategory, but it uses the One23 category and rewrites the
		/// One23 order.
		/// </summary>
		public static List<CommonActionItem> GetEventsBy123Category(CommonActionItem category, List<ProbEvent> probEventList)
		{
			//get the list of  ProbableEvent by category
			SortedList<int, ProbEvent> sortList = new SortedList<int, ProbEvent>();
			foreach (ProbEvent probEvent in probEventList)
			{
				if (probEvent.getOne23Category() == category.Key)
				{
					int sortOrder = probEvent.getOne23Order();
					while (sortList.ContainsKey(sortOrder)) sortOrder++;
					sortList.Add(sortOrder, probEvent);
				}
			}

			//resequence sortOrder
			int sortId = 0;
			//now build CommonActionItem list
			List<CommonActionItem> outList = new List<CommonActionItem>();
			foreach (ProbEvent probEvent in sortList.Values)
			{
				string displayName = probEvent.getTag();

				if (!probEvent.HasValidTag) displayName += " " + Translator.resNoTranslate( "InvalidTag" );

				outList.Add(new CommonActionItem(displayName));
				sortId++;
				probEvent.setOne23Order(sortId);
			}
			return outList;
		}
		
		/// <summary>
		/// allActionList needs at least allCategory.Count inner lists. Results are appended, so a
		/// second call adds a second set of entries. Tree 0 uses ABC, tree 1 uses 123 and tree 2
		/// uses user categories; any higher tree index adds an empty list for each of its
		/// categories.
		/// </summary>
		public static void BuildUpActions(List<ProbEvent> probableEventList, List<List<List<CommonActionItem>>> allActionList,
			List<List<CommonActionItem>> allCategory)
		{
			for (int tree = 0; tree < allCategory.Count; tree++)
			{
				for (int intern = 0; intern < allCategory[tree].Count; intern++)
				{
					List<CommonActionItem> eventList = new List<CommonActionItem>();
					if (tree == 0)
					{
						eventList = GetEventsByAbcCategory(allCategory[tree][intern], probableEventList);
					}
					else if (tree == 1)
					{
						eventList = GetEventsBy123Category(allCategory[tree][intern], probableEventList);
					}
					else if (tree == 2)
					{
						eventList = GetEventsByUserCategory(allCategory[tree][intern], probableEventList);
					}
					allActionList[tree].Add(eventList);
				}
			}
		}
		
		//search the list of default events and return the probable event based on that 
		public static ProbEvent GetProbableEventFromDefault(string str,
			List<ProbEvent> probableEventListDefault, List<ProbEvent> probableEventListUser)
		{
			string docParam = "";
			string enum_tag = "";
			string routeType = "";
			string toggleEvent = "";
			string autoEvent = "";


			// First, search if this is one of the default probable events.  If it is, use that definition.
			foreach (ProbEvent probEvent in probableEventListDefault)
			{
				// A tag that matches a default event copies that event's doc param, route, toggle
				// event and auto event into a new ProbEvent. Every other constructor argument is
				// empty or zero.
				if (probEvent.getTag() == str)
				{
					docParam = probEvent.getDocParam();
					enum_tag = probEvent.getTag();
					routeType = probEvent.getRoute();
					toggleEvent = probEvent.getToggleEvent();
					autoEvent = probEvent.getAutoEvent();
					return new ProbEvent( str, "", 0, "", 0, "", 0, docParam, enum_tag, routeType, toggleEvent, autoEvent, 0 );
				}
			}

			// Parse out the event and the route.
			string[] strArray = str.Split(new char[] { ',' });
			String eventString = "";
			String routeString = "";

			if (strArray.Length > 1)
			{
				eventString = strArray[0].Trim();
				routeString = strArray[1].Trim();
				Drug drug = DrugList.GetDrugFromEnum(eventString);
				if(drug != null)
				{
					enum_tag = drug.DrugEnumString;
					str = eventString;
					// The route is kept only if it equals one of the drug's untranslated admin
					// type values, which are the values of AdminTypeList and not its keys.
					if (drug.AdminTypeList.ContainsValue(routeString))
					{
						routeType = routeString;
					}
					else
					{
						routeType = "";
					}
				}
            }
			return new ProbEvent(str, "", 0, "", 0, "", 0, docParam, enum_tag, routeType, toggleEvent, autoEvent, 0);
		}

		//find out the index of the selected list that match the searchStr
		public static int FindCategoryIndex(List<CommonActionItem> selectedList, CommonActionItem searchStr)
		{
			// When nothing matches, it returns selectedList.Count rather than -1. For example, a
			// list of 3 items with no match gives 3, so callers must check the bound before
			// indexing.
			int i = 0;
			foreach (CommonActionItem action in selectedList)
			{
				if (action.Key.Equals(searchStr.Key))
				{
					return i;
				}
				i++;
			}
			return i;
		}

		/// <summary>
		/// Only the lists are new; each item is added as it is and not rebuilt.
		/// </summary>
		public static List<List<CommonActionItem>> DuplicateListList(List<List<CommonActionItem>> lists)
		{
			List<List<CommonActionItem>> duplica = new List<List<CommonActionItem>>();
			foreach (List<CommonActionItem> list in lists)
			{
				duplica.Add(DuplicateList(list));
			}
			return duplica;
		}

		public static List<CommonActionItem> DuplicateList(List<CommonActionItem> list)
		{
			List<CommonActionItem> duplica = new List<CommonActionItem>();
			duplica.AddRange(list);
			return duplica;
		}

		//concatenate two lists
		public static List<CommonActionItem> ConcatenateList(List<CommonActionItem> list1, List<CommonActionItem> list2)
		{
			List<CommonActionItem> newList = new List<CommonActionItem>();
			newList.AddRange(list1);
			newList.AddRange(list2);
			return newList;
		}

		//remove all apear in the selected list after the searchStr
		public static List<CommonActionItem> RemoveAllAboveSelected(List<CommonActionItem> selectedList, CommonActionItem searchStr)
		{
			// i stays 0 because RemoveAt shifts the next item to the front. The list is changed in
			// place until the first matching item reaches the front; if no item matches, the list
			// ends up empty.
			int i = 0;
			while (i < selectedList.Count)
			{
				if (!(selectedList[i].Key.Equals(searchStr.Key)))
				{
					selectedList.RemoveAt(i);
				}
				else
				{
					return selectedList;
				}
			}
			return selectedList;
		}

		//remove all event appeared bellow the searchStr
		public static void RemoveAllBelowSelected(List<CommonActionItem> selectedList, CommonActionItem searchStr)
		{
			// Keeps the items up to and including the first match. If nothing matches, the list is
			// left unchanged.
			for (int i = 0; i < selectedList.Count; i++)
			{
				if (selectedList[i].Key.Equals(searchStr.Key))
				{
					selectedList.RemoveRange(i + 1, selectedList.Count - i - 1);
					return;
				}
			}
		}

		//remove all event from the selected List matching str
		public static bool RemoveFromList(List<List<CommonActionItem>> selectedList, CommonActionItem searchStr)
		{
			// Removes only the first item with a matching Key across all inner lists. It returns
			// right after RemoveAt, so the foreach never moves on after the list has changed.
			bool removeLast = false;
			for (int i = 0; i < selectedList.Count; i++)
			{
				int j = 0;
				foreach (CommonActionItem selectedEvent in selectedList[i])
				{
					if (selectedEvent.Key.Equals(searchStr.Key))
					{
						selectedList[i].RemoveAt(j);
						return removeLast;
					}
					j++;
				}
			}
			return removeLast;
		}


		public static string MinusString
		{
			get
			{
				// Appending to the null string yields "-", so after 200 passes the cache holds
				// exactly 200 dashes.
				if (CommonActionUtils.minusString == null)
				{
					for (int i = 0; i < 200; i++)
					{
						minusString += "-";
					}
				}
				return minusString;
			}
		}

		/// <summary>
		/// Only "M", "X" and "T" get a translated label in angle brackets; every other group gets
		/// an empty string.
		/// </summary>
		public static string groupDescription(string group)
		{   
			// If an action group has a description, return it here.
			// They will appear in the Action Group selection list.
			string description = "";
			if(group == "M")
			{
				description = "< " + Translator.resTranslate("Medicine") + " >";
			}
			else if(group == "X")
			{
				description = "< " + Translator.resTranslate("Transfer") + " >";
			}
			else if(group == "T")
			{
				description = "< " + Translator.resTranslate("Time") + " >";
			}
			return description;
		}

		public static string groupDisplayName(string group)
		{
			string description = groupDescription(group);
			// Builds the group, a space, 8 dashes, the description, then dashes from index
			// description.Length + 8 up to 200. So the text after the group's space is always 200
			// characters long. For example, "A" gives "A " followed by 200 dashes. A description
			// longer than 192 characters would make Substring throw.
			return group + " " +
				MinusString.Substring(0, 8) + description + MinusString.Substring(description.Length + 8);
		}

		// Sort group list.
		// 
		// Step 1: Define list 
		//   '!', '#', '1-9', 'A-Z'
		//
		// Step 2: Display each with a suitable description
		public static List<CommonActionItem> GenerateAvailableGroups()
		{
			char c = '!';
			List<CommonActionItem> actionGroups = new List<CommonActionItem>();
				actionGroups.Add(new CommonActionItem( c.ToString(), groupDisplayName( c.ToString() ), true));
			c = '#';
				actionGroups.Add(new CommonActionItem( c.ToString(), groupDisplayName( c.ToString() ), true));
			c = '1';
			// Adds '1' through '9', which is nine groups; there is no '0' group.
			for (int i = 1; i < 10; i++)
			{
				actionGroups.Add(new CommonActionItem( c.ToString(), groupDisplayName( c.ToString() ), true));
				c++;
			}
			c = 'A';
			// i only counts 26 passes from 'A' to 'Z' inclusive, while c holds the current letter.
			for (int i = 'A'; i < 'Z' + 1; i++)
			{
				string groupString = c.ToString();
				string description = groupDescription(groupString);
				if (description.Length > 0)
				{
					// For a group with a description, the description appears twice: once inside
					// the padded name and once again after three spaces.
					actionGroups.Add(new CommonActionItem(groupString, groupDisplayName(groupString) +
						"   " + description, true));
				}
				else
				{
					actionGroups.Add(new CommonActionItem(groupString,
						groupDisplayName(groupString), true));
				}
				c++;
			}
			return actionGroups;
		}
	}
}
