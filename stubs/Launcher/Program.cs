// Stand-in (replacement) for the launcher's point system: runs the pipe server until stdin closes or Ctrl+C.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Launcher
{
    public static class Program
    {
        const string Usage = "usage: Launcher [PIPE_NAME | --pipe NAME] [--data FILE] [--start-points N] [--player NAME]";

        public static int Main(string[] args)
        {
            string pipe = LauncherServer.DefaultPipeName, data = PointStore.DefaultFile, player = PointStore.DefaultPlayerName;
            long start = PointStore.DefaultStartPoints;
            try
            {
                for (int i = 0; i < args.Length; i++)
                    switch (args[i])
                    {
                        case "--pipe": pipe = args[++i]; break;
                        case "--data": data = args[++i]; break;
                        case "--start-points": start = long.Parse(args[++i]); break;
                        case "--player": player = args[++i]; break;
                        case "-h": case "--help": Console.WriteLine(Usage); return 0;
                        default: if (args[i].StartsWith("-")) throw new ArgumentException(args[i]); pipe = args[i]; break;
                    }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.Error.WriteLine("bad argument: " + e.Message + Environment.NewLine + Usage);
                return 2;
            }

            using var server = new LauncherServer(pipe, data, start, player) { Log = m => Console.WriteLine("[Launcher] " + m) };
            server.Start();
            var f = server.Store.Read();
            Console.WriteLine($"[Launcher] serving pipe '{server.PipeName}'" + (OperatingSystem.IsWindows() ? "" :
                $" (socket {Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + server.PipeName)})"));
            Console.WriteLine($"[Launcher] data {server.Store.Path}: {f.playerName}, balance {f.balance}, rank {PointStore.TierName(f.rankPoints)} ({f.rankPoints} RP)");
            Console.WriteLine("[Launcher] close stdin, press Ctrl+C or send SIGTERM to stop");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            new Thread(() => { try { while (Console.In.ReadLine() != null) { } } catch (IOException) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            Console.WriteLine("[Launcher] stopped");
            return 0;
        }
    }
}
