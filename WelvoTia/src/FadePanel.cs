using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelvoTia
{
    /// <summary>
    /// A panel that fades out with its content and then hides.
    /// </summary>
    public class FadePanel : Panel
    {
        private Timer fadeTimer;
        private Bitmap staticContent;
        private DateTime fadeStart;
        private int fadeDuration;

        public FadePanel()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// The color faded to; empty means the panel's own BackColor.
        /// </summary>
        public Color FadeColor { get; set; }

        /// <summary>
        /// Fades to the parent's BackColor instead of FadeColor.
        /// </summary>
        public bool FadeToParent { get; set; }

        /// <summary>
        /// The content does not change while fading, so it is drawn once and reused at each step.
        /// </summary>
        public bool StaticContent { get; set; }

        /// <summary>
        /// Fades the panel over the given time without blocking, then hides it.
        /// </summary>
        public void FadeOut(int milliseconds)
        {
            fadeDuration = milliseconds;
            fadeStart = DateTime.Now;
            if (StaticContent)
            {
                staticContent = DrawContent();
            }
            // The panel draws its content itself while fading, since the child controls would
            // paint over the fade.
            foreach (Control control in Controls)
            {
                control.Visible = false;
            }
            fadeTimer = new Timer { Interval = 25 };
            fadeTimer.Tick += fadeTimer_Tick;
            fadeTimer.Start();
        }

        private void fadeTimer_Tick(object sender, EventArgs e)
        {
            if ((DateTime.Now - fadeStart).TotalMilliseconds >= fadeDuration)
            {
                fadeTimer.Stop();
                fadeTimer.Dispose();
                Visible = false;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (fadeTimer == null)
            {
                return;
            }
            Bitmap content = staticContent ?? DrawContent();
            e.Graphics.DrawImage(content, 0, 0);
            if (content != staticContent)
            {
                content.Dispose();
            }
            double level = Math.Min(1, (DateTime.Now - fadeStart).TotalMilliseconds / fadeDuration);
            Color target = FadeToParent && Parent != null ? Parent.BackColor : FadeColor.IsEmpty ? BackColor : FadeColor;
            using (var brush = new SolidBrush(Color.FromArgb((int)(255 * level), target)))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
        }

        private Bitmap DrawContent()
        {
            var bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(BackColor);
            }
            // The last control is the bottom one, so it is drawn first.
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                Controls[i].DrawToBitmap(bitmap, Controls[i].Bounds);
            }
            return bitmap;
        }
    }
}
