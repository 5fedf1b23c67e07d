/*
 * Declares an empty class with no members, state or behaviour.
 */
namespace FensaRel.LoginManagers
{
    public class ScenarioInformation_Converters
    {
    }
}
