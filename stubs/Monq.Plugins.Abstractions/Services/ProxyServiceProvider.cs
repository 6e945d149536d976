// Stand-in for the agent's side of the plug-in contract (Monq.Plugins.Abstractions), which no
// registry here serves: the agent hands this to the plug-in over its own service provider.
using Microsoft.Extensions.DependencyInjection;

namespace Monq.Plugins.Abstractions.Services;

/// <summary>
/// Serves the agent's services to a plug-in from the agent's own provider.
/// </summary>
public class ProxyServiceProvider : IProxyServiceProvider
{
    private readonly IServiceProvider _agentServices;

    public ProxyServiceProvider(IServiceProvider agentServices)
    {
        _agentServices = agentServices;
    }

    public T GetRequiredService<T>() where T : notnull => _agentServices.GetRequiredService<T>();
}
