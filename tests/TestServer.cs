/*
 * Serves fixed byte arrays by request path from an HttpListener on a loopback port. Its request
 * loop runs on a pool thread until Dispose closes the listener. AddFile registers a file and
 * rebuilds the JSON list at /api/files.php from every file added so far. Because the listed size
 * and MD5 can come from other text than what is served, tests can force a mismatch. FreePort also
 * gives tests a port where nothing listens.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Metin2Patcher.Tests
{
    /// <summary>
    /// A patch server on a free localhost port: each path answers its bytes, any other path 404.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// JSON objects for every added file, joined anew into the list on each AddFile.
        /// </summary>
        private readonly List<string> files = new List<string>();
        public readonly Dictionary<string, byte[]> Routes = new Dictionary<string, byte[]>();
        public string Url { get; }

        public TestServer()
        {
            Url = "http://localhost:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick a free port. The probe is then stopped so the caller can
            // use that port.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Serves servedText at /name and lists it in /api/files.php with the size and MD5 of listedText.</summary>
        public void AddFile(string name, string servedText, string listedText = null)
        {
            byte[] listed = Encoding.UTF8.GetBytes(listedText ?? servedText);
            string hash;
            using (var md5 = MD5.Create())
                hash = BitConverter.ToString(md5.ComputeHash(listed)).Replace("-", "").ToLowerInvariant();
            // The name goes into the JSON as given. The size is the byte count of the listed text
            // and the hash its lowercase hex MD5.
            files.Add($"{{\"name\":\"{name}\",\"size\":{listed.Length},\"hash\":\"{hash}\"}}");
            Routes["/" + name] = Encoding.UTF8.GetBytes(servedText);
            Routes["/api/files.php"] = Encoding.UTF8.GetBytes("[" + string.Join(",", files) + "]");
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, which ends the loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                if (Routes.TryGetValue(context.Request.Url.AbsolutePath, out byte[] body))
                    context.Response.OutputStream.Write(body, 0, body.Length);
                else
                    context.Response.StatusCode = 404;
                // Closing sends the response. A path with no route gets an empty 404.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
