using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace peldavik.windows.dzfp.Tests
{
    /// <summary>
    /// The cloud stand-in (stubs/cloud/server.js) on a free port of 127.0.0.1, and the test's own
    /// paths on it: hand it a command, read what it kept.
    /// </summary>
    public sealed class Cloud : IDisposable
    {
        private readonly Process server;
        public int Port { get; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        public Cloud()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "cloud")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            server = Process.Start(new ProcessStartInfo("node", "--openssl-legacy-provider \"" + Path.Combine(dir, "stubs", "cloud", "server.js") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Port = int.Parse(server.StandardOutput.ReadLine().Split(' ')[1]);
        }

        public JToken Call(string path, object body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string text = body == null ? client.DownloadString(BaseUrl + path) : client.UploadString(BaseUrl + path, JsonConvert.SerializeObject(body));
                return JToken.Parse(text);
            }
        }

        /// <summary>
        /// Sends a command to the connected clients; the number of clients it reached.
        /// </summary>
        public int Emit(string eventName, object data)
        {
            return (int)Call("/test/emit", new { @event = eventName, data })["sent"];
        }

        public JArray Kept(string path)
        {
            return (JArray)Call("/test/kept?path=" + Uri.EscapeDataString(path));
        }

        public void Reply(string path, int status, object body)
        {
            Call("/test/reply", new { path, status, body });
        }

        public void Reset()
        {
            Call("/test/reset", new { });
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            server.Dispose();
        }
    }
}
