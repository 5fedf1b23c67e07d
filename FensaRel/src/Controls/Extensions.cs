/*
 * Tolerance-based double comparisons and rounding: values within 1E-08 of each other count as
 * equal, and rounding either keeps eight decimals or snaps to a tick grid.
 */
using System;

namespace FensaRel.Controls
{
	internal static class Extensions
	{
		public static bool GreaterThanOrEqualTo(this double a, double b)
		{
			return Math.Abs(b - a) < Extensions.DoubleEpsilon || a > b;
		}

		public static bool LessThanOrEqualTo(this double a, double b)
		{
			return Math.Abs(b - a) < Extensions.DoubleEpsilon || a < b;
		}

		public static bool EqualTo(this double a, double b)
		{
			return Math.Abs(b - a) < Extensions.DoubleEpsilon;
		}

		public static double RoundToEpsilon(this double val)
		{
			return Math.Round(val, DoubleEpsilonDigits);
		}

		/// <summary>
		/// Snaps to the nearest start + k*Tick; e.g. val 7.4, start 1, Tick 2 gives round(3.2) = 3,
		/// so 3*2 + 1 = 7.
		/// </summary>
		public static double RoundTo(this double val, double start, double Tick)
		{
			return Math.Round((val - start) / Tick) * Tick + start;
		}

		private const int DoubleEpsilonDigits = 8;

		private const double DoubleEpsilon = 1E-08;
	}
}
