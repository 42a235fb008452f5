/*
 * Builds per-machine and per-user application data folder paths under fixed subfolders. Initialize
 * must run first to set both roots; until then the getters build paths from null. Only the user
 * folder is created at startup, while each path getter creates its own folder on demand before
 * returning it.
 */
using System;
using System.IO;

namespace US.Todo
{
    /// <summary>
    /// File and folder names used for application data.
    /// </summary>
    public static class USPath
    {
        /// <summary>
        /// Root for the shared machine-wide data; DownloadThread saves update files here.
        /// </summary>
        private static string commonApplicationDataPath;
        private static string userApplicationDataPath;

        /// <summary>
        /// Initializes the US path.
        /// </summary>
        public static void Initialize()
        {
            // Windows Vista LowRights paths are not supported.
            commonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ZalbeTro\\Todo";
            userApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZalbeTro\\Todo";

            // Only the user root is created here; the common root is created by the code that
            // first writes to it.
            if (!Directory.Exists(userApplicationDataPath))
                Directory.CreateDirectory(userApplicationDataPath);
        }

        #region Common
        public static string CommonApplicationDataPath
        {
            get
            {
                return commonApplicationDataPath;
            }
        }

        public static string UserApplicationDataPath
        {
            get
            {
                return userApplicationDataPath;
            }
        }

        public static string AccountImagePath
        {
            get
            {
                // Images\Accounts is a separate tree from the Accounts\{id} folders built below.
                string path = String.Format("{0}\\Images\\Accounts", commonApplicationDataPath);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// Account 7 maps to &lt;common root&gt;\Accounts\7, the same folder that
        /// GetAccountSoundPath nests Sounds under.
        /// </summary>
        public static string GetAccountImagePath(int accountId)
        {
            string path = String.Format("{0}\\Accounts\\{1}", commonApplicationDataPath, accountId);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public static string GetThemeSoundPath(string soundTheme)
        {
            string path = String.Format("{0}\\SoundThemes\\{1}", commonApplicationDataPath, soundTheme);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public static string GetAccountSoundPath(int accountId)
        {
            string path = String.Format("{0}\\Accounts\\{1}\\Sounds", commonApplicationDataPath, accountId);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }
        #endregion
    }
}
