// Stand-in for Google Mobile Ads' GoogleMobileAds.Api (an ad service stand-in): a rewarded video that
// loads at once (or fails when fill is off) and plays as a full-screen ad: the app pauses meanwhile.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public List<string> TestDevices { get; private set; }

        public class Builder
        {
            private readonly List<string> testDevices = new List<string>();

            public Builder AddTestDevice(string deviceId)
            {
                testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest { TestDevices = new List<string>(testDevices) };
            }
        }
    }

    public class MobileAds
    {
        private static readonly List<string> calls = new List<string>();

        static MobileAds()
        {
            Engine.Resetting += calls.Clear;
        }

        // Every call made to the SDK's set-up parts (MobileAds, mediation clients, test suite).
        public static IReadOnlyList<string> Calls
        {
            get { return calls; }
        }

        internal static void Record(string call)
        {
            calls.Add(call);
        }

        /// <summary>
        /// Only records the call; unlike the SDK, nothing is initialised.
        /// </summary>
        public static void Initialize(string appId)
        {
            Record("MobileAds.Initialize(" + appId + ")");
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class RewardBasedVideoAd
    {
        // Whether the ad service has an ad to give; a test may turn it off. Engine.Reset turns it on.
        public static bool Fill = true;

        private static RewardBasedVideoAd instance = new RewardBasedVideoAd();
        private bool loaded;

        static RewardBasedVideoAd()
        {
            Engine.Resetting += () =>
            {
                Fill = true;
                instance = new RewardBasedVideoAd();
            };
        }

        public static RewardBasedVideoAd Instance
        {
            get { return instance; }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        /// <summary>
        /// Never raised here; the SDK raises it when a click on the ad leaves the app.
        /// </summary>
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>
        /// The request and ad unit id are ignored, while the SDK uses them to fetch the ad.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (!Fill)
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
                return;
            }
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            Engine.Pause(true);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            // Fixed amount 1, whereas the SDK reports the reward set for the ad unit.
            OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
            OnAdClosed?.Invoke(this, EventArgs.Empty);
            Engine.Pause(false);
        }
    }
}
