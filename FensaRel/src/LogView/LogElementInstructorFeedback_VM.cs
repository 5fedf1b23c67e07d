/*
 * View model for an instructor feedback entry, holding its name/value argument pairs in insertion
 * order.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Collections.ObjectModel;

	[Serializable]
	public class LogElementInstructorFeedback_VM : LogElementBase_VM
	{
		private ObservableCollection<Tuple<string, string>> _arguments = new ObservableCollection<Tuple<string, string>> ();
		public ObservableCollection<Tuple<string, string>> Arguments
		{
			get
			{
				return _arguments;
			}
		}
		/// <summary>
		/// Appends a pair; duplicates are kept.
		/// </summary>
		public void AddArgument(string name, string value)
		{
			_arguments.Add(new Tuple<string, string>(name, value));
		}
	}
}
