using Lleap.Common.ConfigsStore.Core;

namespace CtgStreaming
{
    /// <summary>
    /// Settings of the CTG stream, read through the config store (app.config key
    /// "ICtgServerSettings.BasePort").
    /// </summary>
    public interface ICtgServerSettings
    {
        /// <summary>The TCP port on which a sender listens and to which a TCP receiver connects.</summary>
        [Option(Alias = "ICtgServerSettings.BasePort", DefaultValue = 23600)]
        int BasePort { get; set; }
    }
}
