// Stand-in for LiquidTechnologies.Runtime, the runtime of the Liquid XML data binder (not served on NuGet).
// Working replacement (logic): the settings object and the exception that the capabilities XML classes
// (Zalrevel.ManikinCapabilitiesLib.cs) read and throw. Members called by 004 and 016 only.
// Stand-in for LiquidTechnologies.Runtime, the runtime of the Liquid XML data binder: the exception FensaRel's
// ManikinManager catches. Working replacement (logic): thrown when a text is not a value of an
// enumeration; it is an ArgumentException, as Enum.Parse throws.
using System;

namespace LiquidTechnologies.Runtime
{
    /// <summary>Reading and writing options of an XML document.</summary>
    public partial class SerializationContext
    {
        /// <summary>When false, an attribute the document class does not know fails the read.</summary>
        public bool IgnoreUnknownAttributes { get; set; }

        /// <summary>When false, an element the document class does not know fails the read.</summary>
        public bool IgnoreUnknownElements { get; set; }

        /// <summary>Optional attributes that are not set are never written; this flag keeps that default.</summary>
        public bool NoOptionalAttributeDefaultOutput { get; set; }
    }

    /// <summary>A document that breaks the rules of its XML classes.</summary>
    public partial class LtValidationException : Exception
    {
        public LtValidationException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Line ends of a written document.</summary>
    public enum EOLType
    {
        Windows,
    }
}

namespace LiquidTechnologies.Runtime
{
    public class LtInvalidValueException : ArgumentException
    {
        public LtInvalidValueException(string message, Exception inner = null) : base(message, inner) { }
    }
}
