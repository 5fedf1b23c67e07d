using System;

namespace Lleap.EventHub.Handler.Exceptions
{
    /// <summary>
    ///     Thrown when an object that may be provided only once is provided again
    /// </summary>
    public class ObjectAlreadyProvidedException : Exception
    {
        public ObjectAlreadyProvidedException(string message) : base(message)
        {
        }
    }
}
