namespace WelvoTia
{
    partial class ScreenSaverForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.browser = new Xilium.CefGlue.WindowsForms.CefWebBrowser();
            this.transparentTextArea1 = new TransparentTextArea();
            this.whiteBrowserCoverPanel = new FadePanel();
            this.logo = new System.Windows.Forms.PictureBox();
            this.whiteBrowserCoverPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo)).BeginInit();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.BrowserSettings = null;
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Enabled = false;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(1068, 642);
            this.browser.StartUrl = "";
            this.browser.TabIndex = 2;
            this.browser.LoadEnd += new System.EventHandler<Xilium.CefGlue.WindowsForms.LoadEndEventArgs>(this.browser_LoadEnd);
            // 
            // transparentTextArea1
            // 
            this.transparentTextArea1.BackColor = System.Drawing.Color.Black;
            this.transparentTextArea1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.transparentTextArea1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transparentTextArea1.Location = new System.Drawing.Point(0, 0);
            this.transparentTextArea1.Multiline = true;
            this.transparentTextArea1.Name = "transparentTextArea1";
            this.transparentTextArea1.ReadOnly = true;
            this.transparentTextArea1.Size = new System.Drawing.Size(1068, 642);
            this.transparentTextArea1.TabIndex = 4;
            this.transparentTextArea1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.transparentTextArea1_KeyDown);
            this.transparentTextArea1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.transparentTextArea1_MouseDown);
            this.transparentTextArea1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.transparentTextArea1_MouseMove);
            // 
            // whiteBrowserCoverPanel
            // 
            this.whiteBrowserCoverPanel.BackColor = System.Drawing.Color.Black;
            this.whiteBrowserCoverPanel.Controls.Add(this.logo);
            this.whiteBrowserCoverPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.whiteBrowserCoverPanel.FadeColor = System.Drawing.Color.Empty;
            this.whiteBrowserCoverPanel.FadeToParent = false;
            this.whiteBrowserCoverPanel.Location = new System.Drawing.Point(0, 0);
            this.whiteBrowserCoverPanel.Name = "whiteBrowserCoverPanel";
            this.whiteBrowserCoverPanel.Size = new System.Drawing.Size(1068, 642);
            this.whiteBrowserCoverPanel.StaticContent = true;
            this.whiteBrowserCoverPanel.TabIndex = 3;
            // 
            // logo
            // 
            this.logo.Image = global::WelvoTia.Properties.Resources.logo;
            this.logo.Location = new System.Drawing.Point(229, 37);
            this.logo.Name = "logo";
            this.logo.Size = new System.Drawing.Size(567, 567);
            this.logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logo.TabIndex = 1;
            this.logo.TabStop = false;
            // 
            // ScreenSaverForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1068, 642);
            this.Controls.Add(this.transparentTextArea1);
            this.Controls.Add(this.whiteBrowserCoverPanel);
            this.Controls.Add(this.browser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScreenSaverForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ScreensaverForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ScreenSaverForm_FormClosed);
            this.Load += new System.EventHandler(this.ScreenSaverForm_Load);
            this.whiteBrowserCoverPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        Xilium.CefGlue.WindowsForms.CefWebBrowser browser;
        System.Windows.Forms.PictureBox logo;
        TransparentTextArea transparentTextArea1;
        FadePanel whiteBrowserCoverPanel;
    }
}
