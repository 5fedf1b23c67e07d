/*
 * View model for a drug log entry, holding drug and route ids, dose, action, start state, validity
 * flags and a total. Every setter stores its value and raises a change notification even when the
 * value is unchanged; nothing here derives one property from another.
 */
namespace FensaRel.LogView
{
	using System;

	[Serializable]
	public class LogElementDrug_VM : LogElementBase_VM
	{
		private string _drugId = "";
		public string DrugId
		{
			get
			{
				return _drugId;
			}
			set
			{
				_drugId = value;
				NotifyPropertyChanged(() => DrugId);
			}
		}

		private string _routeId = "";
		public string RouteId
		{
			get
			{
				return _routeId;
			}
			set
			{
				_routeId = value;
				NotifyPropertyChanged(() => RouteId);
			}
		}

		private string _dose = "";
		public string Dose
		{
			get
			{
				return _dose;
			}
			set
			{
				_dose = value;
				NotifyPropertyChanged(() => Dose);
			}
		}

		private string _action = "";
		public string Action
		{
			get
			{
				return _action;
			}
			set
			{
				_action = value;
				NotifyPropertyChanged(() => Action);
			}
		}

		private bool _hasStarted = false;

		public bool HasStarted
		{
			get
			{
				return _hasStarted;
			}
			set
			{
				_hasStarted = value;
				NotifyPropertyChanged(() => HasStarted);
			}
		}

		/// <summary>
		/// The field name differs from its property: it backs IsStartedValid.
		/// </summary>
		private bool _isValidStarted = false;

		public bool IsStartedValid
		{
			get
			{
				return _isValidStarted;
			}
			set
			{
				_isValidStarted = value;
				NotifyPropertyChanged(() => IsStartedValid);
			}
		}

		/// <summary>
		/// Backs IsCapTotalSecondsValid, which is kept apart from the CapTotal value below.
		/// </summary>
		private bool _isValidCapTotalSeconds = false;
		public bool IsCapTotalSecondsValid
		{
			get
			{
				return _isValidCapTotalSeconds;
			}
			set
			{
				_isValidCapTotalSeconds = value;
				NotifyPropertyChanged(() => IsCapTotalSecondsValid);
			}
		}

		/// <summary>
		/// Starts at 0 until assigned.
		/// </summary>
		private int _capTotal;
		public int CapTotal
		{
			get
			{
				return _capTotal;
			}
			set
			{
				_capTotal = value;
				NotifyPropertyChanged(() => CapTotal);
			}
		}
	}
}
