using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

namespace CyveNor.ApplicationServices
{
    /// <summary>
    /// Caches remote files locally, and notifies upon local cached changes.
    /// </summary>
    /// <remarks>
    /// Commonly this service is used to automatically cache local files of remote images.
    /// </remarks>
    public class RemoteToLocalFileManagerService : IApplicationService
    {
        /// <summary>
        /// This lock guards the cancel flag and the paired settings writes that map a remote file
        /// to its cache file and record when it was downloaded.
        /// </summary>
        private readonly object fileAccessLockObject = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteToLocalFileManagerService"/> class.
        /// </summary>
        public RemoteToLocalFileManagerService()
        {
            Files = new List<RemoteFileInfo>();
        }

        private bool CancelUpdate { get; set; }

        /// <summary>
        /// Occurs when a remote file has been downloaded and cached locally.
        /// </summary>
        public event EventHandler<ParameterEventArgs<RemoteFileInfo>> FileUpdated;

        /// <summary>
        /// Gets or sets a list of files this service should manage.
        /// </summary>
        public List<RemoteFileInfo> Files { get; set; }

        /// <summary>
        /// Gets a <see cref="RemoteFileInfo">file</see> with a matching description name.
        /// </summary>
        /// <value>The <see cref="RemoteFileInfo"/>.</value>
        public RemoteFileInfo this[string name]
        {
            // Returns the first file whose Name matches, or null when none does; names are not
            // checked for uniqueness.
            get { return Files.Where(f => f.Name == name).FirstOrDefault(); }
        }

        #region IApplicationService Members

        /// <summary>
        /// Start the service.
        /// </summary>
        /// <param name="context">Application service context. See <see cref="ApplicationServiceContext">ApplicationServiceContext</see>.</param>
        public void StartService(ApplicationServiceContext context)
        {
            // This reads a setting for an empty name and discards the result, so it only touches
            // CoreSettings before the worker thread starts.
            CoreSettings.Instance.RetrieveRemoteFileLastDownloaded(string.Empty);

            //Spawn a thread and read start processing the files
            ThreadPool.QueueUserWorkItem(UpdateAllFiles);
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService()
        {
            lock (fileAccessLockObject)
            {
                CancelUpdate = true;
            }
        }

        #endregion

        /// <summary>
        /// This runs on a thread-pool thread and goes through Files one at a time, so the list
        /// should not be changed while it runs.
        /// </summary>
        private void UpdateAllFiles(object @async)
        {
            var waitForDownload = new AutoResetEvent(false);

            //Loop through the files and see which ones need to be updated
            foreach (var file in Files)
            {
                // This is the cut-off time; for example, with a 24-hour period, a file last
                // downloaded within the past 24 hours is skipped; with -1, any download at all.
                var updateCutOff = file.UpdatePeriodInHours == -1 ? DateTime.MinValue.AddTicks(1) : DateTime.Now.AddHours(-file.UpdatePeriodInHours);

                // A file that has never been downloaded reads back as whatever default
                // RetrieveSetting returns, which decides whether it passes the age check.
                var fileLastUpdated = CoreSettings.Instance.RetrieveRemoteFileLastDownloaded(file.Name);

                //We should not update this file yet, skip
                if (fileLastUpdated >= updateCutOff)
                    continue;

                //Retrieve the file from our remote location
                var url = file.RemoteFileUri;

                //Make unique parameter
                if (file.MakeUnique)
                {
                    // Adding a new GUID to the query string makes every request URL different, so
                    // caches along the way do not serve a stale copy.
                    if (url.Contains("?"))
                        url += "&" + Guid.NewGuid();
                    else
                        url += "?" + Guid.NewGuid();
                }

                // Any failure while setting up the request skips only this file; the loop carries
                // on with the next one.
                try
                {
                    var request = WebRequest.Create(url);

                    if (!string.IsNullOrEmpty(file.Username))
                        request.Credentials = new NetworkCredential(file.Username, file.Password);

                    // The file is passed as the async state, so the callback reads it back from
                    // result.AsyncState rather than relying on the loop variable.
                    request.BeginGetResponse(result =>
                        {
                            try
                            {
                                var data = result.AsyncState as RemoteFileInfo;

                                //We are done, save the file to isolated storage
                                if (data != null)
                                {
                                    using (var response = request.EndGetResponse(result))
                                    {
                                        // If it went ok, then save it to local storage
                                        using (var responseStream = response.GetResponseStream())
                                        {
                                            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                                            {
                                                // Save the cached version of the file to a new filename , it's considered orphaned if we were replacing it,
                                                // we want to keep the file currently in use if we are canceled
                                                var fileName = RemoteFileInfo.LocalFilePrefix + Guid.NewGuid() + data.Name;
                                                // CreateNew with a name built from a GUID never
                                                // overwrites the cache file currently in use, so a
                                                // failed download leaves the old copy intact.
                                                using (var cachedFile = isolatedStorage.OpenFile(fileName, FileMode.CreateNew, FileAccess.Write))
                                                {
                                                    Utilities.CopyToStream(responseStream, cachedFile);
                                                }
                                                // Retrieve this, before we update
                                                var orphanedFile = data.CachedFile;
                                                // The path mapping and the timestamp are written
                                                // together under the lock, so StopService cannot set
                                                // the cancel flag between the two writes.
                                                lock (fileAccessLockObject)
                                                {
                                                    // We will remember which local file cache it's
                                                    CoreSettings.Instance.WriteLocalFilePathForRemoteFile(data.RemoteFileUri, fileName);

                                                    // Mark us as updated now
                                                    CoreSettings.Instance.WriteRemoteFileLastDownloaded(data.Name, DateTime.Now);
                                                }

                                                // If the update is canceled, neither notify nor delete the previously cached file.
                                                if (CancelUpdate)
                                                    return;

                                                // The event fires on this background thread, so
                                                // subscribers must marshal to the UI thread
                                                // themselves.
                                                Utilities.SafeRaise<ParameterEventArgs<RemoteFileInfo>>(FileUpdated, this, data);

                                                //Delete the orphaned file.
                                                if (isolatedStorage.FileExists(orphanedFile))
                                                    isolatedStorage.DeleteFile(orphanedFile);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Ignore the error, we'll keep our file the way it is, so that may request it later.
                            }
                            finally
                            {
                                // This always releases the loop, even when the download fails, so
                                // the worker thread never waits forever.
                                waitForDownload.Set();
                            }
                        }, file);
                    //Block via our threadpool thread, so that only one download occurs at a time.
                    waitForDownload.WaitOne();

                    // The cancel flag is checked only after each download finishes, so a stop
                    // request lets the current download complete first.
                    if (CancelUpdate)
                        break;
                }
                catch // Ignore any errors with invalid files retrieved from the URL
                {
                }
            }
        }
    }
}
