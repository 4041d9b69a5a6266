/*
 * Settings-file values; the tests expect AccountID to become BigId and ApplicationName to become
 * Application.
 */
namespace ELVIREN.MeldaZa.BackupInstaller.Models;

public class AlriVanSettings
{
    public string AccountID { get; set; }
    public string ApplicationName { get; set; }
}
