using System;
using System.Runtime.Serialization;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework;

namespace CyveNor.ApplicationServices
{
    /// <summary>
    /// Makes a RemoteFileInfo instance available for WCF.
    /// </summary>
    [DataContract]
    public class RemoteFileInfo
    {
        /// <summary>
        /// Prefix string held for naming locally cached files.
        /// </summary>
        public const string LocalFilePrefix = "__Cached__";

        /// <summary>
        /// Property will be set to null when there is no local cache of this file.
        /// </summary>
        [IgnoreDataMember]
        public string CachedFile
        {
            get
            {
                // Looked up on every read; the result depends only on RemoteFileUri, so changing
                // that uri changes which cached file is used.
                return CoreSettings.Instance.RetrieveLocalFilePathForRemoteFile(RemoteFileUri);
            }
        }

        /// <summary>
        /// Optionally flag to generate a unique file local version, either way, the RemoteFileUri must be unique
        /// or caching will not function properly. This doesn't guarantee the local file will be unique, just
        /// that a unique filename is generated for a specified RemoteFileUri.
        /// </summary>
        [DataMember]
        public bool MakeUnique { get; set; }

        /// <summary>
        /// An arbitrary name provided for the file.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// When not null, this provides an option to prefer a package file over the remote when local cache is not loaded. By using PackagedFilePath and
        /// CacheInfo together in this way, the file can be conveniently shipped with the app, but transparently received via a call to the remote system
        /// and given to isolated storage without giving any consideration to the file lifecycle.
        /// </summary>
        [DataMember]
        public string PackagedFilePath { get; set; }

        /// <summary>
        /// An optional password to provide.
        /// </summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Id from the request via client
        /// </summary>
        [DataMember]
        public string RemoteFileUri { get; set; }

        /// <summary>
        /// Total hours in which the file needs to be refreshed. A value of 1 would mean the file will be refreshed every hour.
        /// A value of 24 would update daily. A value of 168 would update weekly. A value of 84 would update every 3.5 days.
        /// 
        /// Zero will be immediately considered expired and refreshed (infinite refresh).
        /// -1 will never become expired until deleted.
        /// </summary>
        [DataMember]
        public int UpdatePeriodInHours { get; set; }

        /// <summary>
        /// An optional username to provide.
        /// </summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Delete the cached version of remote file from local storage immediately.
        /// </summary>
        public void DeleteCachedFile()
        {
            // CachedFile is read once for the check and once more for the delete.
            using (var f = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Deletion happens only when the file exists, so calling this with nothing cached
                // does nothing.
                if (!string.IsNullOrEmpty(CachedFile) && f.FileExists(CachedFile))
                {
                    f.DeleteFile(CachedFile);
                    CoreSettings.Instance.WriteRemoteFileLastDownloaded(Name, DateTime.MinValue);
                }
            }
        }

        /// <summary>
        /// Open a stream from either the local cached file or a packaged file.
        /// </summary>
        /// <remarks>
        /// Calling OpenFileStream may return null if there is no local cache and the PackagedFilePath was not set!
        /// </remarks>
        public Stream OpenFileStream()
        {
            // A null or empty cache path skips the isolated storage lookup and falls through to
            // the packaged file.
            if (!string.IsNullOrEmpty(CachedFile))
            {
                // The store is disposed on leaving this block, while the returned stream stays
                // open; the caller owns and must dispose it.
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists(CachedFile))
                    {
                        // Opened read only, so other readers of the cached file are not blocked
                        // from reading.
                        return isolatedStorage.OpenFile(CachedFile, FileMode.Open, FileAccess.Read);
                    }
                }
            }

            // With no cache and no packaged path there is nothing to open, so null is returned
            // instead of throwing.
            if (string.IsNullOrEmpty(PackagedFilePath)) 
                return null;

            // The packaged file is opened from the app package. It is used only when no cached
            // copy is present.
            return TitleContainer.OpenStream(PackagedFilePath);
        }
    }
}
