using System;
using System.Linq;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace WelvoTia
{
    static class Program
    {
        /// <summary>
        /// Connects the browser engine, then shows one screen saver form per screen until KillApp.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            CefRuntime.Load();
            var mainArgs = new CefMainArgs(args);
            // The engine starts its subprocesses through this program; they end here.
            int exitCode = CefRuntime.ExecuteProcess(mainArgs);
            if (exitCode != -1)
            {
                return exitCode;
            }
            // The engine runs its own message loop, because the WinForms loop runs below.
            CefRuntime.Initialize(mainArgs, new CefSettings { MultiThreadedMessageLoop = true });
            foreach (Screen screen in Screen.AllScreens)
            {
                new ScreenSaverForm(screen.Bounds, screen.Primary).Show();
            }
            Application.Run();
            CefRuntime.Shutdown();
            return 0;
        }

        /// <summary>
        /// Closes every form, so each one disposes its browser, and ends the message loop.
        /// </summary>
        public static void KillApp()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Application.ExitThread();
        }
    }
}
