/*
 * Client side of the Hello protocol: SayHello sends a name and waits until the reader thread
 * stores the server's reply string and signals.
 */
using System.IO;
using System.Threading;

namespace US.OpenServer.Protocols.Hello
{
    public class HelloProtocolClient : HelloProtocol
    {
        readonly ManualResetEvent answered = new ManualResetEvent(false);
        string answer;

        /// <summary>Sends the name and blocks for the server's answer; null if none came.</summary>
        public string SayHello(string name)
        {
            answer = null;
            answered.Reset();
            MemoryStream ms = new MemoryStream();
            // The packet is the protocol id followed by the length-prefixed name.
            NewPacket(ms, PROTOCOL_IDENTIFIER).Write(name);
            Session.Send(ms);
            answered.WaitOne(TIMEOUT);
            return answer;
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            answer = br.ReadString();
            answered.Set();
        }

        public override void Close()
        {
            // Wakes a waiting SayHello when the session closes, and SayHello then returns null.
            answered.Set();
        }
    }
}
