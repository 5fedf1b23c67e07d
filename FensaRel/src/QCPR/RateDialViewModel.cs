/*
 * Holds a rate dial's raw RateDegree and a SmoothedRateDegree that a 20 ms timer eases toward it
 * once StartSmoothing has been called; until then the smoothed value simply copies each new
 * RateDegree. Each new target restarts a 2000 ms cosine ease from the current smoothed position,
 * plus a cubic term built from the speed the previous ease had at that moment. IsRatePerfect is
 * |degree| < 32, using the raw value before smoothing starts and the smoothed value afterwards.
 */
using System;
using System.Linq.Expressions;

namespace FensaRel.QCPR
{
    public class RateDialViewModel : Base_VM
    {
        public enum DialGraphicsEnum
        {
            Green,
            Blue
        }

        private RateDialViewModel.DialGraphicsEnum _graphicalRepresentation;
        private double _rateDegree = 0;
        private double _smoothedRateDegree = 0;
        private bool _isRatePerfect = false;
        private bool _noUpperLimit = false;
        private double _rateValue = 0;
        private bool _isRateAvailable = false;

        /// <summary>
        /// Created once by StartSmoothing; its Elapsed runs on a thread-pool thread, so
        /// smoothed-value notifications come from there.
        /// </summary>
        private System.Timers.Timer _smoothTimer;

        private double _lastRateDegree = 0;
        private DateTime _start = DateTime.Now;
        /// <summary>
        /// Duration of one ease, in ms.
        /// </summary>
        double dSwingTime = 2000;

        private bool _isSmoothing = false;
        private double _startRate;
        private double _startSpeed;

        private bool _useSmoothing = true;
        /// <summary>
        /// When false, ticks more than dSwingTime after the last target jump straight to it. When
        /// true, they go through the ease clamped at t = 1, which also lands on the target but
        /// keeps the ±90 clamp.
        /// </summary>
        public bool AllowSlowUpdates;
        private double _time;

        public bool UseSmoothing
        {
            get
            {
                return _useSmoothing;
            }
            set
            {
                _useSmoothing = value;
                NotifyPropertyChanged(() => UseSmoothing);
            }
        }

        public void StartSmoothing()
        {
            if(!_isSmoothing)
            {
                _isSmoothing = true;

                _smoothTimer = new System.Timers.Timer(20);
                _smoothTimer.Elapsed += _smoothTimer_Elapsed;
                _smoothTimer.Start();
            }
        }
        /// <summary>
        /// Each tick computes t = elapsed / dSwingTime and sets cos-ease(start, target, t) + s·t·(1
        /// − t)², where s is the carried speed. The cubic term is 0 at both ends and has slope s at
        /// t = 0, so the needle leaves with its previous speed and still ends exactly on target.
        /// With s = 0, a start of 0 and a target of 60, t = 0.5 gives 30.
        /// </summary>
        private void _smoothTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With smoothing off, ticks just copy the raw value.
            if (!_useSmoothing)
            {
                SmoothedRateDegree = RateDegree;
                IsRatePerfect = Math.Abs(_smoothedRateDegree) < 32;

                return;
            }
            // Targets within ±5 are treated as 0.
            var newTarget = _rateDegree;
            if (Math.Abs(newTarget) <= 5)
            {
                newTarget = 0;
            }

            // The needle stops once it is within 1 degree of the target, leaving IsRatePerfect
            // unchanged on that tick.
            if (Math.Abs(newTarget - SmoothedRateDegree) < 1)
            {
                return;
            }

            TimeSpan span = DateTime.Now - _start;
            double tsMs = span.TotalMilliseconds;
            if(tsMs > dSwingTime && !AllowSlowUpdates)
            {
                SmoothedRateDegree = newTarget;
                return;
            }
            double part = tsMs / dSwingTime;
            // If the clock has not advanced since the last tick, t is pushed on by 0.02 so the
            // ease still progresses.
            if(part == _time)
            {
                part += 0.02;
            }
            _time = part;

            if (_time > 1)
            {
                _time = 1;
            }

            var first = smoothFunction(_time, _startRate, newTarget);

            var arg1 = 0;
            var arg2 = _startSpeed * _time;
            var arg3 = -2 * _startSpeed * _time * _time;
            var arg4 = _startSpeed * _time * _time * _time;

