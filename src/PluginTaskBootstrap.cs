/*
 * Registers the ICMP ping task with the plugin host: it gives the task's name and command, points
 * the host at PluginTaskStrategy as the handler type, and adds that strategy and its metric
 * converter to dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Agent.Plugins.Icmp.Services;
using Agent.Plugins.Icmp.Services.Implementation;
using Monq.Plugins.Abstractions;
using Monq.Plugins.Abstractions.Models;

namespace Agent.Plugins.Icmp;

public class PluginTaskBootstrap : IPluginTaskBootstrap
{
    private const string Name = "Icmp";
    private const string Command = "icmp";

    /// <summary>
    /// Each read of this property builds a new PluginTask value.
    /// </summary>
    public PluginTask PluginTask => new(
        Name,
        Command,
        typeof(PluginTaskStrategy));

    /// <summary>
    /// Метод регистрирует интерфейс иили класс обработки задачи плагина
    /// </summary>
    /// <param name="services">Коллекция сервисов</param>
    /// <param name="configuration">Конфигурация агента</param>
    public void RegisterServiceProvider(IServiceCollection services, IConfiguration configuration) =>
        services
            .AddTransient<PluginTaskStrategy>()
            .AddScoped<IPrometheusMetricConverter, PrometheusMetricConverter>();

}
