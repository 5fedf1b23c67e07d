/*
 * A change-notifying item that pairs a translated text with a validity flag and a Visibility value
 * for binding. The constructors set IsValid and Visibility together: Visible when valid, Collapsed
 * otherwise. The two-argument form also looks the key up through
 * SapsCommonResources.SessionResources and stores the result as Text. After construction the three
 * properties are independent setters that each raise PropertyChanged.
 */
using System;

using System.ComponentModel;


 

 

namespace FensaRel.LoginManagers

{
    public class TranslatedValidatedString : INotifyPropertyChanged

    {

        protected string text;

        protected bool isValid;

        protected System.Windows.Visibility vis;

 

        /// <summary>
        /// The parameterless and bool-only forms never assign Text, so it stays null.
        /// </summary>
        public TranslatedValidatedString()

        {

            IsValid = false;

            Visibility = System.Windows.Visibility.Collapsed;

        }

        public TranslatedValidatedString(bool isTextVisible)

        {

            IsValid = isTextVisible;

            Visibility = isTextVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

        }

        public TranslatedValidatedString(bool isTextVisible, string v)

        {

            IsValid = isTextVisible;

            Visibility = isTextVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            String translation = "";

            // A null key is treated as empty, and an empty key skips the lookup, leaving Text as
            // the empty string.
            if (v == null) v = "";

            if (v != "")

            {

                SapsCommonResources.SessionResources.Get().Translate(v, null, out translation);

            }

            Text = translation;

        }

 

        public string Text

        {

            get

            {

                return this.text;

            }

            set

            {

                text = value;

                NotifyPropertyChanged("Text");

            }

        }

 

        public bool IsValid

        {

            get

            {

                return this.isValid;

            }

            set

            {

                this.isValid = value;

                NotifyPropertyChanged("IsValid");

            }

        }

 

        public System.Windows.Visibility Visibility

        {

            get

            {

                return this.vis;

            }

            set

            {

                this.vis = value;

                NotifyPropertyChanged("Visibility");

            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

 

        protected void NotifyPropertyChanged(string info)

        {

            if (PropertyChanged != null)

            {

                PropertyChanged(this, new PropertyChangedEventArgs(info));

            }

        }

 

        public override string ToString()

        {

            // Gives the validity in brackets followed by the text, e.g. [True]Pump for a valid
            // entry, or just [False] when Text is null or empty.
            return "[" + this.IsValid.ToString() + "]" + this.Text;

        }

        

    }

}
