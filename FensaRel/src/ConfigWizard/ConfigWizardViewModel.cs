/*
 * Base view model for a paged wizard. The Next and Previous commands step Page, and each Page
 * change raises notifications and calls the overridable OnNewPage hook. Done raises
 * RequestCloseEvent so the hosting window can close. Subclasses set page rules through
 * CanClickNext and CanClickPrevious, which the command predicates read. They can also schedule one
 * delayed action with SetTimeout, which shares a single timer and callback.
 */
using ElteNoPublic.Tools;
using System;
using System.Timers;
using System.Windows.Input;

namespace FensaRel.ConfigWizard
{
    public class ConfigWizardViewModel : Base_VM
    {
        public event Action RequestCloseEvent;

        string _title;

        int _page = 1;
        int _numPages = 1;
        bool _isDone = false;
        /// <summary>
        /// There is only one timer, so at most one timeout is pending, and each SetTimeout replaces
        /// the previous callback.
        /// </summary>
        Timer _timer = new Timer();
        Action _timerCallback;

        RelayCommand _nextCommand;
        RelayCommand _prevCommand;
        RelayCommand _doneCommand;

        bool _canClickNext = true;
        bool _canClickPrevious = true;

        public string Title
        {
            get { return _title; }
            set {
                _title = value;
                NotifyPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// There is no range check against NumPages here, and no equality check, so setting the
        /// same page again still notifies and reruns OnNewPage.
        /// </summary>
        public int Page {
            get { return _page; }
            set {
                _page = value;
                NotifyPropertyChanged(() => Page);
                NotifyPropertyChanged(() => IsDone);

                // Runs after the notifications, so an override reads the new Page and may set
                // further properties from it.
                OnNewPage();
            }
        }

        public int NumPages {
            get { return _numPages; }
            set {
                _numPages = value;
                NotifyPropertyChanged(() => NumPages);
            }
        }

        public bool IsDone
        {
            get { return _isDone; }
            set
            {
                _isDone = value;
                NotifyPropertyChanged(() => IsDone);
            }
        }

        public ConfigWizardViewModel()
        {
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);

            // Next and Previous are gated by the overridable Can properties, while Done has no
            // predicate.
            _nextCommand = new RelayCommand(o => OnNext(), o => CanClickNext);
            _prevCommand = new RelayCommand(o => OnPrevious(), o => CanClickPrevious);
            _doneCommand = new RelayCommand(o => OnDone());
        }

        public ICommand ClickNextCommand
        {
            get
            {
                return _nextCommand;
            }
        }

        public ICommand ClickPreviousCommand
        {
            get
            {
                return _prevCommand;
            }
        }

        public ICommand ClickDoneCommand
        {
            get
            {
                return _doneCommand;
            }
        }

        public virtual bool CanClickNext
        {
            get
            {
                return _canClickNext;
            }
            set
            {
                _canClickNext = value;
                NotifyPropertyChanged(() => CanClickNext);
                // The command is also re-notified so bindings re-read the command whose predicate
                // depends on this flag.
                NotifyPropertyChanged(() => ClickNextCommand);
            }
        }

        public virtual bool CanClickPrevious
        {
            get
            {
                return _canClickPrevious;
            }
            set
            {
                _canClickPrevious = value;
                NotifyPropertyChanged(() => CanClickPrevious);
                NotifyPropertyChanged(() => ClickPreviousCommand);
            }
        }

        protected virtual void OnNext()
        {
            Page++;
        }

        protected virtual void OnPrevious()
        {
            Page--;
        }

        protected virtual void OnDone()
        {
            // With no subscriber, Done does nothing.
            if (RequestCloseEvent != null)
            {
                RequestCloseEvent();
            }
        }

        protected virtual void OnNewPage()
        {
            // no-op
        }

        protected void SetTimeout(int milliseconds, Action callback)
        {
            // Disabling first stops any pending run before the interval and callback are swapped.
            ClearTimeout();
            _timer.Interval = milliseconds;
            _timerCallback = callback;
            _timer.Enabled = true;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is disabled before invoking, so the callback fires once per SetTimeout.
            // System.Timers raises Elapsed on a thread-pool thread, so the callback runs off the
            // UI thread.
            _timer.Enabled = false;
            if (_timerCallback != null)
            {
                _timerCallback();
            }
        }

        protected void ClearTimeout()
        {
            // Leaves _timerCallback set and only stops the timer from firing it.
            _timer.Enabled = false;
        }
    }
}
