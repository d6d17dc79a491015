using GoogleMobileAds.Common.Mediation.UnityAds;
using GoogleMobileAds.Mediation;

namespace GoogleMobileAds.Api.Mediation.UnityAds
{
    /// <summary>
    /// This class provides interfacing methods that adapt to facilitate Unity ads Mediation.
    /// </summary>
    public class UnityAds
    {
        private static IUnityAdsClient GetUnityAdsClient()
        {
            return UnityAdsClientFactory.UnityAdsInstance();
        }

        /// <summary>
        /// Created once by the static initializer the first time this class is used.
        /// SetGDPRConsentMetaData forwards to this shared client, which is public and can also be
        /// reached directly.
        /// </summary>
        public static readonly IUnityAdsClient client = GetUnityAdsClient();

        /// <summary>
        /// Set the consent meta data for Unity Ads Mediation for GDPR compliance.
        /// </summary>
        /// <param name="consent">show full version of consent.</param>
        public static void SetGDPRConsentMetaData(bool consent)
        {
            client.SetGDPRConsentMetaData(consent);
        }
    }
}
