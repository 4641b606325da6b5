// Stand-in for the game's server: the console program. Usage: GameServer <port> [seed.json]
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: GameServer <port> [seed.json]");
                return 2;
            }

            var server = new Server();
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("GameServer listening on " + server.BaseUrl);

            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            quit.Wait();

            server.Stop();
            return 0;
        }
    }
}
