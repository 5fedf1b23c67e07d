// Stand-in for Lleap.Common.Configs (the program's settings store): the settings interface only the instructor
// program (012) builds, beside Lleap.Common.Configs.cs. Working replacement: ConfigStore.Build<ITimeouts>() gives
// the timeouts section; 012 reads none of its values yet, so it declares none.
namespace Lleap.Common.Configs.SharedConfigurations
{
    public interface ITimeouts
    {
    }
}
