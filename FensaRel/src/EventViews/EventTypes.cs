using FensaRel.EventViews.LogicControls;

namespace FensaRel.EventViews
{
	/// <summary>
	/// Represents the type of event.
	/// </summary>
	public enum EventTypes
	{
		/// <summary>
		/// Unknown is the first member, so it is the default value of an uninitialized EventTypes.
		/// </summary>
		Unknown,

		Event,

		/// <summary>
		/// Single and Multiple pair up here and in the EnumEvent members below.
		/// </summary>
		CompositeSingleEvent,

		CompositeMultipleEvent,

		/// <summary>
		/// Defines an integer event.
		/// </summary>
		IntEvent,

		/// <summary>
		/// Defines a double event.
		/// </summary>
		DoubleEvent,

		/// <summary>
		/// Defines a string event.
		/// </summary>
		StringEvent,

		BoolEvent,

		EnumEventSingle,

		EnumEventMultiple
	}
}
