/*
 * Protocol base that records whether a session has authenticated and as which user.
 */
namespace US.OpenServer.Protocols
{
    public abstract class AuthenticationProtocolBase : ProtocolBase
    {
        public bool IsAuthenticated { get; protected set; }
        public int UserId { get; protected set; }
        public string UserName { get; protected set; }
    }
}
