/*
 * Declares four enumerations of fixed named values: a lettered category set, kinds of paired
 * action, component kind, and connection kind, each numbered from zero in declaration order.
 */
using System.Windows.Forms;

namespace ElteNo
{
    public enum ABCCategory
    {
        Initial,
        A,
        B,
        C,
        D,
        E,
        M,
        X,
    };

    public enum ActionType
    {
        Normal,
        Activate_Deactivate,
        On_Off,
        Start_Stop,
        Add_Remove,
        Custom,
        
    };

    
    public enum ComponentType
    {
        Managed,//.Net
        Unmanaged, //C++
    };


    public enum ConnectionType
    {
        Server,//Tcpip
        Local,
        Internal
        
    };

}
