/*
 * Gives every test a new temporary working folder and restores the two WelvoTia registry settings
 * it may change. It also provides helpers to read and write those settings, to poll a condition,
 * and to serve HTTP on a free local port. The assembly attribute turns off parallel runs, since
 * tests share the current directory, the registry key and the single UI thread of
 * ScreenSaverTests.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelvoTia.Tests
{
    /// <summary>
    /// Each test runs in a working directory of its own, and gets back the settings it changes.
    /// </summary>
    public abstract class WelvoTiaTest : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Saved before any test changes them. A null means the value was absent, so Set deletes it
        /// again in Dispose.
        /// </summary>
        readonly object oldUrl, oldLogo;

        protected WelvoTiaTest()
        {
            oldUrl = Get("UrlToLoad");
            oldLogo = Get("CustomLogo");
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
        }

        public virtual void Dispose()
        {
            // Leaves the folder first, so the process no longer works inside the folder being
            // deleted.
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(Folder, true);
            Set("UrlToLoad", oldUrl);
            Set("CustomLogo", oldLogo);
        }

        /// <summary>
        /// Reads a value under HKCU\SOFTWARE\WelvoTia. Each call opens the key anew, since under
        /// Mono a key that the program closes is closed for every holder.
        /// </summary>
        protected static object Get(string name)
        {
            // CreateSubKey creates the key when it is missing, so reading works on a fresh
            // profile, where an absent value gives null.
            using (var key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelvoTia"))
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// Sets a value under HKCU\SOFTWARE\WelvoTia; null deletes it.
        /// </summary>
        protected static void Set(string name, object value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelvoTia"))
            {
                if (value == null)
                {
                    // Passing false means a value that is already absent is ignored instead of
                    // throwing.
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        protected static void Wait(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // The condition is checked before the deadline, so a condition that is already true
            // passes at once. Otherwise it is polled every 50 ms, and the test fails once the
            // deadline passes.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 that records each request as "METHOD /path".
    /// </summary>
    public sealed class Server : IDisposable
    {
        public readonly string Url;
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        readonly HttpListener listener = new HttpListener();

        public Server(Action<HttpListenerContext> handler)
        {
            // Port 0 makes the system pick a free port, which is released at once so HttpListener
            // can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                // Close stops the listener, and the blocked GetContext throws into the catch. The
                // loop then sees IsListening false and ends the thread.
                while (listener.IsListening)
                {
                    try
                    {
                        var context = listener.GetContext();
                        // The request is recorded before the handler runs, so Count includes it
                        // even if the handler throws.
                        Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                        handler(context);
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public int Count(string request)
        {
            return Requests.Count(r => r == request);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
