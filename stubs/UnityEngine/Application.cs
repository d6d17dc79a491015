// Stand-in for Unity's UnityEngine.Application, Screen, SystemInfo, AndroidJNI, RuntimePlatform and the inspector
// attributes (engine stand-in): an Android phone of 1125 x 2436 pixels, with no Java side (JNI answers zeros).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        private static string dataPath;

        // Set by Engine.Reset; until then a folder in the temp directory.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Path.Combine(Path.GetTempPath(), "idlearrows-persistent");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
            internal set
            {
                dataPath = value;
                Directory.CreateDirectory(value);
            }
        }

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string identifier => "com.examplestudio.idlearrows";
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width => 1125;
        public static int height => 2436;
    }

    public static class SystemInfo
    {
        // A stable id for this machine, as Unity derives one from the device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }

        public string componentMenu { get; }
    }
}

// The scripts import these two namespaces without using anything in them; a namespace from another assembly
// exists only if it holds a type, hence the internal placeholders.
namespace UnityEngine.SceneManagement
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}
