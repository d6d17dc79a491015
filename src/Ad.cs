/*
 * Runs one rewarded-video ad through the Google Mobile Ads plugin, with AppLovin mediation
 * initialised alongside it. Start initialises both SDKs, attaches the video event handlers, sends
 * the first load request and starts a coroutine that sends a new request every 30 seconds while no
 * ad is loaded. Closing an ad also sends a fresh request. Other code reaches ShowAd through the
 * static Instance: it plays a loaded ad after marking the game's temporary data as paused by an
 * ad, or shows a localized error when none is loaded. A separate method opens the mediation test
 * suite with the same app id.
 */
using System;
using System.Collections;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation.AppLovin;
using GoogleMobileAdsMediationTestSuite.Api;
using I2.Loc;
using UnityEngine;
using mobi.garnodor.data;
using mobi.garnodor.ui;

namespace mobi.garnodor
{
    public class Ad : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it is usable from other components' Start onward; if several Ad
        /// components exist, the last one to wake replaces the earlier ones.
        /// </summary>
        public static Ad Instance;

        private RewardBasedVideoAd _rewardBasedVideo;
        private string appId;

        private void Awake()
        {
            Instance = this;
        }

        public void Start()
        {
            appId = "ca-app-pub-0000000000000000~0000000000";
            
            MobileAds.Initialize(appId);

            AppLovin.Initialize();
            // Consent is passed as granted unconditionally; nothing here asks the player.
            AppLovin.SetHasUserConsent(true);
            
            _rewardBasedVideo = RewardBasedVideoAd.Instance;

            // Called when an ad request has successfully loaded.
            _rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
            // Called when an ad request failed to load.
            _rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            // Called when an ad is shown.
            _rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
            // Called when the ad starts to play.
            _rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
            // Called when the user should be rewarded for watching a video.
            _rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            // Called when the ad is closed.
            _rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
            // Called when the ad click caused the user to leave the application.
            _rewardBasedVideo.OnAdLeavingApplication += HandleRewardBasedVideoLeftApplication;

            RequestRewardBasedVideo();
            
            // The failed-to-load handler only logs, so this polling loop is what retries a failed
            // request.
            StartCoroutine(CheckAdLoadedRoutine());
        }

        private IEnumerator CheckAdLoadedRoutine()
        {
            // Never exits by itself; Unity stops it only when this GameObject is deactivated or
            // destroyed. The first check runs in the same frame as the request from Start.
            while (true)
            {
                if (!_rewardBasedVideo.IsLoaded())
                {
                    RequestRewardBasedVideo();
                }

                yield return new WaitForSeconds(30);
            }
        }

        private void RequestRewardBasedVideo()
        {
            string adUnitId = "ca-app-pub-0000000000000000/0000000000";
            // A plain request with no test devices, unlike the request the mediation test suite
            // uses.
            AdRequest request = new AdRequest.Builder().Build();

            _rewardBasedVideo.LoadAd(request, adUnitId);
        }

        public void ShowAd()
        {
            if (IsAdAvailable())
            {
                Debug.Log("_rewardBasedVideo is loaded");

                // The flag is set before Show, so code reading pausedByAd sees it for the whole
                // time the ad is open; nothing in this class clears it.
                GameDataController.Instance.tempData.pausedByAd = true;
                _rewardBasedVideo.Show();
            }
            else
            {
                // Reached when no ad has finished loading yet or the last load failed and the next
                // 30-second poll has not succeeded.
                ErrorTextController.Instance.ShowError(ScriptLocalization.ErrorAdUnavailable);
            }
        }

        public bool IsAdAvailable()
        {
            return _rewardBasedVideo.IsLoaded();
        }

        public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
        {
            Debug.Log("HandleRewardBasedVideoLoaded event received");
        }

        public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            Debug.Log("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
            AnalyticsWrapper.LogEvent("adFailedToLoad");
        }

        public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
        {
            Debug.Log("HandleRewardBasedVideoOpened event received");
        }

        public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
        {
            Debug.Log("HandleRewardBasedVideoStarted event received");
        }

        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            Debug.Log(sender.ToString());
            Debug.Log("HandleRewardBasedVideoClosed event received");
            // Preloads the next ad as soon as one is dismissed, so a following ShowAd does not
            // have to wait for the polling coroutine.
            RequestRewardBasedVideo();
        }

        public void HandleRewardBasedVideoRewarded(object sender, Reward args)
        {
            // The reward is only logged here; this handler grants nothing in the game.
            var type = args.Type;
            var amount = args.Amount;
            Debug.Log("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
        }

        public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
        {
            Debug.Log("HandleRewardBasedVideoLeftApplication event received");
        }

        public void ShowMediationTestSuite()
        {
            // Test devices are set on the suite's own request, not on the requests used for real
            // ads.
            MediationTestSuite.AdRequest = new AdRequest.Builder()
                .AddTestDevice("TEST_DEVICE_ID_1")
                .AddTestDevice("TEST_DEVICE_ID_2").Build();
            MediationTestSuite.Show(appId);
        }
    }
}
