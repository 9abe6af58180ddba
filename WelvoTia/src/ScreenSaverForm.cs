/*
 * Runs a full-screen screensaver window in which a Chromium browser sits under a black cover panel
 * with a bouncing logo, and a transparent text area on top of both catches input. The constructor
 * sizes the form to the given bounds and takes the start URL from the current user's registry. The
 * logo comes from a local file, or from a URL whose download is cached in a relative "custom"
 * folder. On Load, one timer moves the logo every two seconds and another reloads the browser
 * every thirty seconds while the slides have not appeared. A LoadEnd for a URL containing
 * "index.htm" stops both timers and fades the cover out, and mouse or key input ends the app
 * through Quit.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;
using System.Net.NetworkInformation;

namespace WelvoTia
{
    public partial class ScreenSaverForm : Form
    {
        /// <summary>
        /// Shared by moveTimer_Tick, which draws fresh logo coordinates from it on each tick.
        /// </summary>
        Random rand = new Random();
        Timer moveTimer = new Timer();
        Timer autoFixTimer = new Timer();
        /// <summary>
        /// Stays Point.Empty until the first MouseMove, so that first event only records a baseline
        /// and never quits.
        /// </summary>
        private Point mouseLocation;
        /// <summary>
        /// Set once the slide page has loaded; autoFixTimer_Tick stops reloading after that.
        /// </summary>
        private bool slideShown;
        /// <summary>
        /// Static, so every form in the process shares it and the HEAD request runs only while it
        /// is still null. If no date could be parsed, or the request threw, it stays null and the
        /// next form retries.
        /// </summary>
        private static DateTime? customLogoLastModified = null;
        /// <summary>
        /// When true, the form keeps its designer size and stays out of TopMost, and mouse movement
        /// or clicks do not quit; keys still call Quit, which then returns before killing the app.
        /// </summary>
        private bool isDebug = false;

        public ScreenSaverForm(Rectangle Bounds, bool createAliveTimer)
        {
            InitializeComponent();
            // Runs after InitializeComponent because it replaces the logo image the designer
            // assigned.
            CustomizeUI();
            if (!isDebug)
            {
                this.Bounds = Bounds;
            }

            browser.BrowserSettings = new CefBrowserSettings()
            {
                ApplicationCache = CefState.Enabled,
                LocalStorage = CefState.Enabled,
            };
            
            // A non-empty registry UrlToLoad always wins; otherwise, outside debug mode, the
            // designer's empty StartUrl is kept.
            string urlToLoad = GetUrlToLoad();
            if (!string.IsNullOrEmpty(urlToLoad))
            {
                browser.StartUrl = urlToLoad;
            }
            else if (isDebug)
            {
                browser.StartUrl = "https://slides.example/screensaver";
            }
        }


        private void CustomizeUI()
        {
            //for TLS 1.2 for consecutive request. 
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
            if (!LoadCustomLogo())
            {
                logo.Image = Properties.Resources.logo;
            }
        }

        /// <summary>
        /// Returns true only after logo.Load succeeds from a local path or from the cached remote
        /// copy; any exception is appended to log.txt and yields false.
        /// </summary>
        private bool LoadCustomLogo()
        {
            try
            {
                string customLogoPath = null;
                // CreateSubKey opens or creates the key, so the first run stores a default path
                // under roaming AppData; an empty stored value skips custom logos entirely.
                using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\WelvoTia"))
                {
                    customLogoPath = (string)key.GetValue("CustomLogo");

                    if (customLogoPath == null)
                    {
                        customLogoPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                            + "\\WelvoTia\\custom\\logo.png";
                        key.SetValue("CustomLogo", customLogoPath);
                    }
                }

                if (!string.IsNullOrEmpty(customLogoPath))
                {
                    // Case-insensitive prefix test, so both http and https URLs take the download
                    // branch.
                    if (customLogoPath.ToLower().StartsWith("http"))
                    {
                        if (customLogoLastModified == null)
                        {
                            customLogoLastModified = GetRemoteModifiedDateFromImageUrl(customLogoPath);
                        }
                        // Relative paths resolve against the process's current working directory.
                        if (!File.Exists("custom\\logo_remote.png"))
                        {
                            Directory.CreateDirectory("custom");
                            using (WebClient wc = new WebClient())
                            {
                                wc.DownloadFile(customLogoPath, "custom\\logo_remote.png");
                                if (customLogoLastModified != null)
                                {
                                    // Stamps the file with the server's date so that later runs
                                    // can compare against it.
                                    File.SetLastWriteTime("custom\\logo_remote.png", customLogoLastModified.Value);
                                }
                            }
                        }
                        else
                        {
                            if (customLogoLastModified != null)
                            {
                                DateTime lastModifiedLocal = File.GetLastWriteTime("custom\\logo_remote.png");
                                // A cached file stamped earlier than the server date is downloaded
                                // again and restamped; an equal or later stamp keeps the cached
                                // file.
                                if (lastModifiedLocal < customLogoLastModified.Value)
                                {
                                    using (WebClient wc = new WebClient())
                                    {
                                        wc.DownloadFile(customLogoPath, "custom\\logo_remote.png");
                                        File.SetLastWriteTime("custom\\logo_remote.png", customLogoLastModified.Value);
                                    }
                                }

                            }
                        }

                        if (File.Exists("custom\\logo_remote.png"))
                        {
                            logo.Load("custom\\logo_remote.png");
                            return true;
                        }
                    }
                    else if (File.Exists(customLogoPath))
                    {
                        logo.Load(customLogoPath);
                        return true;
                    }
                }
            }
            catch (Exception Error)
            {
                File.AppendAllText("log.txt", "Failed to load custom logo. Error = " + Error.Message + Environment.NewLine + Error.StackTrace + Environment.NewLine);
            }
            return false;
        }

        /// <summary>
        /// Returns the parsed Last-Modified header, or logs and returns null when the header is
        /// absent or unparseable; a failing request throws into LoadCustomLogo's catch.
        /// </summary>
        private DateTime? GetRemoteModifiedDateFromImageUrl(string url)
        {
            string lastModified = null;
            WebRequest request = WebRequest.Create(url);
            request.Method = "HEAD";  //We only need file headers so that we don't download the whole file.

            using (WebResponse response = request.GetResponse())
            {
                lastModified = response.Headers["Last-Modified"];
                response.Close();
            }

            DateTime dat;
            if (!string.IsNullOrEmpty(lastModified) && DateTime.TryParse(lastModified, out dat))
            {
                return dat;
            }
            File.AppendAllText("log.txt", "Failed to get remote modified date from image Url. lastModified = " + lastModified + Environment.NewLine);
            return null;
        }

        /// <summary>
        /// Makes sure thou timers are stopped. Kills screen saver form.
        /// </summary>
        private void Quit()
        {
            try
            {
                // Only enabled timers are stopped and disposed, so after browser_LoadEnd has
                // stopped them these blocks do nothing. Each timer has its own try, so a failure
                // with one still lets the other and the exit run.
                if (moveTimer != null && moveTimer.Enabled)
                {
                    moveTimer.Stop();
                    moveTimer.Dispose();
                }
            }
            catch { }
            try
            {
                if(autoFixTimer!=null && autoFixTimer.Enabled)
                {
                    autoFixTimer.Stop();
                    autoFixTimer.Dispose();
                }
            }
            catch { }
            // In debug mode the timers stop but the process keeps running.
            if (isDebug)
            {
                return;
            }
            Program.KillApp();
        }

        #region Url shortcut

        /// <summary>
        /// Opens the key read-only and returns null when the key does not exist.
        /// </summary>
        private string GetUrlToLoad()
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\WelvoTia"))
            {
                if (key == null)
                {
                    return null;
                }
                return (string)key.GetValue("UrlToLoad");
            }
        }

        #endregion

        #region Form Events

        private void ScreenSaverForm_Load(object sender, EventArgs e)
        {
            if (!isDebug)
            {
                // Outside debug mode the cursor is hidden and the form stays above other windows,
                // maximised on its screen.
                Cursor.Hide();
                TopMost = true;
            }
            Form form = sender as Form;
            if (!isDebug)
            {
                form.WindowState = FormWindowState.Maximized;
            }
            // Handlers are attached here because Load fires once per form, so each timer gets one
            // subscription.
            moveTimer.Interval = 2000;
            moveTimer.Tick += new System.EventHandler(this.moveTimer_Tick);
            moveTimer.Start();
            autoFixTimer.Interval = 30000;
            autoFixTimer.Tick += new System.EventHandler(this.autoFixTimer_Tick);
            autoFixTimer.Start();
        }

        /// <summary>
        /// Move logo around the screen
        /// </summary>
        private void moveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Max(1, ...) keeps the argument to Next positive when the logo is as large as the
                // form. For example, a 1068×642 form with a 567×567 logo gives Next(501) for Left
                // (0..500) and Next(75) for Top (0..74).
                logo.Left = rand.Next(Math.Max(1, this.Bounds.Width - logo.Width));
                logo.Top = rand.Next(Math.Max(1, this.Bounds.Height - logo.Height));
            }
            catch { }
        }

        /// <summary>
        /// Sometimes the webservice fails to load. I think It's caused by flakey wifi on the windows pc. This is not a fix, but a hack to make the slideshow appear.
        /// </summary>
        private void autoFixTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Reloads, bypassing the cache, only before the slides appear and when some usable
                // network interface exists; both browser objects are checked for null first.
                if (!slideShown && IsNetworkAvailable() && browser != null && browser.Browser != null)
                {
                    browser.Browser.ReloadIgnoreCache();
                }
            }
            catch { }
        }

        private void ScreenSaverForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Writes a timestamp to log.txt before and after the browser is disposed.
            File.AppendAllText("log.txt", "before browser.Dispose " + DateTime.Now.ToString() + Environment.NewLine);
            browser.Dispose();
            File.AppendAllText("log.txt", "after browser.Dispose " + DateTime.Now.ToString() + Environment.NewLine);
            base.OnClosed(e);
        }

        /// <summary>
        /// Why a transparent textarea?
        /// 
        /// Because the cefwebbrowser cant use another non transaparent control on top and I still want to listen to mouse move and keyboard events.
        /// 
        /// </summary>
        private void transparentTextArea1_MouseMove(object sender, MouseEventArgs e)
        {
            // For example, with a baseline of (100,100), a move to (104,106) differs by 6 in Y and
            // quits, while (105,105) only updates the baseline. Because the baseline moves with
            // every event, steps of at most 5 pixels never quit.
            if (!mouseLocation.IsEmpty)
            {
                // Terminate if mouse is moved a significant distance
                if (Math.Abs(mouseLocation.X-e.X) > 5 || Math.Abs(mouseLocation.Y-e.Y) > 5)
                {
                    if (!isDebug)
                    {
                        Quit();
                    }
                }
            }

            // Update current mouse location
            mouseLocation = e.Location;
        }

        private void transparentTextArea1_MouseDown(object sender, MouseEventArgs e)
        {
            if (!isDebug)
            {
                Quit();
            }
        }

        /// <summary>
        /// Unlike the mouse handlers, keys call Quit even in debug mode.
        /// </summary>
        private void transparentTextArea1_KeyDown(object sender, KeyEventArgs e)
        {
            Quit();
        }
        #endregion

        private void browser_LoadEnd(object sender, LoadEndEventArgs e)
        {
            // Requires the cover to still be visible and any frame URL to contain "index.htm"
            // before the slides count as shown.
            if (whiteBrowserCoverPanel.Visible && e.Frame.Url.Contains("index.htm"))
            {
                slideShown = true;
                moveTimer.Stop();
                moveTimer.Dispose();
                autoFixTimer.Stop();
                autoFixTimer.Dispose();
                // Starts fading the cover so the browser beneath becomes visible.
                whiteBrowserCoverPanel.FadeOut(500);
            }
        }

        public static bool IsNetworkAvailable()
        {
            // Uses a minimum speed of 0, so interface speed never excludes an adapter.
            return IsNetworkAvailable(0);
        }
        /// <summary>
        /// Returns true at the first interface that is up and is not loopback, tunnel, slower than
        /// minimumSpeed (bits per second), or named or described as virtual. Any exception counts
        /// as available, so a failed check does not block the reload.
        /// </summary>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            try
            {
                // The overall availability check runs first and returns false before the
                // interfaces are enumerated.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // discard because of standard reasons
                    if ((nic.OperationalStatus != OperationalStatus.Up) ||
                        (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                        (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) ||
                        (nic.Speed < minimumSpeed) ||
                        (nic.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (nic.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (nic.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
