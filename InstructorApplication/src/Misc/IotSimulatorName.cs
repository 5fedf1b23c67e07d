/*
 * Turns an IoTSimulator value into display text, underscores becoming spaces.
 */
namespace InstructorApplication.Misc
{
    public static class IoTSimulatorName
    {
        public static string Get(IoTSimulator sim)
        {
            return sim.ToString().Replace("_", " ");
        }
    }
}
