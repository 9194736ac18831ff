// A plain stand-in for the Camelot engine, which cannot run here. It starts the experience
// manager as its child process, as the engine does, passes each line of its own standard input
// to it, prints each statement it receives and answers "succeeded" to every one. It ends when
// the manager sends Quit(), or when its input has ended and the manager has sent nothing for a
// second.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Camelot
{
    public class Program
    {
        public static void Main()
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Medium.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var manager = Process.Start(start))
            {
                var forward = new Thread(() =>
                {
                    for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
                    {
                        Send(manager, line);
                    }
                });
                forward.IsBackground = true;
                forward.Start();
                while (true)
                {
                    var read = manager.StandardOutput.ReadLineAsync();
                    while (!read.Wait(1000))
                    {
                        if (!forward.IsAlive)
                        {
                            manager.Kill();
                            return;
                        }
                    }
                    if (read.Result == null)
                    {
                        return;
                    }
                    if (read.Result.StartsWith("start "))
                    {
                        var statement = read.Result.Substring("start ".Length);
                        Console.WriteLine(statement);
                        Send(manager, "succeeded " + statement);
                        if (statement == "Quit()")
                        {
                            manager.Kill();
                            return;
                        }
                    }
                }
            }
        }

        private static void Send(Process manager, string line)
        {
            lock (manager)
            {
                manager.StandardInput.WriteLine(line);
                manager.StandardInput.Flush();
            }
        }
    }
}
