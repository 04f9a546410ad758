/*
 * Tests the launcher with xUnit: link parsing into VideoUriInfo, the EmbeddedHttpServer routes,
 * and a YouTubePlayer driven through the server. Each server listens on a free loopback port. The
 * player test installs a Windows Forms context and pumps messages while HTTP requests run on pool
 * threads. The web view's text holds the address it loaded and the page served, and the assertions
 * read addresses from it.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using YouTubeViewerLauncher;

namespace Tests
{
    public class YouTubeViewerLauncherTests
    {
        private static VideoUriInfo Parse(string link)
        {
            Assert.True(VideoUriInfo.TryParse(link, out VideoUriInfo videoUriInfo), link);
            return videoUriInfo;
        }

        [Fact]
        public void LinkFormsGiveTheirVideo()
        {
            // VideoUriInfo is a struct, so Assert.Equal compares all four fields, and unset ones
            // must stay null or false.
            Assert.Equal(new VideoUriInfo { Id = "abc" }, Parse("https://www.youtube.com/watch?v=abc"));
            Assert.Equal(new VideoUriInfo { Id = "abc", PlaylistId = "PL1" }, Parse("https://m.youtube.com/watch?v=abc&list=PL1"));
            Assert.Equal(new VideoUriInfo { Id = "abc", StartAt = "90" }, Parse("https://youtube.com/watch?v=abc&t=90"));
            // "90s" and "1m30s" both become the string "90": 1*60+30.
            Assert.Equal(new VideoUriInfo { Id = "abc", StartAt = "90" }, Parse("https://youtu.be/abc?t=90s"));
            Assert.Equal(new VideoUriInfo { Id = "abc", StartAt = "90", IsShort = true }, Parse("https://youtube.com/shorts/abc?start=1m30s"));
            // These are rejected: text that is no absolute URI, another host, /watch without v,
            // and youtu.be with an empty path.
            foreach (var link in new[] { "", "not a link", "https://example.com/watch?v=abc", "https://www.youtube.com/watch", "https://youtu.be/" }) {
                Assert.False(VideoUriInfo.TryParse(link, out _), link);
            }
        }

        private static int StartServer(out EmbeddedHttpServer server)
        {
            // Port 0 lets the OS choose a free port, which is read and released before the server
            // takes it.
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            server = new EmbeddedHttpServer(port);
            // Started outside the test's context, which would wait for the server's loop to end.
            Task.Run((Action)server.Start).Wait();
            return port;
        }

        /// <summary>
        /// Runs a request beside the UI thread, pumping its events meanwhile; returns the status.
        /// </summary>
        private static HttpStatusCode Get(string url)
        {
            // The request runs on the pool, so the UI thread stays free to pump. Error statuses
            // arrive as a WebException with a response and are unwrapped; one without a response
            // is rethrown.
            var request = Task.Run(() => {
                try {
                    using (var response = (HttpWebResponse)WebRequest.Create(url).GetResponse()) {
                        return response.StatusCode;
                    }
                } catch (WebException ex) when (ex.Response != null) {
                    return ((HttpWebResponse)ex.Response).StatusCode;
                }
            });
            PumpUntil(() => request.IsCompleted);
            return request.Result;
        }

        private static void PumpUntil(Func<bool> done)
        {
            // Pumps every 10 ms for up to 20 seconds, then fails the test if the condition still
            // isn't met.
            for (var deadline = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < deadline; Thread.Sleep(10)) {
                Application.DoEvents();
            }
            Assert.True(done());
        }

        [Fact]
        public void ServerAnswersPlayerPageAndNotFound()
        {
            int port = StartServer(out _);
            // The served page is the embedded resource, found by a script name inside it.
            Assert.Contains("YT.Player", new WebClient().DownloadString($"http://localhost:{port}/player"));
            Assert.Equal(HttpStatusCode.NotFound, Get($"http://localhost:{port}/other"));
        }

        [Fact]
        public void PlayerShowsTheLinkAndTakesHandedOverLinks()
        {
            // Async continuations in the player need a UI-thread context, so they run inside the
            // DoEvents pumping below.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            int port = StartServer(out EmbeddedHttpServer server);
            var videoUriInfo = Parse("https://youtube.com/shorts/abc?t=1m30s");
            using (var player = new YouTubePlayer(port)) {
                server.Player = player;
                player.OnPlayerLoaded(_ => player.LoadVideo(videoUriInfo));
                player.Show();
                // The player's first control is the web view, whose text is the address, a line
                // break, then the served page.
                Control webView = player.Controls[0];
                PumpUntil(() => webView.Text.Contains("YT.Player"));
                // The address carries the id, startAt 90 from 1m30s, and isShort=1. The window
                // must sit within 20 pixels of the working area's bottom-right corner and be
                // taller than wide for a short.
                Assert.StartsWith($"http://localhost:{port}/player?videoId=abc&startAt=90&isShort=1\r\n<!DOCTYPE html>", webView.Text);
                Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
                Assert.InRange(workingArea.Right - player.Right, 0, 20);
                Assert.InRange(workingArea.Bottom - player.Bottom, 0, 20);
                Assert.True(player.Height > player.Width);

                // A link handed over through /load replaces the video, and since it isn't a short,
                // the window turns wider than tall.
                Assert.Equal(HttpStatusCode.OK, Get($"http://localhost:{port}/load?url={Uri.EscapeDataString("https://youtu.be/xyz?list=PL1")}"));
                PumpUntil(() => webView.Text.StartsWith($"http://localhost:{port}/player?videoId=xyz&playlist=PL1\r\n<!DOCTYPE html>"));
                Assert.True(player.Width > player.Height);

                string shown = webView.Text;
                // A link that fails to parse gets 400 and must leave the view unchanged; the loop
                // gives any update about 300 ms to show.
                Assert.Equal(HttpStatusCode.BadRequest, Get($"http://localhost:{port}/load?url=not-a-link"));
                for (int i = 0; i < 30; i++) {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal(shown, webView.Text);
            }
        }
    }
}
