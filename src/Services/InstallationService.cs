/*
 * Posts an InstallationInfo as UTF-8 JSON to the API and turns the HTTP status into a bool, so a
 * refusal returns false while transport errors still throw.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using ELVIREN.MeldaZa.BackupInstaller.Models;
using Newtonsoft.Json;

namespace ELVIREN.MeldaZa.BackupInstaller.Services;

public class InstallationService : IInstallationService
{
    private readonly HttpClient _httpClient;

    public InstallationService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<bool> RegisterInstallationAsync(InstallationInfo info, CancellationToken cancellationToken)
    {
        var content = new StringContent(JsonConvert.SerializeObject(info), Encoding.UTF8, "application/json");
        // The path is relative, so it resolves against the client's BaseAddress; a base without a
        // trailing slash would lose its last segment.
        using (var response = await _httpClient.PostAsync("api/installations", content, cancellationToken))
        {
            return response.IsSuccessStatusCode;
        }
    }
}
