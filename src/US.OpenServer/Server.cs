/*
 * Accepts TCP connections on a background thread and wraps each in a server-side Session, keeping
 * the open sessions in a locked list. Start must precede Stop, which stops listening and closes
 * every session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using US.OpenServer.Configuration;
using US.OpenServer.Protocols;

namespace US.OpenServer
{
    public class Server
    {
        readonly ServerConfiguration configuration;
        readonly Dictionary<ushort, ProtocolConfiguration> protocols;
        readonly List<Session> sessions = new List<Session>();
        TcpListener listener;

        public Server(ServerConfiguration serverConfiguration, Dictionary<ushort, ProtocolConfiguration> protocolConfigurations)
        {
            configuration = serverConfiguration;
            protocols = protocolConfigurations;
            Logger = new Logger();
            Port = configuration.Port;
        }

        public Logger Logger { get; }
        public int Port { get; private set; }

        public void Start()
        {
            // "localhost" means the loopback address; any other host uses the first address DNS
            // returns for it.
            IPAddress address = configuration.Host == "localhost" ? IPAddress.Loopback : Dns.GetHostAddresses(configuration.Host)[0];
            listener = new TcpListener(address, configuration.Port);
            listener.Start();
            // Reads back the bound port, which differs from the configured one when that is 0.
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Logger.Log(Level.Info, "Listening on " + address + ":" + Port);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the accept
            // thread.
            listener.Stop();
            lock (sessions)
            {
                foreach (Session session in sessions)
                {
                    session.Close();
                }
                sessions.Clear();
            }
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    Session session = new Session(listener.AcceptTcpClient(), protocols, Logger, false);
                    // Drops a session from the list when its connection is lost. Sessions closed
                    // by Stop do not call this, so Stop clears the list itself.
                    session.OnLost = ex =>
                    {
                        lock (sessions)
                        {
                            sessions.Remove(session);
                        }
                    };
                    // Added before Start so that a loss on the new reader thread finds the session
                    // to remove.
                    lock (sessions)
                    {
                        sessions.Add(session);
                    }
                    session.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Level.Debug, "Stopped accepting: " + ex.Message);
            }
        }
    }
}
