namespace Agent.Plugins.Icmp.Models;

/// <summary>
/// Task parameters read from the agent's variables; the defaults apply to any key that is not
/// given.
/// </summary>
public class Config
{
    public string Target { get; set; } = string.Empty;

    public int PacketCount { get; set; } = 4;

    public int PacketSize { get; set; } = 32;

    public int PacketInterval { get; set; } = 1000;

    public int ReplyTimeout { get; set; } = 4000;

    public long? ConfigItemId { get; set; }

    public Dictionary<string, object?> CustomFields { get; set; } = new();
}
