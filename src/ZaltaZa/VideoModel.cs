/*
 * Holds a list of video records, each tying a daily fix id and title to a remote URL and a local
 * path.
 */
using System.Collections.Generic;

namespace ZaltaZa
{
    public class VideoData
    {
        public List<VideoResource> videoPaths;
        /// <summary>
        /// Empties the existing list in place, so videoPaths must already be assigned.
        /// </summary>
        public void reset() {
            videoPaths.Clear();
        }
    }

    public class VideoResource
    {
        public string daily_fix_id;
        public string title;
        public string video_url;
        public string video_path;
        public string date;
    }

}
