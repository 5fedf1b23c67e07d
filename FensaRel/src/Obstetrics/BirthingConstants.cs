/*
 * Names the birthing event identifiers, the CTG uterine-activity parameter ids and the session
 * parameter list name that the obstetrics code compares against and reads from.
 */
using ObsaVex;

namespace FensaRel.Obstetrics {
    class BirthingConstants {
        //Event constants
        public const string EVENT_PLACENTA_DELIVERED = "Zalrevel.Event.Deliver placenta";
        public const string EVENT_BABY_DELIVERED = "Zalrevel.Event.Delivery of the baby";
        public const string EVENT_DELIVERY_INSTRUMENT_APPLIED = "Zalrevel.Event.Apply assisted delivery instrument";
        public const string EVENT_DELIVERY_INSTRUMENT_REMOVED = "Zalrevel.Event.Remove assisted delivery instrument";

        public const string CTGPARAM_UAINTERVAL = "UaInterval";
        public const string CTGPARAM_UADURATION = "UaDuration";
        public const string CTGPARAM_UAINTENSITY = "UaHeight";

        /// <summary>
        /// This is a static field rather than a const, so SessionManager is asked once, when the
        /// class is first used, and that value is kept afterwards.
        /// </summary>
        public static string PARAMETERLISTNAME = SessionManager.GetApplicationParameterListName("CL");
    }
}
