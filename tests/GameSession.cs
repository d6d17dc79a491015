// Starts the game as host/ does (engine reset, scene built in code, scene load, a second of frames), in a
// save folder of its own, and drives it with the host's typed commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Host;
using mobi.garnodor;
using mobi.garnodor.data;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class GameSession : IDisposable
    {
        public readonly string SaveDir = Directory.CreateTempSubdirectory("merge-game-test").FullName;
        readonly StringWriter output = new StringWriter();
        int read;

        static GameSession()
        {
            // The game's analytics requests go to a closed port on this machine unless a case points them elsewhere.
            if (Environment.GetEnvironmentVariable("URL_REWRITE") == null)
                Environment.SetEnvironmentVariable("URL_REWRITE", "https://analytics.example=http://127.0.0.1:9");
        }

        public GameSession(bool tutorialDone = false)
        {
            Start();
            if (tutorialDone)
                Restart(d => d.persistentPlayerData.tutorialState = TutorialState.MainTutorialFinished);
        }

        public Commands Commands { get; private set; }
        public Scene Scene => Commands.Scene;
        public static GameDataController Game => GameDataController.Instance;
        public static PersistentData Data => GameDataController.Instance.persistentData;

        // Runs the command lines and returns what they printed.
        public string Run(params string[] lines)
        {
            foreach (string line in lines)
                Commands.Run(line);
            string text = output.ToString();
            string printed = text.Substring(read);
            read = text.Length;
            return printed;
        }

        public string Show() => Run("show");

        // Quits as the app does, lets the case put the saved data where it needs it, and starts again.
        public void Restart(Action<PersistentData> change = null)
        {
            Commands.Run("quit");
            if (change != null)
            {
                change(Data);
                Game.Save();
            }
            Start();
        }

        void Start()
        {
            NewProcess();
            Commands = new Commands(output, SceneBuilder.Start(SaveDir));
            Commands.Frames(60);
        }

        // Each start is a new process on the device: the game's static state begins again as it does there.
        static void NewProcess()
        {
            Set(typeof(Garnodor.Analytics), "eventLog", new List<string>());
            Set(typeof(Garnodor.Analytics), "userProperties", new Dictionary<string, object>());
            Set(typeof(Garnodor.Analytics), "lastPush", 0f);
            Set(typeof(InAppPurchases), "_storeController", null);
            Set(typeof(InAppPurchases), "_storeExtensionProvider", null);
            ((IDictionary)Field(typeof(EventManager), "Listeners").GetValue(null)).Clear();
        }

        static FieldInfo Field(Type type, string field) => type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static);

        static void Set(Type type, string field, object value) => Field(type, field).SetValue(null, value);

        public void Dispose()
        {
            Engine.Reset(Path.GetTempPath());
            Directory.Delete(SaveDir, true);
        }
    }
}
