using System;
using System.Windows.Media;

namespace TT
{
    /// <summary>
    /// Points the storyboard's MediaTimeline at the session's video.
    /// </summary>
    public class VideoManager : IVideoManager
    {
        private MediaTimeline _mediaTimeline;

        public void Init(MediaTimeline mediaTimeline)
        {
            _mediaTimeline = mediaTimeline;
        }

        /// <summary>
        /// The full path of the video; may be set from a worker thread.
        /// </summary>
        public String FirstVideoFileName
        {
            get { return (string)_mediaTimeline.Dispatcher.Invoke(new Func<string>(() => _mediaTimeline.Source == null ? null : _mediaTimeline.Source.LocalPath)); }
            set { _mediaTimeline.Dispatcher.Invoke(new Action(() => _mediaTimeline.Source = string.IsNullOrEmpty(value) ? null : new Uri(value, UriKind.Absolute))); }
        }

        public void Clear()
        {
            FirstVideoFileName = null;
        }
    }
}
