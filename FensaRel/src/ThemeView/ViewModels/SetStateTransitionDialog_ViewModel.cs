/*
 * Backs a dialog that edits a state transition's time and curve type through a nested
 * TransitionControl_ViewModel; OK passes this view model to the caller's callback and then closes
 * the window, and Cancel closes it without a callback.
 */
using System;
using Lleap.Ui.Base.Tools;
using FensaRel.ThemeView.Views;
using System.Windows;

namespace FensaRel.ThemeView.ViewModels
{
    public class SetStateTransitionDialog_ViewModel : Base_VM
    {
        private Window view;
        private Action<SetStateTransitionDialog_ViewModel> _callback;
        public TransitionControl_ViewModel Transition { get; set; }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // A new command is built on every read.
                return new RelayCommand(o => { view.Close(); });
            }
        }

        public System.Windows.Input.ICommand OKCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // The callback runs before view.Close, while the window is still open; a null
                    // callback only closes.
                    if (_callback != null)
                    {
                        _callback(this);
                    }
                    view.Close();
                });
            }
        }

        public SetStateTransitionDialog_ViewModel(Window aView, String aTransitionTime, Zalrevel.ScenarioFileLib.Enumerations.TrendCurveEnum aTransitionType, Action<SetStateTransitionDialog_ViewModel> aCallback)
        {
            view = aView;
            _callback = aCallback;


            // Change default value if zero seconds
            if (aTransitionTime == "0:00" || aTransitionTime == "0" || aTransitionTime == "00:00")
                aTransitionTime = "1:00";
            // A zero time written as 0:00, 0 or 00:00 becomes 1:00; other spellings, such as 0:0,
            // pass through unchanged.
            Transition = new TransitionControl_ViewModel(aTransitionTime, aTransitionType);
        }
    }
}
