/*
 * Runs one ICMP check: it binds the task variables to Config, rejects out-of-range settings, sends
 * the configured pings in sequence, and turns the results into up to five metrics covering
 * reachability, minimum, maximum and average time, and loss percent. Non-empty custom fields and
 * the optional config item id become labels on every metric, and the converter renders each metric
 * as a text line returned under the "result" key. Validation runs before any packet is sent, so a
 * bad setting fails with PluginNotConfiguredException without network traffic.
 */
using System.Net.NetworkInformation;
using Agent.Plugins.Icmp.Configuration;
using Agent.Plugins.Icmp.Extensions;
using Agent.Plugins.Icmp.Models;
using Agent.Plugins.Icmp.Services;
using Monq.Plugins.Abstractions;
using Microsoft.Extensions.Logging;
using Monq.Plugins.Abstractions.Exceptions;
using Monq.Plugins.Abstractions.Extensions;
using Monq.Plugins.Abstractions.Services;

namespace Agent.Plugins.Icmp;

public class PluginTaskStrategy : IPluginTaskStrategy
{
    private readonly ILogger<PluginTaskStrategy> _logger;
    private readonly IPrometheusMetricConverter _prometheusMetricConverter;

    public PluginTaskStrategy(IPrometheusMetricConverter prometheusMetricConverter, IProxyServiceProvider proxyServiceProvider)
    {
        _logger = proxyServiceProvider.GetRequiredService<ILogger<PluginTaskStrategy>>();
        _prometheusMetricConverter = prometheusMetricConverter;
    }

    private const string ReturnResultName = "result";

    /// <summary>
    /// Message template for the range checks; {0} receives the variable name, such as packetCount.
    /// </summary>
    private const string ErrorMessage = "Parameter '{0}' has invalid value.";

    private const string LabelTarget = "Target";

