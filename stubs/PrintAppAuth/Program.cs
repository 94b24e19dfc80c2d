// Stand-in for PrintAppAuth.exe, the elevated helper that writes PrintApp's settings, boot start
// and URL protocol into the Windows registry: it records each request in the appSettings of
// PrintApp.exe.config beside it instead. Exit code 1 on success, 0 for an unknown command.
using System;
using System.Configuration;
using System.IO;

namespace PrintAppAuth
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            string key, value;
            if (args.Length == 0)
            {
                key = "souci";
                value = "1";
            }
            else if (args.Length == 1 && args[0] == "seturl")
            {
                key = "seturl";
                value = "1";
            }
            else if (args.Length == 2 && args[0] == "PowerBoot")
            {
                key = "PowerBoot";
                value = args[1];
            }
            else if (args.Length == 3 && args[0] == "config")
            {
                key = args[1];
                value = args[2];
            }
            else
            {
                return 0;
            }
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrintApp.exe.config");
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save();
            return 1;
        }
    }
}
