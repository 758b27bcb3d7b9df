// Stand-in for the web API server: runs the Server on 127.0.0.1 until the process is ended.
using System;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono ApiServer.exe <data.json> [port]");
                return 1;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : 8765;
            var server = new Server(args[0], port);
            server.Start();
            Console.WriteLine("ApiServer listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
