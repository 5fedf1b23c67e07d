// Stand-in for the outside library SimulatorApi (direct access to the simulator's parameters).
// Plain stand-in (simulator): reads the same in-memory parameter store as the simulator link.
using NetClientLib;
using NetParamLibCS;

namespace SimulatorApi
{
    public enum ParameterName
    {
        SAPSPresetSelection
    }

    public class Parameters
    {
        private static readonly string[] Names = { "SAPS preset selection" };

        /// <summary>True while the simulator holds no value for the parameter.</summary>
        public bool IsNull(ParameterName name)
        {
            var parameter = (ParameterDocValue<string>)ParameterMaker.sGet().createServerMirrorParameter("CL", Names[(int)name], ParameterType.MIRRORED);
            return string.IsNullOrEmpty(parameter.paramValue);
        }
    }

    public static class SimulatorApi
    {
        public static readonly Parameters Parameters = new Parameters();
    }
}
