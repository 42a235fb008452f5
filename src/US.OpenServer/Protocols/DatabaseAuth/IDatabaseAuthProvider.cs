namespace US.OpenServer.Protocols.DatabaseAuth
{
    /// <summary>The credential check the hosting program hands DatabaseAuthProtocolServer through Configuration.Settings.</summary>
    public interface IDatabaseAuthProvider
    {
        /// <returns>Success (with userId), AccessDenied or ResponseEmailUnverified.</returns>
        DatabaseAuthProtocolCommands Authenticate(string userName, string password, out int userId);
    }
}
