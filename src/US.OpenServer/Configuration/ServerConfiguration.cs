/*
 * Host and port that a server listens on or a client connects to.
 */
namespace US.OpenServer.Configuration
{
    public class ServerConfiguration
    {
        public const int DEFAULT_PORT = 21843;

        public string Host { get; set; } = "localhost";
        public int Port { get; set; } = DEFAULT_PORT;
    }
}
