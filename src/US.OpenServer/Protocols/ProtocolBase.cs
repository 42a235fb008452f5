using System.IO;
using System.Text;

namespace US.OpenServer.Protocols
{
    public abstract class ProtocolBase
    {
        /// <summary>
        /// In milliseconds: blocking calls wait 30 seconds for an answer.
        /// </summary>
        internal const int TIMEOUT = 30000;

        public Session Session { get; internal set; }
        public ProtocolConfiguration Configuration { get; internal set; }

        protected virtual void Log(Level level, string message)
        {
            Session.Log(level, message);
        }

        /// <summary>Called with the BinaryReader placed after the protocol id, on the session's reader thread.</summary>
        public abstract void OnPacketReceived(BinaryReader br);

        /// <summary>Called once when the session closes.</summary>
        public virtual void Close()
        {
        }

        /// <summary>
        /// Runs once, right after the protocol is added to Session.Protocols, while that lock is
        /// held.
        /// </summary>
        internal virtual void OnCreated()
        {
        }

        /// <summary>
        /// Writes only the UInt16 id; Session.Send adds the Int32 length prefix.
        /// </summary>
        internal static BinaryWriter NewPacket(MemoryStream ms, ushort id)
        {
            BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8);
            bw.Write(id);
            return bw;
        }
    }
}
