/*
 * Immutable event payload that carries two strings, the boggy-uterus value and the uterus pressure
 * value. Both are set once in the constructor and exposed read-only.
 */
using System;

namespace FensaRel.ConfigWizard
{
    public class BoggyUterusEventArgs : EventArgs
    {
        private string _boggyUterus;
        private string _uterusPressure;

        public string BoggyUterusValue
        {
            get { return _boggyUterus; }
        }

        public string UterusPressureValue
        {
            get { return _uterusPressure; }
        }

        public BoggyUterusEventArgs(string boggyUterus, string uterusPressure)
        {
            _boggyUterus = boggyUterus;
            _uterusPressure = uterusPressure;
        }
    }
}
