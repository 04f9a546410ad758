/*
 * Hosts a borderless-capable WebView2 player window that plays videos from a page served on
 * localhost at a given port. The constructor starts WebView2 setup without waiting for it; once
 * ready, the setup locks down browser features, allows autoplay, wires full-screen and close
 * handling, then fires the registered loaded callback. LoadVideo only records the requested video,
 * and a 100 ms WinForms timer compares it with the last one loaded, builds the /player URL,
 * navigates and docks the window to the lower right of the primary screen. The form, timer and
 * WebView events all run on the UI thread.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace YouTubeViewerLauncher {
    public partial class YouTubePlayer : Form {
        /// <summary>
        /// Window bounds saved on entering full screen so leaving it can restore them.
        /// </summary>
        private Rectangle PreviousBounds;
        private int LocalListenPort;
        /// <summary>
        /// Invoked once, with null, right after WebView2 setup; a callback registered after setup
        /// has finished is never called.
        /// </summary>
        private AsyncCallback OnPlayerLoadedCallback;
        private VideoUriInfo LastVideoUriInfo;
        private VideoUriInfo CurrentVideoUriInfo;

        public YouTubePlayer(int localListenPort) {
            LocalListenPort = localListenPort;
            InitializeComponent();
            // Async void and not awaited, so the constructor returns at the first await, before
            // CoreWebView2 exists.
            InitializeAsync();
        }

        /// <summary>
        /// Only records the request; the timer started in InitializeAsync performs the navigation,
        /// so several calls within one tick load only the last video.
        /// </summary>
        public void LoadVideo(VideoUriInfo videoUriInfo) {
            CurrentVideoUriInfo = videoUriInfo;
        }

        public void OnPlayerLoaded(AsyncCallback callback) {
            this.OnPlayerLoadedCallback = callback;
        }

        private async void InitializeAsync() {
            try {
                // If this fails, the error is shown and none of the setup, events or the polling
                // timer below are created.
                await PlayerWebView.EnsureCoreWebView2Async();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "WebView2 Initialization error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var webView = PlayerWebView.CoreWebView2;
            var settings = webView.Settings;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.AreDefaultContextMenusEnabled = false;
            settings.AreDefaultScriptDialogsEnabled = false;
            settings.AreDevToolsEnabled = false;
            settings.AreHostObjectsAllowed = false;

            var profile = webView.Profile;
            profile.PreferredTrackingPreventionLevel = CoreWebView2TrackingPreventionLevel.None;
            // The localhost origin must match the scheme, host and port the timer builds, or the
            // player page cannot autoplay.
            await profile.SetPermissionStateAsync(CoreWebView2PermissionKind.Autoplay, "https://www.youtube.com", CoreWebView2PermissionState.Allow);
            await profile.SetPermissionStateAsync(CoreWebView2PermissionKind.Autoplay, $"http://localhost:{LocalListenPort}", CoreWebView2PermissionState.Allow);

            webView.ContainsFullScreenElementChanged += (object sender, object args) => {
                if (webView.ContainsFullScreenElement) {
                    // Taken before the border is removed so the restored size includes the normal
                    // window frame.
                    PreviousBounds = this.Bounds;
                    // go full screen
                    FormBorderStyle = FormBorderStyle.None;
                    Bounds = Screen.PrimaryScreen.Bounds;
                } else {
                    // restore window when exiting full screen mode
                    FormBorderStyle = FormBorderStyle.Sizable;
                    Bounds = PreviousBounds;
                }
            };

            webView.NewWindowRequested += delegate (object sender, CoreWebView2NewWindowRequestedEventArgs args) {
                // Marking the request handled stops pop-ups and links from opening extra windows.
                args.Handled = true;
            };

            webView.WindowCloseRequested += (object sender, object args) => {
                // A page calling window.close closes this form.
                Close();
            };

            if (OnPlayerLoadedCallback != null) {
                OnPlayerLoadedCallback.Invoke(null);
            }

            // we load the actual video by running a timer that will check by status every 100ms if there's a new video to load / if we need to resize the player
            var loadVideoTimer = new Timer();
            loadVideoTimer.Interval = 100;
            loadVideoTimer.Tick += (object sender, EventArgs e) => {
                // Equals decides whether a new video was requested; after a load the current value
                // is copied to LastVideoUriInfo, so the same request is not navigated twice.
                if (!CurrentVideoUriInfo.Equals(LastVideoUriInfo)) {
                    // build player url
                    UriBuilder uriBuilder = new UriBuilder();
                    uriBuilder.Scheme = "http";
                    uriBuilder.Host = "localhost";
                    uriBuilder.Port = LocalListenPort;
                    uriBuilder.Path = "/player";

                    // build query
                    var query = new NameValueCollection();
                    query.Add("videoId", CurrentVideoUriInfo.Id);
                    if (CurrentVideoUriInfo.StartAt != null) {
                        query.Add("startAt", CurrentVideoUriInfo.StartAt);
                    }
                    if (CurrentVideoUriInfo.IsShort) {
                        query.Add("isShort", "1");
                    }
                    if (CurrentVideoUriInfo.PlaylistId != null) {
                        query.Add("playlist", CurrentVideoUriInfo.PlaylistId);
                    }
                    var queryString = "";
                    // Joins pairs in insertion order, e.g. Id "abc" and StartAt "30" give
                    // "videoId=abc&startAt=30".
                    for (int i = 0; i < query.Count; i++) {
                        queryString += (i > 0 ? "&" : "") + query.GetKey(i) + "=" + query.Get(i);
                    }

                    // set query, combine with base url and navigate
                    uriBuilder.Query = queryString;
                    PlayerWebView.CoreWebView2.Navigate(uriBuilder.ToString());

                    if (CurrentVideoUriInfo.IsShort) {
                        ResizeForShorts();
                    } else {
                        ResizeForNormalVideo();
                    }
                    // Leaves a minimized or maximized state so the resize below takes effect
                    // visibly.
                    WindowState = FormWindowState.Normal;
                    LastVideoUriInfo = CurrentVideoUriInfo;
                }
                loadVideoTimer.Start();
            };
            loadVideoTimer.Start();
        }

        private void ResizeForNormalVideo() {
            const double ScreenWidthPercentage = 0.3;
            const double ScreenHeightPercentage = 0.36;

            var workingArea = Screen.PrimaryScreen.WorkingArea;
            // On a 1920x1040 working area: width 576, height 374, paddings 5 and 3, so x=1339,
            // y=663.
            var width = (int) (workingArea.Width * ScreenWidthPercentage);
            var height = (int) (workingArea.Height * ScreenHeightPercentage);

            var padding = (int)(width * 0.01);
            var verticalPadding = (int)(height * 0.01);
            var x = workingArea.Width - width - padding;
            var y = workingArea.Height - height - verticalPadding;
            SetDesktopBounds(x, y, width, height);
        }

        private void ResizeForShorts() {
            // Portrait proportions for shorts; on 1920x1040: width 268, height 499, paddings 2 and
            // 4, so x=1650, y=537.
            const double ScreenWidthPercentage = 0.14;
            const double ScreenHeightPercentage = 0.48;

            var workingArea = Screen.PrimaryScreen.WorkingArea;
            var width = (int)(workingArea.Width * ScreenWidthPercentage);
            var height = (int)(workingArea.Height * ScreenHeightPercentage);

            var padding = (int)(width * 0.01);
            var verticalPadding = (int)(height * 0.01);
            var x = workingArea.Width - width - padding;
            var y = workingArea.Height - height - verticalPadding;
            SetDesktopBounds(x, y, width, height);
        }

        /// <summary>
        /// Calls to this method are removed by the compiler unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void EnableDebugTools() {
            PlayerWebView.CoreWebView2.OpenDevToolsWindow();
        }
    }
}
