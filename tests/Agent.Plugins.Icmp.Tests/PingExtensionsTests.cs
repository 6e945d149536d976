/*
 * Checks that GetRoundtripTime rounds a result's measured Time up to whole milliseconds: 2.1 ms
 * gives 3.
 */
using Agent.Plugins.Icmp.Extensions;
using Agent.Plugins.Icmp.Models;
using Xunit;

namespace Agent.Plugins.Icmp.Tests;

public class PingExtensionsTests
{
    [Fact]
    public void RoundsTheMeasuredTimeOfAFailedPingUp()
    {
        var failed = new PingResultModel { Time = TimeSpan.FromMilliseconds(2.1) };

        Assert.Equal(3, failed.GetRoundtripTime());
    }
}
