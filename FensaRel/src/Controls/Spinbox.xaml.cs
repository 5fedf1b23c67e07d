/*
 * Integer up/down input bounded by Min and Max, in which Value and Text feed each other. Setting
 * Value records ValueError and, when in range, syncs Text, refreshes the up/down flags and raises
 * ValueChanged. Setting Text parses the string, routes it through Value, then raises TextChanged.
 * The buttons move Value by Step, clamped to the range.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lleap.Ui.Base.Bases.UserControls;

namespace FensaRel.Controls
{
	public partial class Spinbox : LleapBaseSpecialIotUserControl, INotifyPropertyChanged
	{
		public Spinbox()
		{
			this.InitializeComponent();
			this.Min = 0;
			this.Max = 100;
			this.Step = 10;
			this.Value = 1;
			this.Value = 0;
			this.Text = "0";
		}

		public event Action<object, int> ValueChanged;

		public event Action<object, string> TextChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyChange(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, e);
			}
		}

		public string Text
		{
			get
			{
				return this._text;
			}
			set
			{
				try
				{
					// Empty input is ignored, and unchanged text is reprocessed only while
					// ValueError is set, so re-entering the same text can clear an error.
					if ((this._text != value || this.ValueError) && value != "")
					{
						// int.Parse throws on non-numeric text or on numbers outside Int32, and
						// the catch only sets ValueError, leaving _text and Value as they were.
						if (int.Parse(value) != this.Value || this.ValueError)
						{
							this.Value = int.Parse(value);
						}
						// _text takes Value's canonical form; e.g. input "007" is stored and
						// reported as "7".
						this._text = this.Value.ToString();
						this.NotifyChange(new PropertyChangedEventArgs("Text"));
						Action<object, string> textChanged = this.TextChanged;
						if (textChanged != null)
						{
							textChanged(this, this._text);
						}
					}
				}
				catch
				{
					this.ValueError = true;
				}
			}
		}

		public int Value
		{
			get
			{
				return (int)base.GetValue(Spinbox.ValueProperty);
			}
			set
			{
				int num = value;
				// Out-of-range numbers are still stored; only the Text sync, flag notifications
				// and ValueChanged are skipped. For example, with Max 100 and input 150, Value
				// becomes 150 and ValueError becomes true.
				this.ValueError = (num < this.Min || num > this.Max);
				// ValuePropertyChangedCallback calls this setter again after the write, and on
				// that inner call num equals Value, so no further write happens.
				if (num != this.Value)
				{
					base.SetValue(Spinbox.ValueProperty, num);
				}
				if (!this.ValueError)
				{
					this.Text = num.ToString();
					this.NotifyChange(new PropertyChangedEventArgs("AllowUp"));
					this.NotifyChange(new PropertyChangedEventArgs("AllowDown"));
					this.NotifyChange(new PropertyChangedEventArgs("DenyUp"));
					this.NotifyChange(new PropertyChangedEventArgs("DenyDown"));
					Action<object, int> valueChanged = this.ValueChanged;
					if (valueChanged != null)
					{
						valueChanged(this, num);
					}
				}
			}
		}

		public bool AllowUp
		{
			get
			{
				return this.Value < this.Max;
			}
		}

		public bool DenyDown
		{
			get
			{
				return !this.AllowDown;
			}
		}

		public bool DenyUp
		{
			get
			{
				return !this.AllowUp;
			}
		}

		public bool AllowDown
		{
			get
			{
				return this.Value > this.Min;
			}
		}

		public bool ValueError
		{
			get
			{
				return this.valueError;
			}
			set
			{
				this.valueError = value;
				this.NotifyChange(new PropertyChangedEventArgs("ValueError"));
			}
		}

		/// <summary>
		/// Runs on every write to the property, including bindings, so binding-driven values also
		/// go through the range check and Text sync.
		/// </summary>
		private static void ValuePropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			((Spinbox)sender).Value = int.Parse(e.NewValue.ToString());
		}

		public int Min
		{
			get
			{
				return (int)base.GetValue(Spinbox.MinProperty);
			}
			set
			{
				base.SetValue(Spinbox.MinProperty, value);
			}
		}

		public int Max
		{
			get
			{
				return (int)base.GetValue(Spinbox.MaxProperty);
			}
			set
			{
				base.SetValue(Spinbox.MaxProperty, value);
			}
		}

		public int Step
		{
			get
			{
				return (int)base.GetValue(Spinbox.StepProperty);
			}
			set
			{
				base.SetValue(Spinbox.StepProperty, value);
			}
		}

		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			base.LocalClickEventHandler(sender, e);
			// For example, Value 95, Step 10 and Max 100 give 100 rather than 105.
			int num = this.Value + this.Step;
			if (num > this.Max)
			{
				num = this.Max;
			}
			this.Value = num;
		}

		private void SubtractButton_Click(object sender, RoutedEventArgs e)
		{
			base.LocalClickEventHandler(sender, e);
			int num = this.Value - this.Step;
			if (num < this.Min)
			{
				num = this.Min;
			}
			this.Value = num;
		}

		/// <summary>
		/// No default is registered, so Value, Min, Max and Step start at 0 until the constructor
		/// assigns them.
		/// </summary>
		public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(Spinbox), new PropertyMetadata(new PropertyChangedCallback(Spinbox.ValuePropertyChangedCallback)));

		public static DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(int), typeof(Spinbox));

		public static DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int), typeof(Spinbox));

		public static DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(int), typeof(Spinbox));

		private bool valueError;

		protected string _text = "";
	}
}
