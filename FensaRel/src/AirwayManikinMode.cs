/*
 * Three named modes for the airway manikin, declared as an enum.
 */
namespace FensaRel
{
	public enum AirwayManikinMode
	{
		AirwayBreathing,
		AirwayStatus,
		Apneic
	}
}
