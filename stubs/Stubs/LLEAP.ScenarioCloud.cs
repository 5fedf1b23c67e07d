// Stand-in for LLEAP.ScenarioCloud, the maker's cloud scenario store: here only the command and log helpers that
// FensaRel's blood-tank window borrows from it. Working replacement (logic): a plain delegate command and a
// trace log.
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace LLEAP.ScenarioCloud
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { execute(parameter); }
    }

    public static class Log
    {
        public static void Info(string message)
        {
            Trace.WriteLine("INFO " + message);
        }
    }
}
