/*
 * Carries a snapshot of airway findings from whatever raises an event to its handlers. Every field
 * is readonly and is set once by the constructor, so handlers can read the values but cannot
 * change them.
 */
using System;
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows;
using System.Windows.Media.Animation;

namespace FensaRel
{
    public class AirwayIssueEventArgs : System.EventArgs
    {
        public readonly string pneumoLeft;
        public readonly string pneumoRight;
        public readonly int laryngospasm;
        public readonly bool pharyngeal;
        public readonly int tongueEdema;
        public readonly bool cervical;
        public readonly bool trismus;
        public readonly bool fbao;
        public readonly bool airflowBlocked;
        public readonly int stoma;
        /// <summary>
        /// Arguments map to fields by position, and three parameters have shortened names (laryng,
        /// pharyng, tongue). Callers must keep the order rather than rely on matching names.
        /// </summary>
        public AirwayIssueEventArgs(string pneumoLeft, string pneumoRight, int laryng, bool pharyng, int tongue, bool cervical, bool trismus , bool fbao , bool airflowBlocked, int stoma)
        {
            this.pneumoLeft = pneumoLeft;
            this.pneumoRight = pneumoRight;
            this.laryngospasm = laryng;
            this.pharyngeal = pharyng;
            this.tongueEdema = tongue;
            this.cervical = cervical;
            this.trismus = trismus;
            this.fbao = fbao;
            this.airflowBlocked = airflowBlocked;
            this.stoma = stoma;
        }
    } // class
} // namespace
