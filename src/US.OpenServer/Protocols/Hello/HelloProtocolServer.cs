/*
 * Answers a hello packet by reading a name, logging it, and sending back the protocol identifier
 * followed by "Hello " and that name.
 */
using System.IO;
using System.Text;

namespace US.OpenServer.Protocols.Hello
{
    public class HelloProtocolServer : HelloProtocol
    {
        public HelloProtocolServer()
        {
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            // ReadString expects a length-prefixed string, as BinaryWriter.Write(string) produces.
            var name = br.ReadString();
            Log(Level.Debug, $"Client says: {name}");
            
            //Respond
            var response = $"Hello {name}";
            var ms = new MemoryStream();
            var writer = new BinaryWriter(ms, Encoding.UTF8);
            // The identifier is written before the reply text.
            writer.Write(PROTOCOL_IDENTIFIER);
            writer.Write(response);
            
            Session.Send(ms);
            Log(Level.Debug, $"Server responded: {response}");
        }
    }
}
