// Stand-in for LiquidTechnologies.Runtime, the runtime of the Liquid XML data binder: the exception FensaRel's
// ManikinManager catches (issue 10). Working replacement (logic): thrown when a text is not a value of an
// enumeration; it is an ArgumentException, as Enum.Parse throws.
using System;

namespace LiquidTechnologies.Runtime
{
    public class LtInvalidValueException : ArgumentException
    {
        public LtInvalidValueException(string message, Exception inner = null) : base(message, inner) { }
    }
}
