// Stand-in for the outside library SimulatorApi (more of it): the parameter-access interface a convulsion service
// can be given. Plain stand-in (simulator): nothing implements it; callers pass null.
namespace SimulatorApi
{
    public interface ISimulatorParameters
    {
    }
}
