/*
 * One-byte command codes written after the WinAuth protocol identifier.
 */
namespace US.OpenServer.Protocols.WinAuth
{
    public enum WinAuthProtocolCommands : byte
    {
        AUTHENTICATE = 1,
        AUTHENTICATED = 2,
        ACCESS_DENIED = 3,
        ERROR = 255
    }
}
