using System.Net;

namespace YouTubeViewerLauncher {
    /// <summary>
    /// Serves the player page on localhost, and hands links from a second launcher to the player.
    /// </summary>
    public class EmbeddedHttpServer {
        private readonly HttpListener Listener = new HttpListener();
        public YouTubePlayer Player;

        public EmbeddedHttpServer(int listenPort) {
            Listener.Prefixes.Add($"http://localhost:{listenPort}/");
        }

        /// <summary>
        /// Throws a Win32Exception (HttpListenerException, or SocketException under Mono) when the port
        /// is taken.
        /// </summary>
        public void Start() {
            Listener.Start();
            Serve();
        }

        private async void Serve() {
            while (true) {
                var context = await Listener.GetContextAsync().ConfigureAwait(false);
                var response = context.Response;
                VideoUriInfo videoUriInfo;
                if (context.Request.Url.AbsolutePath == "/player") {
                    response.ContentType = "text/html; charset=utf-8";
                    using (var page = typeof(EmbeddedHttpServer).Assembly.GetManifestResourceStream("YouTubeViewerLauncher.src.player.html")) {
                        page.CopyTo(response.OutputStream);
                    }
                } else if (context.Request.Url.AbsolutePath == "/load") {
                    if (VideoUriInfo.TryParse(context.Request.QueryString["url"], out videoUriInfo)) {
                        Player.LoadVideo(videoUriInfo);
                    } else {
                        response.StatusCode = 400;
                    }
                } else {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }
    }
}