    public async Task<IDictionary<string, object>> Run(IDictionary<string, object> variables, IEnumerable<string> securedVariables, CancellationToken cancellationToken)
    {
        var config = variables.ToConfig<Config>();
        
        if (string.IsNullOrEmpty(config.Target))
            throw new PluginNotConfiguredException("Parameter 'target' is empty.");
        
        // Accepted ranges, bounds included: packetCount 1 to 100, packetInterval 0 to 10000 ms,
        // packetSize 0 to 65500 bytes, replyTimeout 1 to 30000 ms; interval 0 and size 0 are
        // allowed.
        if (config.PacketCount is <= 0 or > 100)
            throw new PluginNotConfiguredException(string.Format(ErrorMessage, "packetCount"));
        
        if (config.PacketInterval is < 0 or > 10000)
            throw new PluginNotConfiguredException(string.Format(ErrorMessage, "packetInterval"));
        
        if (config.PacketSize is < 0 or > 65500)
            throw new PluginNotConfiguredException(string.Format(ErrorMessage, "packetSize"));
        
        if (config.ReplyTimeout is < 1 or > 30000)
            throw new PluginNotConfiguredException(string.Format(ErrorMessage, "replyTimeout"));

        List<PingResultModel> pingResults;
        
        // Any failure, including cancellation during the wait between pings, is logged and
        // rethrown unchanged, so one failed send aborts the run and no metrics are returned.
        try
        {
            pingResults = await Ping(config, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Ping sending error.");
            throw;
        }
        
        // Each custom field value is turned into a string and null or empty results are dropped,
        // so {env: null, dc: west} yields only the label dc=west; these label objects are later
        // shared by all metrics.
        var additionalLabels = config.CustomFields.Select(kvp => KeyValuePair.Create(kvp.Key, kvp.Value?.ToString() ?? string.Empty)).Where(kvp => !string.IsNullOrEmpty(kvp.Value)).Select(kvp => new PrometheusLabel{ Name = kvp.Key, Value = kvp.Value }).ToList();

        var metrics = CreateMetrics(config.Target, pingResults, additionalLabels);

        // Runs after the custom labels are attached, so a custom field with the config-item label
        // name gets its value replaced by the id rather than duplicated; since that label object
        // is shared, every metric sees the same id.
        if (config.ConfigItemId != null)
        {
            foreach (var m in metrics)
            {
                AddConfigItemLabel(config.ConfigItemId.Value, m.Labels);
            }
        }

        var strPrometheusMetrics = _prometheusMetricConverter.ConvertToStrings(metrics);

        return new Dictionary<string, dynamic>
        {
            [ReturnResultName] = strPrometheusMetrics.ToArray()
        };
    }

    /// <summary>
    /// Sends the pings one after another through a single Ping instance and returns one result per
    /// attempt, in order. For packetCount 3 and packetInterval 500 the loop waits twice, about 1000
    /// ms plus reply times.
    /// </summary>
    private async Task<List<PingResultModel>> Ping(Config config, CancellationToken cancellationToken)
    {
        var pingResults = new List<PingResultModel>();

        using var pingSender = new System.Net.NetworkInformation.Ping();

        // Array.Fill on the empty array does nothing, so size 0 sends no payload; otherwise every
        // payload byte is 1.
        var buffer = config.PacketSize > 0 ? new byte[config.PacketSize] : Array.Empty<byte>();
        
        Array.Fill(buffer, (byte) 1);

        for (var i = 0; i < config.PacketCount; i++)
        {
            // No wait before the first ping; the delay is where the cancellation token is
            // observed.
            if (i > 0 && config.PacketInterval > 0)
            {
                await Task.Delay(config.PacketInterval, cancellationToken);
            }
            
            var timer = System.Diagnostics.Stopwatch.StartNew();
            
            var reply = await pingSender.SendPingAsync(config.Target, config.ReplyTimeout, buffer);
            
            timer.Stop();
            
            var pingResult = new PingResultModel
            {
                Number = 1 + i,
                Reply = reply,
                Time = timer.Elapsed
            };
            
            pingResults.Add(pingResult);
            
            // Reply time and payload size appear only for successful replies; m_time is the
            // stopwatch time rounded down to whole milliseconds.
            _logger.LogDebug(
                "Ping: target={Ip}; status={Status}; time={Time}ms; m_time={MTime}ms; size={Length}bytes;",
                pingResult.Reply?.Address.ToString(),
                pingResult.Reply?.Status.ToString(),
                pingResult.Reply?.Status == IPStatus.Success ? pingResult.Reply.RoundtripTime : null,
                (int)Math.Floor(pingResult.Time.TotalMilliseconds),
                pingResult.Reply?.Status == IPStatus.Success ? pingResult.Reply.Buffer.Length : null);
        }

        return pingResults;
    }

    /// <summary>
    /// Builds the metrics in a fixed order (check, min, max, avg, loss), dropping builders that
    /// return null for empty input. Run always passes a non-empty list, since packetCount is at
    /// least 1 and a failed send throws.
    /// </summary>
    private static List<PrometheusMetric> CreateMetrics(
        string target,
        IEnumerable<PingResultModel> pingResults,
        IEnumerable<PrometheusLabel>? additionalLabels)
    {
        var metrics = new[]
            {
                CreatePingCheckMetric(target, pingResults),
                CreatePingMinTimeMetric(target, pingResults),
                CreatePingMaxTimeMetric(target, pingResults),
                CreatePingAvgTimeMetric(target, pingResults),
                CreatePingLossPercentMetric(target, pingResults),
            }
            .Where(m => m != null)
            .Select(m => m!)
            .ToList();

        if (additionalLabels is not null && additionalLabels.Any())
        {
            foreach (var metric in metrics)
            {
                foreach (var label in additionalLabels)
                {
                    metric.Labels.Add(label);
                }
            }
        }
        
        return metrics;
    }

    /// <summary>
    /// Sample is 1 if at least one reply succeeded, else 0: Success, TimedOut, TimedOut gives 1. An
    /// empty list gives 0.
    /// </summary>
    private static PrometheusMetric CreatePingCheckMetric(string targetHost, IEnumerable<PingResultModel> pingResults) =>
        new()
        {
            Name = AppConstants.MetricNames.Check,
            Sample = pingResults.Any(r => r.Reply?.Status == IPStatus.Success) ? 1 : 0,
            TimeStamp = DateTimeOffset.Now,
            Labels = new List<PrometheusLabel>
            {
                new()
                {
                    Name = LabelTarget,
                    Value = targetHost
                }
            },
        };

    private static PrometheusMetric? CreatePingLossPercentMetric(string targetHost, IEnumerable<PingResultModel> pingResults)
    {
        if (!pingResults.Any())
        {
            return null;
        }
        
        // A missing reply or any non-Success status counts as lost; 100.0 keeps the division in
        // floating point, so 1 lost of 3 gives 33.33 rather than 0.
        var pingResultsLost = pingResults.Count(r => r.Reply?.Status != IPStatus.Success);
        var pingResultsLossPercent = 100.0 * pingResultsLost / pingResults.Count();
        
        return new PrometheusMetric
        {
            Name = AppConstants.MetricNames.LossPercent,
            Sample = pingResultsLossPercent,
            TimeStamp = DateTimeOffset.Now,
            Labels = new List<PrometheusLabel>
            {
                new()
                {
                    Name = LabelTarget,
                    Value = targetHost
                }
            },
        };
    }

    private static PrometheusMetric? CreatePingMinTimeMetric(string targetHost, IEnumerable<PingResultModel> pingResults)
    {
        if (!pingResults.Any())
        {
            return null;
        }
        
        // Failed pings add their rounded-up stopwatch time instead of being skipped, so a 12 ms
        // success and a timeout measured at 1000.3 ms give min 12 and max 1001.
        var pingResultsMin = pingResults.Min(r => r.GetRoundtripTime());
        
        return new PrometheusMetric
        {
            Name = AppConstants.MetricNames.MinTime,
            Sample = pingResultsMin,
            TimeStamp = DateTimeOffset.Now,
            Labels = new List<PrometheusLabel>
            {
                new()
                {
                    Name = LabelTarget,
                    Value = targetHost
                }
            },
        };
    }

    private static PrometheusMetric? CreatePingMaxTimeMetric(string targetHost, IEnumerable<PingResultModel> pingResults)
    {
        if (!pingResults.Any())
        {
            return null;
        }
        
        var pingResultsMax = pingResults.Max(r => r.GetRoundtripTime());
        
        return new PrometheusMetric
        {
            Name = AppConstants.MetricNames.MaxTime,
            Sample = pingResultsMax,
            TimeStamp = DateTimeOffset.Now,
            Labels = new List<PrometheusLabel>
            {
                new()
                {
                    Name = LabelTarget,
                    Value = targetHost
                }
            },
        };
    }

    private static PrometheusMetric? CreatePingAvgTimeMetric(string targetHost, IEnumerable<PingResultModel> pingResults)
    {
        if (!pingResults.Any())
        {
            return null;
        }
        
        // Also counts failed pings by stopwatch time: 10, 20 and 1001 average to 343.67.
        var pingResultsAvg = pingResults.Average(r => r.GetRoundtripTime());
        
        return new PrometheusMetric
        {
            Name = AppConstants.MetricNames.AvgTime,
            Sample = pingResultsAvg,
            TimeStamp = DateTimeOffset.Now,
            Labels = new List<PrometheusLabel>
            {
                new()
                {
                    Name = LabelTarget,
                    Value = targetHost
                }
            },
        };
    }

    /// <summary>
    /// Replaces the value of the first label with the config-item name, else appends a new one; the
    /// in modifier only blocks reassigning the parameter, so the collection is still changed.
    /// </summary>
    private static void AddConfigItemLabel(long configItemId, in ICollection<PrometheusLabel> labelsToCollect)
    {
        var existingLabel = labelsToCollect.FirstOrDefault(l => l.Name == AppConstants.MetricLabels.ConfigItemLabelName);

        if (existingLabel != null)
        {
            existingLabel.Value = configItemId.ToString();
            return;
        }
        
        var label = new PrometheusLabel
        {
            Name = AppConstants.MetricLabels.ConfigItemLabelName,
            Value = configItemId.ToString()
        };
        
        labelsToCollect.Add(label);
    }
}
