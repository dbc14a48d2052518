/*
 * Unit tests pin down shared helpers: duration parsing, file-size text, path trimming, saving
 * renderer settings and unpacking a flick point from one integer. The settings test writes through
 * the shared UserSettings singleton and reads the result back through a new Properties.Settings
 * instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using MediaController.Utils;
using MediaController.ViewUtils;
using Xunit;

namespace MediaController.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Hours past 24 roll into days, so 25:10:00 equals one day and 1:10:00; null, empty,
        /// two-part or non-numeric text must give zero rather than throw.
        /// </summary>
        [Theory]
        [InlineData("0:03:25", "00:03:25")]
        [InlineData("1:02:03.5", "01:02:03.5")]
        [InlineData("12:00:01.250", "12:00:01.25")]
        [InlineData("25:10:00", "1.01:10:00")]
        [InlineData("", "00:00:00")]
        [InlineData(null, "00:00:00")]
        [InlineData("NOT_IMPLEMENTED", "00:00:00")]
        [InlineData("1:02", "00:00:00")]
        [InlineData("1:xx:03", "00:00:00")]
        public void GetTimeSpan_ParsesDurationsAndGivesZeroForBadText(string text, string expected)
        {
            Assert.Equal(TimeSpan.Parse(expected, CultureInfo.InvariantCulture), Helper.GetTimeSpan(text));
        }

        /// <summary>
        /// Each unit step divides by 1024, e.g. 3355443.2 / 1048576 = 3.2 MB.
        /// </summary>
        [Theory]
        [InlineData(0, "0 B")]
        [InlineData(512, "512 B")]
        [InlineData(1023, "1023 B")]
        [InlineData(1536, "1.5 KB")]
        [InlineData(3355443.2, "3.2 MB")]
        [InlineData(1181116006.4, "1.1 GB")]
        public void GetFileSizeString_UsesBinaryStepsAndInvariantCulture(double bytes, string expected)
        {
            // German culture uses a comma as the decimal separator, so the expected "1.5 KB" shows
            // the formatting ignores the thread culture; the finally block restores the culture
            // for later tests on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(expected, Helper.GetFileSizeString(bytes));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("Server/Music/Album/Track", 2, "Album/Track")]
        [InlineData("Server/Music", 2, "Server/Music")]
        [InlineData("Server", 2, "Server")]
        public void ExtractPathBranch_GivesLastSegments(string path, int n, string expected)
        {
            Assert.Equal(expected, Helper.ExtractPathBranch(path, n));
        }

        [Fact]
        public void UserSettings_SavedRendererNameIsReadByNewSettings()
        {
            // A GUID suffix keeps the name unique so Single matches only this entry; the finally
            // block removes it and saves again.
            string udn = "uuid:test-" + Guid.NewGuid();
            DeviceConfig config = new DeviceConfig { UniqueDeviceName = udn, DisplayName = "Kitchen", Type = "UpnpMediaRenderer" };
            UserSettings.Instance.RendererConfigList.Add(config);
            try
            {
                UserSettings.Instance.SaveSettings();

                DeviceConfig read = new Properties.Settings().RendererConfigList.Single(c => c.UniqueDeviceName == udn);
                Assert.Equal("Kitchen", read.DisplayName);
                Assert.Equal("UpnpMediaRenderer", read.Type);
            }
            finally
            {
                UserSettings.Instance.RendererConfigList.Remove(config);
                UserSettings.Instance.SaveSettings();
            }
        }

        [Theory]
        [InlineData(100, -2)]
        [InlineData(-5, 300)]
        [InlineData(-32768, -1)]
        public void FlickPoint_SplitsPackedValueIntoSignedWords(short x, short y)
        {
            // The ushort cast stops sign extension: -5 is 0xFFFB, giving 0x012CFFFB with y = 300,
            // whereas as an int it would fill the upper 16 bits and erase y.
            int packed = (y << 16) | (ushort)x;

            FlickPoint point = new FlickPoint(packed);

            Assert.Equal(x, point.X);
            Assert.Equal(y, point.Y);
        }
    }
}
