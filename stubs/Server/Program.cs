// Stand-in for the vendor's web API server: console start. Usage: SdkServer [port]
using System;
using System.Threading;

namespace SdkServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            using (var server = new ApiServer(port).Start())
            {
                Console.WriteLine("Listening on " + server.BaseUrl);
                Console.WriteLine("Set ApiBasePath in the add-in settings to this address. Ctrl+C stops.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
