// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Monq.Plugins.Abstractions.Models;

namespace Monq.Plugins.Abstractions;

/// <summary>
/// The entry point that the agent creates for a plug-in.
/// </summary>
public interface IPluginTaskBootstrap
{
    /// <summary>
    /// The task that the plug-in serves; the agent resolves its strategy by the type given here.
    /// </summary>
    PluginTask PluginTask { get; }

    /// <summary>
    /// Registers the plug-in's services in the collection that the agent hands in.
    /// </summary>
    void RegisterServiceProvider(IServiceCollection services, IConfiguration configuration);
}
