/*
 * Supplies translated waiting text and an accumulating status log for a conversion screen, and
 * relays cancellation. Each read of CancelCmd builds a new RelayCommand that raises OnCancel with
 * empty event args. AppendStatusMessage adds a message plus a newline and raises a change
 * notification for Status.
 */
using System;
using System.Windows.Input;
using Lleap.Ui.Base.Bases;
using Lleap.Ui.Base.Tools;
using SapsCommonResources;

namespace FensaRel.LoginManagers
{
    public class WaitForConversion_ViewModel : PropertyChangedBase
    {
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }

        public event CancelEventHandler OnCancel;

        public string Status { get; set; }

        public ICommand CancelCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    NotifyCancel();
                });
            }
        }

        public WaitForConversion_ViewModel()
        {
            Line1 = Translator.gettextTranslate("ScenarioConverter_ConvertingScenario", false);
            Line2 = Translator.gettextTranslate("ScenarioConverter_PleaseWait", false);
            Line3 = Translator.gettextTranslate("ScenarioConverter_ThisMayTakeTime", false);
        }

        public void AppendStatusMessage(string message)
        {
            // A null Status concatenates as empty, so the first call leaves Status as the message
            // followed by one newline.
            Status = Status + message + Environment.NewLine;
            NotifyPropertyChanged("Status");
        }

        protected virtual void NotifyCancel()
        {
            // With no subscribers, the cancel request is dropped without effect.
            if (OnCancel != null)
                OnCancel(this, EventArgs.Empty);
        }

        public delegate void CancelEventHandler(object sender, System.EventArgs e);
    }
}
