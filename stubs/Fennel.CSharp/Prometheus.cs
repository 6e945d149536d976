// Stand-in for the Fennel.CSharp package, which no registry here serves: only the member that the
// plug-in calls, writing one line of the Prometheus text exposition format.
using System.Globalization;

namespace Fennel.CSharp;

/// <summary>
/// Writes Prometheus samples as text lines.
/// </summary>
public static class Prometheus
{
    /// <summary>
    /// Gives <c>name{label="value",...} value timestamp</c>: the value in invariant culture, the
    /// timestamp in Unix milliseconds and the label values escaped; no braces without labels.
    /// </summary>
    public static string Metric(string name, double value, IDictionary<string, string> labels, DateTimeOffset timestamp)
    {
        var labelText = labels.Count == 0
            ? string.Empty
            : "{" + string.Join(",", labels.Select(l => $"{l.Key}=\"{EscapeLabelValue(l.Value)}\"")) + "}";

        return $"{name}{labelText} {value.ToString(CultureInfo.InvariantCulture)} {timestamp.ToUnixTimeMilliseconds()}";
    }

    private static string EscapeLabelValue(string value) =>
        value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");
}
