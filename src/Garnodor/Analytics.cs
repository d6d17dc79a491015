using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

namespace Garnodor
{
    /// <summary>
    /// Use this class to log your custom analytics events to the analytics server
    /// For a quick and easy setup you can use the AnalyticsBuilder like so:
    /// Analytics.Builder.SetAbTests(yourAbTestsList).SetInitProperties(yourInitProperties).SetLogLevel(LogLevel.DEBUG).Build();
    /// </summary>
    public class Analytics : MonoBehaviour
    {
        /// <summary>
        /// Provides all the parameters needed to instantiate the analytics
        /// </summary>
        public static AnalyticsBuilder Builder = new AnalyticsBuilder();

        // private constants 
        const string USER_PROPERTIES_FILE = "gg_an_us";
        const string EVENT_LOG_FILE = "gg_an_el";
        const string API_ENDPOINT = "https://analytics.example/eventv";
        const int API_VERSION = 5;

        // private variables 
        private static Analytics instance;
        private static Dictionary<string, object> userProperties = new Dictionary<string, object>();
        private static Dictionary<string, object> defaultParameters;
        private static Dictionary<string, object> initProperties;
        private static List<string> eventLog = new List<string>();
        private static List<ABTest> abTests;
        private static List<string> reservedKeywords = new List<string>();
        /// <summary>
        /// Grows by one second after every failed upload and is only reset by Init.
        /// </summary>
        private static float pushInterval;
        /// <summary>
        /// Starting at 0 means the first upload waits until Time.time passes pushInterval.
        /// </summary>
        private static float lastPush = 0.0f;
        /// <summary>
        /// One id per process: every event until the app restarts carries this session id.
        /// </summary>
        private static readonly string SESSION_ID = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// -1 means not read yet. GetAndroidVersion caches the first positive result.
        /// </summary>
        private static int androidVersion = -1;
        private static LogLevel logLevel;

        /// <summary>
        /// Initialize the Analytic system with all the parameters needed
        /// This is called form the AnalyticsBuilder but can be used independently
        /// </summary>
        /// <param name="abTests">A list of ABTest that you would like to log with each event.</param>
        /// <param name="initProperties">Optional values that will be logged to the event listed as a user property. An alternative to user properties</param>
        /// <param name="pushInterval">How often to push events to server. In seconds, default is 3</param>
        /// <param name="logLevel">How verbose analytics be in the console window</param>
        public static void Init(List<ABTest> abTests, Dictionary<string, object> initProperties, float pushInterval, LogLevel logLevel)
        {
            // Later calls still replace these settings, but the object creation and the loading
            // steps below run only once per process.
            Analytics.abTests = abTests;
            Analytics.logLevel = logLevel;
            Analytics.initProperties = initProperties;
            Analytics.pushInterval = pushInterval;
            if (instance == null)
            {
                GameObject go = new GameObject(typeof(Analytics).Name);
                go.AddComponent<Analytics>();
                DontDestroyOnLoad(go);
                instance = go.GetComponent<Analytics>();
                // Stored values are loaded first so init properties overwrite any with the same
                // key. Init properties are copied without the reserved-key check.
                LoadUserProperties();
                AddInitProperties();
                // LoadEventLog replaces the whole list, so it must run before LogInitialEvents, or
                // the install and session_start events would be dropped.
                LoadEventLog();
                LogInitialEvents();
                // Until this runs the reserved list is empty, so any key filtering done earlier
                // checks only the ab_ prefix.
                SetReservedKeywords();
            }
        }

        /// <summary>
        /// Use this to get the group that your installation is associated with from your given test.
        /// </summary>
        /// <param name="abTestName">Ab test name.</param>
        public static int GetGroupForABTest(string abTestName)
        {
            // Returns a group when the installation is in the test, 0 when it is outside it, and
            // -1 when no test has that name. Throws if the test list is null.
            ABTest test = abTests.Find(obj => obj.Name == abTestName);
            if (test != null)
            {
                return test.GroupID;
            }
            if (logLevel <= LogLevel.ERROR)
            {
                Debug.LogError("AB Test not found: " + abTestName);
            }

            return -1;
        }

