/*
 * Downloads an updater from a fixed URL into a per-application temp folder, runs it, waits for it
 * to exit and reports success only for exit code 0. A blank URL is logged and returns false
 * without any download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using Microsoft.Extensions.Logging;

namespace ELVIREN.MeldaZa.BackupInstaller.Services;

public class UpdaterService : IUpdaterService
{
    private readonly string _appName;
    private readonly string _appUrl;
    private readonly ILogger<UpdaterService> _logger;

    public UpdaterService(string appName, string appUrl, ILogger<UpdaterService> logger)
    {
        _appName = appName;
        _appUrl = appUrl;
        _logger = logger;
    }

    public async Task<bool> UpdateAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_appUrl))
        {
            _logger.LogWarning("No updater URL for {AppName}", _appName);
            return false;
        }

        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), _appName)).FullName;
        // The file keeps the name of the URL's last path segment, e.g. a path ending in
        // /setup/Tool.exe saves Tool.exe in that folder.
        var file = Path.Combine(folder, Path.GetFileName(new Uri(_appUrl).LocalPath));
        using (var client = new WebClient())
        {
            await client.DownloadFileTaskAsync(_appUrl, file);
        }

        using (var process = Process.Start(file))
        {
            // WaitForExit blocks the calling thread for the whole run.
            process.WaitForExit();
            _logger.LogInformation("{AppName} updater exited with code {ExitCode}", _appName, process.ExitCode);
            return process.ExitCode == 0;
        }
    }
}
