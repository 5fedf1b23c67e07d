/*
 * Callback signature that receives SpO2 monitor probe setup configuration as a string.
 */
namespace FensaRel
{
	public delegate void OnSpO2MonitorProbeSetupDelegate(string configData);
}
