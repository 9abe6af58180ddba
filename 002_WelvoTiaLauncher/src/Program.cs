using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace WelvoTiaLauncher
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Relative "WelvoTia.exe" below resolves against the current directory, so
                // it is set to the launcher's own folder first.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                var argumentsList = args.ToList();
                // The keyword is matched case-sensitively and only as the last argument. With no
                // arguments the index is -1, so this throws, the outer catch swallows it, and
                // nothing starts.
                if ("kill".Equals(argumentsList[argumentsList.Count - 1]))
                {
                    KillApp();
                }
                else if ("restart".Equals(argumentsList[argumentsList.Count - 1]))
                {
                    argumentsList.RemoveAt(argumentsList.Count - 1);
                    RestartApp(argumentsList.ToArray());
                }
                else
                {
                    Process.Start("WelvoTia.exe", string.Join(" ", args));
                }
            }
            catch
            {
            }
        }

        public static void KillApp()
        {
            try
            {
                foreach (var process in Process.GetProcessesByName("WelvoTia"))
                {
                    // Each kill has its own catch so a copy that fails or has already exited does
                    // not stop the others.
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        public static void RestartApp(string[] arguments)
        {
            try
            {
                // The snapshot is taken before the new copy starts, so only older copies are
                // killed.
                var oldProcesses = Process.GetProcessesByName("WelvoTia");
                Process.Start("WelvoTia.exe", string.Join(" ", arguments));
                // Gives the new copy two seconds to start before the old ones are killed.
                Thread.Sleep(2000);
                foreach (var process in oldProcesses)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }
}
