// Stand-in for the game's servers (not rebuilt): the console entry. Arguments: the HTTP port, the
// version-server port, the game-server port and the data folder, each optional.
using System;
using System.IO;
using System.Threading;

namespace StandInServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int Arg(int i, int fallback) { return args.Length > i ? int.Parse(args[i]) : fallback; }
            var server = new GameServer(Arg(0, 18080), Arg(1, 15000), Arg(2, 11300),
                                        args.Length > 3 ? args[3] : Path.Combine(AppContext.BaseDirectory, "data"));
            server.Start();
            Console.WriteLine("Game server stand-in ready: http 127.0.0.1:{0}, version {1}, game {2}, data {3}",
                              server.HttpPort, server.VersionPort, server.GamePort, server.DataFolder);
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
        }
    }
}
