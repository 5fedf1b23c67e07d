/*
 * Holds one axis label: its pixel position and its text. Each setter raises a change notification
 * only when the new value differs, so assigning the same value again raises no notification.
 */
using ElteNoPublic.Tools;

namespace FensaRel.Ctg
{
    public class Label_VM : PropertyChangedBase
    {
        private double _x;
        public double X 
        {
            get { return _x; }
            set
            {
                if (_x != value)
                {
                    _x = value;
                    NotifyPropertyChanged("X");
                }
            }
        }

        private double _y;
        public double Y
        {
            get { return _y; }
            set
            {
                if (_y != value)
                {
                    _y = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }
    }
}
