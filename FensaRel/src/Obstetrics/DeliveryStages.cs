/*
 * Eight delivery stages; Inactive comes first, so it is the default.
 */
namespace FensaRel.Obstetrics
{
	public enum DeliveryStages
	{
		Inactive, //Normal neonatal mode
		Delivered,
		Pushing,
		Complete,
		Pause,
		Delivering,
		PostShoulderDystociaDelivering,
		ShoulderDystocia
	}
}
