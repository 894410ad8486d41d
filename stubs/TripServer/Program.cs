// The stand-in (replacement) of the trip service back end: the command that runs it.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TripServer
{
    /// <summary>
    /// dotnet run --project stubs/TripServer -- [--data DIR] [--http-port N] [--seed FILE]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new ServerOptions { Log = text => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text) };
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data":
                        options.DataFolder = value;
                        i++;
                        break;
                    case "--http-port":
                        options.HttpPort = int.Parse(value);
                        i++;
                        break;
                    case "--seed":
                        options.SeedFile = value;
                        i++;
                        break;
                    default:
                        Console.Error.WriteLine("usage: TripServer [--data DIR] [--http-port N] [--seed FILE]");
                        return 2;
                }
            }

            var stopped = new ManualResetEventSlim();
            using (var server = new Server(options))
            {
                server.Start();
                Action<PosixSignalContext> stop = context =>
                {
                    context.Cancel = true;
                    stopped.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
                {
                    stopped.Wait();
                }
                Console.WriteLine("TripServer stopping");
            }
            return 0;
        }
    }
}
