/*
 * Enumerations for connection kinds, UDP message types and the sending application;
 * eConnectionType counts from zero, the UDP ones from one.
 */
namespace teldaLix
{
    public enum eConnectionType
    {
        ConnectionType_Unknown = 0,
        ConnectionType_Accounts,
        ConnectionType_DriveNotifications,
        ConnectionType_DebugEvents,
        ConnectionType_NetDiagTool,
    };

    public enum UdpMessage
    {
        Udp_Announce = 1,
    };

    public enum UdpClass
    {
        Udp_App_DataService = 1,
        Udp_App_Accounts = 2
    }
}