            SmoothedRateDegree = first + (arg1 + arg2 + arg3 + arg4);
            // The eased value can overshoot because of the speed term, so it is held to ±90.
            if (SmoothedRateDegree > 90)
            {
                SmoothedRateDegree = 90;
            }
            if (SmoothedRateDegree < -90)
            {
                SmoothedRateDegree = -90;
            }

            IsRatePerfect = Math.Abs(_smoothedRateDegree) < 32;
        }

        /// <summary>
        /// Cosine interpolation that returns a at t = 0, b at t = 1 and the midpoint at t = 0.5; it
        /// reads the field _time.
        /// </summary>
        private double smoothFunction(double time, double a, double b)
        {
            // (a(1+cos(time*3.14))+b(1-cos(time*3.14))/2)
            return a * (1 + Math.Cos(_time * Math.PI)) / 2 + b * (1 - Math.Cos(_time * Math.PI)) / 2;
        }

        /// <summary>
        /// Slope of the cosine curve per unit of t, where one unit spans dSwingTime ms; it also
        /// reads _time.
        /// </summary>
        private double smoothFunctionDerivative(double time, double a, double b)
        {
            // ((a*-sin(time*3.14)*3.14/2+b*sin(time*3.14) *3.14/2))
            return a * -Math.Sin(_time * Math.PI) * Math.PI / 2 + b * Math.Sin(_time * Math.PI) * Math.PI / 2;
        }

        /// <summary>
        /// Captures the running ease's slope before _startRate and _time are overwritten, then
        /// restarts from the current smoothed value.
        /// </summary>
        private void setNewSmoothTarget(double value)
        {
            _startSpeed = smoothFunctionDerivative(_time, _startRate, _rateDegree);
            _startRate = _smoothedRateDegree;

            _start = DateTime.Now;
            _time = 0;
            _rateDegree = value;
            // If that slope points away from the new target, it is cut to an eighth; for example
            // +40 becomes +5 when the new target lies below.
            if(Math.Sign(_startSpeed) != Math.Sign(_rateDegree - _startRate))
            {
                _startSpeed /= 8;
            }
        }

        public RateDialViewModel.DialGraphicsEnum GraphicalRepresentation
        {
			get
			{
				return _graphicalRepresentation;
			}
			set
			{
				_graphicalRepresentation = value;
				NotifyPropertyChanged("GraphicalRepresentation");
			}
		}

		public double RateDegree
		{
			get
			{
				return _rateDegree;
			}
			// Always restarts the ease. Before smoothing starts, the smoothed value and
			// IsRatePerfect follow the raw value directly.
			set
			{
                _lastRateDegree = _smoothedRateDegree;
                setNewSmoothTarget(value);
                
				NotifyPropertyChanged("RateDegree");

                if (!_isSmoothing)
                {
                    SmoothedRateDegree = value;
                }

                if (!_isSmoothing)
                {
                    IsRatePerfect = Math.Abs(_rateDegree) < 32;
                }
                else
                {
                    IsRatePerfect = Math.Abs(_smoothedRateDegree) < 32;
                }
			}
		}

        public double SmoothedRateDegree
        {
            get
            {
                return _smoothedRateDegree;
            }
            protected set
            {
                _smoothedRateDegree = value;
                NotifyPropertyChanged(() => SmoothedRateDegree);
            }
        }

		public bool IsRatePerfect
		{
			get
			{
				return _isRatePerfect;
			}
			set
			{
				_isRatePerfect = value;
				NotifyPropertyChanged("IsRatePerfect");
			}
		}

		public bool NoUpperLimit
		{
			get
			{
				return _noUpperLimit;
			}
			set
			{
				_noUpperLimit = value;
				NotifyPropertyChanged("NoUpperLimit");
			}
		}

		public double RateValue
		{
			get
			{
				return _rateValue;
			}
			set
			{
				_rateValue = value;
				NotifyPropertyChanged("RateValue");
			}
		}

        public bool IsRateAvailable
        {
			get
			{
				return _isRateAvailable;
			}
			set
			{
				_isRateAvailable = value;
				NotifyPropertyChanged("IsRateAvailable");
			}
        }

    }
}