        /// <summary>
        /// Instead of calling this for each test use the abTests list to log them all at the same time.
        /// </summary>
        /// <returns>The AB test parameters as a dictionary.</returns>
        private static Dictionary<string, object> GetABTestParameters()
        {
            Dictionary<string, object> testParameters = new Dictionary<string, object>();
            foreach (ABTest test in abTests)
            {
                if (test.IsInTest)
                {
                    // Only tests this installation is in are sent. Two tests with the same name
                    // make Add throw, so names must be unique.
                    testParameters.Add("ab_" + test.Name, test.GroupID);
                }
            }
            return testParameters;
        }

        /// <summary>
        /// Gets the android version
        /// </summary>
        /// <returns>The android version.</returns>
        private static int GetAndroidVersion()
        {
            if (androidVersion > 0)
            {
                return androidVersion;
            }
            // Reads Build.VERSION.SDK_INT through JNI, so this only works on an Android device.
            IntPtr versionClass = AndroidJNI.FindClass("android/os/Build$VERSION");
            IntPtr fieldID = AndroidJNI.GetStaticFieldID(versionClass, "SDK_INT", "I");
            androidVersion = AndroidJNI.GetStaticIntField(versionClass, fieldID);
            return androidVersion;
        }

        /// <summary>
        /// Logs the event with a string name and a string value.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="parameters">A dictionary object.</param>
        public static void LogEvent(string eventName, Dictionary<string, object> parameters)
        {
            // The caller's dictionary is copied, not changed. A null dictionary throws in the
            // foreach.
            LogEventInternal(eventName, RemoveReservedKeys(parameters));
        }

        /// <summary>
        /// Removes the reserved keys from a dictionary. These are keys that the library already uses, and that the server will not accept.
        /// </summary>
        /// <returns>The reserved keys.</returns>
        /// <param name="parameters">Parameters.</param>
        private static Dictionary<string, object> RemoveReservedKeys(Dictionary<string, object> parameters)
        {
            Dictionary<string, object> newParameters = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> entry in parameters)
            {
                if (!isReservedKey(entry.Key))
                {
                    newParameters[entry.Key] = entry.Value;
                }
            }
            return newParameters;
        }

        /// <summary>
        /// Logs the event with just the string name.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        public static void LogEvent(string eventName)
        {
            LogEventInternal(eventName, new Dictionary<string, object>());
        }

        /// <summary>
        /// This event is used to log a screen change.
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        public static void LogScreen(string screenName)
        {
            string evtName = "screen";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("screen_name", screenName);
            LogEventInternal(evtName, parameters);
        }

        /// <summary>
        /// Log a button click
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        /// <param name="buttonName">Button name.</param>
        public static void LogButton(string screenName, string buttonName)
        {
            string evtName = "button";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("screen_name", screenName);
            parameters.Add("button", buttonName);
            LogEventInternal(evtName, parameters);
        }

        /// <summary>
        /// Logs a purchase
        /// </summary>
        /// <param name="sku">Sku.</param>
        /// <param name="price">Price.</param>
        /// <param name="currency">Currency.</param>
        public static void LogPurchase(string sku, double price, string currency)
        {
            string evtName = "purchase";
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("sku", sku);
            parameters.Add("price", price);
            parameters.Add("currency", currency);
            LogEventInternal(evtName, parameters);
        }

        public static void LogPurchase(string sku, double price, string currency, Dictionary<string, object> parameters)
        {
            string evtName = "purchase";
            Dictionary<string, object> allParameters = new Dictionary<string, object>();
            allParameters.Add("sku", sku);
            allParameters.Add("price", price);
            allParameters.Add("currency", currency);
            parameters = RemoveReservedKeys(parameters);
            foreach (KeyValuePair<string, object> entry in parameters)
            {
                // Indexer assignment, so caller keys named sku, price or currency replace the
                // values given as arguments.
                allParameters[entry.Key] = entry.Value;
            }
            LogEventInternal(evtName, allParameters);
        }

