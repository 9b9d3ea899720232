// Tests of the 003 services: HttpHelper, the remote file cache and SyncClientBase.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml.Linq;
using CyveNor.ApplicationServices;
using CyveNor.BaseClasses;
using Xunit;

namespace CyveNor.Tests
{
    public class ServicesTests
    {
        private static bool Wait(Func<bool> condition)
        {
            // Spins until the condition holds or 5000 ms pass. It returns false on timeout, which
            // fails the surrounding Assert.True.
            return SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void HttpGetGivesTheBodyAsXElementOrStream()
        {
            using (var server = new LoopbackServer())
            {
                server.Serve("/feed", "<feed><item>1</item></feed>");
                var uri = new Uri(server.Url("/feed"));
                object element = null, elementState = null, completedState = null;
                Exception error = null;
                // Arguments in order: uri, method, headers, content type, accept type, body,
                // result callback, error callback, completed callback and state. A result callback
                // typed on object receives the body parsed as an XElement.
                HttpHelper.Request(uri, HttpMethod.GET, null, null, "text/xml", null,
                    (object result, object state) => { element = result; elementState = state; },
                    (e, state) => error = e, state => completedState = state, "s1");
                // Waits on the completed callback, which here is observed after the result
                // callback has filled element.
                Assert.True(Wait(() => completedState != null));
                Assert.Equal("1", ((XElement)element).Element("item").Value);
                Assert.Equal("s1", elementState);

                string text = null;
                // Reset so the second wait cannot pass on the first request's state.
                completedState = null;
                // A result callback typed on Stream receives the raw body, read here back to the
                // exact served text.
                HttpHelper.Request(uri, HttpMethod.GET, null, null, null, null,
                    (Stream stream, object state) => text = new StreamReader(stream).ReadToEnd(),
                    (e, state) => error = e, state => completedState = state, "s2");
                Assert.True(Wait(() => completedState != null));
                Assert.Equal("<feed><item>1</item></feed>", text);
                Assert.Null(error);
                var request = server.Requests.First();
                Assert.Equal("GET", request.Method);
                Assert.Equal("text/xml", request.Headers["Accept"]);
                Assert.Equal("no-cache", request.Headers["Pragma"]);
            }
        }

        [Fact]
        public void HttpPostSendsTheXmlBodyAndHeaders()
        {
            using (var server = new LoopbackServer())
            {
                server.Serve("/post", "<ok/>");
                // Authenticate adds an Authorization entry to the dictionary and keeps the "X-App"
                // header beside it.
                var headers = new Dictionary<string, string> { { "X-App", "7" } }.Authenticate("a", "b");
                XElement answer = null;
                Exception error = null;
                var completed = false;
                HttpHelper.Request(new Uri(server.Url("/post")), HttpMethod.POST, headers, "text/xml", "text/xml",
                    new XElement("query", "news"), (object result, object state) => answer = (XElement)result,
                    (e, state) => error = e, state => completed = true);
                Assert.True(Wait(() => completed));
                Assert.Null(error);
                Assert.Equal("ok", answer.Name.LocalName);
                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                // The received body is parsed and written out again, so the comparison does not
                // depend on an XML declaration or formatting.
                Assert.Equal("<query>news</query>", XElement.Parse(request.Body).ToString());
                // The exact Basic value expected from Authenticate("a", "b").
                Assert.Equal("Basic YTpi", request.Headers["Authorization"]);
                Assert.Equal("7", request.Headers["X-App"]);
                Assert.Equal("text/xml", request.Headers["Content-Type"]);
            }
        }

        [Fact]
        public void HttpToAnUnreachableUrlReportsTheErrorThenCompletesOnce()
        {
            // Port 0 lets the system pick a free port. Stopping the probe leaves nothing listening
            // there, so the request cannot connect.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var uri = new Uri("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/none");
            probe.Stop();
            foreach (var method in new[] { HttpMethod.GET, HttpMethod.POST })
            {
                var calls = new List<string>();
                // An XML body is passed for GET as well, and the failure is expected the same way
                // for both methods.
                HttpHelper.Request(uri, method, null, "text/xml", null, new XElement("q"),
                    (object result, object state) => calls.Add("result"),
                    (e, state) => calls.Add("error"), state => calls.Add("completed"));
                Assert.True(Wait(() => calls.Contains("completed")));
                // The pause gives any late callback time to arrive. The list must hold exactly
                // "error" then "completed", with no "result".
                Thread.Sleep(200);
                Assert.Equal(new[] { "error", "completed" }, calls);
            }
        }

        [Fact]
        public void ParseParamsDecodesPairs()
        {
            // The leading "?" is dropped. "%20" and "+" both become spaces, a key without "=" maps
            // to null, and only the first "=" splits, so "eq" keeps "1=2". The trailing "&" adds
            // an empty key with an empty value, for 5 entries in all.
            var parms = HttpHelper.ParseParams("?name=a%20b&q=x+y&flag&eq=1=2&");
            Assert.Equal("a b", parms["name"]);
            Assert.Equal("x y", parms["q"]);
            Assert.Null(parms["flag"]);
            Assert.Equal("1=2", parms["eq"]);
            Assert.Equal(string.Empty, parms[string.Empty]);
            Assert.Equal(5, parms.Count);
            // An empty query string throws ArgumentNullException rather than giving an empty
            // result.
            Assert.Throws<ArgumentNullException>(() => HttpHelper.ParseParams(""));
        }

        private static RemoteFileInfo File(LoopbackServer server, string name, int hours, DateTime? lastDownloaded)
        {
            // The Guid suffix gives each call its own name, so stored download times and cached
            // files from other runs cannot match.
            var file = new RemoteFileInfo { Name = name + Guid.NewGuid(), UpdatePeriodInHours = hours };
            file.RemoteFileUri = server.Url("/" + file.Name);
            server.Serve("/" + file.Name, "body of " + name, "text/plain");
            if (lastDownloaded.HasValue)
                CoreSettings.Instance.WriteRemoteFileLastDownloaded(file.Name, lastDownloaded.Value);
            return file;
        }

        private static string Read(RemoteFileInfo file)
        {
            // OpenFileStream can return null; Read then gives null instead of text.
            using (var stream = file.OpenFileStream())
                return stream == null ? null : new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void FileManagerDownloadsDueFilesAndDropsTheOrphan()
        {
            using (var server = new LoopbackServer())
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Expectations: recent (24-hour period, fetched 1 hour ago) and kept (period -1,
                // fetched 30 days ago) are skipped. due (1-hour period, fetched 2 hours ago) and
                // first (never fetched) are downloaded.
                var recent = File(server, "recent", 24, DateTime.Now.AddHours(-1));
                var kept = File(server, "kept", -1, DateTime.Now.AddDays(-30));
                var due = File(server, "due", 1, DateTime.Now.AddHours(-2));
                var first = File(server, "first", -1, null);
                first.MakeUnique = true;
                var orphan = RemoteFileInfo.LocalFilePrefix + Guid.NewGuid();
                using (var writer = new StreamWriter(store.CreateFile(orphan))) writer.Write("old");
                // The orphan is recorded as due's local file. Once due is downloaded again, the
                // assertions expect it gone from the store.
                CoreSettings.Instance.WriteLocalFilePathForRemoteFile(due.RemoteFileUri, orphan);

                var service = new RemoteToLocalFileManagerService();
                service.Files.AddRange(new[] { recent, kept, due, first });
                var updated = new List<RemoteFileInfo>();
                service.FileUpdated += (s, e) => { lock (updated) updated.Add(e.Parameter1); };
                service.StartService(null);
                // Waits for exactly two updates; they must be due then first, the order of Files.
                Assert.True(Wait(() => { lock (updated) return updated.Count == 2; }));

                Assert.Equal(new[] { due, first }, updated);
                Assert.Equal(new[] { "/" + due.Name, "/" + first.Name }, server.Requests.Select(r => r.PathAndQuery.Split('?')[0]));
                // first has MakeUnique set, so its request, the last one, carries a query string.
                // The previous assertion strips the query before comparing paths.
                Assert.Contains("?", server.Requests.Last().PathAndQuery);
                Assert.Equal("body of due", Read(due));
                Assert.Equal("body of first", Read(first));
                Assert.False(store.FileExists(orphan));
                Assert.Null(recent.CachedFile);
                Assert.Null(kept.CachedFile);
                // A download records its time, so due's stored time is now within a minute.
                Assert.True(DateTime.Now - CoreSettings.Instance.RetrieveRemoteFileLastDownloaded(due.Name) < TimeSpan.FromMinutes(1));
                // Removes the downloaded copies so they are not left in isolated storage.
                due.DeleteCachedFile();
                first.DeleteCachedFile();
            }
        }

        [Fact]
        public void AKeptFileDeletedIsDownloadedAgainAtTheNextStart()
        {
            using (var server = new LoopbackServer())
            {
                var kept = File(server, "kept", -1, null);
                // Two separate services start in turn. The file is downloaded each time because
                // its cached copy is deleted between starts, giving two requests.
                for (int start = 1; start <= 2; start++)
                {
                    var service = new RemoteToLocalFileManagerService();
                    service.Files.Add(kept);
                    var updated = false;
                    service.FileUpdated += (s, e) => updated = true;
                    service.StartService(null);
                    Assert.True(Wait(() => updated), "not downloaded at start " + start);
                    Assert.Equal("body of kept", Read(kept));
                    kept.DeleteCachedFile();
                }
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void OpenFileStreamPrefersTheCacheThenThePackageAndDeleteCachedFileDropsIt()
        {
            var file = new RemoteFileInfo { RemoteFileUri = "http://127.0.0.1/" + Guid.NewGuid() };
            // With nothing cached and no packaged path, there is no stream.
            Assert.Null(file.OpenFileStream());
            // With nothing cached there is nothing to delete.
            file.DeleteCachedFile();

            file.PackagedFilePath = "packaged" + Guid.NewGuid() + ".txt";
            // The packaged file is written under the base directory, where the relative
            // PackagedFilePath is expected to point.
            var packaged = Path.Combine(AppContext.BaseDirectory, file.PackagedFilePath);
            System.IO.File.WriteAllText(packaged, "packaged");
            try
            {
                Assert.Equal("packaged", Read(file));
                var cached = RemoteFileInfo.LocalFilePrefix + Guid.NewGuid();
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var writer = new StreamWriter(store.CreateFile(cached))) writer.Write("cached");
                    CoreSettings.Instance.WriteLocalFilePathForRemoteFile(file.RemoteFileUri, cached);
                    // A cached copy recorded for the URI is preferred over the packaged file.
                    Assert.Equal("cached", Read(file));

                    file.DeleteCachedFile();
                    Assert.False(store.FileExists(cached));
                    // After the cached copy is deleted, reading falls back to the packaged file.
                    Assert.Equal("packaged", Read(file));
                }
            }
            finally
            {
                System.IO.File.Delete(packaged);
            }
        }

        [ServiceContract]
        public interface IGreetingService
        {
            [OperationContract]
            string GetGreeting();
        }

        /// <summary>The XxxCompletedEventArgs of a generated proxy, for any result type.</summary>
        public class CompletedEventArgs<T> : AsyncCompletedEventArgs
        {
            private readonly T result;

            /// <summary>
            /// Not cancelled and with no user state; an error passed here is what Result reports.
            /// </summary>
            public CompletedEventArgs(T result, Exception error) : base(error, false, null)
            {
                this.result = result;
            }

            /// <summary>
            /// Result calls RaiseExceptionIfNecessary first, so reading it on a failed call throws
            /// instead of giving the default value.
            /// </summary>
            public T Result { get { RaiseExceptionIfNecessary(); return result; } }
        }

        /// <summary>Shaped as a generated proxy; the call completes on a pool thread without a server.</summary>
        public class GreetingClient : ClientBase<IGreetingService>, IGreetingService
        {
            public GreetingClient() : base(new CustomBinding(), new EndpointAddress("http://127.0.0.1/greeting")) { }

            public Exception Error { get; set; }

            public event EventHandler<CompletedEventArgs<string>> GetGreetingCompleted;

            public void GetGreetingAsync()
            {
                // Completes on a pool thread with "hello" when Error is null, or with no result
                // and that error.
                ThreadPool.QueueUserWorkItem(state =>
                    GetGreetingCompleted?.Invoke(this, new CompletedEventArgs<string>(Error == null ? "hello" : null, Error)));
            }

            string IGreetingService.GetGreeting() { return Channel.GetGreeting(); }
        }

        [ServiceContract]
        public interface ICalculatorService
        {
            [OperationContract]
            int Add(int a, int b);
        }

        /// <summary>Shaped as a generated proxy over SOAP 1.1 to the address the test sets.</summary>
        public class CalculatorClient : ClientBase<ICalculatorService>, ICalculatorService
        {
            /// <summary>
            /// Read by the constructor, so it must be set before SyncClientBase creates the proxy.
            /// </summary>
            public static string Address;

            public CalculatorClient() : base(new BasicHttpBinding(), new EndpointAddress(Address)) { }

            public event EventHandler<CompletedEventArgs<int>> AddCompleted;

            public void AddAsync(int a, int b)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // Runs the real SOAP call on a pool thread and reports its sum or the caught
                    // exception, with 0 as the result.
                    try { AddCompleted(this, new CompletedEventArgs<int>(Channel.Add(a, b), null)); }
                    catch (Exception e) { AddCompleted(this, new CompletedEventArgs<int>(0, e)); }
                });
            }

