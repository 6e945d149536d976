// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Monq.Plugins.Abstractions.Extensions;

/// <summary>
/// Reads a task's variables into a typed configuration.
/// </summary>
public static class VariablesExtensions
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    /// <summary>
    /// Keys match property names in any case, numbers may come as strings and absent keys keep
    /// the defaults of <typeparamref name="T"/>.
    /// </summary>
    public static T ToConfig<T>(this IDictionary<string, object> variables) =>
        JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(variables), SerializerOptions)!;
}