        /// <summary>
        /// Sets a users id
        /// </summary>
        /// <param name="userID">Fills in the reserved "user_id" property</param>
        public static void SetUserID(string userID)
        {
            SetUserProperty("user_id", userID);
        }

        /// <summary>
        /// Sets the user property.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static void SetUserProperty<T>(string key, T value)
        {
            if (isReservedKey(key)) { return; }
            // Written to disk on every call. Only numbers and strings reach events. The value must
            // also be a type SafeTypeBinder accepts, or none of the stored properties load on the
            // next start.
            userProperties[key] = value;
            SaveUserProperties();
        }

        /// <summary>
        /// The internal log call after all fields are filled in.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="parameters">Parameters.</param>
        private static void LogEventInternal(string eventName, Dictionary<string, object> parameters)
        {
            JSONObject eventDict = new JSONObject();
            // Order matters: a later source replaces an earlier key in the JSONObject. Caller
            // parameters win over user properties, which win over AB groups and default
            // parameters.
            AddValuesFromDictionaryToJsonObject(eventDict, GetDefaultParameters(eventName));
            AddValuesFromDictionaryToJsonObject(eventDict, GetABTestParameters());
            AddValuesFromDictionaryToJsonObject(eventDict, userProperties);
            AddValuesFromDictionaryToJsonObject(eventDict, parameters);
            // Held in memory as a finished JSON string. It reaches disk only on pause, on quit, or
            // when an upload takes a batch.
            eventLog.Add(eventDict.ToString());
            if (logLevel == LogLevel.VERBOSE)
            {
                Debug.Log(eventDict.ToString());
            }
        }

        private static void SetReservedKeywords()
        {
            var fields = typeof(AnalyticsReservedFields).GetFields();
            foreach (var field in fields)
            {
                // GetValue(null) reads static fields only, so every public field of
                // AnalyticsReservedFields must be static or const.
                reservedKeywords.Add(field.GetValue(null).ToString());
            }
        }

        private static bool isReservedKey(string key)
        {
            if (reservedKeywords.Contains(key))
            {
                if (logLevel <= LogLevel.ERROR) Debug.LogError("PROHIBITED ANALYTICS KEY: " + key + ", RESERVED FOR SYSTEM USAGE");
                return true;
            }
            // The ab_ prefix is kept for the group entries added by GetABTestParameters.
            if (key.StartsWith("ab_"))
            {
                if (logLevel <= LogLevel.ERROR) Debug.LogError("PROHIBITED ANALYTICS KEY: " + key + ", RESERVED FOR AB TESTS");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Will log the initial install and session start events.
        /// </summary>
        private static void LogInitialEvents()
        {
            // The PlayerPrefs flag makes install fire once per installation, while session_start
            // fires on every first Init.
            if (PlayerPrefs.GetInt("INSTALL_LOGGED", 0) == 0)
            {
                LogEvent("install");
                PlayerPrefs.SetInt("INSTALL_LOGGED", 1);
            }
            LogEvent("session_start");
        }

        /// <summary>
        /// Loads the user properties from disk
        /// </summary>
        private static void LoadUserProperties()
        {
            try
            {
                // OpenOrCreate means a first run finds an empty file. Deserializing it throws, the
                // error is logged, and the empty dictionary stays in place.
                using System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + USER_PROPERTIES_FILE, System.IO.FileMode.OpenOrCreate);
                userProperties = (Dictionary<string, object>)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SafeTypeBinder() }.Deserialize(file);
                file.Close();
            }
            catch (System.IO.FileNotFoundException e)
            {
                if (logLevel <= LogLevel.VERBOSE) Debug.Log("LoadUserProperties: " + e.Message);
            }
            catch (System.Exception e)
            {
                if (logLevel <= LogLevel.EXCEPTION) Debug.LogError("LoadUserProperties: " + e.Message);
            }
        }

