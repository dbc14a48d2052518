// Stand-in for the RenderingControl service of the UPnP AV toolkit COM library, run by the stand-in renderer.
using System.Runtime.InteropServices;

namespace UPNPAVTOOLKITlib
{
    /// <summary>
    /// Volume (0-100) and mute of the renderer.
    /// </summary>
    public class RenderingControlClass
    {
        private RendererDevice _device;

        public event StateVariableChangedHandler StateVariableChanged;

        public void Init(IUPnPDevice device)
        {
            _device = (RendererDevice)device;
            _device.RenderingChanged += (name, value) => StateVariableChanged?.Invoke(name, value);
        }

        public int GetVolume()
        {
            return _device.Volume;
        }

        public void SetVolume(int volume)
        {
            if (volume < 0 || volume > 100)
                throw new COMException("Invalid args", 402);
            lock (_device.Sync)
            {
                if (_device.Volume == volume)
                    return;
                _device.Volume = volume;
                _device.Raise(false, "Volume", volume.ToString());
            }
        }

        public bool GetMute()
        {
            return _device.Mute;
        }

        public void SetMute(bool mute)
        {
            lock (_device.Sync)
            {
                if (_device.Mute == mute)
                    return;
                _device.Mute = mute;
                _device.Raise(false, "Mute", mute ? "1" : "0");
            }
        }
    }
}
