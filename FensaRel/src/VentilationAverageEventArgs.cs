/*
 * Event argument types for ventilation and compression measurements. The average and real-time
 * types turn a rate into a dial angle measured from the midpoint of the allowed range, and the
 * ventilation average also derives a score. Simple int and bool wrappers follow.
 */
using System;
using System.Collections.Generic;

namespace FensaRel
{
	public class VentilationsVolumeMaxEventArgs : EventArgs
	{
		public readonly int volume;

		public VentilationsVolumeMaxEventArgs(int aVolume)
		{
			volume = aVolume;
		}
	}

    public class VentilationsVolumeHistoryEventArgs : EventArgs
    {
        public readonly List<int> shortHistory;
        public readonly List<KeyValuePair<int, int>> fullHistory;
        public readonly int maxVolume;
        public readonly int minVolume;

        public VentilationsVolumeHistoryEventArgs(List<int> aShortHistory, List<KeyValuePair<int, int>> aFullHistory, int aMinVolume, int aMaxVolume)
        {
            shortHistory = aShortHistory;
            fullHistory = aFullHistory;
            minVolume = aMinVolume;
            maxVolume = aMaxVolume;
        }
    }

    public class VentilationsAverageEventArgs : EventArgs
	{
        public readonly int rate;
        public readonly int minRate;
        public readonly int maxRate;
        /// <summary>
        /// Zero at the midpoint of the rate range and 180 at either limit, clamped to ±360.
        /// </summary>
        public readonly int rateDegree;
		public readonly int volume;
		public readonly int minVol;
		public readonly int maxVol;
		public readonly int inflation;
		public readonly int score;

        public VentilationsAverageEventArgs(	int rate, int minRate, int maxRate, 
												int volume, int minVol, int maxVol, int inflation)
        {
            this.rate = rate;
            this.minRate = minRate;
            this.maxRate = maxRate;
            this.minVol = minVol;
            this.maxVol = maxVol;
            this.volume = volume;
            this.inflation = inflation;
			// rateDegree and score stay 0 when minRate equals maxRate, because of the early
			// return.
			this.score = 0;

            if ((maxRate - minRate) == 0)
            {
                return;
            }

            // For limits 10..12, the midpoint is 11; a rate of 12 gives 360*1/2 = 180, and a rate
            // of 14 gives 540, which is clamped to 360.
            double avg = (maxRate + minRate)/2.0;

            rateDegree = (int)((360 * (rate - avg)) / (maxRate - minRate));
            if (rateDegree < -360)
            {
                rateDegree = -360;
            }

            if (rateDegree > 360)
            {
                rateDegree = 360;
            }
            //score based on a very simple formula now
            //100% = 0 degree, 0% = 180 degree
            int finalScore = 100 - ((Math.Abs(rateDegree * 100)) / 180);
            score = finalScore;
        }

    }

    public class CompressionsAverageEventArgs : EventArgs
    {
        public readonly int rate;
        public readonly int rateDegree;
        public readonly int release;
        public readonly int distance;
        public readonly int minDepth;
        public readonly int maxDepth;
        public readonly int handsOnPercent;
        public readonly int minRate;
        public readonly int maxRate;
        public readonly int score;

        /// <summary>
        /// The double limits are truncated to int for the fields, maxPerfectDepth is stored as
        /// maxDepth, and score is passed through unchanged.
        /// </summary>
        public CompressionsAverageEventArgs (int rate, double minRate, double maxRate, int release, int depth, double minDepth, double maxPerfectDepth, int handsOnPercent, int score)
        {
            this.rate = rate;
            this.release = release;
			this.distance = depth;
			this.handsOnPercent = handsOnPercent;
			
            this.minDepth = (int)minDepth;
            this.maxDepth = (int)maxPerfectDepth;
            this.minRate = (int)minRate;
            this.maxRate = (int)maxRate;

            double avg = (maxRate + minRate) / 2;

            if (maxRate - minRate > 0)
            {
                // Uses the same scale as the ventilation angle but has no clamp: limits 100..120
                // with a rate of 130 give 360, and a rate of 140 gives 720.
                rateDegree = (int)((2 * (180 * (rate - avg)) / (maxRate - minRate)));
			}
            else
            {
                rateDegree = 0;
            }

            this.score = score;
        }
    }

    public class CompressionsRealtimeEventArgs : EventArgs
    {
        public readonly double time;
        public readonly int rate;
        public readonly int minRate;
        public readonly int maxRate;
        public readonly int depth;
        public readonly int score;
        public readonly int rateDegree;

        public CompressionsRealtimeEventArgs (double time, int rate, int depth,
                    int minRate, int maxRate)
        {
            this.time = time;
            this.rate = rate;
            this.minRate = minRate;
            this.maxRate = maxRate;
            this.depth = depth;

            double avg = (maxRate + minRate) / 2.0;

            if (maxRate - minRate > 0)
            {
                // The result truncates towards zero. Example: limits 100..120 and rate 105 give
                // 360*-5/20 = -90.
                rateDegree = (int)(2 * (180 * (rate - avg)) / (maxRate - minRate));
            }
            else
            {
                rateDegree = 0;
            }
        }
    }


    /// <summary>
    /// Unlike the readonly argument types above, its value can be changed after construction.
    /// </summary>
    public class IntEventArgs : EventArgs
    {
        private int intVal;

        public IntEventArgs(int value)
        {
            this.intVal = value;
        }

        public int IntVal
        {
            get { return intVal; }
            set { intVal = value; }
        }
    }

    public class BoolEventArgs : EventArgs
    {
        private bool boolVal;

        public BoolEventArgs(bool value)
        {
            this.boolVal = value;
        }

        public bool BoolVal
        {
            get { return boolVal; }
            set { boolVal = value; }
        }
    }

}
