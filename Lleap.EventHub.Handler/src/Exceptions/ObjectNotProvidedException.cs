using System;

namespace Lleap.EventHub.Handler.Exceptions
{
    /// <summary>
    ///     Thrown when an object that a call needs has not been provided yet
    /// </summary>
    public class ObjectNotProvidedException : Exception
    {
        public ObjectNotProvidedException(string message) : base(message)
        {
        }
    }
}
