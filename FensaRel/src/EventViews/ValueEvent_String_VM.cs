/*
 * Backs a free-text event. The constructor copies the node's flags, explanation and preselected
 * text, and each edit of Value keeps the apply command's enabled state current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FensaRel.EventViews
{
    public class ValueEvent_String_VM:ValueEvent_VM
    {
        private string _value;
        public ValueEvent_String_VM(Zalrevel.ScenarioFileLib.StringEventType node):base(node)
        {
            Type = EventTypes.StringEvent;
            if(node.IsValidAllowReportWithoutValue && node.AllowReportWithoutValue)
            {
                AllowReportWithoutValue = true;
            } else
            {
                AllowReportWithoutValue = false;
            }
            Explanation = node.Explanation != null ? node.Explanation.PrimitiveValue : null;
            if (node.IsValidPreselectedValue)
            {
                Value = node.PreselectedValue;
            }
            // Unlike the numeric and enum events, AutoSet here depends only on the show-as-simple
            // flag.
            AutoSet = node.IsValidShowAsSimple && node.ShowAsSimple;
        }

        public override Tuple<string, string[]> GetEvent()
        {
            List<string> values = new List<string>();
            // A null value reports an empty array, while an empty string is still sent as one
            // element.
            if (!ReportWithoutValue)
            {
                if(Value != null)
                {
                    values.Add(Value);
                }
                
            }
            return new Tuple<string, string[]>(Id, values.ToArray());
        }

        /// <summary>
        /// Text is required unless reporting without a value is allowed, so an empty string keeps
        /// Apply disabled.
        /// </summary>
        protected override bool CanExecuteEvent()
        {
            bool canExecute = false;
            if(AllowReportWithoutValue)
            {
                canExecute = true;
            } else if (Value != null && !string.IsNullOrEmpty(Value))
            {
                canExecute = true;
            }
            return canExecute;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Re-checking the command on each change lets Apply become enabled as soon as the
                // first character is typed.
                if(_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged(()=>Value);
                    (ApplyCommand as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }
    }
}
