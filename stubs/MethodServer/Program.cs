// Stand-in for the Method (Paygine-style) payment web API, for tests and local runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MethodServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var sectorKeys = args.Skip(1)
                .Select(a => a.Split(new[] { ':' }, 2))
                .ToDictionary(p => int.Parse(p[0]), p => p[1]);

            using (var server = new MethodApiServer(port, sectorKeys))
            {
                server.Start();
                Console.WriteLine($"Method API stand-in on http://127.0.0.1:{port}/ (Enter to stop)");
                Console.ReadLine();
            }
        }
    }
}
