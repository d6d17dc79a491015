using System.Collections.Generic;

namespace GoogleMobileAds.Api.Mediation
{
    /// <summary>
    /// Defines a class containing mediation (ad network) adapter client specific ad extras to be
    /// passed into the adapter.
    /// </summary>
    public abstract class MediationExtras {

        /// <summary>
        /// Initializes a new instance of the <see cref="MediationExtras"/> class.
        /// </summary>
        public MediationExtras()
        {
            // Every instance starts with an empty, non-null dictionary, so subclasses and callers
            // can add entries without a null check. A subclass may still swap in another
            // dictionary through the protected setter, which drops any entries added before.
            this.Extras = new Dictionary<string, string>();
        }

        /// <summary>
        /// Android only.
        /// 
        /// Adapter (ad network) specific extras passed from Google Mobile Ads into the
        /// com.google.ads.mediation.admob.AdMobAdapter. Names of class to server data for various
        /// mediation ad networks adapters.
        /// </summary>
        public abstract string AndroidMediationExtraBuilderClassName { get; }

        /// <summary>
        /// iOS only.
        /// 
        /// Adapter (ad network) specific extras passed into the adapter from Google Mobile Ads.
        /// Name of class to server data for various mediation ad networks adapters.
        /// </summary>
        public abstract string IOSMediationExtraBuilderClassName { get; }

        /// <summary>
        /// All platforms.
        /// 
        /// A dictionary of key-value pairs to be used by the adapter.
        /// </summary>
        public Dictionary<string, string> Extras { get; protected set; }
    }
}
