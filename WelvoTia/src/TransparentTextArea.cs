using System.Windows.Forms;

namespace WelvoTia
{
    /// <summary>
    /// A text box that takes the mouse and keys without hiding the controls beneath it.
    /// </summary>
    public class TransparentTextArea : TextBox
    {
        private const int WS_EX_TRANSPARENT = 0x20;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= WS_EX_TRANSPARENT;
                return createParams;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // No background of its own, so the controls beneath stay visible.
        }
    }
}
