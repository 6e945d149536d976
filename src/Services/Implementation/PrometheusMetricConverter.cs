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
            result.Add(ConvertMetric(metric));
        }

        return result;
    }
    
    private static string ConvertMetric(PrometheusMetric metric)
    {
        // On a duplicate label name the first one is kept, so a custom field named "Target" does not
        // replace the built-in label.
        return Prometheus.Metric(metric.Name, metric.Sample, metric.Labels.DistinctBy(l => l.Name).ToDictionary(l => l.Name, l => l.Value), metric.TimeStamp);
    }
}
