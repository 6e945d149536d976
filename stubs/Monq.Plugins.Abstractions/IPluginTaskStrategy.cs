// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
namespace Monq.Plugins.Abstractions;

/// <summary>
/// Runs one task of a plug-in with the task's variables and returns its results by key.
/// </summary>
public interface IPluginTaskStrategy
{
    Task<IDictionary<string, object>> Run(IDictionary<string, object> variables, IEnumerable<string> securedVariables, CancellationToken cancellationToken);
}
