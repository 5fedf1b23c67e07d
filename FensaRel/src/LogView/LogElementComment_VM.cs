/*
 * View model for a comment entry in the log: it keeps name/value argument pairs in insertion order
 * and a correctness value whose setter also refreshes the inherited marker image from GradeValue.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Collections.ObjectModel;
	using static Zalrevel.UnifiedLogLib.Enumerations;

	[Serializable]
	public class LogElementComment_VM : LogElementBase_VM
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
		/// Appends a pair; duplicates are kept, and the collection raises its own change
		/// notification.
		/// </summary>
		public void AddArgument(string name, string value)
		{
			_arguments.Add(new Tuple<string, string>(name, value));
		}

		private CorrectnessEnum _correctness;
		public CorrectnessEnum Correctness
		{
			get
			{
				return _correctness;
			}
			set
			{
				_correctness = value;
				NotifyPropertyChanged(() => Correctness);
				UpdateGradeImage();
			}
		}
	}
}
