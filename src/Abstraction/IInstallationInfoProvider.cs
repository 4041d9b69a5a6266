/*
 * Supplies the InstallationInfo snapshot that each worker cycle reports.
 */
using ELVIREN.MeldaZa.BackupInstaller.Models;

namespace ELVIREN.MeldaZa.BackupInstaller.Abstraction;

public interface IInstallationInfoProvider
{
    InstallationInfo GetInstallationInfo();
}
