/*
 * Runs the WelvoTiaLauncher assembly's entry point inside the test process, then finds which
 * WelvoTia.exe copies it left running by reading command lines under /proc. Each test launches and
 * then polls with Wait for the expected set of copies. Dispose kills whatever copies remain and
 * waits until none is listed, so the next test starts from zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WelvoTia.Tests
{
    public class LauncherTests : WelvoTiaTest
    {
        public override void Dispose()
        {
            foreach (var id in Running().Keys)
            {
                Process.GetProcessById(id).Kill();
            }
            Wait(() => Running().Count == 0);
            base.Dispose();
        }

        /// <summary>
        /// The entry point runs synchronously on the calling thread, so a test goes on only once
        /// the launcher's Main returns; the restart test times that return.
        /// </summary>
        static void Launch(params string[] args)
        {
            Assembly.Load("WelvoTiaLauncher").EntryPoint.Invoke(null, new object[] { args });
        }

        /// <summary>
        /// The running WelvoTia.exe copies by process id, each with its command line, whose
        /// arguments are split by '\0'. Under Mono each one bears the runtime's name, so they are
        /// found by their command line.
        /// </summary>
        static Dictionary<int, string> Running()
        {
            var running = new Dictionary<int, string>();
            foreach (var folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    var commandLine = File.ReadAllText(folder + "/cmdline");
                    // Every argument in cmdline, the last one included, ends in '\0', so this
                    // matches a copy with or without arguments. TrimEnd then drops the final
                    // terminator, so a copy with no arguments ends in "WelvoTia.exe".
                    if (commandLine.Contains("WelvoTia.exe\0"))
                    {
                        running[int.Parse(Path.GetFileName(folder))] = commandLine.TrimEnd('\0');
                    }
                }
                catch (Exception)
                {
                }
            }
            return running;
        }

        [Fact]
        public void StartRunsWelvoTiaWithTheArguments()
        {
            Launch("first", "C:\\My Folder\\", "say \"hi\"");
            // The spaces, the trailing backslash and the quotes must each arrive unchanged inside
            // a single argument.
            Wait(() => Running().Values.Any(c => c.EndsWith("WelvoTia.exe\0first\0C:\\My Folder\\\0say \"hi\"")));
        }

        [Fact]
        public void NoArgumentsStartsWelvoTia()
        {
            Launch();
            Wait(() => Running().Values.Any(c => c.EndsWith("WelvoTia.exe")));
        }

        [Fact]
        public void KillEndsEveryCopy()
        {
            Launch();
            Launch();
            Wait(() => Running().Count == 2);
            Launch("kill");
            Wait(() => Running().Count == 0);
        }

        [Fact]
        public void RestartStartsANewCopyAndKillsTheOldOnesTwoSecondsLater()
        {
            Launch("old");
            Wait(() => Running().Count == 1);
            var watch = Stopwatch.StartNew();
            Launch("new one", "restart");
            // Launch itself returns only after at least two seconds; after that, the copy started
            // with "old" must be gone and "new one" must remain as a single argument.
            Assert.True(watch.ElapsedMilliseconds >= 2000);
            Wait(() =>
            {
                var running = Running().Values.ToList();
                return running.Count == 1 && running[0].EndsWith("WelvoTia.exe\0new one");
            });
        }
    }
}
