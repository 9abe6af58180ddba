/*
 * Drives the real ScreenSaverForm by invoking the WelvoTia assembly's entry point on one STA
 * thread fed through a queue, then inspects its controls from the test thread through Invoke and
 * reflection. Start queues a run and waits until the first form is visible. Stop presses a key on
 * the input area and waits for the run to signal its end, and Run wraps one read between the two.
 * Settings are written to the registry with Set, and a local Server supplies pages and logos while
 * counting the requests the program makes.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;
using Xunit;

namespace WelvoTia.Tests
{
    public class ScreenSaverTests : WelvoTiaTest
    {
        /// <summary>
        /// Mono's WinForms ends a message loop only on the thread that first showed a window, so
        /// every run of WelvoTia's Main takes place on this one thread.
        /// </summary>
        static readonly BlockingCollection<Action> uiThreadWork = new BlockingCollection<Action>();

        /// <summary>
        /// The thread is a background one, so it cannot keep the test host alive, and it blocks on
        /// the queue between runs. STA matches the [STAThread] that Main gets when it starts as a
        /// program.
        /// </summary>
        static ScreenSaverTests()
        {
            var uiThread = new Thread(() =>
            {
                foreach (var action in uiThreadWork.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true };
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
        }

        /// <summary>
        /// Signals the end of the current run. It stays null until a test calls Start, so Dispose
        /// skips tests that never started a run.
        /// </summary>
        ManualResetEventSlim ended;

        public override void Dispose()
        {
            // A test that failed before stopping leaves its forms open; pressing a key on the
            // first one ends that run before the working folder and settings are restored.
            if (ended != null && !ended.IsSet)
            {
                Stop(Application.OpenForms.OfType<ScreenSaverForm>().First());
            }
            base.Dispose();
        }

        /// <summary>
        /// Starts WelvoTia's Main on the UI thread, and returns its first form once it shows.
        /// </summary>
        ScreenSaverForm Start()
        {
            // The local copy is captured, so a later Start that replaces the field cannot redirect
            // this run's signal.
            var runEnded = ended = new ManualResetEventSlim();
            uiThreadWork.Add(() =>
            {
                typeof(ScreenSaverForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                runEnded.Set();
            });
            ScreenSaverForm form = null;
            // The form is assigned inside the condition, so the loop ends holding the first
            // visible form.
            Wait(() => (form = Application.OpenForms.OfType<ScreenSaverForm>().FirstOrDefault()) != null && form.Visible);
            // Invoke blocks until the UI thread's message loop runs the empty delegate, which
            // shows the loop is running on that thread before the form is handed out.
            form.Invoke(new Action(() => { }));
            return form;
        }

        void Stop(ScreenSaverForm form)
        {
            Press(form);
            // Allows five seconds for the forms to close, Main to return and the queued action to
            // set ended.
            Assert.True(ended.Wait(5000));
        }

        /// <summary>
        /// Runs WelvoTia until its forms show, reads the first one, then quits it.
        /// </summary>
        T Run<T>(Func<ScreenSaverForm, T> read)
        {
            var form = Start();
            // The read runs on the UI thread, because controls must be touched on the thread that
            // created them; its result comes back as object and is cast.
            var value = (T)form.Invoke(read, form);
            Stop(form);
            return value;
        }

        static Size LogoSize(ScreenSaverForm form)
        {
            return Logo(form).Image.Size;
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // Calls the protected On... handler through reflection on the UI thread. Virtual
            // dispatch reaches any override, so the form reacts as it would to real input, without
            // sending input to the system.
            control.Invoke(new Action(() => typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e })));
        }

        static void Press(ScreenSaverForm form)
        {
            Raise(Input(form), "OnKeyDown", new KeyEventArgs(Keys.A));
        }

        static void Move(ScreenSaverForm form, int x, int y)
        {
            Raise(Input(form), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        static TransparentTextArea Input(ScreenSaverForm form)
        {
            return form.Controls.OfType<TransparentTextArea>().Single();
        }

        static FadePanel Cover(ScreenSaverForm form)
        {
            return form.Controls.OfType<FadePanel>().Single();
        }

        static PictureBox Logo(ScreenSaverForm form)
        {
            return Cover(form).Controls.OfType<PictureBox>().Single();
        }

        static bool TimerEnabled(ScreenSaverForm form, string name)
        {
            // Reads a private timer field by name, so the name must match the form's field
            // exactly.
            var timer = (System.Windows.Forms.Timer)typeof(ScreenSaverForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            return timer.Enabled;
        }

        /// <summary>
        /// Builds a blank PNG of the given size, so a test can tell which image the logo shows from
        /// its size alone.
        /// </summary>
        static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void ShowsAFullScreenFormPerScreenWhoseLogoMoves()
        {
            Set("UrlToLoad", "http://127.0.0.1:9/slides");
            var form = Start();
            Assert.Equal(Screen.AllScreens.Length, Application.OpenForms.OfType<ScreenSaverForm>().Count());
            Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
            Assert.Equal(Screen.PrimaryScreen.Bounds, form.Bounds);
            Assert.True(form.TopMost);
            Assert.Equal(Color.Black, form.BackColor);
            Assert.Equal("http://127.0.0.1:9/slides", form.Controls.OfType<CefWebBrowser>().Single().StartUrl);

            var logo = Logo(form);
            var first = logo.Location;
            // The logo must move within three seconds and, after moving, still fit inside the
            // form.
            Wait(() => logo.Location != first, 3000);
            Assert.InRange(logo.Right, 0, form.Width);
            Assert.InRange(logo.Bottom, 0, form.Height);
        }

        [Fact]
        public void WithoutUrlToLoadTheBrowserGetsNoStartAddress()
        {
            Set("UrlToLoad", null);
            // With no UrlToLoad value, StartUrl is expected to be the empty string, not null.
            Assert.Equal("", Run(form => form.Controls.OfType<CefWebBrowser>().Single().StartUrl));
        }

        [Fact]
        public void CustomLogoFromALocalFile()
        {
            File.WriteAllBytes("logo.png", Png(10, 20));
            Set("CustomLogo", Path.Combine(Folder, "logo.png"));
            Assert.Equal(new Size(10, 20), Run(LogoSize));

            Set("CustomLogo", Path.Combine(Folder, "missing.png"));
            // A path to a missing file falls back to the embedded logo, whose size the tests take
            // as 567 by 567.
            Assert.Equal(new Size(567, 567), Run(LogoSize));
        }

        [Fact]
        public void CustomLogoFromAUrlIsDownloadedWhenMissingOrOlder()
        {
            var lastModified = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            using (var server = new Server(context =>
            {
                // Every answer carries Last-Modified, but only a GET gets the 30 by 40 body, so a
                // HEAD answer carries only the date.
                context.Response.Headers.Add("Last-Modified", lastModified.ToString("R"));
                if (context.Request.HttpMethod == "GET")
                {
                    var png = Png(30, 40);
                    context.Response.OutputStream.Write(png, 0, png.Length);
                }
            }))
            {
                Set("CustomLogo", server.Url + "logo.png");
                Assert.Equal(new Size(30, 40), Run(LogoSize));
                // The saved copy takes the server's Last-Modified as its write time, and the later
                // steps compare against that time.
                Assert.Equal(lastModified, File.GetLastWriteTimeUtc("custom\\logo_remote.png"));

                // The same process sends no second HEAD, and keeps a file that is not older.
                Run(LogoSize);
                Assert.Equal(1, server.Count("HEAD /logo.png"));
                Assert.Equal(1, server.Count("GET /logo.png"));

                // Backdating the file by one day makes it older than the server's copy, so the
                // next run must GET it again.
                File.SetLastWriteTimeUtc("custom\\logo_remote.png", lastModified.AddDays(-1));
                Assert.Equal(new Size(30, 40), Run(LogoSize));
                Assert.Equal(2, server.Count("GET /logo.png"));
                Assert.Equal(1, server.Count("HEAD /logo.png"));
            }
        }

        [Fact]
        public void WithoutCustomLogoTheDefaultIsWrittenAndAnEmptyOrFailingOneShowsTheEmbeddedLogo()
        {
            Set("CustomLogo", null);
            Assert.Equal(new Size(567, 567), Run(LogoSize));
            // Without a setting, the program is expected to store this default path under the
            // roaming application data folder.
            var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WelvoTia\\custom\\logo.png";
            Assert.Equal(defaultPath, Get("CustomLogo"));

            // An empty value is kept as it is instead of being replaced by the default, and it
            // shows the embedded logo.
            Set("CustomLogo", "");
            Assert.Equal(new Size(567, 567), Run(LogoSize));
            Assert.Equal("", Get("CustomLogo"));

            using (var server = new Server(context => context.Response.StatusCode = 404))
            {
                Set("CustomLogo", server.Url + "logo.png");
                Assert.Equal(new Size(567, 567), Run(LogoSize));
                // A 404 answer must be logged to log.txt in the working folder.
                Assert.Contains("Failed to load custom logo", File.ReadAllText("log.txt"));
            }
        }

        [Fact]
        public void TheSlideshowPageUncoversTheBrowserAndOtherPagesDoNot()
        {
            using (var server = new Server(context =>
            {
                // The root redirects to a page under /slides/; every other path gets an empty 200
                // answer.
                if (context.Request.Url.AbsolutePath == "/")
                {
                    context.Response.Redirect("/slides/index.html");
                }
            }))
            {
                Set("UrlToLoad", server.Url + "other.html");
                var form = Start();
                var cover = Cover(form);
                Wait(() => server.Count("GET /other.html") == 1);
                // Half a second after the other page was fetched, the cover must still show and
                // the move timer must still run.
                Thread.Sleep(500);
                Assert.True(cover.Visible);
                Assert.True(TimerEnabled(form, "moveTimer"));
                Stop(form);

                Set("UrlToLoad", server.Url);
                form = Start();
                cover = Cover(form);
                // Reaching the slideshow page stops the move and auto fix timers while the cover
                // still shows, and the cover must then hide within a second and a half.
                Wait(() => !TimerEnabled(form, "moveTimer"));
                Assert.False(TimerEnabled(form, "autoFixTimer"));
                Assert.True(cover.Visible);
                Wait(() => !cover.Visible, 1500);
            }
        }

        [Fact]
        public void APageThatFailedFirstIsReloadedAndShown()
        {
            int requests = 0;
            using (var server = new Server(context =>
            {
                // Only the very first request fails with 500; every later request to / redirects
                // to /index.html.
                if (Interlocked.Increment(ref requests) == 1)
                {
                    context.Response.StatusCode = 500;
                }
                else if (context.Request.Url.AbsolutePath == "/")
                {
                    context.Response.Redirect("/index.html");
                }
            }))
            {
                Set("UrlToLoad", server.Url);
                var cover = Cover(Start());
                Wait(() => requests == 1);
                // The 35-second limit leaves room for the delay before the failed page is
                // reloaded. The final check shows / was requested exactly twice.
                Wait(() => !cover.Visible, 35000);
                Assert.Equal(2, server.Count("GET /"));
            }
        }

        [Fact]
        public void AKeyQuitsAndEachFormLogsTheDisposalOfItsBrowser()
        {
            var form = Start();
            Stop(form);
            var log = File.ReadAllLines("log.txt");
            // One form per screen, each writing one line before and one line after disposing its
            // browser.
            Assert.Equal(Screen.AllScreens.Length, log.Count(line => line.StartsWith("before browser.Dispose")));
            Assert.Equal(Screen.AllScreens.Length, log.Count(line => line.StartsWith("after browser.Dispose")));
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void AClickOrAMoveOfMoreThanFivePixelsQuits()
        {
            var form = Start();
            Raise(Input(form), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            Assert.True(ended.Wait(5000));

            // The first move only records where the pointer is, unless the pointer has moved already.
            form = Start();
            // The pointer's current place in the input area's coordinates, read on the UI thread,
            // so the first move lands where the pointer already is.
            var pointer = (Point)form.Invoke(new Func<Point>(() => Input(form).PointToClient(Cursor.Position)));
            Move(form, pointer.X, pointer.Y);
            Move(form, pointer.X + 5, pointer.Y - 5);
            Assert.False(ended.Wait(500));
            // X+11 is more than five pixels from either earlier point, so this move must quit.
            Move(form, pointer.X + 11, pointer.Y - 5);
            Assert.True(ended.Wait(5000));
        }
    }
}
