/*
 * Machine and product facts that the worker logs and posts as JSON; a null Version makes the
 * worker run the updater.
 */
namespace ELVIREN.MeldaZa.BackupInstaller.Models;

public class InstallationInfo
{
    public string MacId { get; set; }
    public string MachineName { get; set; }
    public string Version { get; set; }
    public string Mode { get; set; }
    public string BigId { get; set; }
    public string Application { get; set; }
}
