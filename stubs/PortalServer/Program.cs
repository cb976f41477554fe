// Portal stand-in: the course portal's server can't be had; this console program serves its WCF
// operations and uploads from memory for MicroVideo and the add-in to run against.
// Usage: PortalServer [address] [port] [seed file]   (defaults: 127.0.0.1 8080 seed.xml beside the program)
using System;
using System.IO;

namespace PortalServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string seed = args.Length > 2 ? args[2] : Path.Combine(baseDir, "seed.xml");

            using (new PortalHost(address, port, seed, Path.Combine(baseDir, "Upload")))
            {
                Console.WriteLine("门户替身服务器: http://{0}:{1}/WebServices/MyWcf.svc （按 Enter 退出）", address, port);
                Console.WriteLine("MicroVideo 和 Word 插件的域名设为 {0}:{1}", address, port);
                Console.ReadLine();
            }
        }
    }
}
