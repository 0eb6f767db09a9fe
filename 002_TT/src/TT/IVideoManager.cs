/*
 * Contract exposing the first video file name as a settable property.
 */
using System;

namespace TT
{
    public interface IVideoManager
    {
        String FirstVideoFileName { get; set; }
    }
}
