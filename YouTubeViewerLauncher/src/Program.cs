/*
 * Starts the viewer for one YouTube link, or hands the link on. If the link fails to parse, an
 * error box is shown and the process ends. Otherwise the process tries to take the configured port
 * with an EmbeddedHttpServer. If the port is taken, the link goes to the process holding it as a
 * GET to /load, and this process exits. If not, a YouTubePlayer is created and given to the server
 * for later /load requests, and the first video waits until the player has loaded.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using YouTubeViewerLauncher.Properties;

namespace YouTubeViewerLauncher {
    static class Program {
        /// <summary>
        /// Plays the YouTube link given as the first argument, or hands it to the launcher that
        /// already listens on the port.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            VideoUriInfo videoUriInfo;
            if (args.Length == 0 || !VideoUriInfo.TryParse(args[0], out videoUriInfo)) {
                MessageBox.Show("Please give a valid YouTube video link.", "YouTube Viewer Launcher", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var port = Settings.Default.EmbeddedHttpServerListenPort;
            var server = new EmbeddedHttpServer(port);
            try {
                server.Start();
            } catch (Win32Exception) {
                // The raw argument is escaped and sent, not the parsed info, so the receiving
                // process parses it again with the same TryParse.
                new WebClient().DownloadString($"http://localhost:{port}/load?url={Uri.EscapeDataString(args[0])}");
                return;
            }
            var player = new YouTubePlayer(port);
            server.Player = player;
            player.OnPlayerLoaded(_ => player.LoadVideo(videoUriInfo));
            Application.Run(player);
        }
    }
}
