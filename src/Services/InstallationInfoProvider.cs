/*
 * Builds a description of this installation from the machine name, a network adapter address, the
 * app's version and mode from the registry, and the account and application names from a shared
 * settings file under common application data. Registry lookups go through RegistryUtils, which
 * tries both publisher keys. A missing or unreadable settings file leaves those two fields as
 * empty strings rather than failing.
 */
using System;
using System.Net.NetworkInformation;
using ELVIREN.MeldaZa.BackupInstaller.Utils;
using ELVIREN.MeldaZa.BackupInstaller.Abstraction;
using ELVIREN.MeldaZa.BackupInstaller.Models;
using System.IO;
using Newtonsoft.Json;

namespace ELVIREN.MeldaZa.BackupInstaller.Services
{
    public class InstallationInfoProvider : IInstallationInfoProvider
    {
        public InstallationInfo GetInstallationInfo()
        {
            var macId = GetMACAddress();
            var machineName = Environment.MachineName;

            var version = RegistryUtils.GetVersion("MeldaZa")?.ToString();
            var mode = RegistryUtils.GetAppMode("MeldaZa");

            var settingsPath = Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                 "AlriVan",
                "settings.json");

            var info = new InstallationInfo
            {
                MacId = macId,
                MachineName = machineName,
                Version = version,
                Mode = mode,
                BigId = "",
                Application = ""
            };

            if (!File.Exists(settingsPath))
                return info;

            // Any read or JSON error is swallowed, so BigId and Application keep their empty
            // defaults.
            try
            {
                var json = File.ReadAllText(settingsPath);
                var settings = JsonConvert.DeserializeObject<AlriVanSettings>(json);

                info.BigId = settings?.AccountID ?? "";
                info.Application = settings?.ApplicationName ?? "";
            }
            catch
            {
            }
            return info;
        }

        /// <summary>
        /// Returns the address of the first adapter whose physical address formats to a non-empty
        /// string, or an empty string if none does; enumeration order decides which adapter wins.
        /// </summary>
        public static string GetMACAddress()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            string sMacAddress = string.Empty;

            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress != string.Empty)
                    continue;

                IPInterfaceProperties properties = adapter.GetIPProperties();

                sMacAddress = adapter.GetPhysicalAddress().ToString();
            }
            return sMacAddress;
        }
    }
}
