/*
 * One ping attempt: 1-based number, stopwatch time and optional reply.
 */
using System.Net.NetworkInformation;

namespace Agent.Plugins.Icmp.Models;

public class PingResultModel
{
    public int Number { get; set; }
    
    public TimeSpan Time { get; set; } = TimeSpan.Zero;
    
    public PingReply? Reply { get; set; }
}
