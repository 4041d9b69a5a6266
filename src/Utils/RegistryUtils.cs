/*
 * Looks up per-application values in the Windows registry under a publisher key, trying the new
 * publisher name before the legacy one. Each lookup checks the Wow6432Node path and then the plain
 * path, first in the local machine hive and then in the current user hive, and the first value
 * found wins. The mode and version helpers build on the generic value lookup, and version strings
 * are parsed into Version objects.
 */
using Microsoft.Win32;
using System;

namespace ELVIREN.MeldaZa.BackupInstaller.Utils;

public static class RegistryUtils
{
    // support new publisher name and legacy name for backward compatibility / migration
    private static readonly string[] Publishers = new[] { NewPublisher, LegacyPublisher };
    private const string NewPublisher = "Pacific Research Group";
    private const string LegacyPublisher = "AlriVan";

    public static string GetAppMode(string appName)
    {
        foreach (var pub in Publishers)
        {
            var mode = GetAppMode(pub, appName);
            // An empty mode under the new publisher falls through to the legacy publisher.
            if (!string.IsNullOrEmpty(mode)) return mode;
        }
        return null;
    }

    public static string GetAppMode(string publisher, string appName)
    {
        return GetValue(publisher, appName, "Mode");
    }

    public static Version GetVersion(string appName)
    {
        foreach (var pub in Publishers)
        {
            var ver = GetVersion(pub, appName);
            if (ver != null) return ver;
        }
        return null;
    }

    public static Version GetVersion(string publisher, string appName)
    {
        var versionString = GetValue(publisher, appName, "Version");
        // A version that is present but unparsable yields null, so the caller moves on to the next
        // publisher.
        if (versionString != null && Version.TryParse(versionString, out Version version))
        {
            return version;
        }
        return null;
    }

    public static string GetValue(string appName, string keyName)
    {
        foreach (var pub in Publishers)
        {
            var v = GetValue(pub, appName, keyName);
            // Whitespace-only values count as absent here, unlike in GetAppMode, which skips only
            // null or empty values.
            if (!string.IsNullOrWhiteSpace(v)) return v;
        }
        return null;
    }

    public static string GetValue(string publisher, string appName, string keyName)
    {
        var possiblePaths = new[]
        {
            $@"SOFTWARE\Wow6432Node\{publisher}\{appName}",
            $@"SOFTWARE\{publisher}\{appName}"
        };

        // Check HKEY_LOCAL_MACHINE first
        foreach (var registryPath in possiblePaths)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (key == null) continue;
                var value = key.GetValue(keyName);
                // Any stored type is returned in its string form; a key that exists without this
                // value lets the search continue.
                if (value != null) return value.ToString();
            }
        }

        // Then check HKEY_CURRENT_USER
        foreach (var registryPath in possiblePaths)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                if (key == null) continue;
                var value = key.GetValue(keyName);
                if (value != null) return value.ToString();
            }
        }

        return null;
    }
}
