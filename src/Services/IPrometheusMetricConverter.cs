/*
 * Declares a contract that turns a sequence of metric models into a sequence of strings.
 */
using System.Collections.Generic;
using Agent.Plugins.Icmp.Models;


namespace Agent.Plugins.Icmp.Services;

public interface IPrometheusMetricConverter
{
    IEnumerable<string> ConvertToStrings(IEnumerable<PrometheusMetric> metrics);
}
