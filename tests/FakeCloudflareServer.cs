/*
 * Stands in for the Cloudflare API on a loopback port during a test. The constructor finds a free
 * port, starts an HttpListener under the /client/v4/ prefix, publishes that URL through
 * CLOUDFLARE_API_BASE_URL, and starts a background loop. For each request, the loop records a
 * FakeRequest in Requests, calls the test's handler and writes the FakeReply it returns as JSON.
 * Ok, Json and Paging build bodies in the API's success-envelope shape. Dispose clears the
 * variable and closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Xunit;

// The tests point the client at their server through a process-wide environment variable, so
// they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudflareZoneImporter.Tests
{
    /// <summary>
    /// A loopback HTTP server for one test: it records each request, answers with what the test's
    /// handler returns, and points CLOUDFLARE_API_BASE_URL at itself while it lives.
    /// </summary>
    internal sealed class FakeCloudflareServer : IDisposable
    {
        /// <summary>
        /// One serializer is shared by all replies; the property names of the anonymous objects
        /// become JSON keys as written, hence the snake_case names.
        /// </summary>
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<FakeRequest, FakeReply> handler;

        public FakeCloudflareServer(Func<FakeRequest, FakeReply> handler)
        {
            this.handler = handler;
            this.Requests = new List<FakeRequest>();

            // Binding to port 0 makes the OS pick a free port, which is read and then released so
            // the HttpListener can take it.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            // HttpListener prefixes must end with a slash, which is also why request paths below
            // are cut after this prefix.
            string baseUrl = "http://127.0.0.1:" + port + "/client/v4/";
            this.listener.Prefixes.Add(baseUrl);
            this.listener.Start();
            // The variable is set only once the listener is running, so a client built after the
            // constructor finds the server ready.
            Environment.SetEnvironmentVariable("CLOUDFLARE_API_BASE_URL", baseUrl);
            // The loop is not awaited, so the constructor returns at once while requests are
            // served on the thread pool.
            Task.Run(() => this.ServeAsync());
        }

        public List<FakeRequest> Requests { get; private set; }

        public static FakeReply Ok(object result, object resultInfo = null)
        {
            // The envelope has success true, an empty errors array, the result and result_info,
            // which is null when omitted.
            return Json(200, new { success = true, errors = new object[0], result = result, result_info = resultInfo });
        }

        public static FakeReply Json(int status, object body)
        {
            return new FakeReply(status, Serializer.Serialize(body));
        }

        /// <summary>
        /// Nullable totals let a test send total_count or total_pages as null.
        /// </summary>
        public static object Paging(int page, int perPage, int count, int? totalCount, int? totalPages)
        {
            return new { page = page, per_page = perPage, count = count, total_count = totalCount, total_pages = totalPages };
        }

        public void Dispose()
        {
            // The variable is cleared first, so no later client can be pointed at a closed server.
            Environment.SetEnvironmentVariable("CLOUDFLARE_API_BASE_URL", null);
            // Closing the listener makes the pending GetContextAsync throw, which the loop catches
            // to stop.
            this.listener.Close();
        }

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Any failure to accept, disposal included, ends the loop without an error.
                    return;
                }

                FakeRequest request = new FakeRequest();
                request.Method = context.Request.HttpMethod;
                // The query is dropped and the prefix cut, so "/client/v4/zones?page=2" becomes
                // "zones", the form handlers compare against.
                request.Path = context.Request.RawUrl.Split('?')[0].Substring("/client/v4/".Length);
                request.Query = context.Request.QueryString;
                request.Authorization = context.Request.Headers["Authorization"];
                request.ContentType = context.Request.ContentType;
                // The whole body is read before the handler runs, so the handler sees it complete.
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request.Body = reader.ReadToEnd();
                }

                // Requests is filled from the serve loop's thread, so adds are guarded by locking
                // the list itself.
                lock (this.Requests)
                {
                    this.Requests.Add(request);
                }

                FakeReply reply = this.handler(request);
                byte[] body = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                // The length is the UTF-8 byte count, which differs from the string length for
                // non-ASCII text.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing sends the response; requests are served one at a time, since the next
                // accept waits for this one.
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// Holds what the fake server saw of one request; Path is relative to /client/v4/ and has no
    /// query.
    /// </summary>
    internal sealed class FakeRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public NameValueCollection Query { get; set; }
        public string Authorization { get; set; }
        public string ContentType { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// A status code and an already-serialized JSON body for the fake server to send.
    /// </summary>
    internal sealed class FakeReply
    {
        public FakeReply(int status, string body)
        {
            this.Status = status;
            this.Body = body;
        }

        public int Status { get; private set; }
        public string Body { get; private set; }
    }
}
