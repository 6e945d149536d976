// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
namespace Monq.Plugins.Abstractions.Exceptions;

/// <summary>
/// Thrown when a task's variables do not make a valid configuration.
/// </summary>
public class PluginNotConfiguredException : Exception
{
    public PluginNotConfiguredException(string message) : base(message)
    {
    }
}
