namespace YouTubeViewerLauncher {
    partial class YouTubePlayer {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YouTubePlayer));
            this.PlayerWebView = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.PlayerWebView)).BeginInit();
            this.SuspendLayout();
            // 
            // PlayerWebView
            // 
            this.PlayerWebView.AllowExternalDrop = true;
            this.PlayerWebView.CreationProperties = null;
            this.PlayerWebView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.PlayerWebView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PlayerWebView.Location = new System.Drawing.Point(0, 0);
            this.PlayerWebView.Margin = new System.Windows.Forms.Padding(0);
            this.PlayerWebView.Name = "PlayerWebView";
            this.PlayerWebView.Size = new System.Drawing.Size(466, 352);
            this.PlayerWebView.TabIndex = 0;
            this.PlayerWebView.ZoomFactor = 1D;
            // 
            // YouTubePlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(466, 352);
            this.Controls.Add(this.PlayerWebView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(-640, -480);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "YouTubePlayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Hotline YouTube Player";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.PlayerWebView)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 PlayerWebView;
    }
}
