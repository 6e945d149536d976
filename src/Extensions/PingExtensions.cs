/*
 * Gives a ping's round-trip milliseconds: the reply's own time on success, otherwise the stopwatch
 * time rounded up.
 */
using Agent.Plugins.Icmp.Models;
using System.Net.NetworkInformation;

namespace Agent.Plugins.Icmp.Extensions;

public static class PingExtensions
{
    public static long GetRoundtripTime(this PingResultModel pingResult) =>
        pingResult.Reply?.Status == IPStatus.Success
            ? pingResult.Reply.RoundtripTime
            : Convert.ToInt64(Math.Ceiling(pingResult.Time.TotalMilliseconds));
}
