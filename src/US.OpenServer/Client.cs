/*
 * Connects to a server and holds one Session over that TCP connection, through which protocol
 * instances are created and packets are sent. Connect must run before Initialize, and a lost
 * connection is reported through OnConnectionLost.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using US.OpenServer.Configuration;
using US.OpenServer.Protocols;

namespace US.OpenServer
{
    public class Client
    {
        readonly ServerConfiguration configuration;
        readonly Dictionary<ushort, ProtocolConfiguration> protocols;

        public Client(ServerConfiguration serverConfiguration, Dictionary<ushort, ProtocolConfiguration> protocolConfigurations)
        {
            configuration = serverConfiguration;
            protocols = protocolConfigurations;
            Logger = new Logger();
        }

        public delegate void OnConnectionLostHandler(object sender, Exception ex);
        public event OnConnectionLostHandler OnConnectionLost;

        public Logger Logger { get; }
        public bool IsConnected => Session != null && Session.IsConnected;
        public Session Session { get; private set; }

        public void Connect()
        {
            // Closes any earlier session, so reconnecting leaves only one open connection.
            Close();
            Session = new Session(new TcpClient(configuration.Host, configuration.Port), protocols, Logger, true);
            // Forwards the session's loss callback to subscribers, with this client as sender.
            Session.OnLost = ex => OnConnectionLost?.Invoke(this, ex);
            Session.Start();
        }

        public void Close()
        {
            Session?.Close();
        }

        public ProtocolBase Initialize(ushort id)
        {
            // Throws NullReferenceException if Connect has not been called.
            return Session.Initialize(id);
        }
    }
}
