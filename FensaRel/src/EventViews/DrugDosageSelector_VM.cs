/*
 * Holds the state behind one drug dose or rate picker as bindable properties: units, a
 * slider-style range with three tick sizes, the current and default value, and a visibility and
 * selection flag. Value is stored in one unit, and DoseOrRate exposes it multiplied by
 * ConversionFactor, so a setter that changes either input also raises a change for DoseOrRate.
 * Executing SelectedCommand raises SelectedChanged with this instance, so a parent can react to
 * which selector was picked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Lleap.Ui.Base;

namespace FensaRel.EventViews
{
	public class DrugDosageSelector_VM : Base_VM
	{
		private bool _visible = false;
		private string _primaryUnit = "";
		private string _unit = "";
		/// <summary>
		/// Starts at 1 so DoseOrRate equals Value until a real factor is set.
		/// </summary>
		private double _conversionFactor = 1;
		private double _minimum = 0d;
		private double _maximum = 0d;
		private double _smallTick = 0d;
		private double _mediumTick = 0d;
		private double _largeTick = 0d;
		private double _value = 0d;
		private double _defaultValue = 0d;
		private bool isSelected;

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; NotifyPropertyChanged<bool>( () => this.Visible ); }
		}

		public string PrimaryUnit
		{
			get
			{
				return _primaryUnit;
			}
			set
			{
				_primaryUnit = value; NotifyPropertyChanged<String>( () => this.PrimaryUnit );
			}
		}

		public string Unit
		{
			get
			{
				return _unit;
			}
			set
			{
				_unit = value; NotifyPropertyChanged<String>( () => this.Unit );
			}
		}

		public double ConversionFactor
		{
			get
			{
				return _conversionFactor;
			}
			set
			{
				// Equal values return early, so no change notifications are raised for them.
				if( _conversionFactor == value ) return;
				_conversionFactor = value; NotifyPropertyChanged<double>( () => this.ConversionFactor );
				NotifyPropertyChanged<double>( () => this.DoseOrRate );
			}
		}

		public double Minimum
		{
			get
			{
				return _minimum;
			}

			set
			{
				_minimum = value; NotifyPropertyChanged<double>( () => this.Minimum );
			}
		}

		public double Maximum
		{
			get
			{
				return _maximum;
			}

			set
			{
				_maximum = value; NotifyPropertyChanged<double>( () => this.Maximum );
			}
		}

		public double SmallTick
		{
			get
			{
				return _smallTick;
			}

			set
			{
				_smallTick = value; NotifyPropertyChanged<double>( () => this.SmallTick );
			}
		}

		public double MediumTick
		{
			get
			{
				return _mediumTick;
			}

			set
			{
				_mediumTick = value; NotifyPropertyChanged<double>( () => this.MediumTick );
			}
		}

		public double LargeTick
		{
			get
			{
				return _largeTick;
			}

			set
			{
				_largeTick = value; NotifyPropertyChanged<double>( () => this.LargeTick );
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
				if( _value == value ) return;
				_value = value;

				NotifyPropertyChanged<double>( () => this.Value );
				// DoseOrRate has no field of its own, so bindings to it are only refreshed by this
				// explicit notification.
				NotifyPropertyChanged<double>( () => this.DoseOrRate );
			}
		}

		public double DefaultValue
		{
			get
			{
				return _defaultValue;
			}

			set
			{
				if( _defaultValue == value ) return;
				_defaultValue = value; NotifyPropertyChanged<double>( () => this.DefaultValue );
			}
		}


		/// <summary>
		/// Derived in both directions: with Value 2 and ConversionFactor 5 the getter gives 10, and
		/// setting 10 stores 10 / 5 = 2 back into Value, which raises both change notifications.
		/// </summary>
		public double DoseOrRate
		{
			get { return this.Value * this.ConversionFactor; }
			set
			{
				Value = value / ConversionFactor;
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				if( isSelected == value ) return;
				isSelected = value; NotifyPropertyChanged<bool>( () => this.IsSelected );
			}
		}

		/// <summary>
		/// IsSelected does not raise this event; only SelectedCommand does, through Selected().
		/// </summary>
		public event Action<DrugDosageSelector_VM> SelectedChanged;
		private void Selected()
		{
			if (SelectedChanged != null) SelectedChanged(this);
		}

		public ICommand SelectedCommand
		{
			get
			{
				// A new command is built on each read, and it has no can-execute check.
				return new RelayCommand( o =>
				{
					Selected();
				}, null );
			}
		}

	}

}
