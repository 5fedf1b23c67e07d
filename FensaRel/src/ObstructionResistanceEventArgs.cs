/*
 * Packages an obstruction value and a resistance value as readonly event data, fixed at
 * construction, for the handlers of an event that reports them.
 */
using System;
using System.CodeDom.Compiler;
using System.Resources;
using System.Windows;
using System.Windows.Media.Animation;

namespace FensaRel
{
    public class ObstructionResistanceEventArgs : System.EventArgs
    {
        public readonly double obstruction;
        public readonly double resistance;
        public ObstructionResistanceEventArgs(double obstruction, double resistance)
        {
            this.obstruction = obstruction;
            this.resistance = resistance;
        }
    } // class
} // namespace
