using System;
using System.Text.RegularExpressions;
using System.Web;

namespace YouTubeViewerLauncher {
    /// <summary>
    /// The video that a YouTube link points to.
    /// </summary>
    public struct VideoUriInfo {
        public string Id;
        /// <summary>
        /// The start in whole seconds, as text, or null.
        /// </summary>
        public string StartAt;
        public bool IsShort;
        public string PlaylistId;

        /// <summary>
        /// Reads youtube.com/watch?v=ID (also www. and m.), youtu.be/ID and youtube.com/shorts/ID
        /// links, with t= or start= (90, 90s or 1m30s) and list=.
        /// </summary>
        public static bool TryParse(string link, out VideoUriInfo videoUriInfo) {
            videoUriInfo = new VideoUriInfo();
            Uri uri;
            if (!Uri.TryCreate(link, UriKind.Absolute, out uri)) {
                return false;
            }
            var query = HttpUtility.ParseQueryString(uri.Query);
            var host = uri.Host.ToLowerInvariant();
            var path = uri.AbsolutePath;
            if (host == "youtu.be") {
                videoUriInfo.Id = path.Substring(1);
            } else if (host == "youtube.com" || host == "www.youtube.com" || host == "m.youtube.com") {
                if (path == "/watch") {
                    videoUriInfo.Id = query["v"];
                } else if (path.StartsWith("/shorts/")) {
                    videoUriInfo.Id = path.Substring("/shorts/".Length);
                    videoUriInfo.IsShort = true;
                }
            }
            if (string.IsNullOrEmpty(videoUriInfo.Id)) {
                return false;
            }

            var start = Regex.Match(query["t"] ?? query["start"] ?? "", @"^(?:(\d+)m)?(\d+)s?$");
            if (start.Success) {
                var minutes = start.Groups[1].Success ? int.Parse(start.Groups[1].Value) : 0;
                videoUriInfo.StartAt = (minutes * 60 + int.Parse(start.Groups[2].Value)).ToString();
            }
            videoUriInfo.PlaylistId = query["list"];
            return true;
        }
    }
}
