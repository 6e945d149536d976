// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
namespace Monq.Plugins.Abstractions.Models;

/// <summary>
/// Describes a plug-in task: its name, the command that calls it and the type of the strategy that
/// the agent resolves to run it.
/// </summary>
public record PluginTask(string Name, string Command, Type StrategyType);
