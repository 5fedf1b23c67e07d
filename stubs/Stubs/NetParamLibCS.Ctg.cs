// Stand-in for NetParamLibCS (more of it: the trend enumerations the CTG value editor sends; plain stand-in
// of the simulator link's parameter library).
namespace NetParamLibCS
{
    public enum TransitionKind
    {
        TC_IMMEDIATE,
        TC_LINEAR,
        TC_EXPONENTIAL,
        TC_INVERSE_EXPONENTIAL,
        TC_SINUS,
    }

    public enum ColumnDataFromScenario
    {
        COLDATA_CURR_RESPONSE_MAX = 1,
    }
}
