// DroidHost: the device host. It plays the phone for the app: it starts the app on the Android
// stand-in with a data folder, prints the screen and reads one command a line (see README).
//   dotnet run --project stubs/DroidHost -- [--data DIR]
using System;
using System.IO;

namespace DroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFolder = "droid-data";
            bool worker = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
                else if (args[i] == "--worker")
                {
                    worker = true;
                }
            }

            if (worker)
            {
                var output = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = false };
                Console.SetOut(TextWriter.Null);
                new Device(dataFolder, output).Run(Console.In);
                output.Flush();
                return 0;
            }

            using (var session = new HostSession(dataFolder))
            {
                Console.Write(session.StartOutput);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Console.Write(session.Send(line));
                    if (line.Trim() == "quit")
                    {
                        break;
                    }
                }
            }
            return 0;
        }
    }
}
