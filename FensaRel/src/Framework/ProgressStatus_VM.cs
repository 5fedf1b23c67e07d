using System.ComponentModel;
using System.Timers;

namespace FensaRel.Framework
{
    /// <summary>
    /// The progress message the program shows for a long device job (the link box's shock-link update): one
    /// message at a time, under its id, hidden again when its time (ms) has run out without a newer one.
    /// </summary>
    public class ProgressStatus_VM : INotifyPropertyChanged
    {
        public static ProgressStatus_VM Current { get; } = new ProgressStatus_VM();

        private readonly Timer hideTimer = new Timer { AutoReset = false };

        private ProgressStatus_VM()
        {
            hideTimer.Elapsed += (s, e) => { IsVisible = false; Changed(nameof(IsVisible)); };
        }

        public string Id { get; private set; }
        public string Message { get; private set; }
        public int Step { get; private set; }
        public bool IsVisible { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public static void ShowProgress(string id, string message, int step, int timeoutMs)
        {
            ProgressStatus_VM vm = Current;
            vm.hideTimer.Stop();
            vm.Id = id;
            vm.Message = message;
            vm.Step = step;
            vm.IsVisible = true;
            vm.Changed(null);
            vm.hideTimer.Interval = timeoutMs;
            vm.hideTimer.Start();
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
