/*
 * Server side of the database authentication protocol. It reads the user name and password and
 * asks the provider from the protocol's settings. It then records the outcome on itself and on the
 * session, and sends back the result code with either the user id or an error message.
 */
using System.IO;

namespace US.OpenServer.Protocols.DatabaseAuth
{
    /// <summary>Checks the credentials with the IDatabaseAuthProvider in Configuration.Settings.</summary>
    public class DatabaseAuthProtocolServer : AuthenticationProtocolBase
    {
        public override void OnPacketReceived(BinaryReader br)
        {
            // The command byte is read but not checked, so every packet is handled as a login.
            br.ReadByte();
            string userName = br.ReadString();
            string password = br.ReadString();

            IDatabaseAuthProvider provider = Configuration.Settings as IDatabaseAuthProvider;
            int userId = 0;
            // Without a provider the result is FailBadDatabaseProvider and userId stays 0.
            DatabaseAuthProtocolCommands result = provider == null
                ? DatabaseAuthProtocolCommands.FailBadDatabaseProvider
                : provider.Authenticate(userName, password, out userId);
            Log(Level.Debug, "Authenticate " + userName + ": " + result);

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = NewPacket(ms, DatabaseAuthProtocolClient.PROTOCOL_IDENTIFIER);
            bw.Write((byte)result);
            if (result == DatabaseAuthProtocolCommands.Success)
            {
                IsAuthenticated = true;
                UserId = userId;
                UserName = userName;
                Session.AuthenticationProtocol = this;
                bw.Write(userId);
            }
            else
            {
                IsAuthenticated = false;
                // A failed attempt also drops any earlier authentication of the session.
                Session.AuthenticationProtocol = null;
                bw.Write(DatabaseAuthProtocolException.GetMessage(result));
            }
            Session.Send(ms);
        }
    }
}
