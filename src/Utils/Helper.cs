using System;
using System.Globalization;

namespace MediaController.Utils
{
    /// <summary>
    /// Text helpers for durations, file sizes and library paths.
    /// </summary>
    public static class Helper
    {
        private static readonly string[] _sizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Parses a UPnP duration "H+:MM:SS[.fraction]"; empty or bad text gives TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetTimeSpan(string text)
        {
            if (string.IsNullOrEmpty(text))
                return TimeSpan.Zero;

            string[] parts = text.Split(':');
            int hours, minutes;
            double seconds;
            if (parts.Length != 3
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out minutes)
                || !double.TryParse(parts[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds))
                return TimeSpan.Zero;

            return new TimeSpan(hours, minutes, 0) + TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Bytes as "512 B", or in 1024 steps with one decimal: "1.5 KB", "3.2 MB", "1.1 GB".
        /// </summary>
        public static string GetFileSizeString(double bytes)
        {
            int unit = 0;
            while (bytes >= 1024 && unit < _sizeUnits.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return bytes.ToString(unit == 0 ? "0" : "0.0", CultureInfo.InvariantCulture) + " " + _sizeUnits[unit];
        }

        /// <summary>
        /// The last n segments of a '/' path; the whole path when it has no more than n.
        /// </summary>
        public static string ExtractPathBranch(string path, int n)
        {
            string[] segments = path.Split('/');
            if (segments.Length <= n)
                return path;
            return string.Join("/", segments, segments.Length - n, n);
        }
    }
}
