/*
 * A name and value attached to a metric as a label.
 */
namespace Agent.Plugins.Icmp.Models;

public class PrometheusLabel
{
    public required string Name { get; set; }

    public required string Value { get; set; }
}
