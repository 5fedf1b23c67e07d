/*
 * View model for a parameter listing: each parameter is a tuple of name, value, parameter id and
 * raw value, and ToLogString renders them as lines of parameter id and value.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Linq;
	using System.Text;
	using System.Collections.ObjectModel;

	[Serializable]
	public class LogElementParameters_VM : LogElementBase_VM
	{
		private bool _singleItem = false;

		/// <summary>
		/// Tuple items are, in order, the name, value, parameter id and raw value passed to
		/// AddParameter.
		/// </summary>
		private ObservableCollection<Tuple<string, string, string, string>> _values = new ObservableCollection<Tuple<string, string, string, string>> ();
		public ObservableCollection<Tuple<string, string, string, string>> Parameters
		{
			get
			{
				return _values;
			}
		}
		/// <summary>
		/// Writes one "paramId : value" line per parameter, separated by "\n" with none trailing;
		/// for example ids hr and bp with values 72 and 120 give "hr : 72\nbp : 120", and an empty
		/// list gives an empty string.
		/// </summary>
		public override string ToLogString()
		{
			if (_values == null)
			{
				return "";
			}

			StringBuilder result = new StringBuilder();
			bool first = true;
			foreach (Tuple<string, string, string, string> parameter in _values)
			{
				if (!first)
					result.Append("\n");
				first = false;

				result.Append(parameter.Item3);
				result.Append(" : ");
				result.Append(parameter.Item2);
			}
			return result.ToString();
		}
		public void AddParameter(string name, string value, string paramId, string rawValue)
		{
			_values.Add(new Tuple<string, string, string, string>(name, value, paramId, rawValue));
		}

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
	}
}
