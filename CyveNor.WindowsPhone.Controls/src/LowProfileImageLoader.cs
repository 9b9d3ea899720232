/*
 * Loads images for Image elements through the UriSource attached property, doing the slow work on
 * one worker thread. Setting the property queues a request under _syncBlock and pulses the worker.
 * Each pass, the worker moves the shared queues into its own and handles at most five new requests
 * and five finished responses. An absolute URI is served from an isolated-storage file recorded in
 * CoreSettings, or else downloaded, saved to a new file and recorded; a relative URI is read from
 * application resources. Streams ready to show go to the UI dispatcher, which applies each one
 * only if the image still has the same UriSource.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using System.ComponentModel;

namespace CyveNor.WindowsPhone.Controls
{
    /// <summary>
    /// Loads the images of Image elements on a background thread. Downloaded images are cached
    /// in isolated storage and served from there on later requests.
    /// </summary>
    public static class LowProfileImageLoader
    {
        /// <summary>
        /// Identifies the UriSource attached DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty =
            DependencyProperty.RegisterAttached(
                "UriSource",
                typeof(Uri),
                typeof(LowProfileImageLoader),
                new PropertyMetadata(OnUriSourceChanged));

        /// <summary>
        /// Filled by OnUriSourceChanged on the UI thread and emptied by the worker; it is only
        /// touched while _syncBlock is held.
        /// </summary>
        static readonly Queue<PendingRequest> _pendingRequests = new Queue<PendingRequest>();

        /// <summary>
        /// Finished BeginGetResponse results, queued by the callback thread under _syncBlock and
        /// ended by the worker.
        /// </summary>
        static readonly Queue<IAsyncResult> _pendingResponses = new Queue<IAsyncResult>();

        static IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForApplication();

        static readonly object _syncBlock = new object();

        /// <summary>
        /// The only worker thread. The static constructor starts it, so the first use of the class
        /// starts it.
        /// </summary>
        static readonly Thread _thread = new Thread(WorkerThreadProc);

        /// <summary>
        /// The cap on new requests, and separately on responses, per worker pass. A burst of 12
        /// requests takes three passes (5, 5, 2), and each pass sends its own batch to the
        /// dispatcher.
        /// </summary>
        private const int WorkItemQuantum = 5;

        /// <summary>
        /// Set on application exit. The worker checks it at the top of each pass and again right
        /// after waking from a wait.
        /// </summary>
        private static bool _exiting;
        /// <summary>
        /// The worker starts before Exit is hooked. Application.Current must be non-null when the
        /// class is first used, because its Exit event is accessed here.
        /// </summary>
        static LowProfileImageLoader()
        {
            _thread.Start();
            Application.Current.Exit += HandleApplicationExit;
            IsEnabled = true;
        }

        /// <summary>
        /// Obtains the Uri from an Image element.
        /// </summary>
        /// <param name="obj">The Image element.</param>
        public static Uri GetUriSource(Image obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return (Uri)obj.GetValue(UriSourceProperty);
        }

        /// <summary>
        /// Gets or sets whether or not LowProfileImageLoader is enabled. By default it is enabled. When enabled,
        /// images are loaded using the LowProfileImageLoader and are not loaded by the Silverlight runtime. When
        /// not enabled, images are loaded by the Silverlight runtime.
        /// </summary>
        public static bool IsEnabled { get; set; }

        static void HandleApplicationExit(object sender, EventArgs e)
        {
            _exiting = true;
            // Waits at most 100 ms for the lock. If the lock can't be taken in that time, no pulse
            // is sent, and the worker sees _exiting only at its next loop check.
            if (Monitor.TryEnter(_syncBlock, 100))
            {
                // Wakes the worker if it is blocked in Monitor.Wait, so it sees _exiting and
                // leaves its loop.
                Monitor.Pulse(_syncBlock);
                Monitor.Exit(_syncBlock);
            }
        }

        /// <summary>
        /// Callback for BeginGetResponse, run on a thread other than the worker. It only queues the
        /// result and pulses; EndGetResponse is called later by the worker.
        /// </summary>
        static void HandleGetResponseResult(IAsyncResult result)
        {
            lock (_syncBlock)
            {
                _pendingResponses.Enqueue(result);
                Monitor.Pulse(_syncBlock);
            }
        }

        /// <summary>
        /// A null new value does nothing, so clearing UriSource leaves the current Source shown.
        /// Requests already queued for an earlier URI stay queued; the check in the UI delegate
        /// throws away their results.
        /// </summary>
        static void OnUriSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)o;
            Uri uri = (Uri)e.NewValue;
            if (uri != null)
            {
                // When the loader is disabled or running in the designer, the runtime loads the
                // image directly and nothing is queued.
                if (!IsEnabled || DesignerProperties.IsInDesignTool)
                    image.Source = new BitmapImage(uri);
                else
                {
                    lock (_syncBlock)
                    {
                        _pendingRequests.Enqueue(new PendingRequest(image, uri));
                        Monitor.Pulse(_syncBlock);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Uri on an Image element.
        /// </summary>
        /// <param name="obj">The Image element.</param>
        /// <param name="value">The Uri to set.</param>
        public static void SetUriSource(Image obj, Uri value)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            obj.SetValue(UriSourceProperty, value);
        }

        static void WorkerThreadProc(object unused)
        {
            // Local queues carry work over between passes, so items beyond the per-pass cap wait
            // here without holding the lock.
            Queue<PendingRequest> requests = new Queue<PendingRequest>();
            Queue<IAsyncResult> responses = new Queue<IAsyncResult>();

            while (!_exiting)
            {
                Action completeImages = null;
                lock (_syncBlock)
                {
                    // Waits only when the shared and local queues are all empty. Leftovers from a
                    // capped pass make the loop run again at once.
                    if (_pendingRequests.Count == 0 && _pendingResponses.Count == 0 && requests.Count == 0 && responses.Count == 0)
                    {
                        Monitor.Wait(_syncBlock);
                        if (_exiting)
                            break;
                    }
                    // Draining everything into the local queues keeps the lock held only briefly.
                    // The file, resource and network work below runs without the lock.
                    while (_pendingRequests.Count > 0)
                        requests.Enqueue(_pendingRequests.Dequeue());
                    while (_pendingResponses.Count > 0)
                        responses.Enqueue(_pendingResponses.Dequeue());
                }

                // Created fresh each pass, because the delegate sent to the dispatcher captures
                // this instance and drains it on the UI thread.
                Queue<PendingCompletion> pendingCompletions = new Queue<PendingCompletion>();

                // process up to WorkItemQuantum new requests
                for (int i=0; requests.Count > 0 && i< WorkItemQuantum; i++)
                {
                    PendingRequest pendingRequest = requests.Dequeue();
                    if (pendingRequest.Uri.IsAbsoluteUri)
                    {
                        // Null means CoreSettings holds no file name for this exact URI string,
                        // and the image goes straight to a download.
                        var isoFilePath = CoreSettings.Instance.RetrieveLocalFilePathForRemoteFile(pendingRequest.Uri.OriginalString);
                        bool haveStream = false;
                        if (isoFilePath != null)
                        {
                            try
                            {
                                // The open stream goes with the completion, and the UI delegate
                                // disposes it. A zero-length file, or any exception while opening
                                // (such as a missing file), counts as a miss and falls through to
                                // a download.
                                var isoFileStream = new IsolatedStorageFileStream(isoFilePath, FileMode.Open, FileAccess.Read, _store);
                                if (isoFileStream.Length > 0)
                                {
                                    pendingCompletions.Enqueue(new PendingCompletion(
                                        pendingRequest.Image, pendingRequest.Uri, isoFileStream));
                                    haveStream = true;
                                }
                                else
                                {
                                    isoFileStream.Dispose();
                                }
                            } catch
                            {
                            }
                        }

                        if (!haveStream)
                        {
                            HttpWebRequest webRequest = WebRequest.CreateHttp(pendingRequest.Uri);
                            // Set the option to allow reading the HTTP BODY
                            // (We'll need this to save the data off into isolated storage)
                            webRequest.AllowReadStreamBuffering = true;
                            // The ResponseState travels as the async state, so the worker can
                            // later end this same request and knows which image and URI it belongs
                            // to.
                            webRequest.BeginGetResponse(HandleGetResponseResult, 
                                new ResponseState(webRequest, pendingRequest.Image, pendingRequest.Uri));
                        }
                    }
                    else
                    {
                        string uri = pendingRequest.Uri.OriginalString;
                        // A leading slash is stripped before the lookup, so "/Images/a.png"
                        // becomes the relative "Images/a.png". If no resource is found, nothing is
                        // queued and the image stays unchanged.
                        Uri replacementUri = uri.StartsWith("/", System.StringComparison.Ordinal) ?
                            new Uri(uri.TrimStart(new char[] { '/' }), UriKind.Relative) : pendingRequest.Uri;
                        StreamResourceInfo streamResourceInfo = Application.GetResourceStream(replacementUri);
                        if (streamResourceInfo != null)
                            pendingCompletions.Enqueue(new PendingCompletion(pendingRequest.Image, pendingRequest.Uri, streamResourceInfo.Stream));
                    }
                    // Sleeps 1 ms after each item, giving the processor to other threads between
                    // items.
                    Thread.Sleep(1);
                }

                // Process up to WorkItemQuantum responses
                for (int i=0; responses.Count > 0 && i<WorkItemQuantum; i++)
                {
                    IAsyncResult responseResult = responses.Dequeue();
                    ResponseState state = (ResponseState)responseResult.AsyncState;
                    try
                    {
                        // A WebException or a failure to write the file from here on drops the
                        // response: the image is left as it is and nothing is cached.
                        WebResponse webResponse = state.WebRequest.EndGetResponse(responseResult);
                        var uriString = state.Uri.OriginalString;
                        // Each download goes to a new GUID-named file, so two downloads of the
                        // same URI never write to the same file.
                        var isolatedStorageFileName = Guid.NewGuid().ToString() + ".img";
                        var isolatedStorageFileStream = new IsolatedStorageFileStream(isolatedStorageFileName, FileMode.Create, _store);
                        using (isolatedStorageFileStream)
                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            Utilities.CopyToStream(responseStream, isolatedStorageFileStream);
                            isolatedStorageFileStream.Flush();
                        }
                        // The URI is recorded only after the copy has finished and the write
                        // stream is closed. A copy that throws IOException leaves no record for
                        // this file.
                        CoreSettings.Instance.WriteLocalFilePathForRemoteFile(uriString, isolatedStorageFileName);
                        // Reopened read-only for the UI thread, since the using block above has
                        // already closed the write stream.
                        var finalStream = new IsolatedStorageFileStream(isolatedStorageFileName, FileMode.Open, FileAccess.Read, _store);
                        pendingCompletions.Enqueue(new PendingCompletion(state.Image, state.Uri, finalStream));
                    }
                    catch (WebException)
                    {
                    }
                    catch (IsolatedStorageException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    Thread.Sleep(1);
                }

                // Complete any pending GetResponse results and BeginInvoke them on the Silverlight
                // Dispatcher thread
                if (pendingCompletions.Count > 0)
                {
                    if (completeImages == null)
                    {
                        // Runs on the UI thread, where the Image's dependency properties and its
                        // Source may be read and set.
                        completeImages = delegate
                        {
                            // Loop over the pending completions and set the Image.Source
                            while (pendingCompletions.Count > 0)
                            {
                                PendingCompletion pendingCompletion = pendingCompletions.Dequeue();
                                // Uri equality compares values. A result whose image has since
                                // been given a different UriSource is dropped, but its stream is
                                // still disposed below.
                                if (GetUriSource(pendingCompletion.Image) == pendingCompletion.Uri)
                                {
                                    BitmapImage bmp = new BitmapImage();
                                    try
                                    {
                                        // A stream that fails to decode is ignored, and the image
                                        // gets an empty BitmapImage, which replaces whatever it
                                        // showed before.
                                        bmp.SetSource(pendingCompletion.Stream);
                                    }
                                    catch
                                    {
                                    }

                                    pendingCompletion.Image.Source = bmp;
                                }
                                pendingCompletion.Stream.Dispose();
                            }
                        };
                    }

                    // Invoke the completeImages delegate from above (outside the lock)
                    Deployment.Current.Dispatcher.BeginInvoke(completeImages);
                }
            }
        }

        /// <summary>
        /// One result ready to show: the image, the URI it was loaded for, and an open stream that
        /// the UI delegate decodes and then disposes.
        /// </summary>
        class PendingCompletion
        {
            public PendingCompletion(Image image, Uri uri, Stream stream)
            {
                Image = image;
                Uri = uri;
                Stream = stream;
            }

            public Image Image { get; private set; }
            public Stream Stream { get; private set; }
            public Uri Uri { get; private set; }
        }

        /// <summary>
        /// One queued load: the Image whose UriSource changed and the URI it was set to.
        /// </summary>
        class PendingRequest
        {
            public PendingRequest(Image image, Uri uri)
            {
                Image = image;
                Uri = uri;
            }

            public Image Image { get; private set; }
            public Uri Uri { get; private set; }
        }

        /// <summary>
        /// Async state for BeginGetResponse. It holds the request, so EndGetResponse is called on
        /// the same object, and the image and URI the response belongs to.
        /// </summary>
        class ResponseState
        {
            public ResponseState(WebRequest webRequest, Image image, Uri uri)
            {
                WebRequest = webRequest;
                Image = image;
                Uri = uri;
            }

            public Image Image { get; private set; }
            public Uri Uri { get; private set; }
            public WebRequest WebRequest { get; private set; }
        }
    }
}
