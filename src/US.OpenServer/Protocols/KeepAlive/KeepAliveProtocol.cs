/*
 * Keeps a connection in use. On a client session a background thread sends an empty packet every
 * 30 seconds. The server answers each one with an empty packet, which the client ignores.
 */
using System;
using System.IO;
using System.Threading;

namespace US.OpenServer.Protocols.KeepAlive
{
    /// <summary>The client side sends a keep-alive every 30 seconds; the server side answers it.</summary>
    public class KeepAliveProtocol : ProtocolBase
    {
        const ushort PROTOCOL_IDENTIFIER = 1;
        const long INTERVAL = 30 * TimeSpan.TicksPerSecond;
        bool closed;

        internal override void OnCreated()
        {
            if (Session.IsClient)
            {
                new Thread(Run) { IsBackground = true }.Start();
            }
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            if (!Session.IsClient)
            {
                Send();
            }
        }

        public override void Close()
        {
            closed = true;
        }

        void Run()
        {
            try
            {
                while (true)
                {
                    // Sleeps in 100 ms steps, so Close ends the thread within about a tenth of a
                    // second.
                    ThreadHelper.Sleep(DateTime.Now.Ticks, INTERVAL, ref closed);
                    if (closed)
                    {
                        return;
                    }
                    Send();
                }
            }
            catch (Exception ex)
            {
                Log(Level.Debug, "Keep-alive stopped: " + ex.Message);
            }
        }

        void Send()
        {
            MemoryStream ms = new MemoryStream();
            NewPacket(ms, PROTOCOL_IDENTIFIER);
            Session.Send(ms);
        }
    }
}
