// Stand-in for the Xilium.CefGlue.WindowsForms library, which no registry serves. It holds only
// the members that WelvoTia calls, and draws no page.
using System;
using System.Net.Cache;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    public class CefWebBrowser : Control
    {
        public string StartUrl { get; set; }

        public CefBrowserSettings BrowserSettings { get; set; }

        public CefBrowser Browser { get; private set; }

        public event EventHandler<LoadEndEventArgs> LoadEnd;

        /// <summary>
        /// Once the window exists, the browser is created and loads StartUrl when it is set.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Browser = new CefBrowser(this, frame => LoadEnd?.Invoke(this, new LoadEndEventArgs(frame)));
            if (!string.IsNullOrEmpty(StartUrl))
            {
                Browser.Load(StartUrl, RequestCacheLevel.Default);
            }
        }
    }

    public sealed class LoadEndEventArgs : EventArgs
    {
        internal LoadEndEventArgs(CefFrame frame)
        {
            Frame = frame;
        }

        public CefFrame Frame { get; private set; }
    }
}
