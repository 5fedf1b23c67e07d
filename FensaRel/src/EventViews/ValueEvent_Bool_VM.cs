/*
 * Represents a yes/no event read from its XML node, whose value is reported as a lowercase word.
 */
using FensaRel;
using LiquidTechnologies.Runtime;
using NetClientLib;
using NetParamLibCS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace FensaRel.EventViews
{
    public class ValueEvent_Bool_VM : ValueEvent_VM
    {
        public ValueEvent_Bool_VM(Zalrevel.ScenarioFileLib.BoolEventType node)
        {
            ParseInstructorProperties(node.InstructorProperties);
            Id      = node.Id;
            // Key falls back to 0 and Alias to null when they are absent.
            Key     = node.IsValidKey      ? node.Key      : 0;
            Alias   = node.IsValidAlias    ? node.Alias    : null;
            Type    = EventTypes.BoolEvent;


            // Reporting without a value is allowed only when the node has the flag and the flag is
            // true.
            if (node.IsValidAllowReportWithoutValue == true
                && (node.AllowReportWithoutValue == true))
            {
                AllowReportWithoutValue = true;
            }
            else
            {
                AllowReportWithoutValue = false;
            }

            if (node.IsValidPreselectedValue == true)
            {
                Value   = node.PreselectedValue;
            }
            // AutoSetTo is applied after the preselection, so it wins when both are present, and
            // the forced value is also recorded.
            if (node.IsValidAutoSetTo == true)
            {
                Value = node.AutoSetTo;
                AutoSet = true;
                AutoSetTo = Value;
            }
            else
            {
                AutoSet = false;
            }

            Explanation = null == node.Explanation ? null : node.Explanation.PrimitiveValue;
        }

        /// <summary>
        /// Sends "true" or "false" after the Id, or no argument when the event is reported without
        /// a value.
        /// </summary>
        public override Tuple<string, string[]> GetEvent()
        {
            var args = new List<string>();
            if (!ReportWithoutValue)
                args.Add(Value.ToString().ToLower());
            return new Tuple<string, string[]> (Id, args.ToArray());
        }

        #region Child Control helpers
        //======================================================================
        //    Child Control Helpers
        //======================================================================
        private bool _value;
        public bool Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged<bool>(() => Value);
                }
            }
        }

        #endregion //Child Control helpers

    }
}
