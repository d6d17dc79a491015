// Stand-in for Unity's UnityEngine.Resources, TextAsset and JsonUtility (engine stand-in): Resources.Load<TextAsset>(name)
// reads Resources/<name>.* beside the program; FromJson fills public and [SerializeField] fields (nested [Serializable]
// classes, arrays, List<T>, enums as numbers) from System.Text.Json's parsed document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Any requested type that TextAsset cannot be assigned to gives null here, while Unity
            // also loads other asset kinds such as prefabs, textures or audio clips.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string dir = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            // Any extension except .meta is read as text here, whereas Unity gives a TextAsset
            // only for text-type files such as .txt, .json, .bytes, .csv or .xml.
            string file = Directory.GetFiles(dir, name + ".*")
                .Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            return new TextAsset(File.ReadAllText(file)) { name = name } as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                return (T)Read(doc.RootElement, typeof(T));
            }
        }

        private static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True;
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, e.TryGetInt64(out long n) ? n : (long)e.GetDouble());
            }
            if (t == typeof(float))
            {
                return (float)e.GetDouble();
            }
            if (t == typeof(double))
            {
                return e.GetDouble();
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return Convert.ChangeType(e.TryGetInt64(out long n) ? n : (long)e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray)
            {
                Type elementType = t.GetElementType();
                var items = e.EnumerateArray().Select(item => Read(item, elementType)).ToList();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(Read(item, t.GetGenericArguments()[0]));
                }
                return list;
            }
            object target = Activator.CreateInstance(t, true);
            foreach (FieldInfo field in SerializedFields(t))
            {
                if (e.TryGetProperty(field.Name, out JsonElement value))
                {
                    field.SetValue(target, Read(value, field.FieldType));
                }
            }
            return target;
        }

        // The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized],
        // of a type it can write (no dictionaries, custom classes only when [Serializable]).
        private static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && CanSerialize(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool CanSerialize(Type t)
        {
            // Through recursion, arrays and lists nested inside arrays or lists pass this check,
            // whereas Unity's serializer skips fields of such nested container types.
            if (t.IsArray)
            {
                return CanSerialize(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && CanSerialize(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
                || t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }
    }
}
