/*
 * Base view model for one entry in a log view: it holds display state (selection, expansion,
 * timestamp, text, marker image, highlight, background) and grading state, and raises change
 * notifications for each property. The grade commands write a numeric or string grade into every
 * gradeable part of the underlying log item, serialize the item to XML and send it, keyed by the
 * element's Id, through the net client manager. For composite elements the Image getter and the
 * grade getters read from a separate CompositeBaseVM when one exists, and the first grade command
 * creates it.
 */
namespace FensaRel.LogView
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Lleap.Ui.Base.Tools;
	using Zalrevel.UnifiedLogLib;
	using System.Windows.Input;
	using System.Windows;
	using System.Windows.Media;
	using System.Runtime.Serialization;
	using System.Reflection;

	/// <summary>
	/// The attribute is needed by CloneFromElement, because
	/// FormatterServices.GetSerializableMembers throws for a type not marked serializable; each
	/// derived view model carries it as well.
	/// </summary>
	[Serializable]
	public class LogElementBase_VM : LogBase_VM
	{
		/// <summary>
		/// Copies every serializable field of another element into this one and then refreshes all
		/// bindings; this must be of the same type as from or derive from it, or populating a field
		/// it lacks fails.
		/// </summary>
		public void CloneFromElement(LogElementBase_VM from)
		{
			// The member list comes from the runtime type of from, so it covers the instance
			// fields of the whole hierarchy, private ones included, that are not marked
			// NonSerialized.
			MemberInfo[] members = FormatterServices.GetSerializableMembers(from.GetType());
			object[] data = FormatterServices.GetObjectData(from, members);

			// Fields are assigned directly, so the copy is shallow: reference fields such as
			// collections and LogElementType end up shared by both elements, and no property
			// setter or notification runs.
			FormatterServices.PopulateObjectMembers(this, members, data);

			// An empty property name is read by WPF bindings as "all properties changed", which
			// covers the field writes above that raised nothing.
			NotifyPropertyChanged(string.Empty);
		}
		public LogElementBase_VM()
		{
		}
		/// <summary>
		/// Plain text form of the element; the parameters view model overrides it to list its
		/// values.
		/// </summary>
		public virtual string ToLogString()
		{
			return Text;
		}

		/// <summary>
		/// New elements start selected and, below, expanded.
		/// </summary>
		private bool _isSelected = true;
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				NotifyPropertyChanged(() => IsSelected);
			}
		}

		private bool _isOpen = true;
		public bool IsOpen
		{
			get
			{
				return _isOpen;
			}
			set
			{
				_isOpen = value;
				NotifyPropertyChanged(() => IsOpen);
			}
		}

		/// <summary>
		/// The log data behind this element; the grade methods write into its LogItem and serialize
		/// it, so LogItem must be set before any grade command runs.
		/// </summary>
		public LogElementType LogElementType;

		public long TimestampMs { get; set; }

		/// <summary>
		/// Shown until a timestamp is assigned; assigning null is ignored and keeps the current
		/// value.
		/// </summary>
		private string _timestamp = "00:00:00";
		public string Timestamp
		{
			get
			{
				return _timestamp;
			}
			set
			{
				if (value == null)
					return;

				_timestamp = value;
				NotifyPropertyChanged(() => Timestamp);
			}
		}

		private string _text = "Dummy";
		public virtual string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				NotifyPropertyChanged(() => Text);
			}
		}

		private int _id;
		public int Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
				NotifyPropertyChanged(() => Id);
			}
		}

		/// <summary>
		/// The neutral marker is the default; UpdateGradeImage swaps it for the positive or
		/// negative marker from GradeValue.
		/// </summary>
		private string _image = "/FensaRel;component/Resources/marker_neutral.png";
		public string Image
		{
			get
			{
				// A composite with a CompositeBaseVM shows that element's marker, so its own
				// _image has no visible effect while one is attached.
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.Image;
				}
				return _image;
			}
			set
			{
				_image = value;
				NotifyPropertyChanged(() => Image);
			}
		}

		private bool _isVideoBookmark = false;
		public bool IsVideoBookmark
		{
			get
			{
				return _isVideoBookmark;
			}
			set
			{
				// Unlike most setters here, this one raises a notification only when the value
				// actually changes.
				if (_isVideoBookmark == value)
				{
					return;
				}
				_isVideoBookmark = value;
				NotifyPropertyChanged(() => IsVideoBookmark);
			}
		}

		/// <summary>
		/// Raises change notifications for Text and Image without altering them, so bindings
		/// re-read them, for example after a composite's base element has changed.
		/// </summary>
		public void Invalidate()
		{
			NotifyPropertyChanged(() => Text);
			NotifyPropertyChanged(() => Image);
		}

		/// <summary>
		/// Grade state of this element; for a composite with a CompositeBaseVM the getters below
		/// read that element's state instead, while the setters still write these fields.
		/// </summary>
		private string _gradeString = null;
		private string _gradeText = null;
		private bool _hasGradeString = false;
		private List<KeyValuePair<string, string>> _gradeStringChoices = new List<KeyValuePair<string, string>>();
		private int? _gradeValue = null;
		private bool _isGradeable = false;
		private bool _isNotInScenario = false;
		private Color _BackgroundColor = Colors.LightGray;
		private Boolean _ShowInLog = false;
		private Boolean _highlight = false;
		/// <summary>
		/// Display labels for the grade buttons, taken from the application's resources.
		/// </summary>
		public string PositiveGradeText
		{
			get
			{
				return Properties.Resources.PositiveGradeText;
			}
		}
		public string NeutralGradeText
		{
			get
			{
				return Properties.Resources.NeutralGradeText;
			}
		}
		public string NegativeGradeText
		{
			get
			{
				return Properties.Resources.NegativeGradeText;
			}
		}
		public string CustomGradeText
		{
			get
			{
				return Properties.Resources.CustomGradeText;
			}
		}

		public string NotInScenarioText
		{
			get
			{
				return Properties.Resources.NotInScenarioText;
			}
		}

		/// <summary>
		/// For a non-composite element this is its own list; HasGradeStringChoices and the
		/// GradeStringChoiceCommand's CanExecute both depend on it holding at least one pair.
		/// </summary>
		public List<KeyValuePair<string, string>> GradeStringChoices
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.GradeStringChoices;
				}
				return _gradeStringChoices;
			}
			set
			{
				_gradeStringChoices = value;
				NotifyPropertyChanged(() => GradeStringChoices);
			}
		}
		public string GradeString
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.GradeString;
				}
				return _gradeString;
			}
			set
			{
				_gradeString = value;
				// HasGradeString follows the raw value, so an unknown key still counts as a grade
				// while GradeText becomes null.
				HasGradeString = _gradeString != null;
				// GradeText is looked up in the session's CommentScales by the grade string; null,
				// or a key missing from that dictionary, clears it.
				if (value != null && SapsCommonResources.SessionResources.Get().Resources.CommentScales.ContainsKey(value))
				{
					GradeText = SapsCommonResources.SessionResources.Get().Resources.CommentScales[value];
				}
				else
				{
					GradeText = null;
				}
				NotifyPropertyChanged(() => GradeString);
			}
		}
		public string GradeText
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.GradeText;
				}
				return _gradeText;
			}
			set
			{
				_gradeText = value;
				NotifyPropertyChanged(() => GradeText);
			}
		}
		public bool HasGradeString
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.HasGradeString;
				}
				return _hasGradeString;
			}
			set
			{
				_hasGradeString = value;
				NotifyPropertyChanged(() => HasGradeString);
			}
		}
		public bool HasGradeStringChoices
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.HasGradeStringChoices;
				}
				return GradeStringChoices.Count > 0;
			}
		}
		public int? GradeValue
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.GradeValue;
				}
				return _gradeValue;
			}
			set
			{
				// Nothing happens for an unchanged value, so the marker image is recomputed only
				// on a real change.
				if (_gradeValue != value)
				{
					_gradeValue = value;
					NotifyPropertyChanged(() => GradeValue);
					UpdateGradeImage();
				}
			}
		}
		public bool IsGradeable
		{
			get
			{
				if (this is LogElementComposite_VM && (this as LogElementComposite_VM).CompositeBaseVM != null)
				{
					return (this as LogElementComposite_VM).CompositeBaseVM.IsGradeable;
				}
				return _isGradeable;
			}
			set
			{
				if (_isGradeable != value)
				{
					_isGradeable = value;
					NotifyPropertyChanged(() => IsGradeable);
				}
			}
		}

		/// <summary>
		/// Each read builds a new RelayCommand; CanExecute evaluates the current GradeValue, so a
		/// grade already positive disables this command.
		/// </summary>
		public ICommand PositiveGradeCommand
		{
			get
			{
				return new RelayCommand(o => { SetPositiveGrade(); }, o => { return CanSetPositiveGradeMethod(); });
			}
		}

		public ICommand NeutralGradeCommand
		{
			get
			{
				return new RelayCommand(o => { SetNeutralGrade(); }, o => { return CanSetNeutralGradeMethod(); });
			}
		}

		public ICommand NegativeGradeCommand
		{
			get
			{
				return new RelayCommand(o => { SetNegativeGrade(); }, o => { return CanSetNegativeGradeMethod(); });
			}
		}

		public ICommand GradeStringChoiceCommand
		{
			get
			{
				return new RelayCommand(o => { SetGradeStringChoice(o); }, o => { return CanSetGradeStringChoice(o); });
			}
		}
		private void SetPositiveGrade()
		{
			// A composite grades through CompositeBaseVM, creating one that shares this element's
			// log data and Id on the first grade. Setting it raises a full refresh, so the grade
			// getters then switch to it.
			if (this is LogElementComposite_VM)
			{
				if ((this as LogElementComposite_VM).CompositeBaseVM == null)
				{
					(this as LogElementComposite_VM).CompositeBaseVM = new LogElementBase_VM { LogElementType = LogElementType, Id = Id };
				}
				(this as LogElementComposite_VM).CompositeBaseVM.SetPositiveGrade();
				return;
			}

			// Non-composite path: the comment's type is marked invalid, the grade is written into
			// the log data, and the serialized element is sent under its Id; GradeValue and Image
			// of this view model are not changed here.
			if (LogElementType.LogItem.Comment != null)
			{
				LogElementType.LogItem.Comment.IsValidCommentType = false;
			}
			SetGrade(1);

			// OriginalLogElement is reset to null before the element is serialized and sent.
			LogElementType.OriginalLogElement = null;
			string xmlString = LogElementType.ToXml();
			NetClientLib.NetClientManager.sGet().changeLogElement(Id, xmlString);
		}
		private void SetNegativeGrade()
		{
			if (this is LogElementComposite_VM)
			{
				if ((this as LogElementComposite_VM).CompositeBaseVM == null)
				{
					(this as LogElementComposite_VM).CompositeBaseVM = new LogElementBase_VM { LogElementType = LogElementType, Id = Id };
				}
				(this as LogElementComposite_VM).CompositeBaseVM.SetNegativeGrade();
				return;
			}
			if (LogElementType.LogItem.Comment != null)
			{
				LogElementType.LogItem.Comment.IsValidCommentType = false;
			}
			SetGrade(-1);

			 LogElementType.OriginalLogElement = null;
			string xmlString = LogElementType.ToXml();
			NetClientLib.NetClientManager.sGet().changeLogElement(Id, xmlString);
		}
		private void SetNeutralGrade()
		{
			if (this is LogElementComposite_VM)
			{
				if ((this as LogElementComposite_VM).CompositeBaseVM == null)
				{
					(this as LogElementComposite_VM).CompositeBaseVM = new LogElementBase_VM { LogElementType = LogElementType, Id = Id };
				}
				(this as LogElementComposite_VM).CompositeBaseVM.SetNeutralGrade();
				return;
			}

			if (LogElementType.LogItem.Comment != null)
			{
				LogElementType.LogItem.Comment.IsValidCommentType = false;
			}
			SetGrade(0);

			LogElementType.OriginalLogElement = null;
			string xmlString = LogElementType.ToXml();
			NetClientLib.NetClientManager.sGet().changeLogElement(Id, xmlString);
		}

		/// <summary>
		/// Writes the same numeric grade into every part of the log item that holds one, so an item
		/// with more than one part gets the grade in each of them.
		/// </summary>
		private void SetGrade(int grade)
		{
			// Comment, DrugEvent and event_ are cast directly whenever they are non-null, so they
			// must implement IGradeableLogItemType or the cast throws.
			if (LogElementType.LogItem.Comment != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.Comment).NumericGrade = grade;
			}

			// The remaining parts are checked with "is", which skips them both when null and when
			// not gradeable.
			if (LogElementType.LogItem.CompositeEventStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.CompositeEventStart as IGradeableLogItemType).NumericGrade = grade;
			}

			if (LogElementType.LogItem.DrugEvent != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.DrugEvent).NumericGrade = grade;
			}
			if (LogElementType.LogItem.event_ != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.event_).NumericGrade = grade;
			}

			if (LogElementType.LogItem.FastForwardStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStart as IGradeableLogItemType).NumericGrade = grade;
			}

			if (LogElementType.LogItem.FastForwardStop is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStop as IGradeableLogItemType).NumericGrade = grade;
			}

			if (LogElementType.LogItem.InitialParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InitialParameterValues as IGradeableLogItemType).NumericGrade = grade;
			}

			if (LogElementType.LogItem.InstructorFeedback is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InstructorFeedback as IGradeableLogItemType).NumericGrade = grade;
			}

			if (LogElementType.LogItem.ParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.ParameterValues as IGradeableLogItemType).NumericGrade = grade;
			}
		}

		/// <summary>
		/// Same part-by-part walk as SetGrade, writing a string grade instead of a number.
		/// </summary>
		private void SetGradeString(string grade)
		{
			if (LogElementType.LogItem.Comment != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.Comment).StringGrade = grade;
			}

			if (LogElementType.LogItem.CompositeEventStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.CompositeEventStart as IGradeableLogItemType).StringGrade = grade;
			}

			if (LogElementType.LogItem.DrugEvent != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.DrugEvent).StringGrade = grade;
			}
			if (LogElementType.LogItem.event_ != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.event_).StringGrade = grade;
			}

			if (LogElementType.LogItem.FastForwardStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStart as IGradeableLogItemType).StringGrade = grade;
			}

			if (LogElementType.LogItem.FastForwardStop is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStop as IGradeableLogItemType).StringGrade = grade;
			}

			if (LogElementType.LogItem.InitialParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InitialParameterValues as IGradeableLogItemType).StringGrade = grade;
			}

			if (LogElementType.LogItem.InstructorFeedback is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InstructorFeedback as IGradeableLogItemType).StringGrade = grade;
			}

			if (LogElementType.LogItem.ParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.ParameterValues as IGradeableLogItemType).StringGrade = grade;
			}
		}

		/// <summary>
		/// Marks the string grade as not valid on every gradeable part rather than writing an empty
		/// string.
		/// </summary>
		private void ClearGradeString()
		{
			if (LogElementType.LogItem.Comment != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.Comment).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.CompositeEventStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.CompositeEventStart as IGradeableLogItemType).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.DrugEvent != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.DrugEvent).IsValidStringGrade = false;
			}
			if (LogElementType.LogItem.event_ != null)
			{
				((IGradeableLogItemType)LogElementType.LogItem.event_).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.FastForwardStart is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStart as IGradeableLogItemType).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.FastForwardStop is IGradeableLogItemType)
			{
				(LogElementType.LogItem.FastForwardStop as IGradeableLogItemType).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.InitialParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InitialParameterValues as IGradeableLogItemType).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.InstructorFeedback is IGradeableLogItemType)
			{
				(LogElementType.LogItem.InstructorFeedback as IGradeableLogItemType).IsValidStringGrade = false;
			}

			if (LogElementType.LogItem.ParameterValues is IGradeableLogItemType)
			{
				(LogElementType.LogItem.ParameterValues as IGradeableLogItemType).IsValidStringGrade = false;
			}

		}

		private void SetGradeStringChoice(object param)
		{
			if (this is LogElementComposite_VM)
			{
				if ((this as LogElementComposite_VM).CompositeBaseVM == null)
				{
					(this as LogElementComposite_VM).CompositeBaseVM = new LogElementBase_VM { LogElementType = LogElementType, Id = Id };
				}
				(this as LogElementComposite_VM).CompositeBaseVM.SetGradeStringChoice(param);
				return;
			}
			// A parameter that is not a string becomes null and is stored as a null string grade.
			string grade = param as string;
			// The localized "clear" choice is compared by text, so it clears the string grade
			// instead of being stored as one.
			if (grade == Properties.Resources.GradeChoices_Clear)
			{
				ClearGradeString();
			}
			else
			{
				SetGradeString(grade);
			}

			 LogElementType.OriginalLogElement = null;
			string xmlString = LogElementType.ToXml();
			NetClientLib.NetClientManager.sGet().changeLogElement(Id, xmlString);
		}

		public bool CanSetPositiveGrade
		{
			get
			{
				return CanSetPositiveGradeMethod();
			}
		}
		/// <summary>
		/// Positive is allowed when ungraded or not already positive: GradeValue null, 0 or -1
		/// gives true, 1 gives false.
		/// </summary>
		private bool CanSetPositiveGradeMethod()
		{
			return (GradeValue == null || GradeValue <= 0);
		}

		public bool CanSetNegativeGrade
		{
			get
			{
				return CanSetNegativeGradeMethod();
			}
		}
		/// <summary>
		/// Negative is allowed when ungraded or not already negative: GradeValue 1 or 0 gives true,
		/// -1 gives false.
		/// </summary>
		private bool CanSetNegativeGradeMethod()
		{
			return (GradeValue == null || GradeValue >= 0);
		}

		public bool CanSetNeutralGrade
		{
			get
			{
				return CanSetNeutralGradeMethod();
			}
		}
		/// <summary>
		/// Neutral is allowed unless GradeValue is exactly 0; null, 1 and -1 all give true.
		/// </summary>
		private bool CanSetNeutralGradeMethod()
		{
			return (GradeValue == null || GradeValue != 0);
		}

		/// <summary>
		/// The command parameter is ignored; only whether any choices exist matters.
		/// </summary>
		private bool CanSetGradeStringChoice(Object o)
		{
			return HasGradeStringChoices;
		}
		public string TypeString
		{
			get
			{
				// Full runtime type name, for example "FensaRel.LogView.LogElementDrug_VM" for a
				// drug element.
				return GetType().ToString();
			}
		}

		public int Level
		{
			get;
			set;
		}

		public bool IsNotInScenario
		{
			get
			{
				return _isNotInScenario;
			}
			set
			{
				_isNotInScenario = value;
				NotifyPropertyChanged(() => IsNotInScenario);
			}
		}

		public bool ShowInLog
		{
			get
			{
				return _ShowInLog;
			}
			set

			{
				_ShowInLog = value;
				NotifyPropertyChanged(() => ShowInLog);
			}
		}

		public bool Highlight
		{
			get
			{
				return _highlight;
			}
			set

			{
				_highlight = value;
				NotifyPropertyChanged(() => Highlight);
				// Assigning true raises a notification with true and then sets the value back to
				// false with a second notification, so the stored value stays false and bindings
				// see a brief pulse.
				if(value)
				{
					Highlight = false;
				}
			}
		}
		public Color BackgroundColor
		{
			get
			{
				return _BackgroundColor;
			}
			set
			{
				_BackgroundColor = value;
				NotifyPropertyChanged(() => BackgroundColor);
			}
		}

		/// <summary>
		/// Recomputes the marker from GradeValue: for example 2 gives the positive marker, -3 the
		/// negative one, and 0 or null the neutral one.
		/// </summary>
		protected void UpdateGradeImage()
		{
			// Resetting to neutral first means a positive or negative grade raises two Image
			// notifications, the last one carrying the final marker.
			Image = "/FensaRel;component/Resources/marker_neutral.png";
			if (GradeValue != null)
			{
				if (GradeValue > 0)
				{
					Image = "/FensaRel;component/Resources/marker_positive.png";
				}
				if (GradeValue < 0)
				{
					Image = "/FensaRel;component/Resources/marker_negative.png";
				}
			}
		}
	}
}
