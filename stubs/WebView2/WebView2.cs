// Stand-in for the WebView2 browser control, whose renderer needs Windows and the Edge runtime:
// it shows, as its text, the address it navigated to and the text that the address served.
// Only the members that YouTubePlayer uses are here; its events are declared and never raised.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms {
    public class CoreWebView2CreationProperties {
    }

    public class WebView2 : TextBox, ISupportInitialize {
        public WebView2() {
            Multiline = true;
            ReadOnly = true;
        }

        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public void BeginInit() {
        }

        public void EndInit() {
        }

        /// <summary>
        /// Completes on a later turn of the UI thread's message loop, as the real one does.
        /// </summary>
        public async Task EnsureCoreWebView2Async() {
            await Task.Yield();
            CoreWebView2 = new CoreWebView2(this);
        }
    }
}

namespace Microsoft.Web.WebView2.Core {
    public enum CoreWebView2TrackingPreventionLevel { None }

    public enum CoreWebView2PermissionKind { Autoplay }

    public enum CoreWebView2PermissionState { Allow }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs {
        public bool Handled { get; set; }
    }

    public class CoreWebView2Settings {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; }
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreDefaultScriptDialogsEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
        public bool AreHostObjectsAllowed { get; set; }
    }

    public class CoreWebView2Profile {
        public CoreWebView2TrackingPreventionLevel PreferredTrackingPreventionLevel { get; set; }

        public Task SetPermissionStateAsync(CoreWebView2PermissionKind permissionKind, string origin, CoreWebView2PermissionState state) {
            return Task.FromResult(0);
        }
    }

    public class CoreWebView2 {
        private readonly Control View;

        internal CoreWebView2(Control view) {
            View = view;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();
        public bool ContainsFullScreenElement { get; }
#pragma warning disable CS0067
        public event EventHandler<object> ContainsFullScreenElementChanged;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<object> WindowCloseRequested;

        public async void Navigate(string uri) {
            string page;
            try {
                page = await new WebClient().DownloadStringTaskAsync(uri);
            } catch (WebException ex) {
                page = ex.Message;
            }
            View.Text = uri + "\r\n" + page;
        }

        public void OpenDevToolsWindow() {
        }
    }
}
