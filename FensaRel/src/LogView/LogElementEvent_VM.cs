/*
 * View model for an event log entry: an event id, alias and single-item flag, plus a list of
 * values that the Value property joins into one display string.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Collections.ObjectModel;

	[Serializable]
	public class LogElementEvent_VM : LogElementBase_VM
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

		private bool _singleItem = false;
		public bool SingleItem
		{
			get
			{
				return _singleItem;
			}
			set
			{
				_singleItem = value;
				NotifyPropertyChanged(() => SingleItem);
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

		private ObservableCollection<string> _values = new ObservableCollection<string>();
		public ObservableCollection<string> Values
		{
			get
			{
				return _values;
			}
		}
		/// <summary>
		/// Joins the values with ", ", for example "a" and "b" give "a, b", and an empty list gives
		/// an empty string.
		/// </summary>
		public string Value
		{
			get
			{
				string result = "";

				foreach (string s in Values)
				{
					if (result.Length > 0)
						result += ", ";

					result += s;
				}

				return result;
			}
		}

		/// <summary>
		/// Adding through this method raises a notification for Value; adding to Values directly
		/// does not refresh Value.
		/// </summary>
		public void AddValue(string value)
		{
			_values.Add(value);
			NotifyPropertyChanged(() => Value);
		}
	}
}
