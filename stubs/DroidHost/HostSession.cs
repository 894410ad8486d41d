// The device host's process control: the app runs in a device process (this program with
// --worker) so that "restart" really ends the app's process and starts it again on the same data.
// DroidHost's main loop and the tests drive the app through this class.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DroidHost
{
    public sealed class HostSession : IDisposable
    {
        /// <summary>
        /// The line the device process writes when it has finished a command.
        /// </summary>
        public const string Ready = "\u0004";

        private readonly string dataFolder;
        private Process device;
        private BlockingCollection<string> lines;

        /// <summary>
        /// Starts the app on the data folder (created when missing); <see cref="StartOutput"/> holds
        /// what the start printed.
        /// </summary>
        public HostSession(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            StartOutput = StartDevice();
        }

        public string StartOutput { get; private set; }

        /// <summary>
        /// Most seconds a command may take beyond the time it asks for.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 90;

        /// <summary>
        /// Runs one command line and returns what it printed.
        /// </summary>
        public string Send(string command)
        {
            if (command.Trim() == "restart")
            {
                return "> restart" + Environment.NewLine + Restart();
            }
            device.StandardInput.WriteLine(command);
            device.StandardInput.Flush();
            int extra = 0;
            var parts = command.Trim().Split(' ');
            if (parts.Length == 2 && parts[0] == "wait")
            {
                int.TryParse(parts[1], out extra);
            }
            return ReadUntilReady(TimeoutSeconds + extra);
        }

        /// <summary>
        /// Ends the device process (as Android kills an app) and starts the app again on the same
        /// data; returns what the start printed.
        /// </summary>
        public string Restart()
        {
            Kill();
            return StartDevice();
        }

        private string StartDevice()
        {
            var self = typeof(HostSession).Assembly.Location;
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.ArgumentList.Add(self);
            start.ArgumentList.Add("--worker");
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(dataFolder);
            device = Process.Start(start);
            var output = new BlockingCollection<string>();
            var reader = device.StandardOutput;
            var thread = new System.Threading.Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    output.Add(line);
                }
                output.CompleteAdding();
            });
            thread.IsBackground = true;
            thread.Start();
            lines = output;
            return ReadUntilReady(TimeoutSeconds);
        }

        private string ReadUntilReady(int timeoutSeconds)
        {
            var text = new StringBuilder();
            var end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                string line;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !lines.TryTake(out line, left))
                {
                    if (lines.IsCompleted)
                    {
                        text.AppendLine("(the device process ended)");
                    }
                    else
                    {
                        text.AppendLine("(no answer from the device process)");
                    }
                    return text.ToString();
                }
                if (line == Ready)
                {
                    return text.ToString();
                }
                text.AppendLine(line);
            }
        }

        private void Kill()
        {
            if (device != null && !device.HasExited)
            {
                device.Kill(true);
                device.WaitForExit();
            }
        }

        public void Dispose()
        {
            Kill();
        }
    }
}
