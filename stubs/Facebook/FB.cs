// Stand-in for the Facebook SDK's Facebook.Unity.FB: Init completes at once; app events are printed
// to standard error instead of being sent to Facebook.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        static FB()
        {
            Engine.Resetting += () => IsInitialized = false;
        }

        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
            }
            string values = parameters == null ? "" : string.Join(", ",
                parameters.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Console.Error.WriteLine("[Facebook] LogAppEvent " + logEvent + " valueToSum=" + valueToSum + " {" + values + "}");
        }
    }
}
