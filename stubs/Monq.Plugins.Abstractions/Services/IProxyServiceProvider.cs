// Stand-in for the agent's plug-in contract (Monq.Plugins.Abstractions), which no registry here
// serves: only the members that the plug-in uses.
namespace Monq.Plugins.Abstractions.Services;

/// <summary>
/// Gives a plug-in the agent's own services, such as its loggers.
/// </summary>
public interface IProxyServiceProvider
{
    /// <summary>
    /// Returns the agent's service of type <typeparamref name="T"/>; throws when there is none.
    /// </summary>
    T GetRequiredService<T>() where T : notnull;
}
