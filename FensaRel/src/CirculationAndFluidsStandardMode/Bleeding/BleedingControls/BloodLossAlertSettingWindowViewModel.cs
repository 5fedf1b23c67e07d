/*
 * Holds the state behind the blood-loss alert dialog: the tank volume, the loss so far, the
 * bleeding rate and the chosen alert threshold. Changing the tank volume, loss or rate rebuilds
 * the threshold choices, and every input that affects the estimate also raises change
 * notifications for the estimated-time properties. The estimate is the time until the selected
 * threshold is reached at the current rate. OK and Cancel run actions supplied by the owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lleap.Ui.Base.Bases;
using System.Windows.Input;
using Lleap.Ui.Base.Tools;

namespace FensaRel.CirculationAndFluidsStandardMode.Bleeding.BleedingControls
{
    public class BloodLossAlertSettingWindowViewModel : PropertyChangedBase
    {
        private readonly ObservableCollection<int> _choices = new ObservableCollection<int>();

        private int _filledTankVolumeMl;
        private int _bloodLossSinceTankSetMl;
        private int _bloodLossMl;
        private int _bleedingRateMlPerMIn;
        /// <summary>
        /// -1 marks that no choice has been made yet.
        /// </summary>
        private int _selectedChoice = -1;
        private bool _showEstimate = true;

        private Action _okAction;
        private Action _cancelAction;

        public int FilledTankVolumeMl
        {
            get { return _filledTankVolumeMl; }
            set
            {
                _filledTankVolumeMl = value;
                NotifyPropertyChanged("FilledTankVolumeMl");
                NotifyPropertyChanged("EstimatedTimeMin");
                NotifyPropertyChanged("EstimatedTimeSec");
                NotifyPropertyChanged("EstimatedTimeBelowMinute");
                RecreateChoices();
            }
        }

        public int BloodLostSinceTankSetMl
        {
            get { return _bloodLossSinceTankSetMl; }
            set
            {
                _bloodLossSinceTankSetMl = value;
                NotifyPropertyChanged("BloodLostSinceTankSetMl");
                RecreateChoices();
            }
        }

        public int BloodLossMl
        {
            get { return _bloodLossMl; }
            set
            {
                _bloodLossMl = value;
                NotifyPropertyChanged("BloodLossMl");
                NotifyPropertyChanged("EstimatedTimeMin");
                NotifyPropertyChanged("EstimatedTimeSec");
                NotifyPropertyChanged("EstimatedTimeBelowMinute");
                RecreateChoices();
            }
        }

        public int BleedingRateMlPerMin
        {
            get { return _bleedingRateMlPerMIn; }
            set
            {
                _bleedingRateMlPerMIn = value;
                NotifyPropertyChanged("BleedingRateMlPerMin");
                NotifyPropertyChanged("EstimatedTimeMin");
                NotifyPropertyChanged("EstimatedTimeSec");
                NotifyPropertyChanged("EstimatedTimeBelowMinute");
                RecreateChoices();
            }
        }
        
        public int EstimatedTimeMin
        {
            get { return EstimatedTimeSec / 60; }
        }

        /// <summary>
        /// Works in seconds: a choice of 500 ml with a loss of 200 ml at 50 ml/min gives 300*60/50
        /// = 360 s, so EstimatedTimeMin is 6. Each read also sets ShowEstimate, which raises its
        /// own notification.
        /// </summary>
        public int EstimatedTimeSec
        {
            get 
            {
                ShowEstimate = true;
                if (BleedingRateMlPerMin > 0)
                    return (int)((SelectedChoice - BloodLossMl) * 60.0 / BleedingRateMlPerMin);

                ShowEstimate = false;
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Uses the same seconds value, so it is true for a rate of 0 only if the estimate is
        /// negative, which never happens here because int.MaxValue is returned.
        /// </summary>
        public bool EstimatedTimeBelowMinute
        {
            get { return EstimatedTimeSec < 60; }
        }

        public ObservableCollection<int> Choices
        {
            get { return _choices; }
        }

        public int SelectedChoice
        {
            get { return _selectedChoice; }
            set
            {
                _selectedChoice = value;
                NotifyPropertyChanged("SelectedChoice");
                NotifyPropertyChanged("EstimatedTimeMin");
                NotifyPropertyChanged("EstimatedTimeSec");
                NotifyPropertyChanged("EstimatedTimeBelowMinute");
            }
        }

        public bool ShowEstimate
        {
            get { return _showEstimate; }
            set
            {
                _showEstimate = value;
                NotifyPropertyChanged("ShowEstimate");
            }
        }

        /// <summary>
        /// A new RelayCommand is made on every read; it just calls the action passed to the
        /// constructor.
        /// </summary>
        public ICommand OKCommand
        {
            get { return new RelayCommand((o) => _okAction()); }
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand((o) => _cancelAction()); }
        }

        public BloodLossAlertSettingWindowViewModel(Action okAction, Action cancelAction)
        {
            _okAction = okAction;
            _cancelAction = cancelAction;
        }

        /// <summary>
        /// Builds thresholds in 100 ml steps from just above the current loss up to the loss plus
        /// the tank volume still left, and lists them largest first. Worked case: loss 250, tank
        /// 1000 and 150 lost since the tank was set give max 250 + 850 = 1100 and min 300, so the
        /// list is 1100, 1000, … 300. SelectedChoice is not touched here.
        /// </summary>
        private void RecreateChoices()
        {
            List<int> items = new List<int>();

            int step = 100;
            // A tank volume of 0 or less is replaced by 2000 ml.
            int max = ((BloodLossMl + (FilledTankVolumeMl > 0 ? FilledTankVolumeMl - BloodLostSinceTankSetMl : 2000 - BloodLostSinceTankSetMl)));
            // Integer division rounds down to a multiple of the step, giving the first multiple of
            // 100 above the loss: a loss of 250 gives 300, a loss of 300 gives 400, and a loss of
            // 0 or below gives 100.
            int min = (Math.Max(step, BloodLossMl + step) / step) * step;

            for (int iter = min; iter <= max; )
            {
                items.Add(iter);
                iter += step;
            }

            // When min is above max, the single choice is the tank volume.
            if (items.Count == 0) items.Add(FilledTankVolumeMl);

            items.Reverse();

            // The same collection instance is cleared and refilled, so anything bound to Choices
            // keeps its reference.
            _choices.Clear();
            foreach (int item in items)
            {
                _choices.Add(item);
            }

            NotifyPropertyChanged("Choices");
        }
    }
}
