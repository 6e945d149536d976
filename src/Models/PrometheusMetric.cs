/*
 * One named sample with timestamp and labels, later turned into a Prometheus text line.
 */
namespace Agent.Plugins.Icmp.Models;

public class PrometheusMetric
{
    public required string Name { get; set; }
    
    public double Sample { get; set; }
    
    public DateTimeOffset TimeStamp { get; set; }
    
    public ICollection<PrometheusLabel> Labels { get; set; } = new List<PrometheusLabel>();
}
