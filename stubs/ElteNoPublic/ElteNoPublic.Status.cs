// Stand-in for ElteNoPublic (the maker's shared start-up library): the manikin name FensaRel's status pane
// shows. Plain stand-in: the display name of a manikin is the name of its enum value.
namespace ElteNoPublic.SimulatorDiscovery
{
    public partial class Simulator
    {
        public static string GetManikinDisplayName(System.Enum manikin)
        {
            return manikin.ToString();
        }
    }
}
