using System.ComponentModel;

namespace AccountsAdminService.Interfaces
{
    /// <summary>
    /// Result of a service call: the data service's results under their own numbers, then the client's.
    /// </summary>
    public enum ServiceResultMessageEnum
    {
        [Description("The data service does not support this request")]
        Unsupported = 0,
        [Description("Success")]
        Success = 1,
        [Description("Could not connect to the data service")]
        ConnectionError = 2,
        [Description("Access to the data service was denied")]
        AccessDenied = 3,
        [Description("The data service reported a database error")]
        DatabaseError = 4,
        [Description("Not connected to the data service")]
        NotConnected = 5,
        [Description("The data service could not find the item")]
        NotFound = 6,
        [Description("The data service could not use the settings")]
        SettingsError = 7,
        [Description("The data service reported an error")]
        ServiceError = 8,
        [Description("The data service version is not supported")]
        UnknownVersion = 9,
        [Description("There is no connection to the data service")]
        NoConnection = 10,
        [Description("The data service has disconnected")]
        ServerDisconnected = 11,
        [Description("The data service client library was not found")]
        ClientDllNotFound = 12,
        [Description("The data service client failed")]
        ClientException = 13,
        [Description("Unknown result")]
        Unknown = 14,
        [Description("An unexpected error occurred")]
        UnhandledException = 15,
    }

    /// <summary>
    /// State of the data service: the service's states under their own numbers, and NotInstalled.
    /// </summary>
    public enum ServiceStatusEnum
    {
        Unknown = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
        NotInstalled = 8,
    }
}
