/*
 * Drives the ping task end to end through Program.RunTask and Program.Main, then checks its
 * metrics, label sets, validation messages and exit codes. Printed metric lines are split by
 * ParseLine into name, labels and value, so the assertions need not depend on the sample values or
 * timestamps. Run gives each call a fresh agent provider that holds only logging, and whatever the
 * plug-in asks of IProxyServiceProvider comes from it. The tests that call Main swap the
 * process-wide Console.Out or Console.Error and put them back in finally.
 */
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Agent.Plugins.Icmp.Example;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions.Exceptions;
using Xunit;

namespace Agent.Plugins.Icmp.Tests;

/// <summary>
/// Runs the ping task as the agent does, through the example that plays the agent's part, against
/// 127.0.0.1 only.
/// </summary>
public class PluginTaskStrategyTests
{
    private static async Task<IDictionary<string, object>> Run(Dictionary<string, object> variables)
    {
        // The provider is disposed only after the awaited result returns, so the agent's services
        // outlive the whole run.
        await using var agentServices = new ServiceCollection().AddLogging().BuildServiceProvider();
        return await Program.RunTask(new PluginTaskBootstrap(), agentServices, variables, CancellationToken.None);
    }

    private static (string Name, string[] Labels, string Value) ParseLine(string line)
    {
        var match = Regex.Match(line, @"^(\w+)\{(.*)\} (\S+) \d+$");
        Assert.True(match.Success, line);
        // Quotes are dropped so that labels compare as plain key=value strings, in the order they
        // were written.
        var labels = Regex.Matches(match.Groups[2].Value, @"(\w+)=""([^""]*)""").Select(m => $"{m.Groups[1]}={m.Groups[2]}");
        return (match.Groups[1].Value, labels.ToArray(), match.Groups[3].Value);
    }

    [Fact]
    public async Task RegistersTheTaskAndReturnsFiveMetricsForLoopback()
    {
        var task = new PluginTaskBootstrap().PluginTask;
        Assert.Equal(("Icmp", "icmp"), (task.Name, task.Command));

        var result = await Run(new() { ["target"] = "127.0.0.1", ["packetCount"] = 2, ["packetInterval"] = 0 });

        // The cast requires the task to return an actual string array under "result", which is
        // stricter than the IEnumerable<string> that Main accepts.
        var metrics = ((string[])result["result"]).Select(ParseLine).ToArray();
        Assert.Equal(
            new[] { "icmp_ping_result", "icmp_ping_min", "icmp_ping_max", "icmp_ping_avg", "icmp_ping_loss" },
            metrics.Select(m => m.Name));
        // Every one of the five metrics must carry exactly the single Target label when no custom
        // fields are given.
        Assert.All(metrics, m => Assert.Equal(new[] { "Target=127.0.0.1" }, m.Labels));
        Assert.Equal("1", metrics[0].Value);
        Assert.Equal("0", metrics[4].Value);
    }

    [Fact]
    public async Task ExamplePrintsEveryMetricWithCustomFieldAndOneConfigItemLabel()
    {
        var output = new StringWriter();
        var standardOutput = Console.Out;
        Console.SetOut(output);
        int exitCode;
        try
        {
            // The custom Target and configItemId lose to the task's own values, and the null owner
            // is left out, so exactly three labels remain.
            exitCode = await Program.Main(new[]
            {
                """{"target":"127.0.0.1","packetCount":1,"packetInterval":0,"customFields":{"Target":"other","env":"lab","owner":null,"configItemId":"x"},"configItemId":42}"""
            });
        }
        finally
        {
            Console.SetOut(standardOutput);
        }

        Assert.Equal(0, exitCode);
        // Keeps only the metric lines, because the Debug console logger writes to the same output.
        var metrics = output.ToString().Split('\n').Where(l => l.StartsWith("icmp_ping_")).Select(ParseLine).ToArray();
        Assert.Equal(5, metrics.Length);
        Assert.All(metrics, m => Assert.Equal(new[] { "Target=127.0.0.1", "env=lab", "configItemId=42" }, m.Labels));
    }

    [Fact]
    public async Task ExampleReportsAFailedTaskOnStandardErrorWithExitCodeOne()
    {
        var error = new StringWriter();
        var standardError = Console.Error;
        Console.SetError(error);
        try
        {
            Assert.Equal(1, await Program.Main(new[] { """{"target":""}""" }));
        }
        finally
        {
            Console.SetError(standardError);
        }

        // Trim removes the newline that WriteLine adds after the message.
        Assert.Equal("Parameter 'target' is empty.", error.ToString().Trim());
    }

    /// <summary>
    /// Each case puts one variable outside its accepted range while target stays valid, and expects
    /// the message that names that variable.
    /// </summary>
    [Theory]
    [InlineData("target", "", "Parameter 'target' is empty.")]
    [InlineData("packetCount", 0, "Parameter 'packetCount' has invalid value.")]
    [InlineData("packetCount", 101, "Parameter 'packetCount' has invalid value.")]
    [InlineData("packetInterval", -1, "Parameter 'packetInterval' has invalid value.")]
    [InlineData("packetInterval", 10001, "Parameter 'packetInterval' has invalid value.")]
    [InlineData("packetSize", -1, "Parameter 'packetSize' has invalid value.")]
    [InlineData("packetSize", 65501, "Parameter 'packetSize' has invalid value.")]
    [InlineData("replyTimeout", 0, "Parameter 'replyTimeout' has invalid value.")]
    [InlineData("replyTimeout", 30001, "Parameter 'replyTimeout' has invalid value.")]
    public async Task RejectsAConfigOutsideItsRules(string name, object value, string message)
    {
        var error = await Assert.ThrowsAsync<PluginNotConfiguredException>(
            () => Run(new() { ["target"] = "127.0.0.1", [name] = value }));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task RethrowsThePingErrorForAnUnknownHost()
    {
        // The .invalid top-level domain never resolves, so the ping fails, and the exact type
        // PingException must reach the caller.
        await Assert.ThrowsAsync<PingException>(
            () => Run(new() { ["target"] = "nonexistent.invalid", ["packetCount"] = 1 }));
    }
}
