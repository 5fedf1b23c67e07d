/*
 * Enumerates delivery stages with explicit integer values 0 through 5.
 */
namespace FensaRel
{
    public enum DeliveryStages
    {
        Inactive = 0,
        Delivered = 1,
        Pushing = 2,
        Complete = 3,
        Pause = 4,
        Delivering = 5,
    }
}
