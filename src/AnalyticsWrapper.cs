/*
 * Sends each game analytics event to two sinks, the project's Analytics client and Facebook app
 * events, and adds a shared snapshot of player progress to it. Awake initialises the Facebook SDK
 * and builds the Analytics client with two A/B test definitions and debug logging. LogEvent is
 * static so any class can call it, but it reads GameDataController.Instance, which must already
 * exist with loaded persistent and temporary data.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Garnodor;
using mobi.garnodor.data;

namespace mobi.garnodor
{
    public class AnalyticsWrapper : MonoBehaviour
    {
        private void Awake()
        {
            FB.Init();

            var abTests = new List<ABTest>
            {
                new ABTest(0.2f, "rewardFormula", 1),
                new ABTest(0.5f, "prestigeLevel", 1)
            };

            Analytics.Builder
                .SetAbTests(abTests)
                .SetLogLevel(LogLevel.DEBUG)
                .Build();
        }

        public static void LogEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, object>();
            }
            // Defaults are written through the indexer, so they replace any caller values under
            // the same keys, and the caller's dictionary is changed in place.
            AddDefaultParameters(parameters);

            Analytics.LogEvent(eventName, parameters);

            // The Analytics call always runs, but the Facebook call is skipped until FB.Init has
            // finished initialising.
            if (FB.IsInitialized)
            {
                FB.LogAppEvent(eventName, 0, parameters);
            }
        }

        private static void AddDefaultParameters(IDictionary<string, object> parameters)
        {
            var data = GameDataController.Instance.persistentData;

            parameters["maxMergeLevel"] = data.playerData.maxMergeLevel;
            parameters["playerLevel"] = data.playerData.playerLevel;
            parameters["enemyLevel"] = data.enemyData.enemyLevel;
            parameters["sessionDuration"] = GameDataController.Instance.tempData.realtimeSinceStartup;
            parameters["lifetimeActiveDuration"] = data.analyticsData.lifetimeActiveDuration;
            // Wall-clock seconds since the stored first play time, in local time; a first play 90
            // minutes ago gives 5400.
            parameters["lifetimeTotalDuration"] = (DateTime.Now - data.analyticsData.firstLifetimePlayTime).TotalSeconds;
            parameters["prestigeActiveDuration"] = data.analyticsData.currentPrestigeActiveDuration;
            parameters["prestigeTotalDuration"] =
                (DateTime.Now - data.analyticsData.firstCurrentPrestigePlayTime).TotalSeconds;
            parameters["prestigeCount"] = data.persistentPlayerData.prestigeCount;
            // true selects the merge-area weapons and false the platform-area weapons, matching
            // the two keys.
            parameters["weaponsAtMergeArea"] = GameDataController.Instance.GetWeaponLevels(true);
            parameters["weaponsAtPlatformArea"] = GameDataController.Instance.GetWeaponLevels(false);
        }
    }
}
