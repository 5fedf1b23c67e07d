/*
 * Two bindable numeric editors, one for doubles and one for ints. Each holds an id, a value
 * clamped to its min and max, a step and a selection flag. Setters other than Id raise a change
 * notice only when the stored value changes. UpdateIsSelected clears the flag when the value
 * equals a given deactivation value.
 */
using System;
using System.Linq.Expressions;
using ElteNoPublic.Tools;
using static Zalrevel.ScenarioFileLib.Enumerations;
using NetParamLibCS;
using Zalrevel.ScenarioFileLib;
using SapsCommonResources;
using FensaRel.Framework;

using CtgStreaming;

namespace FensaRel.Ctg
{
	#region Double data with range

	public class CtgDouble_VM : CtgBase_VM
	{
		private string		_id				= "";
		private bool		_isSelected		= true;
		private double		_value;
		private double		_min;
		private double		_max;
		private double		_step;

		/// <summary>
		/// Min and Max are set before Value so that clamping uses the new bounds. The step follows
		/// the range: 0..1 gives 0.01, 0..20 gives 0.1, and 0..100 gives 1.
		/// </summary>
		public CtgDouble_VM(string id, double value, double min, double max)
		{
			Id			= id;
			IsSelected	= true;
			Min			= min;
			Max			= max;
			Value		= value;

			double range	= max - min;
			if (range <= 1.0)
				Step	= 0.01;
			else if (range <= 20)
				Step	= 0.1;
			else
				Step	= 1;
		}

		public CtgDouble_VM(string id, double value, double min, double max, double step)
		{
			Id			= id;
			IsSelected	= true;
			Min			= min;
			Max			= max;
			Value		= value;
			Step		= step;
		}

		public void UpdateIsSelected(double deactivationValue)
		{
			// This is an exact comparison. For example, with a deactivation value of 0 and a value
			// of 0 the editor becomes unselected, while 0.001 keeps it selected.
			IsSelected = !((Value == deactivationValue));
		}

		/// <summary>
		/// Unlike the other setters, Id raises a notice even when the value is unchanged.
		/// </summary>
		public string		Id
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

		public virtual bool	IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected == value){ return; }
				_isSelected = value;
				NotifyPropertyChanged("IsSelected");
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
				// The equality check runs before clamping. With Max 10, setting 12 stores 10.
				if (_value == value) { return; }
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

		/// <summary>
		/// Changing Min or Max does not re-clamp a value that is already stored.
		/// </summary>
		public double Min
		{
			get
			{
				return _min;
			}
			set
			{
				if (_min == value) { return; }
				_min = value;
				NotifyPropertyChanged("Min");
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
				if (_max == value) { return; }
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
				if (_step == value) { return; }
				_step = value;
				NotifyPropertyChanged("Step");
			}
		}

	}  // class


	#endregion

	#region Integer data with range

	public class CtgInt_VM : CtgBase_VM
	{
		private string		_id				= "";
		private bool		_isSelected		= true;
		private int			_value;
		private int			_min;
		private int			_max;
		private int			_step;

		/// <summary>
		/// The step is 1 for a range up to 20 and 5 above that. For example, 0..20 gives 1 and
		/// 0..100 gives 5.
		/// </summary>
		public CtgInt_VM(string id, int value, int min, int max)
		{
			Id			= id;
			IsSelected	= true;
			Min			= min;
			Max			= max;
			Value		= value;

			int range	= max - min;
			int normal	= 20;
			if (range <= normal)
				Step	= 1;
			else
				Step	= 5;
		}

		public CtgInt_VM(string id, int value, int min, int max, int step)
		{
			Id			= id;
			IsSelected	= true;
			Min			= min;
			Max			= max;
			Value		= value;
			Step		= step;
		}

		/// <summary>
		/// The flag is set only from an exact match with the deactivation value, e.g. 0.
		/// </summary>
		public void UpdateIsSelected(int deactivationValue)
		{
			IsSelected = !(Value == deactivationValue);
		}

		public string		Id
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

		public virtual bool	IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (_isSelected == value){ return; }
				_isSelected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}

		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value == value) { return; }
				// Clamped to the bounds after the equality check. With Min 5, setting 2 stores 5.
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

		public int Min
		{
			get
			{
				return _min;
			}
			set
			{
				if (_min == value) { return; }
				_min = value;
				NotifyPropertyChanged("Min");
			}
		}

		public int Max
		{
			get
			{
				return _max;
			}
			set
			{
				if (_max == value) { return; }
				_max = value;
				NotifyPropertyChanged("Max");
			}
		}

		public int Step
		{
			get
			{
				return _step;
			}
			set
			{
				if (_step == value) { return; }
				_step = value;
				NotifyPropertyChanged("Step");
			}
		}

	}  // class

	#endregion

}  // namespace
