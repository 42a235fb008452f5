/*
 * Base class for WinAuth authentication handlers: it starts each outgoing message with the
 * protocol identifier and a command byte, and prefixes its log lines with "[WinAuth]" before
 * passing them to the session.
 */
using System;
using System.IO;
using System.Text;

namespace US.OpenServer.Protocols.WinAuth
{
    public abstract class WinAuthProtocol : AuthenticationProtocolBase
    {
        protected WinAuthProtocol()
            : base()
        {
        }

        public const UInt16 PROTOCOL_IDENTIFIER = 2;

        protected BinaryWriter GetBinaryWriter(MemoryStream ms, WinAuthProtocolCommands command)
        {
            BinaryWriter result = new BinaryWriter(ms, Encoding.UTF8);
            // The header is three bytes: the UInt16 in little-endian order, then the command, so
            // AUTHENTICATE gives 02 00 01.
            result.Write(PROTOCOL_IDENTIFIER);
            result.Write((byte)command);
            return result;
        }

        protected override void Log(Level level, string message)
        {
            this.Session.Log(level, string.Format("[WinAuth] {0}", message));
        }
    }
}
