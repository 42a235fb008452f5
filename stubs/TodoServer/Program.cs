// Stand-in for the Todo server, which cannot be had here.
using System;
using System.Collections.Generic;
using System.Threading;
using US.CloudServer.Protocols;
using US.OpenServer;
using US.OpenServer.Configuration;
using US.OpenServer.Protocols;
using US.OpenServer.Protocols.DatabaseAuth;
using US.OpenServer.Protocols.KeepAlive;

namespace US.Todo.TodoServer
{
    class Program
    {
        /// <summary>
        /// Arguments: [bindAddress] [port]. A console line holding a pending verification code verifies that account; "quit" stops.
        /// </summary>
        static void Main(string[] args)
        {
            Store store = new Store();
            ServerConfiguration configuration = new ServerConfiguration();
            if (args.Length > 0)
            {
                configuration.Host = args[0];
            }
            if (args.Length > 1)
            {
                configuration.Port = int.Parse(args[1]);
            }

            Dictionary<ushort, ProtocolConfiguration> protocols = new Dictionary<ushort, ProtocolConfiguration>();
            protocols.Add(1, new ProtocolConfiguration(1, typeof(KeepAliveProtocol)));
            protocols.Add(3, new ProtocolConfiguration(3, typeof(DatabaseAuthProtocolServer)) { Settings = store });
            protocols.Add(16, new ProtocolConfiguration(16, typeof(RemoteObjectAccessProtocolServer))
            {
                Settings = new Dictionary<string, object>
                {
                    { "AccountManagerObject", new AccountManagerObject(store) },
                    { "TodoObject", new TodoObject(store) }
                }
            });

            Server server = new Server(configuration, protocols);
            server.Start();
            Console.WriteLine("Todo server listening on {0}:{1}. Type a verification code to verify its account, quit to stop.", configuration.Host, server.Port);

            string line;
            while ((line = Console.ReadLine()) != "quit")
            {
                if (line == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                TodoAccount account = store.Verify(line.Trim());
                if (account != null)
                {
                    Console.WriteLine("Verified {0}.", account.UserName);
                }
            }
            server.Stop();
        }
    }
}
