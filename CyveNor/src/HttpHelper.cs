/*
 * Wraps HttpWebRequest's begin/end asynchronous calls in callback-based helpers. Request builds
 * the request and applies the headers, then hands it to a private HttpWrapper that carries the
 * caller's callbacks across each asynchronous hop. A non-GET request first opens the request
 * stream to write an XElement body and then fetches the response, while a GET goes straight to the
 * response. The response goes to a raw stream callback if one is set, and is otherwise parsed into
 * an XElement. Errors go to the error callback, the completed callback runs last, and the caller's
 * state object is passed as the async state to every callback.
 */
using System;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;
using System.Web;

namespace CyveNor
{
    public static class HttpHelper
    {
        /// <summary>
        /// Adds a Basic authorization header to the given dictionary and returns that same
        /// dictionary, so calls can be chained; any existing AUTHORIZATION entry is overwritten.
        /// For username "u" and password "p", the text "u:p" is UTF-8 encoded and Base64'd to
        /// "dTpw", giving "Basic dTpw".
        /// </summary>
        public static IDictionary<string, string> Authenticate(this IDictionary<string, string> headers, string username, string password)
        {
            string credentials = username + ":" + password;
            credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            credentials = "Basic " + credentials;
            headers["AUTHORIZATION"] = credentials;
            return headers;
        }

        /// <summary>
        /// Parses the response body as XML; it returns object so the result can be handed straight
        /// to the object-typed callback.
        /// </summary>
        private static object LoadXElement(Stream strm)
        {
            var reader = new StreamReader(strm);
            return XElement.Load(reader);
        }

        /// <summary>
        /// Splits a query string into URL-decoded name/value pairs, so "?x=1&amp;y" yields x → "1"
        /// and y → null, because a segment without '=' gets a null value. Only the first '=' splits
        /// a segment, so "a==b" gives a → "=b". A repeated name makes Dictionary.Add throw, and
        /// null or empty input throws ArgumentNullException.
        /// </summary>
        public static IDictionary<string, string> ParseParams(string paramsString)
        {
            if (String.IsNullOrEmpty(paramsString))
                throw new ArgumentNullException("paramsString");

            var parms = new Dictionary<string, string>();

            if (paramsString.StartsWith("?"))
                paramsString = paramsString.Substring(1);

            int cch = paramsString.Length;

            // The inner loop moves i to the '&' that ends the segment, or to the end of the
            // string, and the outer i++ then steps past that '&'.
            for (int i = 0; i < cch; i++)
            {
                string name, value;

                int startPos = i;                   // start of name
                int equalsPos = -1;
                for (; i < cch; i++)
                {
                    char ch = paramsString[i];
                    if (ch == '=')
                    {
                        if (equalsPos < 0)
                            equalsPos = i;
                    }
                    else if (ch == '&')
                    {
                        break;
                    }
                }

                if (equalsPos >= 0)
                {
                    name = paramsString.Substring(startPos, equalsPos - startPos);
                    value = paramsString.Substring(equalsPos + 1, i - equalsPos - 1);
                }
                else
                {
                    name = paramsString.Substring(startPos, i - startPos);
                    value = null;
                }
                parms.Add(HttpUtility.UrlDecode(name), HttpUtility.UrlDecode(value));

                // This is reached only when the segment just parsed ended on a '&' that is the
                // last character. The indexer is used so that an existing empty-named entry is
                // overwritten rather than added twice.
                if (i == cch - 1 && paramsString[i] == '&')
                {
                    // add an "empty" at the end of query (as in ?aaa=1&)
                    parms[String.Empty] = String.Empty;
                }
            }

            return parms;
        }

        /// <summary>
        /// The stream-based overload hands the raw response stream to streamCallback, and the body
        /// is never parsed.
        /// </summary>
        public static void Request(Uri host, HttpMethod method, IDictionary<string, string> headers, string contentType, string accept, object requestObject, Action<Stream, object> streamCallback, Action<Exception, object> errorCallback, Action<object> completedCallback, object state = null)
        {
            Request(host, method, headers, contentType, accept, requestObject, streamCallback, null, errorCallback, completedCallback, state);
        }

        /// <summary>
        /// The XElement-based overload parses the response body as XML and passes it to callback as
        /// an object.
        /// </summary>
        public static void Request(Uri host, HttpMethod method, IDictionary<string, string> headers, string contentType, string accept, object requestObject, Action<object, object> callback, Action<Exception, object> errorCallback, Action<object> completedCallback, object state = null)
        {
            Request(host, method, headers, contentType, accept, requestObject, null, callback, errorCallback, completedCallback, state);
        }

