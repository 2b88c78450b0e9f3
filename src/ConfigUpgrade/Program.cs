/*
 * Console entry point that creates or upgrades the configuration file in the running executable's
 * directory, printing any exception.
 */
using System;
using System.Reflection;
using System.IO;
using Gradient.TEO.Offline.TestPlayer.ConfigUpgrade;


namespace ConfigUpgrade
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                string CurrAssemPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                Console.WriteLine("OTP - Config upgrade tool");
                Console.WriteLine("Application path: " + CurrAssemPath);

                // Passes the directory, not the assembly path, because LoadFromFile combines it
                // with the file name.
                AppConfig.LoadFromFile(Path.GetDirectoryName(CurrAssemPath));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
