using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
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
                // arguments there is no last argument, so WelvoTia starts with none.
                if ("kill".Equals(argumentsList.LastOrDefault()))
                {
                    KillApp();
                }
                else if ("restart".Equals(argumentsList.LastOrDefault()))
                {
                    argumentsList.RemoveAt(argumentsList.Count - 1);
                    RestartApp(argumentsList.ToArray());
                }
                else
                {
                    Process.Start("WelvoTia.exe", JoinArguments(args));
                }
            }
            catch (Exception Error)
            {
                Console.Error.WriteLine(Error.Message);
                Environment.ExitCode = 1;
            }
        }

        public static void KillApp()
        {
            try
            {
                foreach (var process in GetWelvoTiaProcesses())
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

        /// <summary>
        /// The running WelvoTia copies. Under Mono each copy bears the runtime's name, so there a
        /// copy is the mono process whose program is WelvoTia.exe.
        /// </summary>
        private static Process[] GetWelvoTiaProcesses()
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return Process.GetProcessesByName("WelvoTia");
            }
            return Process.GetProcesses().Where(process =>
            {
                try
                {
                    var commandLine = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    return Path.GetFileName(commandLine[0]).StartsWith("mono")
                        && Path.GetFileName(commandLine.Skip(1).FirstOrDefault(argument => !argument.StartsWith("-"))) == "WelvoTia.exe";
                }
                catch
                {
                    return false;
                }
            }).ToArray();
        }

        public static void RestartApp(string[] arguments)
        {
            try
            {
                // The snapshot is taken before the new copy starts, so only older copies are
                // killed.
                var oldProcesses = GetWelvoTiaProcesses();
                Process.Start("WelvoTia.exe", JoinArguments(arguments));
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
            catch (Exception Error)
            {
                Console.Error.WriteLine(Error.Message);
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Joins the arguments into one command line. Each one is quoted, with its quotes and the
        /// backslashes before them escaped, so that WelvoTia gets an argument with spaces whole.
        /// </summary>
        private static string JoinArguments(string[] arguments)
        {
            return string.Join(" ", arguments.Select(argument =>
                "\"" + Regex.Replace(Regex.Replace(argument, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\""));
        }
    }
}