        /// <summary>
        /// Will add the init properties to the user properties and save it to disk
        /// </summary>
        private static void AddInitProperties()
        {
            // Saved only when something was added. These values also need types SafeTypeBinder
            // accepts to load next time.
            if (initProperties.Count > 0)
            {
                foreach (KeyValuePair<string, object> entry in initProperties)
                {
                    userProperties[entry.Key] = entry.Value;
                }
                SaveUserProperties();
            }
        }

        /// <summary>
        /// Loads the current event log from disk
        /// </summary>
        private static void LoadEventLog()
        {
            try
            {
                using System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + EVENT_LOG_FILE, System.IO.FileMode.OpenOrCreate);
                // As in LoadUserProperties, a new empty or unreadable file throws here and leaves
                // the event list empty.
                eventLog = (List<string>)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SafeTypeBinder() }.Deserialize(file);
                file.Close();
            }
            catch (System.IO.FileNotFoundException e)
            {
                if (logLevel <= LogLevel.VERBOSE) Debug.Log("LoadEventLog: " + e.Message);
            }
            catch (System.Exception e)
            {
                if (logLevel <= LogLevel.EXCEPTION) Debug.LogError("LoadEventLog: " + e.Message);
            }
        }

        /// <summary>
        /// Saves the current event log to disk
        /// </summary>
        private static void SaveEventLog()
        {
            try
            {
                // Create truncates, so the file holds exactly the current in-memory list, even an
                // empty one.
                System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + EVENT_LOG_FILE, System.IO.FileMode.Create);
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, eventLog);
                file.Close();
            }
            catch (System.Exception e)
            {
                if (logLevel <= LogLevel.EXCEPTION) Debug.LogError("SaveEventLog: " + e.Message);
            }
        }
        /// <summary>
        /// Checks if the pushInterval has passed and sets up a new API request.
        /// </summary>
        void Update()
        {
            // At most one upload starts per interval, and a new one may start while an earlier
            // request is still waiting.
            if (eventLog.Count > 0 && lastPush < Time.time - pushInterval)
            {
                lastPush = Time.time;
                StartCoroutine(APIRequest());
            }
        }

        /// <summary>
        /// If app goes to background, save the event log to disk.
        /// </summary>
        /// <param name="paused">If set to <c>true</c> paused.</param>
        void OnApplicationPause(bool paused)
        {
            // On Android the process can end after a pause without OnApplicationQuit running, so
            // the log is persisted here.
            if (paused) SaveEventLog();
        }

        /// <summary>
        /// If app quits unexpectedly, should still save event log to disk.
        /// </summary>
        void OnApplicationQuit()
        {
            SaveEventLog();
        }

        /// <summary>
        /// Saves the user properties with the current values.
        /// </summary>
        private static void SaveUserProperties()
        {
            try
            {
                using System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + USER_PROPERTIES_FILE, System.IO.FileMode.Create);
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, userProperties);
                file.Close();
            }
            catch (System.Exception e)
            {
                if (logLevel <= LogLevel.EXCEPTION) Debug.LogError("SaveUserProperties: " + e.Message);
            }
        }

        /// <summary>
        /// Sets up the api request and sends to server.
        /// </summary>
        IEnumerator APIRequest()
        {
            string jsonEvents = "[" + string.Join(",", eventLog.ToArray()) + "]";
            // The batch is taken out and the file rewritten before sending. Events logged during
            // the request then form the next batch instead of being sent twice.
            List<string> copyOfEvents = new List<string>(eventLog);
            eventLog.Clear();
            SaveEventLog();
            if (logLevel <= LogLevel.VERBOSE)
            {
                Debug.Log("APIRequest: " + jsonEvents);
            }
            WWWForm form = new WWWForm();
            // The whole batch goes as one form field holding a JSON array of the stored event
            // strings.
            form.AddField("datas", jsonEvents);
            // The version number is appended with no separator, so API_VERSION 5 becomes the last
            // character of the path.
            using (UnityWebRequest www = UnityWebRequest.Post(API_ENDPOINT + API_VERSION, form))
            {
                yield return www.SendWebRequest();
                if (www.isNetworkError || www.isHttpError)
                {
                    if (logLevel <= LogLevel.WARNING) Debug.LogWarning("API ERROR: " + www.error);
                    // Failed events go back after any logged during the request, so their order in
                    // the log can change. Each failure adds one second: three failures starting
                    // from 3 s give 6 s.
                    eventLog.AddRange(copyOfEvents);
                    SaveEventLog();
                    pushInterval += 1.0f;
                }
            }
        }

        /// <summary>
        /// Gets the default parameters to be attached to every event.
        /// Contains platform, app version, etc...
        /// </summary>
        /// <returns>The default parameters.</returns>
        /// <param name="eventName">Event name.</param>
        private static Dictionary<string, object> GetDefaultParameters(string eventName)
        {
            // One dictionary is reused for all events. Type and time are rewritten on each call,
            // and the other values are read once per process.
            if (defaultParameters != null)
            {
                defaultParameters["type"] = eventName;
                // Milliseconds since the Unix epoch. For example, 1.5 s after it gives 1500.
                defaultParameters["time"] = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
                return defaultParameters;
            }
            defaultParameters = new Dictionary<string, object>();
            defaultParameters["type"] = eventName;
            defaultParameters["time"] = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
            defaultParameters["sid"] = SESSION_ID;
            defaultParameters["app_id"] = Application.identifier;
            defaultParameters["version"] = Application.version;
            defaultParameters["os"] = "android";
            defaultParameters["os_version"] = GetAndroidVersion();
            defaultParameters["udid"] = SystemInfo.deviceUniqueIdentifier;
            return defaultParameters;
        }

        /// <summary>
        /// Adds the values from a dictionary to the json object.
        /// Only numbers and strings are added; other types are reported as invalid.
        /// </summary>
        /// <param name="jsonObject">The JSON object to add to.</param>
        /// <param name="parameters">Parameters.</param>
        private static void AddValuesFromDictionaryToJsonObject(JSONObject jsonObject, Dictionary<string, object> parameters)
        {
            foreach (KeyValuePair<string, object> entry in parameters)
            {
                // bool and all other types fall through to the warning and are left out of the
                // event.
                if (entry.Value is int || entry.Value is float || entry.Value is double || entry.Value is decimal || entry.Value is long)
                {
                    double value = 0;
                    // Round-trips through text in the current culture on both sides. A float 0.1f
                    // becomes the double 0.1 rather than 0.100000001. Longs past 2^53 lose
                    // precision.
                    Double.TryParse(entry.Value.ToString(), out value);
                    jsonObject.Add(entry.Key, new JSONNumber(value));
                }
                else if (entry.Value is string)
                {
                    jsonObject.Add(entry.Key, new JSONString((string)entry.Value));
                }
                else if (logLevel <= LogLevel.WARNING)
                {
                    Debug.LogWarning("Analytics property : " + entry.Key + " has invalid type of: " + entry.Value?.GetType());
                }
            }
        }

        /// <summary>
        /// Restricts deserialization of the stored files to collections and simple values.
        /// </summary>
        private sealed class SafeTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Applied only when the files are read.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // An unknown type name yields null and is rejected like a disallowed type.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }
                throw new SerializationException("Type not allowed: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray) return IsAllowed(type.GetElementType());
                // object is allowed because the dictionaries hold object values. Each boxed
                // value's own type still comes through this binder.
                if (type == typeof(object) || type.IsPrimitive || type == typeof(string) || type == typeof(decimal)) return true;
                if (!type.IsGenericType) return false;
                Type definition = type.GetGenericTypeDefinition();
                // Dictionary<,> serializes its comparer, a generic type such as
                // GenericEqualityComparer<string>, so comparer types are admitted by name. Their
                // type arguments are still checked.
                if (definition != typeof(Dictionary<,>) && definition != typeof(List<>) && definition != typeof(KeyValuePair<,>) && !definition.Name.Contains("EqualityComparer")) return false;
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument)) return false;
                }
                return true;
            }
        }
    }
}
