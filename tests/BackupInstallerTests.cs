/*
 * Integration tests that drive the real service registrations against the machine's registry, a
 * settings file and a local HttpListener. Serve records each request's path plus body in _requests
 * and answers with a compiled stub executable, so the updater downloads and runs something real;
 * Dispose clears the listener, settings file and registry keys after every test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using ELVIREN.MeldaZa.BackupInstaller.Utils;
using Microsoft.CSharp;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Xunit;

namespace ELVIREN.MeldaZa.BackupInstaller.Tests;

public class BackupInstallerTests : IDisposable
{
    /// <summary>
    /// New is the newer publisher key and AlriVan the legacy one; App is the product key under New.
    /// </summary>
    private const string Url = "http://127.0.0.1:5089/", New = "Pacific Research Group", App = @"SOFTWARE\" + New + @"\MeldaZa", Settings = "/usr/share/AlriVan/settings.json";
    private readonly ConcurrentQueue<string> _requests = new();
    private HttpListener _listener;

    public void Dispose()
    {
        _listener?.Close();
        // DeleteSubKeyTree with false tolerates absent keys, so cleanup works whichever keys a
        // test created, in both hives and the Wow6432Node view.
        File.Delete(Settings);
        foreach (var hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            foreach (var key in new[] { New, "AlriVan", @"Wow6432Node\AlriVan" })
                hive.DeleteSubKeyTree(@"SOFTWARE\" + key, false);
    }

    private static void Set(RegistryKey hive, string path, string name, object value)
    {
        using (var key = hive.CreateSubKey(path)) key.SetValue(name, value);
    }

    /// <summary>
    /// Each call builds a new container, so nothing resolved earlier carries over the registry
    /// changes a test makes; the optional updater URL fills Configs:MeldaZa.
    /// </summary>
    private static IServiceProvider Services(string updaterUrl = null) => new ServiceCollection()
        .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(
            new Dictionary<string, string> { ["Api:BaseURL"] = Url, ["Configs:MeldaZa"] = updaterUrl }).Build())
        .AddLogging().AddApplicationServices().BuildServiceProvider();

    // Answers every request with the status and a program that exits with 3 when its file name starts with "f", else 0.
    private void Serve(int status)
    {
        var exe = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true },
            "class P { static int Main() { return System.AppDomain.CurrentDomain.FriendlyName[0] == 'f' ? 3 : 0; } }").PathToAssembly;
        // The bytes are kept in memory so the compiled file can be deleted straight away.
        var payload = File.ReadAllBytes(exe);
        File.Delete(exe);
        _listener = new HttpListener();
        _listener.Prefixes.Add(Url);
        _listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                // Path and body are joined into one string, e.g. /api/installations followed by
                // the posted JSON.
                _requests.Enqueue(context.Request.Url.AbsolutePath + new StreamReader(context.Request.InputStream).ReadToEnd());
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(payload, 0, payload.Length);
                context.Response.Close();
            }
        });
    }

    private static Task<bool> Update(string configUrl) => Services(configUrl).GetService<IUpdaterService>().UpdateAsync(default);

    [Fact]
    public async Task Cycle_ReportsTheInstallationAndRunsTheUpdaterWhenMeldaZaIsMissing()
    {
        Serve(200);
        // With no Version in the registry the worker is expected to post the installation, then
        // download the updater from the config URL.
        var worker = Services(Url + "MeldaZaUpdater.exe").GetService<IHostedService>();
        await worker.StartAsync(default);
        // Polls up to 300 × 100 ms, about 30 seconds, until both requests have arrived.
        for (var i = 0; i < 300 && _requests.Count < 2; i++) await Task.Delay(100);
        await worker.StopAsync(default);
        Assert.Matches("^/api/installations{\"MacId\":\"\\w+\",\"MachineName\":\"" + Environment.MachineName, _requests.First());
        Assert.Equal("/MeldaZaUpdater.exe", _requests.Last());
    }

    [Fact]
    public void InfoProvider_ReadsRegistryAndSettingsAndLeavesEmptyStringsWithoutThem()
    {
        Set(Registry.LocalMachine, App, "Version", "2.5.1");
        Set(Registry.LocalMachine, App, "Mode", "Server");
        Directory.CreateDirectory("/usr/share/AlriVan");
        // Cases: valid JSON, malformed JSON, a literal null and a missing file; the last three
        // expect empty BigId and Application, leaving the trailing " ".
        foreach (var (json, expected) in new[] { ("{'AccountID':'A','ApplicationName':'B'}", "A B"), ("{x", " "), ("null", " "), (null, " ") })
        {
            if (json == null) File.Delete(Settings);
            else File.WriteAllText(Settings, json);
            var info = Services().GetService<IInstallationInfoProvider>().GetInstallationInfo();
            Assert.Equal("2.5.1 Server " + expected, $"{info.Version} {info.Mode} {info.BigId} {info.Application}");
        }
    }

    [Fact]
    public void Registry_LooksUpWow6432NodeThenNativeThenCurrentUserAndNewPublisherBeforeLegacy()
    {
        Set(Registry.CurrentUser, App, "Mode", "user");
        // Only the current-user value exists, so that hive is the fallback.
        Assert.Equal("user", RegistryUtils.GetValue(New, "MeldaZa", "Mode"));
        Set(Registry.LocalMachine, App, "Mode", "");
        // LocalMachine now wins over CurrentUser, and an empty string still counts as found.
        Assert.Equal("", RegistryUtils.GetValue(New, "MeldaZa", "Mode"));
        Set(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\AlriVan\MeldaZa", "Mode", 7);
        Set(Registry.LocalMachine, @"SOFTWARE\AlriVan\MeldaZa", "Mode", "native");
        // The Wow6432Node value beats the native one, and the DWORD 7 comes back as the string
        // "7".
        Assert.Equal("7", RegistryUtils.GetValue("AlriVan", "MeldaZa", "Mode"));
        Set(Registry.LocalMachine, App, "Version", "bad");
        Set(Registry.LocalMachine, App, "Url", "new");
        Set(Registry.CurrentUser, @"SOFTWARE\AlriVan\MeldaZa", "Version", "1.2.3");
        Set(Registry.CurrentUser, @"SOFTWARE\AlriVan\MeldaZa", "Url", "legacy");
        // The one-argument forms check New before the legacy publisher: "new" wins for Url, while
        // the invalid "bad" version and the empty mode give way to legacy 1.2.3 and 7.
        Assert.Equal("1.2.3 7 new", $"{RegistryUtils.GetVersion("MeldaZa")} {RegistryUtils.GetAppMode("MeldaZa")} {RegistryUtils.GetValue("MeldaZa", "Url")}");
    }

    [Fact]
    public async Task InstallationService_ReturnsFalseWhenTheApiRefuses()
    {
        Serve(500);
        // A 500 reply must give false rather than throw.
        Assert.False(await Services().GetService<IInstallationService>().RegisterInstallationAsync(new Models.InstallationInfo(), default));
    }

    [Fact]
    public async Task Updater_TakesTheRegistryUrlOverConfigSkipsBlankOnesAndReportsTheExitCode()
    {
        Serve(200);
        Set(Registry.LocalMachine, @"SOFTWARE\" + New + @"\AlriVanInstaller", "MeldaZaUpdater", " ");
        Set(Registry.LocalMachine, @"SOFTWARE\AlriVan\AlriVanInstaller", "MeldaZaUpdater", "");
        // Both registry values are blank, so the config URL is used; a blank config gives false
        // without any request.
        Assert.False(await Update(" "));
        Assert.True(await Update(Url + "config.exe"));
        // The stub exits with 3 for fail.exe, so a nonzero exit gives false.
        Assert.False(await Update(Url + "fail.exe"));
        Set(Registry.LocalMachine, @"SOFTWARE\AlriVan\AlriVanInstaller", "MeldaZaUpdater", Url + "registry.exe");
        // A legacy registry URL now takes precedence over the config URL.
        Assert.True(await Update(Url + "config.exe"));
        // Exactly three downloads: the blank URL never reached the server.
        Assert.Equal(new[] { "/config.exe", "/fail.exe", "/registry.exe" }, _requests);
    }
}
