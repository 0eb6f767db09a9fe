using System;

namespace TT
{
    /// <summary>
    /// The description of a session, read from the header of its manifest. Languages, VSVersions
    /// and Components hold comma-separated names as the manifest lists them.
    /// </summary>
    public class SessionHeader
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Date { get; set; }
        public string Version { get; set; }
        public string Languages { get; set; }
        public string VSVersions { get; set; }
        public string Components { get; set; }

        /// <summary>
        /// The video file, relative to the session folder.
        /// </summary>
        public string Video { get; set; }

        private DependencyPropertyHelper<TimeSpan> _Duration;
        /// <summary>
        /// The length of the session's video; created on first use so that bindings made to it
        /// stay in place when it changes.
        /// </summary>
        public DependencyPropertyHelper<TimeSpan> Duration { get { if (_Duration == null) _Duration = new DependencyPropertyHelper<TimeSpan>(); return _Duration; } }
    }
}
