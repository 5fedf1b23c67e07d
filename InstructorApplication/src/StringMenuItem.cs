using System;
using System.Windows.Input;
using ElteNoPublic.Tools;

namespace InstructorApplication
{
    /// <summary>
    /// A checkable menu entry with a text and the data it stands for (e.g. a language and its culture); choosing it
    /// runs Command with the entry. Two entries with the same text are the same entry.
    /// </summary>
    class StringMenuItem : PropertyChangedBase
    {
        bool isChecked;

        public StringMenuItem( string text, bool isChecked, object data, Action<StringMenuItem> command )
        {
            Text = text;
            this.isChecked = isChecked;
            Data = data;
            Command = command;
        }

        public string Text { get; private set; }

        public object Data { get; private set; }

        public Action<StringMenuItem> Command { get; set; }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                NotifyPropertyChanged( () => IsChecked );
            }
        }

        /// <summary>
        /// Bound to the menu entry: runs Command after the entry has been (un)checked.
        /// </summary>
        public ICommand MenuCommand
        {
            get { return new RelayCommand( o => Command?.Invoke( this ) ); }
        }

        public override bool Equals( object obj )
        {
            StringMenuItem other = obj as StringMenuItem;
            return other != null && other.Text == Text;
        }

        public override int GetHashCode()
        {
            return Text == null ? 0 : Text.GetHashCode();
        }
    }
}
