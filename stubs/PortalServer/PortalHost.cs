// Portal stand-in: hosts the WCF service at /WebServices/MyWcf.svc and, on the same address, the
// web server's chunked upload (/Uploader/upload), the uploaded files (/Upload/...) and the update
// files (/updater/..., from the folder "updater" beside the upload folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;

namespace PortalServer
{
    public class PortalHost : IDisposable
    {
        private readonly ServiceHost host;
        private readonly HttpListener web = new HttpListener();
        private readonly string uploadDir;
        private readonly string updaterDir;

        public PortalHost(string address, int port, string seedFile, string uploadDir)
        {
            this.uploadDir = Path.GetFullPath(uploadDir);
            updaterDir = Path.Combine(Path.GetDirectoryName(this.uploadDir), "updater");
            string root = string.Format("http://{0}:{1}/", address, port);

            // The same quotas as the client's binding.
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = 20971520;
            binding.ReaderQuotas.MaxArrayLength = 20971520;
            binding.ReaderQuotas.MaxStringContentLength = 20971520;
            binding.ReaderQuotas.MaxNameTableCharCount = 5242880;

            host = new ServiceHost(new PortalService(PortalData.Load(seedFile)), new Uri(root + "WebServices/MyWcf.svc"));
            host.AddServiceEndpoint(typeof(IMyWcfService), binding, "");
            host.Open();

            // The service listens on every interface of the port (WCF's strong wildcard), so the web
            // prefixes do the same to share it.
            web.Prefixes.Add(string.Format("http://+:{0}/Uploader/", port));
            web.Prefixes.Add(string.Format("http://+:{0}/Upload/", port));
            web.Prefixes.Add(string.Format("http://+:{0}/updater/", port));
            web.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (web.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = web.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                try
                {
                    if (context.Request.HttpMethod == "POST")
                    {
                        Upload(context.Request);
                    }
                    else
                    {
                        string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                        bool updater = path.StartsWith("/updater/");
                        byte[] file = File.ReadAllBytes(LocalPath(updater ? updaterDir : uploadDir, path.Substring(updater ? "/updater/".Length : "/Upload/".Length)));
                        context.Response.ContentLength64 = file.Length;
                        context.Response.OutputStream.Write(file, 0, file.Length);
                    }
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = ex is IOException || ex is UnauthorizedAccessException ? 404 : 400;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// type=2 writes one chunk (offset 0 starts the file again), type=1 cancels and deletes it.
        /// fileinfo is the base64 of "folder\name"; the values are not URL-encoded by the client.
        /// </summary>
        private void Upload(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                foreach (string pair in reader.ReadToEnd().Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                    {
                        form[pair.Substring(0, eq)] = pair.Substring(eq + 1).Replace(' ', '+');
                    }
                }
            }
            string file = LocalPath(uploadDir, Encoding.Default.GetString(Convert.FromBase64String(form["fileinfo"])));
            if (form["type"] == "1")
            {
                File.Delete(file);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            byte[] chunk = Convert.FromBase64String(form["filestream"]);
            using (FileStream fs = new FileStream(file, form["offset"] == "0" ? FileMode.Create : FileMode.Append))
            {
                fs.Write(chunk, 0, chunk.Length);
            }
        }

        /// <summary>A path under the folder; anything outside it is refused.</summary>
        private static string LocalPath(string folder, string relative)
        {
            string path = Path.GetFullPath(Path.Combine(folder, relative.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));
            if (!path.StartsWith(folder + Path.DirectorySeparatorChar))
            {
                throw new UnauthorizedAccessException(relative);
            }
            return path;
        }

        public void Dispose()
        {
            web.Close();
            host.Close();
        }
    }
}
