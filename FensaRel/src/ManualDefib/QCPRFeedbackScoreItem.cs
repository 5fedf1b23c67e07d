/*
 * One QCPR score row for display: it wraps a server-mirrored integer parameter and exposes a
 * title, a unit and a display string, which can be shown as 100 minus the value.
 */
using System;
using FensaRel;
using NetClientLib;
using NetParamLibCS;

namespace FensaRel.ManualDefib
{
    public class QCPRFeedbackScoreItem : Base_VM
    {
        public string Unit { get; private set; }

        /// <summary>
        /// A negative value shows "?". With complementPercentage set, a value of 20 is shown as
        /// "80"; otherwise it is shown as-is.
        /// </summary>
        public String Value
        {
            get
            {
                // When comp average and vent average is 0 it's an invalid number
                if (_doc.paramValue < 0)            
                {
                    return "?";
                }

                if (_complementPercentage == false)
                {
                    return _doc?.paramValue.ToString();
                }

                int? p = _doc?.paramValue;
                if (p == null)
                {
                    return null;
                }

                return (100 - p).ToString();
            }
        }

        public String Title { get; private set; }

        private bool _complementPercentage;

        private ParameterDocValue<int> _doc;

        public QCPRFeedbackScoreItem(ParameterMaker pm, string parameterListName, string docName, 
            string title, string unit, bool complementPercentage)
        {
            Unit = unit;
            Title = title;
            _complementPercentage = complementPercentage;

            _doc = (ParameterDocValue<int>)pm.createServerMirrorParameter(parameterListName, docName, 
                ParameterType.PUBLIC);

            // Change notices are raised only for non-negative values, so a negative update does
            // not refresh the binding.
            _doc.AddValueListener((e, args) =>
            {
                if (_doc.paramValue >= 0)
                {
                    NotifyPropertyChanged("Value");
                }
            });    
        }
    }
}
