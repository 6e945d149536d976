/*
 * Holds fixed default values for ping requests, plus the metric and label names used when ping
 * results are reported.
 */
namespace Agent.Plugins.Icmp.Configuration;

public static class AppConstants
{
    public const int DefaultRequestNumber = 4;
    public const int DefaultReplyWaitTimeout = 4000;
    public const int DefaultPacketIntervalTimeout = 1000;
    public const int DefaultPacketSize = 32;

    public static class MetricNames
    {
        /// <summary>
        /// Each metric name below is built at compile time from this prefix, so MinTime becomes
        /// icmp_ping_min.
        /// </summary>
        private const string Prefix = "icmp_ping";

        public const string Check = $"{Prefix}_result";
        public const string LossPercent = $"{Prefix}_loss";
        public const string MinTime = $"{Prefix}_min";
        public const string MaxTime = $"{Prefix}_max";
        public const string AvgTime = $"{Prefix}_avg";
    }
    
    public static class MetricLabels
    {
        public const string ConfigItemLabelName = "configItemId";
    }
    
}
