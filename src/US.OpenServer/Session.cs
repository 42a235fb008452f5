/*
 * Runs one TCP connection as a stream of packets, each a 4-byte length followed by a 2-byte
 * protocol id and the protocol's data. A background reader thread reads each packet and hands it
 * to the protocol instance for that id. On a server session the instance is created on first use
 * from the configurations, while a client session only delivers to protocols it has initialized.
 * Sends from any thread are serialized on the writer. Close does its work once, closing the socket
 * and then every protocol, whether it is called directly or after a failed read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using US.OpenServer.Protocols;

namespace US.OpenServer
{
    public class Session
    {
        /// <summary>The largest packet a peer may announce; a longer one closes the connection.</summary>
        const int MAX_PACKET_LENGTH = 64 * 1024 * 1024;

        readonly TcpClient connection;
        readonly BinaryWriter writer;
        readonly Dictionary<ushort, ProtocolConfiguration> configurations;
        /// <summary>
        /// 0 while open and 1 after Close; switched atomically so that Close does its work once.
        /// </summary>
        int closed;

        internal Session(TcpClient tcpClient, Dictionary<ushort, ProtocolConfiguration> protocolConfigurations, Logger logger, bool isClient)
        {
            connection = tcpClient;
            connection.NoDelay = true;
            // Buffered so that the length and the data leave in one flush.
            writer = new BinaryWriter(new BufferedStream(connection.GetStream()));
            configurations = protocolConfigurations;
            Logger = logger;
            IsClient = isClient;
            Protocols = new ConcurrentDictionary<ushort, ProtocolBase>();
        }

        public Logger Logger { get; }
        public IDictionary<ushort, ProtocolBase> Protocols { get; }
        public AuthenticationProtocolBase AuthenticationProtocol { get; set; }
        public bool IsConnected => closed == 0;
        internal bool IsClient { get; }

        /// <summary>Called on the reader thread when the connection drops without Close().</summary>
        internal Action<Exception> OnLost;

        internal void Start()
        {
            new Thread(Read) { IsBackground = true }.Start();
        }

        internal ProtocolBase Initialize(ushort id)
        {
            lock (Protocols)
            {
                ProtocolBase protocol;
                if (!Protocols.TryGetValue(id, out protocol))
                {
                    // An id with no configuration throws KeyNotFoundException, and on the server's
                    // reader thread this closes the session.
                    ProtocolConfiguration configuration = configurations[id];
                    protocol = (ProtocolBase)Activator.CreateInstance(configuration.Type);
                    protocol.Session = this;
                    protocol.Configuration = configuration;
                    Protocols.Add(id, protocol);
                    protocol.OnCreated();
                }
                return protocol;
            }
        }

        public void Send(MemoryStream ms)
        {
            // Example: a Hello packet for "Ann" is 2 id bytes, 1 length byte and 3 text bytes, so
            // 6 data bytes framed as 10.
            byte[] data = ms.ToArray();
            // The lock keeps frames from different threads, such as the keep-alive thread, from
            // interleaving.
            lock (writer)
            {
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
            }
        }

        public void Log(Level level, string message)
        {
            Logger.Log(level, message);
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 0)
            {
                connection.Close();
                foreach (ProtocolBase protocol in Protocols.Values)
                {
                    protocol.Close();
                }
            }
        }

        void Read()
        {
            try
            {
                BinaryReader reader = new BinaryReader(connection.GetStream());
                while (true)
                {
                    // A negative or oversized length, or the end of the stream, throws and ends
                    // the loop.
                    int length = reader.ReadInt32();
                    if (length < 0 || length > MAX_PACKET_LENGTH)
                    {
                        throw new InvalidDataException("Packet length " + length + " is out of range.");
                    }
                    // ReadBytes returns fewer bytes if the stream ends early, and the reads that
                    // follow then throw.
                    BinaryReader br = new BinaryReader(new MemoryStream(reader.ReadBytes(length)), Encoding.UTF8);
                    ushort id = br.ReadUInt16();
                    ProtocolBase protocol;
                    if (!IsClient)
                    {
                        Initialize(id).OnPacketReceived(br);
                    }
                    else if (Protocols.TryGetValue(id, out protocol))
                    {
                        protocol.OnPacketReceived(br);
                    }
                    else
                    {
                        Log(Level.Warning, "Packet of unknown protocol " + id + " dropped.");
                    }
                }
            }
            catch (Exception ex)
            {
                // After Close, socket errors are expected, so nothing is logged and OnLost is not
                // called.
                if (IsConnected)
                {
                    Log(Level.Info, "Connection lost: " + ex.Message);
                    Close();
                    OnLost?.Invoke(ex);
                }
            }
        }
    }
}
