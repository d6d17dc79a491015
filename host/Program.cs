// The start: builds the scene, loads it, then runs the typed commands from standard input, one a line.
// Usage: dotnet run --project host [-- --save DIR]
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string save = Path.Combine(local.Length > 0 ? local : Path.GetTempPath(), "merge-game");
            if (args.Length == 2 && args[0] == "--save")
                save = args[1];
            else if (args.Length > 0)
            {
                Console.Error.WriteLine("usage: host [--save DIR]");
                return 2;
            }
            Directory.CreateDirectory(save);
            // The analytics requests go to this machine: the analytics server's replacement, when it runs there.
            if (Environment.GetEnvironmentVariable("URL_REWRITE") == null)
                Environment.SetEnvironmentVariable("URL_REWRITE", "https://analytics.example=http://127.0.0.1:5080");

            Commands commands = new Commands(Console.Out, SceneBuilder.Start(save));
            // One second, so the first screen (the tutorial comes after half a second) is up before the first command.
            commands.Frames(60);
            if (!Console.IsInputRedirected)
                Console.WriteLine(Commands.Usage);
            // Commands from a file or a pipe are echoed, so the output reads as a session.
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected && line.Trim().Length > 0)
                    Console.WriteLine("> " + line.Trim());
                if (!commands.Run(line))
                    return 0;
            }
            // End of input closes the app as its quit does.
            commands.Run("quit");
            return 0;
        }
    }
}
