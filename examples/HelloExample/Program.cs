/*
 * Starts a server on a free loopback port, connects a client to it, sends the first command-line
 * argument through the Hello protocol, prints the answer and shuts both down.
 */
using System;
using System.Collections.Generic;
using US.OpenServer;
using US.OpenServer.Configuration;
using US.OpenServer.Protocols;
using US.OpenServer.Protocols.Hello;

if (args.Length == 0)
{
    Console.WriteLine("Usage: dotnet run --project examples/HelloExample -- <name>");
    return;
}

// Port 0 lets the system pick a free port, and Start stores the chosen one in server.Port for the
// client to use.
Server server = new Server(new ServerConfiguration { Port = 0 }, new Dictionary<ushort, ProtocolConfiguration>
{
    { HelloProtocol.PROTOCOL_IDENTIFIER, new ProtocolConfiguration(HelloProtocol.PROTOCOL_IDENTIFIER, typeof(HelloProtocolServer)) }
});
server.Start();

Client client = new Client(new ServerConfiguration { Port = server.Port }, new Dictionary<ushort, ProtocolConfiguration>
{
    { HelloProtocol.PROTOCOL_IDENTIFIER, new ProtocolConfiguration(HelloProtocol.PROTOCOL_IDENTIFIER, typeof(HelloProtocolClient)) }
});
client.Connect();
HelloProtocolClient hello = (HelloProtocolClient)client.Initialize(HelloProtocol.PROTOCOL_IDENTIFIER);
Console.WriteLine(hello.SayHello(args[0]));

client.Close();
server.Stop();
