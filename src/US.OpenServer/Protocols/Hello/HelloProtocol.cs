/*
 * Base of both Hello protocol sides, fixing their shared identifier 10.
 */
namespace US.OpenServer.Protocols.Hello
{
    public abstract class HelloProtocol : ProtocolBase
    {
        public const ushort PROTOCOL_IDENTIFIER = 10;
    }
}
