/*
 * Dialog model for changing one response parameter, either as a timed transition or by writing the
 * value directly. The response-id constructor creates a server-mirror int parameter named after
 * the response and reads its current value. It also reads the manikin's range, lists the
 * transition kinds and durations, and selects the first of each. The user edits NewValue, and
 * Apply is enabled only while it differs from Value. Apply sends either the difference with a
 * duration and kind, or the new absolute value. Apply and Cancel both hide the model and raise
 * RequestClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using ElteNoPublic.Tools;
using static Zalrevel.ScenarioFileLib.Enumerations;
using Zalrevel.ManikinCapabilitiesHelper;
using ObsaVex;
using ManikinCapabilitiesHelperCsNet;
using NetParamLibCS;
using NetClientLib;


namespace FensaRel.Ctg
{
	public class InstantTrend_VM : PropertyChangedBase
	{
		private ParameterDocValue<int>	_doc;
		private AllResponsesEnum		_responseId;
		private string					_id				= "";
		private double					_value;
		private double					_newValue;
		private double					_min;
		private double					_max;
		private double					_step;
		private ObservableCollection<KeyValuePair<string, int>>	_times = new ObservableCollection<KeyValuePair<string, int>>();
		private KeyValuePair<string, int>						_selectedTime;
		private ObservableCollection<KeyValuePair<string, int>>	_transitions = new ObservableCollection<KeyValuePair<string, int>>();
		private KeyValuePair<string, int>						_selectedTransition;
		private RelayCommand			_cancelCmd;
		private RelayCommand			_applyCmd;
		private bool _visible = true;

		/// <summary>
		/// Builds the model around a live parameter. The string form of the response id serves as
		/// the parameter name and as Id.
		/// </summary>
		public InstantTrend_VM(AllResponsesEnum id)
		{
			var _pMaker = ParameterMaker.sGet();
			_responseId	= id;
			string title = AllResponsesEnumToString(id);

			// The cast requires the created parameter to be an int value document.
			_doc		= (ParameterDocValue<int>)_pMaker.createServerMirrorParameter(ParameterListName, title, ParameterType.TYPE_INT_IS_INT, SendBehavior.SERVER_MIRROR);
			var range	= ManikinCapabilitiesModel.get().GetRange(id, (Zalrevel.ManikinCapabilitiesLib.Enumerations.PlatformNameEnum)(-1), SessionManager.get().ManikinType, null);

			Id			= title;
			// The bounds come before Value so the initial parameter value is clamped to the
			// manikin range.
			Min			= range.Min;
			Max			= range.Max;
			Value		= _doc.paramValue;
			// NewValue starts equal to Value, so Apply stays disabled until the user changes it.
			NewValue	= Value;
			Step		= 1;

			Transitions.Add(new KeyValuePair<string, int>("LINEAR", (int)TransitionKind.TC_LINEAR));
			Transitions.Add(new KeyValuePair<string, int>("EXPONENTIAL", (int)TransitionKind.TC_EXPONENTIAL));
			Transitions.Add(new KeyValuePair<string, int>("INVERSE_EXPONENTIAL", (int)TransitionKind.TC_INVERSE_EXPONENTIAL));
			Transitions.Add(new KeyValuePair<string, int>("SINUS", (int)TransitionKind.TC_SINUS));

			// The label is minutes:seconds and the number is seconds, e.g. "1:00" maps to 60 and
			// "10:00" to 600.
			TransitionTimes.Add(new KeyValuePair<string, int>("0:10", 10));
			TransitionTimes.Add(new KeyValuePair<string, int>("0:20", 20));
			TransitionTimes.Add(new KeyValuePair<string, int>("0:40", 40));
			TransitionTimes.Add(new KeyValuePair<string, int>("1:00", 60));
			TransitionTimes.Add(new KeyValuePair<string, int>("2:00", 120));
			TransitionTimes.Add(new KeyValuePair<string, int>("3:00", 180));
			TransitionTimes.Add(new KeyValuePair<string, int>("4:00", 240));
			TransitionTimes.Add(new KeyValuePair<string, int>("5:00", 300));
			TransitionTimes.Add(new KeyValuePair<string, int>("10:00", 600));

			// The defaults are the first entries: 10 seconds and linear.
			SelectedTime = TransitionTimes[0];
			SelectedTransition = Transitions[0];
		}

		/// <summary>
		/// This constructor and the next create no parameter and fill neither list. They only set
		/// the id, range, value and step.
		/// </summary>
		public InstantTrend_VM(string id, double value, double min, double max)
		{
			Id			= id;
			Min			= min;
			Max			= max;
			Value		= value;
			var range	= max - min;
			// Same step rule as the widgets: a range up to 1 gives 0.01, up to 20 gives 0.1, and
			// anything wider gives 1.
			if (range <= 1.0)
			{
				Step	= 0.01;
			}
			else if (range <= 20)
			{
				Step	= 0.1;
			}
			else
			{
				Step	= 1;
			}
		}

		public InstantTrend_VM(string id, double value, double min, double max, double step)
		{
			Id		= id;
			Min		= min;
			Max		= max;
			Value	= value;
			Step	= step;
		}

		public string	Title
		{
			get
			{
				return Id;
			}
		}

		public string	Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
				NotifyPropertyChanged(() => Id);
				// Title is derived from Id, so both are announced.
				NotifyPropertyChanged(() => Title);
			}
		}

		public double Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value == value)
				{
					return;
				}
				_value = value;
				if (_value > Max)
				{
					_value = Max;
				}
				else if (_value < Min)
				{
					_value = Min;
				}
				NotifyPropertyChanged(() => Value);
			}
		}

		public double NewValue
		{
			get
			{
				return _newValue;
			}
			set
			{
				if (_newValue == value)
				{
					return;
				}
				_newValue = value;
				if (_newValue > Max)
				{
					_newValue = Max;
				}
				else if (_newValue < Min)
				{
					_newValue = Min;
				}
				// CanApplyTransition compares NewValue with Value, so the Apply command is
				// refreshed on every change.
				if (_applyCmd != null)
				{
					_applyCmd.RaiseCanExecuteChanged();
				}
				NotifyPropertyChanged(() => NewValue);
			}
		}

		public double	Min
		{
			get
			{
				return _min;
			}
			set
			{
				if (_min == value)
				{
					return;
				}
				_min = value;
				NotifyPropertyChanged(() => Min);
			}
		}

		public double Max
		{
			get
			{
				return _max;
			}
			set
			{
				if (_max == value)
				{
					return;
				}
				_max = value;
				NotifyPropertyChanged("Max");
			}
		}

		public double Step
		{
			get
			{
				return _step;
			}
			set
			{
				if (_step == value)
				{
					return;
				}
				_step = value;
				NotifyPropertyChanged("Step");
			}
		}

		public bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible == value) { return; }
				_visible = value;
				NotifyPropertyChanged(()=> Visible);
			}
		}

		public ObservableCollection<KeyValuePair<string, int>> TransitionTimes
		{
			get
			{
				return _times;
			}
		}

		public KeyValuePair<string, int>	SelectedTime
		{
			get
			{
				return _selectedTime;
			}
			set
			{
				_selectedTime = value;
				NotifyPropertyChanged(() => SelectedTime);
			}
		}

		public ObservableCollection<KeyValuePair<string, int>> Transitions
		{
			get
			{
				return _transitions;
			}
		}

		public KeyValuePair<string, int>	SelectedTransition
		{
			get
			{
				return _selectedTransition;
			}
			set
			{
				_selectedTransition = value;
				NotifyPropertyChanged(() => SelectedTransition);
				// UseTransition depends on the selection, so its notice is raised here too.
				NotifyPropertyChanged(() => UseTransition);
			}
		}
		public bool UseTransition
		{
			get
			{
				// True for every kind except immediate.
				return SelectedTransition.Value != (int)TransitionKind.TC_IMMEDIATE;
			}
		}

		private void CancelExecute()
		{
			Visible = false;
			NotifyRequestClose();
		}

		public ICommand CancelCmd
		{
			get
			{
				if (_cancelCmd == null)
				{
					_cancelCmd = new RelayCommand(o => CancelExecute());
				}
				return _cancelCmd;
			}
		}

		private bool	CanApplyTransition()
		{
			// Exact comparison, so any clamped difference enables Apply.
			return NewValue != Value;
		}

		private void	ApplyTransitionExecute()
		{
			if (UseTransition)
			{
				// The parameter index is offset by the response id, and the change is sent as a
				// truncated delta. For example, Value 120 and NewValue 135.7 send 15, together
				// with the selected seconds and transition kind.
				NetClientManager.sGet().setNumericParameter((int)ColumnDataFromScenario.COLDATA_CURR_RESPONSE_MAX - 1 + (int)_responseId, (int)(NewValue - Value), 0, 0, SelectedTime.Value, SelectedTransition.Value);
			}
			else
			{
				// Without a transition, the absolute value is written straight to the mirrored
				// parameter, truncated to int.
				_doc.paramValue = (int)NewValue;
			}
			// The model is hidden before RequestClose fires, so listeners see it hidden.
			Visible = false;
			NotifyRequestClose();
		}

		public ICommand	ApplyCmd
		{
			get
			{
				if (_applyCmd == null)
				{
					_applyCmd = new RelayCommand(o => ApplyTransitionExecute(), o => CanApplyTransition());
				}
				return _applyCmd;
			}
		}

		public event Action RequestClose;

		private void NotifyRequestClose()
		{
			// With no subscribers nothing happens.
			RequestClose?.Invoke();
		}

		/// <summary>	Name of the parameter list that this simulation is using.	</summary>
		private static string ParameterListName	= SessionManager.GetApplicationParameterListName("CL");

	}  // class		InstantTrend_VM
}  // namespace
