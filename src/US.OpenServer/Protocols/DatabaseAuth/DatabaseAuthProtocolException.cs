/*
 * Exception carrying a database authentication result code, with a user-facing message chosen from
 * that code.
 */
using System;

namespace US.OpenServer.Protocols.DatabaseAuth
{
    public class DatabaseAuthProtocolException : Exception
    {
        public DatabaseAuthProtocolException(DatabaseAuthProtocolCommands errorCode)
            : base(GetMessage(errorCode))
        {
            ErrorCode = errorCode;
        }

        public DatabaseAuthProtocolCommands ErrorCode { get; }

        /// <summary>
        /// Also supplies the server's reply text. Codes without a case, such as Success or
        /// Authenticate, give "Authentication failed: " plus the code name, for example
        /// "Authentication failed: Success".
        /// </summary>
        internal static string GetMessage(DatabaseAuthProtocolCommands errorCode)
        {
            switch (errorCode)
            {
                case DatabaseAuthProtocolCommands.AccessDenied:
                    return "Invalid user name or password.";
                case DatabaseAuthProtocolCommands.ResponseEmailUnverified:
                    return "The email address of this account is not verified.";
                case DatabaseAuthProtocolCommands.FailBadDatabaseProvider:
                    return "The server has no user database.";
                default:
                    return "Authentication failed: " + errorCode;
            }
        }
    }
}
