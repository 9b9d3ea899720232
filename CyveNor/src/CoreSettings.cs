using System;
using CyveNor.Settings;

namespace CyveNor
{
    /// <summary>
    /// Custom settings specific to this application
    /// </summary>
    public class CoreSettings : ApplicationSettings
    {
        /// <summary>
        /// Every key starts with this prefix; for a file named logo, the last-downloaded key
        /// becomes "CoreSettings_LastUpdated_logo".
        /// </summary>
        private const string CoreSettingsKeyPrefix = "CoreSettings_";
        private const string ApplicationExceptionKey = CoreSettingsKeyPrefix + "ApplicationException_";
        /// <summary>
        /// The prefix is applied twice here, because ApplicationExceptionKey already includes it.
        /// </summary>
        private const string ExceptionMessageKey = CoreSettingsKeyPrefix + ApplicationExceptionKey + "Message";
        private const string ExceptionStackKey = CoreSettingsKeyPrefix + ApplicationExceptionKey + "Stack";
        private const string LastUpdatedKeyPrefix = "LastUpdated_";

        /// <summary>
        /// Initializes static members of the <see cref="CoreSettings"/> class.
        /// </summary>
        static CoreSettings()
        {
            CoreSettings.Instance = new CoreSettings();
        }

        /// <summary>
        /// Gets the singleton application settings handler your able to retrrieve and save application settings
        /// </summary>
        public static CoreSettings Instance { get; private set; }

        public void LogException(Exception ex)
        {
            WriteSetting(ExceptionMessageKey, ex.Message);
            WriteSetting(ExceptionStackKey, ex.StackTrace);
        }

        public void LookForLoggedException()
        {
            if (ValueExists(ExceptionMessageKey))
            {
                var body = RetrieveSetting<string>(ExceptionMessageKey) + Environment.NewLine + RetrieveSetting<string>(ExceptionStackKey);
                ClearSetting(ExceptionMessageKey);
                ClearSetting(ExceptionStackKey);
                Utilities.LaunchEmailCompose(String.Empty, Utilities.ApplicationTitle + " error report", body);
            }
        }

        /// <summary>
        /// Retrieves a local file path for a remote file, once a file has been cached using the <see cref="RemoteToLocalFileManagerService"/> service. This would typically be images that are cached.
        /// </summary>
        /// <param name="remoteFilePath">The remote image or file that was originally downloaded, that has been cached to the user's local file cache.</param>
        public string RetrieveLocalFilePathForRemoteFile(string remoteFilePath)
        {
            // This key uses the prefix plus the remote path, while the last-downloaded key adds
            // "LastUpdated_", so the two never collide.
            return RetrieveSetting<string>(CoreSettingsKeyPrefix + remoteFilePath);
        }

        /// <summary>
        /// Returns the last date a remote file was downloaded.
        /// </summary>
        /// <param name="remoteFilePath">Remote file path or uri that was used to initially download the file.</param>
        public DateTime RetrieveRemoteFileLastDownloaded(string remoteFilePath)
        {
            // The service passes the file's Name here, not its remote URI, so the timestamps are
            // keyed by name.
            return RetrieveSetting<DateTime>(CoreSettingsKeyPrefix + LastUpdatedKeyPrefix + remoteFilePath);
        }

        /// <summary>
        /// Stores a record used to determine which remote uri or file path (raw) is mapped to a local file path. Stored per client pc, not kept in the cloud. Used to cache images (remote) to
        /// a local file path on the user's pc.
        /// </summary>
        /// <param name="remoteFilePath">The remote image or file that was originally downloaded, that has been cached to the user's local file cache.</param>
        /// <param name="localFilePath">A reference to the remote file that was cached locally.</param>
        public void WriteLocalFilePathForRemoteFile(string remoteFilePath, string localFilePath)
        {
            // The service passes the RemoteFileUri here, so this mapping is keyed by URI rather
            // than by name.
            WriteSetting(CoreSettingsKeyPrefix + remoteFilePath, localFilePath);
        }

        /// <summary>
        /// Stores a record used to determine if a remote file (ie: image) has been updated, and when it was last retreieved.
        /// </summary>
        /// <param name="remoteFilePath">Remote file path or uri that was used to initially download the file.</param>
        public void WriteRemoteFileLastDownloaded(string remoteFilePath, DateTime updated)
        {
            WriteSetting(CoreSettingsKeyPrefix + LastUpdatedKeyPrefix + remoteFilePath, updated);
        }
    }
}
