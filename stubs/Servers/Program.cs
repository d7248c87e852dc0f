// Stand-in for the TomTom and Google servers: runs them alone, `dotnet run --project stubs/Servers -- [--port N]`.
using System;
using System.Threading;

namespace Servers
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[++i], out int p)) port = p;
                else { Console.Error.WriteLine("usage: Servers [--port N]"); return 2; }
            var server = TrafficServer.Start(port);
            server.Log = line => Console.Error.WriteLine(line);
            Console.WriteLine(server.BaseAddress);
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
            server.Stop();
            return 0;
        }
    }
}