        public static void Request(Uri host, HttpMethod method, IDictionary<string, string> headers, string contentType, string accept, object requestObject, Action<Stream, object> streamCallback, Action<object, object> callback, Action<Exception, object> errorCallback, Action<object> completedCallback, object state = null)
        {
            // Create needed wrapper parameter and load it with the callback function
            HttpWrapper wrapper = new HttpWrapper
            {
                StreamCallback = streamCallback,
                Callback = callback,
                ErrorCallback = errorCallback,
                RequestObject = requestObject,
                CompletedCallback = completedCallback
            };

            HttpWebRequest request;
            try
            {
                // Create the request
                // Create the web request object and setup headers
                request = WebRequest.Create(host) as HttpWebRequest;
                // HttpMethod member names match the HTTP verbs, so ToString gives the verb text,
                // for example "POST".
                request.Method = method.ToString();
                request.AllowReadStreamBuffering = true;
                request.Accept = accept;
                request.Headers["Pragma"] = "no-cache";
                if (headers != null)
                {
                    foreach (var header in headers)
                        request.Headers[header.Key] = header.Value;
                }
                // Update the wrapper with the request and start process
                wrapper.Request = request;
                // Only non-GET requests set a content type and open a request stream; the body is
                // written in CompleteGetRequestStream, which then requests the response.
                if (method != HttpMethod.GET)
                {
                    request.ContentType = contentType;
                    request.BeginGetRequestStream(wrapper.CompleteGetRequestStream, state);
                }
                else
                {
                    request.BeginGetResponse(wrapper.CompleteGetResponse, state);
                }
            }
            catch (Exception e)
            {
                // Failures while building or starting the request are reported on the calling
                // thread, with the error callback first and the completed callback second.
                if (null != errorCallback)
                    errorCallback(e, state);

                if (null != completedCallback)
                    completedCallback(state);
            }
        }

        /// <summary>
        /// Holds the request and the callbacks between each begin call and its end call; each call
        /// to Request creates its own instance.
        /// </summary>
        private class HttpWrapper
        {
            public Action<object, object> Callback { set; get; }
            public Action<object> CompletedCallback { set; get; }
            public Action<Exception, object> ErrorCallback { set; get; }
            public HttpWebRequest Request { set; get; }
            public Object RequestObject { set; get; }
            public Object ResponseObject { set; get; }
            public Action<Stream, object> StreamCallback { set; get; }

            public void CompleteGetRequestStream(IAsyncResult async)
            {
                try
                {
                    // Write the request object
                    if (null != RequestObject)
                    {
                        using (var strm = Request.EndGetRequestStream(async))
                        {
                            // Only XElement bodies are written, with the type matched by name; the
                            // stream is flushed in either case.
                            if (RequestObject.GetType().Name.Contains("XElement"))
                                SaveXElement(strm, RequestObject);

                            strm.Flush();
                        }
                    }

                    // Call remote service
                    Request.BeginGetResponse(CompleteGetResponse, async.AsyncState);
                }
                catch (Exception e)
                {
                    // If sending the body fails, no response is requested, and the caller receives
                    // the error and then the completion.
                    if (null != ErrorCallback)
                        ErrorCallback(e, async.AsyncState);

                    if (null != CompletedCallback)
                        CompletedCallback(async.AsyncState);
                }
            }

            public void CompleteGetResponse(IAsyncResult respasync)
            {
                try
                {
                    // Get response
                    var response = Request.EndGetResponse(respasync);
                    // Load the object as a stream
                    using (var strm = response.GetResponseStream())
                    {
                        // StreamCallback is used when both callbacks are set. The stream is
                        // disposed as soon as the callback returns, so the callback has to read it
                        // before returning.
                        if (null != StreamCallback)
                        {
                            // Pass the result to the calling class via the callback
                            StreamCallback(strm, respasync.AsyncState);
                        }
                        else
                        {
                            // Convert for compatibility
                            var obj = LoadXElement(strm);
                            // Pass the result to the calling class via the callback
                            Callback(obj, respasync.AsyncState);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions thrown by the caller's own callbacks are caught here too and
                    // reported through ErrorCallback.
                    if (null != ErrorCallback)
                        ErrorCallback(e, respasync.AsyncState);
                }

                // Placed outside the try, so it runs after both success and failure.
                if (null != CompletedCallback)
                    CompletedCallback(respasync.AsyncState);
            }

            /// <summary>
            /// The parameter hides the property of the same name, and an object that is not an
            /// XElement writes nothing.
            /// </summary>
            private void SaveXElement(Stream strm, object RequestObject)
            {
                var element = RequestObject as XElement;
                if (null != element)
                    element.Save(strm);
            }
        }
    }
}
