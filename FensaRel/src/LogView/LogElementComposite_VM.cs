/*
 * View model for a composite event that groups child log elements under an event id and alias. Its
 * CompositeBaseVM is a separate base element that holds the composite's grade, and the base class
 * redirects the Image and grade getters to it once it is set.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows;

	[Serializable]
	public class LogElementComposite_VM : LogElementBase_VM
	{
		private string _eventId = "";
		public string EventId
		{
			get
			{
				return _eventId;
			}
			set
			{
				_eventId = value;
				NotifyPropertyChanged(() => EventId);
			}
		}

		private string _Alias = "";
		public string Alias
		{
			get
			{
				return _Alias;
			}
			set
			{
				_Alias = value;
				NotifyPropertyChanged(() => Alias);
			}
		}

		private ObservableCollection<LogElementBase_VM> _subItems = new ObservableCollection<LogElementBase_VM>();
		public ObservableCollection<LogElementBase_VM> SubItems
		{
			get
			{
				return _subItems;
			}
		}
		/// <summary>
		/// Appends a child in order; nothing checks for duplicates.
		/// </summary>
		public void AddSubItem(LogElementBase_VM item)
		{
			_subItems.Add(item);
		}

		private LogElementBase_VM _compositeBaseVM;
		public LogElementBase_VM CompositeBaseVM
		{
			get
			{
				return _compositeBaseVM;
			}
			set
			{
				// An empty name refreshes every binding, so the base class getters that now
				// redirect to this element are all re-read.
				_compositeBaseVM = value;
				NotifyPropertyChanged(string.Empty);
			}
		}
	}
}