            int ICalculatorService.Add(int a, int b) { return Channel.Add(a, b); }
        }

        [Fact]
        public void SyncClientInvokePassesTheArgumentsToTheService()
        {
            using (var server = new LoopbackServer())
            {
                // The service adds the numbers it is sent.
                server.Serve("/calculator", body =>
                {
                    // Finds the Add element in the envelope and sums its child values; 20 and 22
                    // give 42.
                    var sum = XElement.Parse(body).Descendants().Single(e => e.Name.LocalName == "Add").Elements().Sum(e => (int)e);
                    return System.Text.Encoding.UTF8.GetBytes(
                        "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                        "<AddResponse xmlns=\"http://tempuri.org/\"><AddResult>" + sum + "</AddResult></AddResponse></s:Body></s:Envelope>");
                }, "text/xml; charset=utf-8");
                CalculatorClient.Address = server.Url("/calculator");

                using (var client = new SyncClientBase<CalculatorClient, ICalculatorService>())
                    Assert.Equal(42, client.Invoke<CompletedEventArgs<int>>(() => client.Proxy.AddAsync(20, 22)).Result);
            }
        }

        [Fact]
        public void SyncClientInvokeWaitsForTheCompletedEvent()
        {
            using (var client = new SyncClientBase<GreetingClient, IGreetingService>())
            {
                Assert.Equal("hello", client.Invoke<CompletedEventArgs<string>>(() => client.Proxy.GetGreetingAsync()).Result);

                client.Proxy.Error = new FaultException("down");
                // A failed call makes Invoke throw, and the thrown exception is the same instance
                // the proxy reported.
                var thrown = Assert.Throws<FaultException>(() => client.Invoke<CompletedEventArgs<string>>(() => client.Proxy.GetGreetingAsync()));
                Assert.Same(client.Proxy.Error, thrown);
            }

            // A client disposed with no call waiting leaves the next client's call to wait as well.
            using (var next = new SyncClientBase<GreetingClient, IGreetingService>())
                Assert.Equal("hello", next.Invoke<CompletedEventArgs<string>>(() => next.Proxy.GetGreetingAsync()).Result);
        }
    }
}
