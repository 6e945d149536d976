using Agent.Plugins.Icmp.Models;
using Fennel.CSharp;

namespace Agent.Plugins.Icmp.Services.Implementation;

/// <summary>
/// Turns each metric into one Prometheus text line, in the same order as the input.
/// </summary>
public class PrometheusMetricConverter : IPrometheusMetricConverter
{
    public IEnumerable<string> ConvertToStrings(IEnumerable<PrometheusMetric> metrics)
    {
        var result = new List<string>();
        
        foreach (var metric in metrics)
        {
            var str = ConvertMetric(metric);
            result.Add(str);
        }

        return result;
    }
    
    private static string ConvertMetric(PrometheusMetric metric)
    {
        // ToDictionary throws on a duplicate label name, for example a custom field named
        // "Target".
        return Prometheus.Metric(metric.Name, metric.Sample, metric.Labels.ToDictionary(l => l.Name, l => l.Value), metric.TimeStamp);
    }
}
