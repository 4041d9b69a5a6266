/*
 * Runs a generic host whose content root is the executable's folder, so its configuration files
 * load from there whatever the working directory is.
 */
using System;
using Microsoft.Extensions.Hosting;

namespace ELVIREN.MeldaZa.BackupInstaller;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.CreateDefaultBuilder(args)
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices(services => services.AddApplicationServices())
            .Build()
            .Run();
    }
}
