using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using MediaController.Common;
using MediaController.MediaRenderer;
using MediaController.MediaServer;
using UPNPAVTOOLKITlib;
using Xunit;

namespace MediaController.Tests
{
    /// <summary>
    /// Renderer and Server on the toolkit stand-in, sharing a folder made here: Album holds two .wav
    /// files (3 s and 2 s of silence) and a cover .jpg, Pictures one .jpg.
    /// </summary>
    public class UpnpTests : IDisposable
    {
        /// <summary>
        /// Compared byte for byte with the album art download, so the server must serve Cover.jpg
        /// unchanged.
        /// </summary>
        private static readonly byte[] Cover = { 0xFF, 0xD8, 0x01, 0x02, 0xFF, 0xD9 };
        /// <summary>
        /// A Guid in the name keeps concurrent or leftover runs from sharing a folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mc-upnp-" + Guid.NewGuid().ToString("N"));

        public UpnpTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "Album"));
            Directory.CreateDirectory(Path.Combine(_folder, "Pictures"));
            WriteWav(Path.Combine(_folder, "Album", "One.wav"), 3);
            WriteWav(Path.Combine(_folder, "Album", "Two.wav"), 2);
            File.WriteAllBytes(Path.Combine(_folder, "Pictures", "Photo.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            File.WriteAllBytes(Path.Combine(_folder, "Album", "Cover.jpg"), Cover);
        }

        public void Dispose()
        {
            // The folder may already be gone, because the DeviceRemoved test deletes it.
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        #region Server
        [Fact]
        public void TopLevelContainersHaveTheirClassAndArtAndAlbumTracksTheirHeaderValues()
        {
            var containers = FindServer().GetContainers();

            var album = containers.Single(c => c.Title == "Album");
            var pictures = containers.Single(c => c.Title == "Pictures");
            Assert.True(album.IsContainer && album.IsTopLevel && album.IsMusicAlbum && !album.IsPhotoAlbum);
            Assert.True(pictures.IsContainer && pictures.IsPhotoAlbum && !pictures.IsMusicAlbum);
            // Photo.jpg is the only file in Pictures, so the container has exactly one child.
            Assert.True(pictures.Children.Single().IsPhotoItem);
            using (var client = new WebClient())
                Assert.Equal(Cover, client.DownloadData(album.ArtUri));

            // Cover.jpg is also a child of Album, so picture items are filtered out before the
            // tracks are checked.
            var tracks = album.Children.Where(t => !t.IsPhotoItem).OrderBy(t => t.Title).ToList();
            Assert.Equal(new[] { "One", "Two" }, tracks.Select(t => t.Title));
            Assert.All(tracks, t => Assert.True(t.IsMusicItem && !t.IsContainer && !t.IsTopLevel && t.ResourceUri.Length > 0));
            // The wav files hold 3 s and 2 s of samples, which the server reports as H:MM:SS
            // durations.
            Assert.Equal(new[] { "0:00:03", "0:00:02" }, tracks.Select(t => t.Duration));
            // Each size is 44 header bytes plus 16000 bytes a second: 44 + 48000 = 48044 and 44 +
            // 32000 = 32044.
            Assert.Equal(new[] { "48044", "32044" }, tracks.Select(t => t.Size));
            Assert.Equal("/Album/One", tracks[0].LibraryPath);
        }

        [Fact]
        public void DeletedFolderGivesNoContainersAndRaisesDeviceRemoved()
        {
            Server server = FindServer();
            string removed = null;
            DeviceRemovedHandler handler = udn => removed = udn;
            UPnPDeviceFinderClass.DeviceRemoved += handler;
            try
            {
                // Deleting the shared folder after the server was found is what makes the next
                // browse find no folder.
                Directory.Delete(_folder, true);
                Assert.Empty(server.GetContainers());
                Assert.Equal(server.UniqueDeviceName, removed);
            }
            finally
            {
                // DeviceRemoved is static, so the handler is detached even when an assertion
                // fails.
                UPnPDeviceFinderClass.DeviceRemoved -= handler;
            }
        }
        #endregion

        #region Renderer
        [Fact]
        public void PlayPauseAndStopReachTheirTransportStates()
        {
            Renderer renderer = FindRenderer();
            PlayListItem item = Track("One");

            Assert.True(ReachesState(renderer, "PLAYING", () => renderer.Play(item)));
            // Lets more than 1 s of the 3 s track play before the position is read.
            Thread.Sleep(1200);
            PlayListItemPosition position = renderer.GetCurrentTrackPosition(item);
            Assert.Equal(TimeSpan.FromSeconds(3), position.Duration);
            Assert.True(position.Position >= TimeSpan.FromSeconds(1), position.Position.ToString());

            Assert.True(ReachesState(renderer, "PAUSED_PLAYBACK", () => renderer.Pause(item)));
            Assert.True(ReachesState(renderer, "PLAYING", () => renderer.Play(item)));
            Assert.True(ReachesState(renderer, "STOPPED", () => renderer.Stop(item)));
        }

        [Fact]
        public void SeekWithinTheTrackSucceedsAndPastItsEndFails()
        {
            Renderer renderer = FindRenderer();
            PlayListItem item = Track("One");

            Assert.True(renderer.Play(item));
            Assert.True(renderer.Seek(item, TimeSpan.FromSeconds(1)));
            // One hour is past the end of the 3 s track, so the seek is expected to fail.
            Assert.False(renderer.Seek(item, TimeSpan.FromHours(1)));
            renderer.Stop(item);
        }

        [Fact]
        public void PlayingAContainerFails()
        {
            var album = FindServer().GetContainers().Single(c => c.Title == "Album");

            // Wraps a container, not a track, in a PlayListItem; the test expects Play to report
            // failure.
            Assert.False(FindRenderer().Play(new PlayListItem(album, 0)));
        }

        [Fact]
        public void VolumeAndMuteRoundTrip()
        {
            Renderer renderer = FindRenderer();

            // The volume is set from a fractional value, and reading back 37 shows that it is
            // rounded to the nearest whole step.
            Assert.True(renderer.SetVolume(36.6));
            Assert.Equal(37, renderer.GetVolume());
            Assert.True(renderer.SetMute(true));
            Assert.True(renderer.GetMute());
            Assert.True(renderer.SetMute(false));
            Assert.False(renderer.GetMute());
        }
        #endregion

        private Server FindServer()
        {
            // The finder reads this variable on each search, so it must be set before FindByType.
            Environment.SetEnvironmentVariable("MEDIACONTROLLER_MEDIA", _folder);
            return new Server(new UPnPDeviceFinderClass().FindByType(UPnPDeviceFinderClass.MediaServerType).Single());
        }

        private static Renderer FindRenderer()
        {
            return new Renderer(new UPnPDeviceFinderClass().FindByType(UPnPDeviceFinderClass.MediaRendererType).Single());
        }

        private PlayListItem Track(string title)
        {
            var album = FindServer().GetContainers().Single(c => c.Title == "Album");
            return new PlayListItem(album.Children.Single(t => t.Title == title), 0);
        }

        /// <summary>
        /// Runs the action and waits for the TransportState event, which comes on another thread.
        /// </summary>
        private static bool ReachesState(Renderer renderer, string state, Func<bool> action)
        {
            using (var reached = new ManualResetEvent(false))
            {
                StateChangedDelegate handler = (name, value) => { if (name == "TransportState" && value == state) reached.Set(); };
                renderer.StateChanged += handler;
                try
                {
                    // The && skips the wait when the action fails; otherwise the event must arrive
                    // within 5 s.
                    return action() && reached.WaitOne(5000);
                }
                finally
                {
                    // Detached so that later state changes don't signal a disposed event.
                    renderer.StateChanged -= handler;
                }
            }
        }

        /// <summary>
        /// 8 kHz mono 16-bit PCM silence: 44 header bytes and 16000 bytes a second.
        /// </summary>
        private static void WriteWav(string path, int seconds)
        {
            // 8000 samples a second at 2 bytes each gives 16000 bytes a second.
            int dataSize = 16000 * seconds;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Written as char arrays so that BinaryWriter writes the raw ASCII tags, without
                // the length prefix it adds to strings.
                writer.Write("RIFF".ToCharArray());
                // The RIFF chunk size is the file size minus 8: the 36 remaining header bytes plus
                // the data.
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                // A fmt chunk of 16 bytes: format 1 (PCM), 1 channel, 8000 Hz, 16000 bytes a
                // second, block align 2 and 16 bits a sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
        }
    }
}
