/*
 * Settings for one ping run, read from task variables; packet count, size, interval and reply
 * timeout default to AppConstants values.
 */
using Agent.Plugins.Icmp.Configuration;

namespace Agent.Plugins.Icmp.Models;

public class Config
{
    public string Target { get; set; } = string.Empty;

    public int PacketCount { get; set; } = AppConstants.DefaultRequestNumber;

    public int PacketSize { get; set; } = AppConstants.DefaultPacketSize;

    public int PacketInterval { get; set; } = AppConstants.DefaultPacketIntervalTimeout;

    public int ReplyTimeout { get; set; } = AppConstants.DefaultReplyWaitTimeout;

    public long? ConfigItemId { get; set; }

    /// <summary>
    /// Non-empty values become extra labels on every metric.
    /// </summary>
    public Dictionary<string, object?> CustomFields { get; set; } = new();
}
