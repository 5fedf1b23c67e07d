/*
 * Birthing animation settings, one int property per option, each given an Option attribute with a
 * store alias and a default value.
 */
using Lleap.Common.ConfigsStore.Core;

namespace FensaRel.Obstetrics.BirthingAnimation
{

	public interface IBirthingAnimationConfig
	{
		/// <summary>
		/// Each alias is a literal string of interface and property name, so renaming a property
		/// leaves its stored key unchanged.
		/// </summary>
		[Option(Alias = "IBirthingAnimationConfig.MoveStartPx", DefaultValue = 100)]
		int MoveStartPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveEndPx", DefaultValue = 1800)]
		int MoveEndPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MovePreCrowningPx", DefaultValue = 0)]
		int MovePreCrowningPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveCrowningPx", DefaultValue = 400)]
		int MoveCrowningPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveRumpingPx", DefaultValue = 600)]
		int MoveRumpingPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveUmbilicusPx", DefaultValue = 1000)]
		int MoveUmbilicusPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveScapulaePx", DefaultValue = 1250)]
		int MoveScapulaePx { get; set; }
		/// <summary>
		/// Head delivery defaults to 1100, below the scapulae default of 1250 declared before it.
		/// </summary>
		[Option(Alias = "IBirthingAnimationConfig.MoveHeadDeliveryPx", DefaultValue = 1100)]
		int MoveHeadDeliveryPx { get; set; }
		/// <summary>
		/// Shares its 1800 default with MoveEndPx.
		/// </summary>
		[Option(Alias = "IBirthingAnimationConfig.MoveBodyDeliveryPx", DefaultValue = 1800)]
		int MoveBodyDeliveryPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MovePlacentaPositionPx", DefaultValue = 750)]
		int MovePlacentaPositionPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.MoveDeliverNowOffsetPx", DefaultValue = 200)]
		int MoveDeliverNowOffsetPx { get; set; }
		[Option(Alias = "IBirthingAnimationConfig.PuckSizeOffsetPx", DefaultValue = 350)]
		int PuckSizeOffsetPx { get; set; }
		/// <summary>
		/// The only option without a Px suffix; its default is 2500.
		/// </summary>
		[Option(Alias = "IBirthingAnimationConfig.HomingTimeoutMs", DefaultValue = 2500)]
		int HomingTimeoutMs { get; set; }
	}
}
