/*
 * Displays averaged compression values as four text labels, each with its own text color and a
 * panel that is hidden when the value equals a placeholder. Callers pass each value as
 * preformatted text. Each setter writes its label and, for three of the values, also switches the
 * matching panel's visibility. The getters return the label content as text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FensaRel
{
	public class NeedAttentionArgs : EventArgs
	{
		public bool ClearAttention { get; set; }
		public bool SetPropertyEvenIfSelected { get; set; }
	}

	/// <summary>
	/// Interaction logic for CompressionsAverage.xaml
	/// </summary>
	public partial class CompressionsAverage : UserControl
	{
		public string Rate
		{
			get
			{
				return RateLabel.Content.ToString();
			}

			set
			{
				RateLabel.Content = value;
			}
		}
		public System.Windows.Media.Brush RateColor
		{
			get { return RateLabel.Foreground; }
			set { RateLabel.Foreground = value; }
		}

		public string Release
		{
			get
			{
				return ReleaseLabel.Content.ToString();
			}

			set
			{
				ReleaseLabel.Content = value;

				// The placeholder "-1%" hides the release panel, and because the value is trimmed
				// first, " -1% " hides it too. Hidden, unlike Collapsed, keeps the panel's space
				// in the layout, so the other values do not shift.
				ReleasePanel.Visibility = value.Trim() != "-1%" ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public System.Windows.Media.Brush ReleaseColor
		{
			get { return ReleaseLabel.Foreground; }
			set { ReleaseLabel.Foreground = value; }
		}

		public string Distance
		{
			get
			{
				return DistanceLabel.Content.ToString();
			}

			set
			{
				DistanceLabel.Content = value;

				// Unlike Release and HandsOnTime, this value is not trimmed: only exactly "-1"
				// hides the distance panel, so " -1" stays visible.
				DistancePanel.Visibility = value != "-1" ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public System.Windows.Media.Brush DistanceColor
		{
			get { return DistanceLabel.Foreground; }
			set { DistanceLabel.Foreground = value; }
		}

		public string HandsOnTime
		{
			get
			{
				return NoFlowTimeLabel.Content.ToString();
			}

			set
			{
				NoFlowTimeLabel.Content = value;

				// A value of "0" after trimming hides the hands panel, while "0.0" or "00" stays
				// visible.
				HandsPanel.Visibility = value.Trim() != "0" ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public System.Windows.Media.Brush HandsOnTimeColor
		{
			get { return NoFlowTimeLabel.Foreground; }
			set { NoFlowTimeLabel.Foreground = value; }
		}

		public CompressionsAverage()
		{
			InitializeComponent();
		}
	}
}
