/*
 * Command and result codes sent as one byte: Authenticate is 1 and the rest are 2 to 5.
 */
namespace US.OpenServer.Protocols.DatabaseAuth
{
    public enum DatabaseAuthProtocolCommands : byte
    {
        Authenticate = 1,
        Success,
        AccessDenied,
        ResponseEmailUnverified,
        FailBadDatabaseProvider
    }
}
