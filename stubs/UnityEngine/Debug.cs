// Stand-in for Unity's UnityEngine.Debug (engine stand-in): each log call prints one line to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);

        private static void Write(string kind, object message)
        {
            Console.Error.WriteLine("[" + kind + "] " + (message?.ToString() ?? "Null"));
        }
    }
}
