/*
 * Passes a compliance value and separate left and right resistance values to event handlers as
 * readonly integers.
 */
using System;
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows;
using System.Windows.Media.Animation;

namespace FensaRel
{
    public class ResistanceComplianceEventArgs : System.EventArgs
    {
        public readonly int compliance;
        public readonly int resistanceLeft;
        public readonly int resistanceRight;
        /// <summary>
        /// The shortened parameter names map, in order, to compliance, resistanceLeft and
        /// resistanceRight.
        /// </summary>
        public ResistanceComplianceEventArgs(int comp, int resistLeft, int resistRight)
        {
            this.compliance = comp;
            this.resistanceLeft = resistLeft;
            this.resistanceRight = resistRight;
        }
    } // class
} // namespace
