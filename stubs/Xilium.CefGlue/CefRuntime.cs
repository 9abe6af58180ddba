// Stand-in for the Xilium.CefGlue library (the Chromium Embedded Framework binding), which no
// registry serves and whose browser engine cannot run here. It holds only the members that
// WelvoTia calls: the runtime calls do what their callers need, and a browser fetches its
// address over HTTP without drawing a page.
using System;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Windows.Forms;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        public static void Load()
        {
        }

        /// <summary>
        /// Answers -1: this is the browser process, not a subprocess of the engine.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args)
        {
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings)
        {
        }

        public static void Shutdown()
        {
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public sealed class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
    }

    public enum CefState
    {
        Enabled,
    }

    public sealed class CefBrowserSettings
    {
        public CefState ApplicationCache { get; set; }

        public CefState LocalStorage { get; set; }
    }

    public sealed class CefFrame
    {
        internal CefFrame(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    public sealed class CefBrowser
    {
        private readonly Control host;
        private readonly Action<CefFrame> loadEnd;
        private string address;

        internal CefBrowser(Control host, Action<CefFrame> loadEnd)
        {
            this.host = host;
            this.loadEnd = loadEnd;
        }

        public void ReloadIgnoreCache()
        {
            Load(address, RequestCacheLevel.BypassCache);
        }

        /// <summary>
        /// Fetches the address off the UI thread, following redirects. A successful load calls
        /// loadEnd on the host's UI thread with the final address; a failed load calls nothing.
        /// </summary>
        internal void Load(string url, RequestCacheLevel cacheLevel)
        {
            address = url;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    WebRequest request = WebRequest.Create(url);
                    request.CachePolicy = new RequestCachePolicy(cacheLevel);
                    using (WebResponse response = request.GetResponse())
                    {
                        host.BeginInvoke(loadEnd, new CefFrame(response.ResponseUri.AbsoluteUri));
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
