// Stand-in for the CSharpAnalytics library (usage analytics), which no registry serves.
// It offers the members Welvera calls and sends nothing anywhere.
namespace CSharpAnalytics
{
    public static class AutoMeasurement
    {
        private static readonly MeasurementAnalyticsClient client = new MeasurementAnalyticsClient();

        public static MeasurementAnalyticsClient Client
        {
            get { return client; }
        }
    }

    public class MeasurementAnalyticsClient
    {
        public void TrackEvent(string action, string category, string label = null, long? value = null, bool nonInteraction = false)
        {
        }

        public void TrackException(string description, bool isFatal)
        {
        }

        public void TrackScreenView(string screenName)
        {
        }
    }
}
