/*
 * Holds an item's length and current playback position as TimeSpans.
 */
using System;

namespace MediaController.Common
{
    public class PlayListItemPosition
    {
        public TimeSpan Duration { get; set; }
        public TimeSpan Position { get; set; }
    }
}
