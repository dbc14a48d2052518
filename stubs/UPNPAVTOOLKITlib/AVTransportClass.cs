// Stand-in for the AVTransport service of the UPnP AV toolkit COM library, run by the stand-in renderer.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace UPNPAVTOOLKITlib
{
    public delegate void StateVariableChangedHandler(string name, string value);

    /// <summary>
    /// Transport of the renderer: NO_MEDIA_PRESENT, STOPPED, PLAYING, PAUSED_PLAYBACK, with a position
    /// that runs with the clock while playing and stops by itself at the end of the track.
    /// </summary>
    public class AVTransportClass
    {
        private RendererDevice _device;

        public event StateVariableChangedHandler StateVariableChanged;

        public void Init(IUPnPDevice device)
        {
            _device = (RendererDevice)device;
            _device.TransportChanged += (name, value) => StateVariableChanged?.Invoke(name, value);
        }

        public void SetAVTransportURI(string uri, string metadata)
        {
            lock (_device.Sync)
            {
                _device.Duration = ReadDuration(metadata);
                SetState(string.IsNullOrEmpty(uri) ? "NO_MEDIA_PRESENT" : "STOPPED");
            }
        }

        public void Play()
        {
            lock (_device.Sync)
            {
                RequireMedia();
                _device.Clock.Start();
                SetState("PLAYING");
            }
        }

        public void Pause()
        {
            lock (_device.Sync)
            {
                CheckEnd();
                if (_device.State != "PLAYING")
                    throw new COMException("Transition not available", 701);
                _device.Clock.Stop();
                SetState("PAUSED_PLAYBACK");
            }
        }

        // With no media present there is nothing to stop: it succeeds and changes nothing.
        public void Stop()
        {
            lock (_device.Sync)
            {
                if (_device.State != "NO_MEDIA_PRESENT")
                    SetState("STOPPED");
            }
        }

        public void Seek(string target)
        {
            lock (_device.Sync)
            {
                RequireMedia();
                if (!Upnp.TryParseTime(target, out TimeSpan position)
                    || (_device.Duration > TimeSpan.Zero && position > _device.Duration))
                    throw new COMException("Illegal seek target", 711);
                _device.Offset = position;
                if (_device.Clock.IsRunning)
                    _device.Clock.Restart();
                else
                    _device.Clock.Reset();
            }
        }

        public void GetPositionInfo(out string trackDuration, out string relTime)
        {
            lock (_device.Sync)
            {
                CheckEnd();
                trackDuration = Upnp.FormatTime(_device.Duration);
                relTime = Upnp.FormatTime(_device.Position);
            }
        }

        private void RequireMedia()
        {
            CheckEnd();
            if (_device.State == "NO_MEDIA_PRESENT")
                throw new COMException("Transition not available", 701);
        }

        private void CheckEnd()
        {
            if (_device.State == "PLAYING" && _device.Duration > TimeSpan.Zero && _device.Position >= _device.Duration)
                SetState("STOPPED");
        }

        // Stopping or unloading rewinds to the start; only a real change is announced.
        private void SetState(string state)
        {
            if (state == "STOPPED" || state == "NO_MEDIA_PRESENT")
            {
                _device.Clock.Reset();
                _device.Offset = TimeSpan.Zero;
            }
            if (_device.State == state)
                return;
            _device.State = state;
            _device.Raise(true, "TransportState", state);
        }

        private static TimeSpan ReadDuration(string metadata)
        {
            try
            {
                XElement res = XDocument.Parse(metadata ?? "").Descendants().FirstOrDefault(e => e.Name.LocalName == "res");
                return Upnp.TryParseTime((string)res?.Attribute("duration"), out TimeSpan duration) ? duration : TimeSpan.Zero;
            }
            catch (XmlException)
            {
                return TimeSpan.Zero;
            }
        }
    }
}
