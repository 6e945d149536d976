// Stands in for the monitoring agent, which is not rebuilt here: it loads the plug-in as the agent
// does, runs its task once with the variables given as one JSON object and prints the result.
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Monq.Plugins.Abstractions;
using Monq.Plugins.Abstractions.Services;

namespace Agent.Plugins.Icmp.Example;

/// <summary>
/// Plays the agent's part for one run of the plug-in's task.
/// </summary>
public static class Program
{
    /// <summary>
    /// Prints each line under "result"; a failed task prints its message to standard error and
    /// exits with 1.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        var variables = JsonSerializer.Deserialize<Dictionary<string, object>>(args[0])!;

        await using var agentServices = new ServiceCollection()
            .AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Debug))
            .BuildServiceProvider();

        try
        {
            var result = await RunTask(new PluginTaskBootstrap(), agentServices, variables, CancellationToken.None);

            foreach (var line in (IEnumerable<string>)result["result"])
            {
                Console.WriteLine(line);
            }

            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    /// <summary>
    /// Lets the plug-in register its services, hands it the agent's services through
    /// <see cref="IProxyServiceProvider"/>, resolves the task's strategy in a scope and runs it.
    /// </summary>
    public static async Task<IDictionary<string, object>> RunTask(
        IPluginTaskBootstrap bootstrap,
        IServiceProvider agentServices,
        IDictionary<string, object> variables,
        CancellationToken cancellationToken)
    {
        var pluginServices = new ServiceCollection();
        bootstrap.RegisterServiceProvider(pluginServices, new ConfigurationBuilder().Build());
        pluginServices.AddSingleton<IProxyServiceProvider>(new ProxyServiceProvider(agentServices));

        await using var provider = pluginServices.BuildServiceProvider();
        await using var scope = provider.CreateAsyncScope();
        var strategy = (IPluginTaskStrategy)scope.ServiceProvider.GetRequiredService(bootstrap.PluginTask.StrategyType);

        return await strategy.Run(variables, Array.Empty<string>(), cancellationToken);
    }
}
