using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MicroVideo.Tests
{
    /// <summary>
    /// Keeps the settings the tests save out of the user's folders, and serves files on 127.0.0.1.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "MicroVideo.Tests", Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            // MicroVideo.ThisGlobal also holds the program's WPF windows, whose types can't load
            // under Mono. Touching the type once lets Mono set those members aside, so the code
            // that uses its other members (the WCF client) can be compiled.
            // The type is looked up by name, so compiling this constructor does not load it.
            try
            {
                Type thisGlobal = typeof(global::MicroVideo.Utility).Assembly.GetType("MicroVideo.ThisGlobal");
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(thisGlobal.TypeHandle);
            }
            catch (TypeLoadException)
            {
            }
        }

        /// <summary>Each call starts with no saved settings.</summary>
        public static void Init()
        {
            string config = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(config);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", config);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Answers every request under the prefix with the given text; dispose to stop.</summary>
        public static IDisposable Serve(int port, string path, string body)
        {
            var http = new HttpListener();
            http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            http.Start();
            new Thread(() =>
            {
                while (http.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = http.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == path ? body : "");
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == path ? 200 : 404;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                    catch
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
            return http;
        }
    }
}
