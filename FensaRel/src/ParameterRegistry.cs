using System;
using System.ComponentModel;

using NetParamLibCS;

namespace FensaRel
{
    using NetClientLib;
    using System.Windows;

    public static class ParameterRegistry
    {
        /// <summary>
        /// All parameters are mirrored from this single application list, resolved once when the
        /// class is first used.
        /// </summary>
        private static string ParameterListName = ObsaVex.SessionManager.GetApplicationParameterListName("CL");

        /// <summary>
        /// Aaispects for the coupling of parameter and property change event handler
        /// </summary>
        /// <param name="trigger">Whether to manually trigger the handler or not.</param>
        public static void Register<T>(ref ParameterDocValue<T> p, string name, PropertyChangedEventHandler handler, Boolean trigger)
            where T : IComparable<T>
        {
            // Parameter is fetched only if p is still null; the listener is added on every call
            // regardless.
            Register<ParameterDocValue<T>>(ref p, name);

            PropertyChangedEventHandler aHandler = handler;

            p.AddValueListener(aHandler);

            // With trigger set the handler runs immediately with null sender and args, so handlers
            // must accept nulls.
            if (trigger)
                aHandler(null, null);
        }

        /// <summary>
        /// Gets the named parameter from the server. Throws an exception if the named parameter is not present.
        /// </summary>
        /// <param name="p">The reference to store the resulting parameter in, if the parameter is not null, it will be ignored</param>
        /// <param name="name">The name of the parameter</param>
        public static void Register<P>(ref P p, string name) where P : Parameter
        {
            // An already assigned reference is kept as is and the name is not checked.
            if (null != p)
            {
                return;
            }
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentOutOfRangeException("name must not be null or empty");
            }

            ParameterMaker maker = ParameterMaker.sGet();
            // The cast throws if the server parameter is not of type P.
            p = (P)maker.createServerMirrorParameter(ParameterListName, name, ParameterType.APPLICATION);

            if (null == p)
            {
                throw new ApplicationException(string.Format("Unable to retrieve the server parameter named '{0}'", name));
            }
        }
    }
}
