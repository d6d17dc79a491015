using System.Collections.Generic;
namespace Garnodor
{
    /// <summary>
    /// Calls require parameters to instantiate the analytics class
    /// </summary>
    public class AnalyticsBuilder
    {
        /// <summary>
        /// A list of ABTest that you would like to log with each event.
        /// </summary>
        /// <param name="abTests">Ab tests.</param>
        public AnalyticsBuilder SetAbTests(List<ABTest> abTests)
        {
            // Kept by reference through Init, so later changes to the caller's list are seen when
            // events are built.
            this.abTests = abTests;
            return this;
        }

        /// <summary>
        /// Optional values that will be logged to the event listed as a user property. An alternative to user properties
        /// </summary>
        /// <param name="initProperties">Init properties.</param>
        public AnalyticsBuilder SetInitProperties(Dictionary<string, object> initProperties)
        {
            // Must not be null: AddInitProperties reads its Count during Init.
            this.initProperties = initProperties;
            return this;
        }

        /// <summary>
        /// How often to push events to server. In seconds, default is 3
        /// </summary>
        /// <param name="pushInterval">Push interval.</param>
        public AnalyticsBuilder SetPushInterval(float pushInterval)
        {
            this.pushInterval = pushInterval;
            return this;
        }

        /// <summary>
        /// How verbose analytics be in the console window. Default is LogLevel.WARNING
        /// </summary>
        /// <param name="logLevel">Log level.</param>
        public AnalyticsBuilder SetLogLevel(LogLevel logLevel)
        {
            this.logLevel = logLevel;
            return this;
        }

        // Def default values

        private List<ABTest> abTests = new List<ABTest>();
        private Dictionary<string, object> initProperties = new Dictionary<string, object>();
        /// <summary>
        /// Only the starting value. Failed uploads lengthen it at run time.
        /// </summary>
        private float pushInterval = 3.0f;
        private LogLevel logLevel = LogLevel.WARNING;

        /// <summary>
        /// Builds the Analytics with all the provided parameters.
        /// </summary>
        public void Build()
        {
            // The static Builder keeps its settings between Build calls. Building again updates
            // the Analytics settings but does not reload files or log session_start again.
            Analytics.Init(abTests, initProperties, pushInterval, logLevel);
        }
    }
}
