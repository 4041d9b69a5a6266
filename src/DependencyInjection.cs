/*
 * Registers the installer's services: a transient info provider, a typed HTTP client for the
 * installation service with a base address from configuration, a singleton updater whose URL comes
 * from the registry or configuration, and the hosted worker.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.MeldaZa.BackupInstaller.Services;
using System;
using System.Net.Http;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using ELVIREN.MeldaZa.BackupInstaller.Utils;

namespace ELVIREN.MeldaZa.BackupInstaller;

public static class DependencyInjection
{
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        services.AddTransient<IInstallationInfoProvider, InstallationInfoProvider>();

        services.AddHttpClient<IInstallationService, InstallationService>((serviceProvider, client) =>
        {
            var configuration = serviceProvider.GetRequiredService<IConfiguration>();
            var baseUrl = configuration["Api:BaseURL"];
            if (!string.IsNullOrWhiteSpace(baseUrl))
            {
                client.BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/");
            }
        });

        services.AddSingleton<IUpdaterService>(sp =>
        {
            var config = sp.GetRequiredService<IConfiguration>();
            var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<UpdaterService>>();
            var configUrl = config["Configs:MeldaZa"];
            // The registry value takes precedence over configuration, and because this is a
            // singleton factory it is read only once, on first resolution.
            var appUrl = RegistryUtils.GetValue("AlriVanInstaller", "MeldaZaUpdater") ?? configUrl;

            return new UpdaterService("MeldaZa", appUrl, logger);
        });

        services.AddHostedService<Workers.InstallerWorker>();

        return services;
    }
}
