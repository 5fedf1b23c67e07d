// Stand-in for NetClientLib (more of the simulator link): the parameter kinds of the events view's server
// parameters. Plain stand-in (server): the in-memory store keys a parameter by name only, so each is a DOC.
using NetParamLibCS;

namespace NetClientLib
{
    public static class NetClientLibSapsParameterKeys
    {
        public const ParameterType EVENT_VIEW_UPDATED_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_NAME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_TIME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType FRAME_DESCRIPTION_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType SCENARIO_PHASES_COUNT_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType EVENTS_VIEW_TIME_PARAMETER_SCOPE = ParameterType.DOC;
        public const ParameterType DRUG_EVENT_OVERRIDES_PARAMETER_SCOPE = ParameterType.DOC;
    }
}
