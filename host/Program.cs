// The start: builds the scene, loads it, then runs the typed commands from standard input, one a line.
// Usage: dotnet run --project host [-- --save DIR]
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string save = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "merge-game");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length)
                {
                    save = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("usage: host [--save DIR]");
                    return 2;
                }
            }
            Directory.CreateDirectory(save);

            Engine.Reset(save);
            Scene scene = SceneBuilder.Build();
            Engine.LoadScene();
            Commands commands = new Commands(Console.Out, scene);
            commands.Frames(3);

            // When the commands come from a file or a pipe, echo them so the output reads as a session.
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0)
                {
                    Console.Out.WriteLine("> " + line.Trim());
                }
                if (!commands.Run(line))
                {
                    return 0;
                }
            }
            // End of input: the app is closed, as its quit does.
            commands.Run("quit");
            return 0;
        }
    }
}
