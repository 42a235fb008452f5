/*
 * Client side of the database authentication protocol. Authenticate sends the user name and
 * password, then blocks its thread until one of three things happens: the reader thread's
 * OnPacketReceived stores the server's reply and signals, Close signals, or the timeout passes.
 */
using System.IO;
using System.Threading;

namespace US.OpenServer.Protocols.DatabaseAuth
{
    public class DatabaseAuthProtocolClient : AuthenticationProtocolBase
    {
        internal const ushort PROTOCOL_IDENTIFIER = 3;
        readonly ManualResetEvent answered = new ManualResetEvent(false);

        public DatabaseAuthProtocolCommands LastCommandResult;
        public string LastErrorMessage;

        /// <summary>Blocks for the server's answer; true on Success.</summary>
        /// <exception cref="DatabaseAuthProtocolException">The account's email is unverified.</exception>
        public bool Authenticate(string userName, string password)
        {
            // These defaults stand if no reply comes, so a timeout reports failure with this
            // message.
            LastCommandResult = DatabaseAuthProtocolCommands.Authenticate;
            LastErrorMessage = "The server did not answer.";
            IsAuthenticated = false;

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = NewPacket(ms, PROTOCOL_IDENTIFIER);
            bw.Write((byte)DatabaseAuthProtocolCommands.Authenticate);
            bw.Write(userName);
            bw.Write(password);
            // Cleared before sending so that a signal left from an earlier call cannot end this
            // wait early.
            answered.Reset();
            Session.Send(ms);
            // The wait result is ignored, so after 30 seconds without a reply IsAuthenticated is
            // still false.
            answered.WaitOne(TIMEOUT);
            UserName = IsAuthenticated ? userName : null;

            if (LastCommandResult == DatabaseAuthProtocolCommands.ResponseEmailUnverified)
            {
                throw new DatabaseAuthProtocolException(DatabaseAuthProtocolCommands.ResponseEmailUnverified);
            }
            return IsAuthenticated;
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            // The reply is a command byte, followed by the user id on Success or by an error
            // message otherwise.
            LastCommandResult = (DatabaseAuthProtocolCommands)br.ReadByte();
            if (LastCommandResult == DatabaseAuthProtocolCommands.Success)
            {
                UserId = br.ReadInt32();
                IsAuthenticated = true;
                LastErrorMessage = null;
            }
            else
            {
                LastErrorMessage = br.ReadString();
            }
            answered.Set();
        }

        public override void Close()
        {
            answered.Set();
        }
    }
}
