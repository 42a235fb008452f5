/*
 * Tests the US.OpenServer client and server over a real loopback connection. Most tests call
 * Connect, which starts a Server with one protocol, connects a Client that registers the matching
 * client protocol under the same id, and returns that client protocol for the test to drive.
 * Connect stores the server and client in fields, and Dispose uses them after each test to close
 * the client and stop the server. One test checks header bytes without connecting. Another opens a
 * raw TcpClient to the same server port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using US.OpenServer;
using US.OpenServer.Configuration;
using US.OpenServer.Protocols;
using US.OpenServer.Protocols.DatabaseAuth;
using US.OpenServer.Protocols.Hello;
using US.OpenServer.Protocols.WinAuth;
using Xunit;

namespace Todo.Tests.OpenServer
{
    public class OpenServerTests : IDisposable
    {
        Server server;
        Client client;

        /// <summary>
        /// Used on both ends of the WinAuth connection. It ignores incoming packets and lets tests
        /// reach GetBinaryWriter and Log directly.
        /// </summary>
        class TestWinAuth : WinAuthProtocol
        {
            /// <summary>
            /// Returns only the packet header, because nothing is written after GetBinaryWriter.
            /// Flush makes sure any bytes the writer holds reach ms before ToArray copies it.
            /// </summary>
            public byte[] Header(WinAuthProtocolCommands command)
            {
                MemoryStream ms = new MemoryStream();
                GetBinaryWriter(ms, command).Flush();
                return ms.ToArray();
            }

            public void WriteLog(string message)
            {
                Log(Level.Info, message);
            }

            public override void OnPacketReceived(BinaryReader br)
            {
            }
        }

        /// <summary>
        /// Always sets userId to 7 before choosing a result, so the value is also set on a refusal.
        /// The user "bob" gets ResponseEmailUnverified whatever the password. Any other user gets
        /// Success only with the password "secret", otherwise AccessDenied.
        /// </summary>
        class TestProvider : IDatabaseAuthProvider
        {
            public DatabaseAuthProtocolCommands Authenticate(string userName, string password, out int userId)
            {
                userId = 7;
                if (userName == "bob")
                {
                    return DatabaseAuthProtocolCommands.ResponseEmailUnverified;
                }
                return password == "secret" ? DatabaseAuthProtocolCommands.Success : DatabaseAuthProtocolCommands.AccessDenied;
            }
        }

        /// <summary>
        /// settings go only to the server-side ProtocolConfiguration, which is how
        /// ConnectDatabaseAuth passes its provider. The server is configured with port 0, and the
        /// client reads server.Port only after Start. The cast throws InvalidCastException if
        /// Initialize returns a protocol of another type.
        /// </summary>
        T Connect<T>(ushort id, Type serverType, object settings = null) where T : ProtocolBase
        {
            server = new Server(new ServerConfiguration { Port = 0 }, new Dictionary<ushort, ProtocolConfiguration>
            {
                { id, new ProtocolConfiguration(id, serverType) { Settings = settings } }
            });
            server.Start();
            client = new Client(new ServerConfiguration { Port = server.Port }, new Dictionary<ushort, ProtocolConfiguration>
            {
                { id, new ProtocolConfiguration(id, typeof(T)) }
            });
            client.Connect();
            return (T)client.Initialize(id);
        }

        HelloProtocolClient ConnectHello()
        {
            return Connect<HelloProtocolClient>(HelloProtocol.PROTOCOL_IDENTIFIER, typeof(HelloProtocolServer));
        }

        DatabaseAuthProtocolClient ConnectDatabaseAuth(IDatabaseAuthProvider provider)
        {
            // Registers the DatabaseAuth protocol under id 3 and passes the provider, which may be
            // null, as the server's settings.
            return Connect<DatabaseAuthProtocolClient>(3, typeof(DatabaseAuthProtocolServer), provider);
        }

        /// <summary>
        /// Both calls are null-conditional because a test may never call Connect, as
        /// WinAuthPacketStartsWithProtocolIdAndCommand does, or may throw before Connect finishes.
        /// </summary>
        public void Dispose()
        {
            client?.Close();
            server?.Stop();
        }

        [Fact]
        public void HelloIsAnsweredOverLoopback()
        {
            Assert.Equal("Hello Ann", ConnectHello().SayHello("Ann"));
        }

        [Fact]
        public void WinAuthPacketStartsWithProtocolIdAndCommand()
        {
            // Expects the protocol id 2 written as a two-byte value, low byte first as
            // BinaryWriter writes it, followed by the command byte 1 for AUTHENTICATE.
            Assert.Equal(new byte[] { 2, 0, 1 }, new TestWinAuth().Header(WinAuthProtocolCommands.AUTHENTICATE));
        }

        [Fact]
        public void WinAuthLogIsPrefixed()
        {
            // Console.Error is swapped for a StringWriter to capture the log output. The finally
            // block restores it even if Connect throws, so later tests don't write into this
            // writer.
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                Connect<TestWinAuth>(WinAuthProtocol.PROTOCOL_IDENTIFIER, typeof(TestWinAuth)).WriteLog("hi");
            }
            finally
            {
                Console.SetError(error);
            }
            // Expects the level, the protocol name in brackets and then the message.
            Assert.Contains("Info [WinAuth] hi", log.ToString());
        }

        [Fact]
        public void DatabaseAuthSucceedsWithUserId()
        {
            DatabaseAuthProtocolClient auth = ConnectDatabaseAuth(new TestProvider());
            Assert.True(auth.Authenticate("ann", "secret"));
            // The user id the provider returned on the server must reach the client.
            Assert.Equal(7, auth.UserId);
        }

        [Fact]
        public void DatabaseAuthRefusesWrongPassword()
        {
            DatabaseAuthProtocolClient auth = ConnectDatabaseAuth(new TestProvider());
            Assert.False(auth.Authenticate("ann", "wrong"));
            // An AccessDenied answer gives false and sets this message, not an exception.
            Assert.Equal("Invalid user name or password.", auth.LastErrorMessage);
        }

        [Fact]
        public void DatabaseAuthRefusalAfterSuccessIsNotAuthenticated()
        {
            DatabaseAuthProtocolClient auth = ConnectDatabaseAuth(new TestProvider());
            Assert.True(auth.Authenticate("ann", "secret"));
            // A refused attempt after a successful one must clear the earlier login. UserName
            // being null shows this.
            Assert.False(auth.Authenticate("ann", "wrong"));
            Assert.Null(auth.UserName);
        }

        [Fact]
        public void DatabaseAuthThrowsForUnverifiedEmail()
        {
            DatabaseAuthProtocolClient auth = ConnectDatabaseAuth(new TestProvider());
            // Unlike a wrong password, an unverified email surfaces as an exception that carries
            // the server's result code.
            DatabaseAuthProtocolException ex = Assert.Throws<DatabaseAuthProtocolException>(() => auth.Authenticate("bob", "secret"));
            Assert.Equal(DatabaseAuthProtocolCommands.ResponseEmailUnverified, ex.ErrorCode);
        }

        [Fact]
        public void DatabaseAuthFailsWithoutProvider()
        {
            // Passing null means the server protocol has no provider. The client gets false, and
            // the reason appears only in LastCommandResult.
            DatabaseAuthProtocolClient auth = ConnectDatabaseAuth(null);
            Assert.False(auth.Authenticate("ann", "secret"));
            Assert.Equal(DatabaseAuthProtocolCommands.FailBadDatabaseProvider, auth.LastCommandResult);
        }

        [Fact]
        public void OversizedPacketLengthClosesTheConnection()
        {
            // Only the running server is needed here. The Hello client from ConnectHello goes
            // unused.
            ConnectHello();
            using (TcpClient raw = new TcpClient("127.0.0.1", server.Port))
            {
                NetworkStream stream = raw.GetStream();
                // Sends a four-byte length of 1 << 30 (1073741824) in the machine's byte order,
                // with no body.
                stream.Write(BitConverter.GetBytes(1 << 30), 0, 4);
                // The read timeout makes the test fail with an IOException instead of hanging if
                // the server keeps the socket open. A Read result of 0 means the server closed the
                // connection.
                stream.ReadTimeout = 5000;
                Assert.Equal(0, stream.Read(new byte[1], 0, 1));
            }
        }

        [Fact]
        public void ConnectionLostIsRaisedWhenServerStops()
        {
            // Makes a full round trip first, so the connection is known to be working before the
            // server stops.
            ConnectHello().SayHello("Ann");
            ManualResetEvent lost = new ManualResetEvent(false);
            client.OnConnectionLost += (sender, ex) => lost.Set();
            server.Stop();
            // Waits up to 5 seconds for the event, which may arrive on another thread, then checks
            // that the client also reports itself disconnected.
            Assert.True(lost.WaitOne(5000));
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void ConnectionLostIsNotRaisedAfterClose()
        {
            ConnectHello().SayHello("Ann");
            bool lost = false;
            client.OnConnectionLost += (sender, ex) => lost = true;
            // The client is closed before the server stops. The 200 ms sleep gives a wrongly
            // raised event time to set lost before the assert.
            client.Close();
            server.Stop();
            Thread.Sleep(200);
            Assert.False(lost);
        }
    }
}
