// Stand-in for Google Mobile Ads' AppLovin and Unity Ads mediation adapters (their client interfaces
// and factories): the clients record their calls in GoogleMobileAds.Api.MobileAds.Calls.
using GoogleMobileAds.Api;
using GoogleMobileAds.Common.Mediation.AppLovin;
using GoogleMobileAds.Common.Mediation.UnityAds;

namespace GoogleMobileAds.Common.Mediation.AppLovin
{
    public interface IAppLovinClient
    {
        void Initialize();
        void SetHasUserConsent(bool hasUserConsent);
        void SetIsAgeRestrictedUser(bool isAgeRestrictedUser);
    }
}

namespace GoogleMobileAds.Common.Mediation.UnityAds
{
    public interface IUnityAdsClient
    {
        void SetGDPRConsentMetaData(bool consent);
    }
}

namespace GoogleMobileAds.Mediation
{
    public class AppLovinClientFactory
    {
        public static IAppLovinClient AppLovinInstance()
        {
            return new AppLovinClient();
        }

        /// <summary>
        /// Unlike the real adapters, which hand these settings to the AppLovin and Unity Ads SDKs,
        /// nothing here reaches an ad network.
        /// </summary>
        private class AppLovinClient : IAppLovinClient
        {
            public void Initialize()
            {
                MobileAds.Record("AppLovin.Initialize()");
            }

            public void SetHasUserConsent(bool hasUserConsent)
            {
                MobileAds.Record("AppLovin.SetHasUserConsent(" + hasUserConsent + ")");
            }

            public void SetIsAgeRestrictedUser(bool isAgeRestrictedUser)
            {
                MobileAds.Record("AppLovin.SetIsAgeRestrictedUser(" + isAgeRestrictedUser + ")");
            }
        }
    }

    public class UnityAdsClientFactory
    {
        public static IUnityAdsClient UnityAdsInstance()
        {
            return new UnityAdsClient();
        }

        private class UnityAdsClient : IUnityAdsClient
        {
            public void SetGDPRConsentMetaData(bool consent)
            {
                MobileAds.Record("UnityAds.SetGDPRConsentMetaData(" + consent + ")");
            }
        }
    }
}
