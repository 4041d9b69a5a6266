/*
 * Runs an updater; the implementation returns true only on exit code zero.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ELVIREN.MeldaZa.BackupInstaller.Abstraction;

public interface IUpdaterService
{
    Task<bool> UpdateAsync(CancellationToken cancellationToken);
}
