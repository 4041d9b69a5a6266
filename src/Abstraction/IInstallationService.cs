/*
 * Reports an installation to the API; true means the server accepted it, false a refusal.
 */
using System.Threading;
using System.Threading.Tasks;
using ELVIREN.MeldaZa.BackupInstaller.Models;

namespace ELVIREN.MeldaZa.BackupInstaller.Abstraction;

public interface IInstallationService
{
    Task<bool> RegisterInstallationAsync(InstallationInfo info, CancellationToken cancellationToken);
}
