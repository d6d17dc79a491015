using GoogleMobileAds.Common.Mediation.AppLovin;
using GoogleMobileAds.Mediation;

namespace GoogleMobileAds.Api.Mediation.AppLovin

{
    /// <summary>
    /// This class provides interfacing methods that adapt to facilitate AppLovin Mediation
    /// </summary>
    public class AppLovin
    {
        private static IAppLovinClient GetAppLovinClient()
        {
            return AppLovinClientFactory.AppLovinInstance();
        }

        /// <summary>
        /// Built once by the static initializer the first time AppLovin is used. Every method below
        /// shares it and forwards its argument unchanged.
        /// </summary>
        private static readonly IAppLovinClient client = GetAppLovinClient();

        /// <summary>
        /// This method initialized the AppLovin sdk
        /// </summary>
        public static void Initialize()
        {
            client.Initialize();
        }

        /// <summary>
        /// Optional method to be called:
        /// Set whether the GDPR switch is on for any of the users - default is false.
        /// </summary>
        public static void SetHasUserConsent(bool hasUserConsent)
        {
            client.SetHasUserConsent(hasUserConsent);
        }

        /// <summary>
        /// Optional method to be called:
        /// Informs whether the user is age restricted - default is false.
        /// </summary>
        public static void SetIsAgeRestrictedUser(bool isAgeRestrictedUser)
        {
            client.SetIsAgeRestrictedUser(isAgeRestrictedUser);
        }
    }
}
