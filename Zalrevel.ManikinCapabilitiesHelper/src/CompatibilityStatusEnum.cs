/*
 * Lists compatibility outcomes; Compatible comes first, so it has value 0 and is the enum's
 * default.
 */
namespace Zalrevel.ManikinCapabilitiesHelper
{
    public enum CompatibilityStatusEnum
    {
        Compatible,
        FeatureNotSupported,
        ValueNotAllowed,
        ValueOutOfRange,
        ValueIsExpression,
        ValueIsVer5Expression,
        CompatibleButOptional,
        CompatibleButOptionalValue,
    }
}
