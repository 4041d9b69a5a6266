/*
 * Runs hourly until the host stops: each cycle reads the installation info, logs and posts it, and
 * runs the updater when no version was found. Errors in a cycle are logged and the loop carries on
 * to the next one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace ELVIREN.MeldaZa.BackupInstaller.Workers;

public class InstallerWorker : BackgroundService
{
    private readonly ILogger<InstallerWorker> _logger;
    private readonly IInstallationInfoProvider _infoProvider;
    private readonly IInstallationService _installationService;
    private readonly IUpdaterService _updaterService;

    public InstallerWorker(ILogger<InstallerWorker> logger, IInstallationInfoProvider infoProvider,
        IInstallationService installationService, IUpdaterService updaterService)
    {
        _logger = logger;
        _infoProvider = infoProvider;
        _installationService = installationService;
        _updaterService = updaterService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var info = _infoProvider.GetInstallationInfo();
                _logger.LogInformation("Installation: {Info}", JsonConvert.SerializeObject(info));

                var registered = await _installationService.RegisterInstallationAsync(info, stoppingToken);
                _logger.LogInformation("API accepted the installation: {Registered}", registered);

                // Only null counts as not installed; an empty Version string skips the updater,
                // and the updater's result is not checked.
                if (info.Version == null)
                {
                    _logger.LogInformation("MeldaZa is not installed; running its updater");
                    await _updaterService.UpdateAsync(stoppingToken);
                }
            }
            catch (Exception ex)
            {
                // Cancellation raised inside the cycle also lands here and is logged as a failure.
                _logger.LogError(ex, "Installer cycle failed");
            }

            // Outside the try, so once stoppingToken is cancelled this delay throws and ends
            // ExecuteAsync.
            await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
        }
    }
}
