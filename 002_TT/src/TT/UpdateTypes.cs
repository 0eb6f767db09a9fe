/*
 * UnpackInfo names one file, its destination and how to install it; UpdateEventArgs carries the
 * file, mode and percent progress.
 */
using System;
using TT.Classes;

namespace TT
{
    public class UnpackInfo
    {
        public string Filename { get; set; }
        public string FullFilename { get; set; }
        public string DestinationPath { get; set; }
        public string Action { get; set; }
    }

    public class UpdateEventArgs
    {
        public string Filename { get; set; }
        public UpdateMode UpdateMode { get; set; }
        public int PercentComplete { get; set; }
    }
}
