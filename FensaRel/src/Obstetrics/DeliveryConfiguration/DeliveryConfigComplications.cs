/*
 * Flag enum for delivery complications; ShoulderDystociaWithAssistedDelivery has both bits set,
 * value 3.
 */
using System;

namespace FensaRel.Obstetrics.DeliveryConfiguration
{
	[Flags]
	public enum DeliveryConfigComplications
	{
		None = 0b00,
		AssistedDelivery = 0b01,
		ShoulderDystocia = 0b10,
		ShoulderDystociaWithAssistedDelivery = ShoulderDystocia | AssistedDelivery,
	}
}
