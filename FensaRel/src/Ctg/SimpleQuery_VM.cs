using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace FensaRel.Ctg
{
    /// <summary>
    /// A small question dialog: a question, named text fields (Data) and buttons by caption. The
    /// pressed button's caption becomes Result and the dialog asks to close.
    /// </summary>
    public class SimpleQuery_VM : CtgBase_VM
    {
        public event Action RequestClose;

        private string _question = "";
        public string Question
        {
            get { return _question; }
            set
            {
                _question = value;
                NotifyPropertyChanged("Question");
            }
        }

        public ObservableCollection<string> Buttons { get; } = new ObservableCollection<string>();

        public ObservableCollection<SimpleQueryData_VM> Data { get; } = new ObservableCollection<SimpleQueryData_VM>();

        /// <summary>The caption of the button pressed, or "" when closed otherwise.</summary>
        public string Result { get; private set; } = "";

        /// <summary>Bound to each button with its caption as the parameter.</summary>
        public ICommand ButtonCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    Result = o as string;
                    RequestClose?.Invoke();
                });
            }
        }
    }

    /// <summary>One named text field of a SimpleQuery_VM.</summary>
    public class SimpleQueryData_VM : CtgBase_VM
    {
        public SimpleQueryData_VM(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }
    }
}
