// Stand-in devices on the network, behind the UPnP AV toolkit stand-in.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;

namespace UPNPAVTOOLKITlib
{
    internal abstract class StandInDevice : IUPnPDevice
    {
        protected StandInDevice(string udn, string friendlyName, string description, string type)
        {
            UniqueDeviceName = udn;
            FriendlyName = friendlyName;
            Description = description;
            Type = type;
        }

        public string UniqueDeviceName { get; }
        public string FriendlyName { get; }
        public string Description { get; }
        public string ModelName { get { return "MediaController Stand-in"; } }
        public string ModelNumber { get { return "1.0"; } }
        public string Type { get; }
    }

    // The media server: shares one folder, and serves its files over HTTP from the first browse on.
    internal sealed class ServerDevice : StandInDevice
    {
        public ServerDevice(string folder)
            : base("uuid:6f1c2e3a-7b4d-4c5e-9f60-000000000002", "MediaController Server",
                   "Stand-in media server sharing " + folder, UPnPDeviceFinderClass.MediaServerType)
        {
            Folder = folder;
            Files = new Lazy<FileServer>(() => new FileServer(folder));
        }

        public string Folder { get; }
        public Lazy<FileServer> Files { get; }
    }

    /// <summary>
    /// The media renderer: its transport and rendering state, shared by every service object
    /// initialised on it. Notifications go out in order on thread-pool threads, each 0.2 s after the
    /// change that raised it, as a device's moderated events do (UPnP sends AVTransport's LastChange
    /// at most each 0.2 s), so they come after the action's answer.
    /// </summary>
    internal sealed class RendererDevice : StandInDevice
    {
        private Task _events = Task.FromResult(0);

        public RendererDevice()
            : base("uuid:6f1c2e3a-7b4d-4c5e-9f60-000000000001", "MediaController Renderer",
                   "Stand-in media renderer", UPnPDeviceFinderClass.MediaRendererType)
        {
        }

        public readonly object Sync = new object();
        public string State = "NO_MEDIA_PRESENT";
        public TimeSpan Duration;
        public TimeSpan Offset;
        public readonly Stopwatch Clock = new Stopwatch();
        public int Volume = 50;
        public bool Mute;

        public event StateVariableChangedHandler TransportChanged;
        public event StateVariableChangedHandler RenderingChanged;

        public TimeSpan Position { get { return Offset + Clock.Elapsed; } }

        // Called under Sync; each notification waits 0.2 s from its own change, and for the one before.
        public void Raise(bool transport, string name, string value)
        {
            StateVariableChangedHandler handler = transport ? TransportChanged : RenderingChanged;
            _events = Task.WhenAll(_events, Task.Delay(200)).ContinueWith(_ => handler?.Invoke(name, value), TaskScheduler.Default);
        }
    }

    // UPnP times: "H:MM:SS", the seconds may carry a fraction.
    internal static class Upnp
    {
        public static string FormatTime(TimeSpan time)
        {
            return string.Format("{0}:{1:mm\\:ss}", (int)time.TotalHours, time);
        }

        public static bool TryParseTime(string text, out TimeSpan time)
        {
            time = TimeSpan.Zero;
            string[] parts = (text ?? "").Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int minutes)
                || !double.TryParse(parts[2], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double seconds))
                return false;
            time = new TimeSpan(hours, minutes, 0) + TimeSpan.FromSeconds(seconds);
            return true;
        }
    }
}
