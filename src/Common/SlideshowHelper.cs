/*
 * Times how long the current slide has shown with a Stopwatch that starts at construction. Start
 * restarts the count, and Pause and Resume stop and continue it. Position caps the elapsed time at
 * the five-second Duration, and HasExpired turns true once that much running time has passed.
 */
using System;
using System.Diagnostics;

namespace MediaController.Common
{
    /// <summary>
    /// Times how long a picture shows. The clock runs from construction.
    /// </summary>
    public class SlideshowHelper
    {
        private const int SlideSeconds = 5;
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        public TimeSpan Duration { get { return TimeSpan.FromSeconds(SlideSeconds); } }

        public TimeSpan Position
        {
            get
            {
                TimeSpan elapsed = _clock.Elapsed;
                return elapsed < Duration ? elapsed : Duration;
            }
        }

        public void Start()
        {
            _clock.Restart();
        }

        public void Pause()
        {
            _clock.Stop();
        }

        public void Resume()
        {
            _clock.Start();
        }

        public bool HasExpired()
        {
            return _clock.Elapsed >= Duration;
        }
    }
}
