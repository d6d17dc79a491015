// Stand-in for the Google Mobile Ads Mediation Test Suite: Show records the call (with the request's
// test devices) in GoogleMobileAds.Api.MobileAds.Calls.
using GoogleMobileAds.Api;

namespace GoogleMobileAdsMediationTestSuite.Api
{
    public class MediationTestSuite
    {
        public static AdRequest AdRequest { get; set; }

        public static void Show(string appId)
        {
            string devices = AdRequest != null ? string.Join(",", AdRequest.TestDevices) : "";
            MobileAds.Record("MediationTestSuite.Show(" + appId + ") testDevices=" + devices);
        }
    }
}
