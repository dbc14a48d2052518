using System;
using System.Runtime.InteropServices;
using MediaController.Common;
using MediaController.Utils;
using UPNPAVTOOLKITlib;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// One UPnP media renderer, driven through its AVTransport and RenderingControl services.
    /// Device failures (COMException) come back as false, -1 or null; only the position query throws.
    /// </summary>
    public class Renderer
    {
        private IUPnPDevice _device;
        private AVTransportClass _transport = new AVTransportClass();
        private RenderingControlClass _renderingControl = new RenderingControlClass();
        private PlayListItem _loadedItem;

        public string UniqueDeviceName { get { return _device.UniqueDeviceName; } }
        public string Name { get; set; }
        public string Description { get { return _device.Description; } }
        public string ModelName { get { return _device.ModelName; } }
        public string ModelNumber { get { return _device.ModelNumber; } }

        /// <summary>
        /// Raised on the thread of the device's event notification, not on the UI thread.
        /// </summary>
        public event StateChangedDelegate StateChanged;
        public event EventHandler Removed;

        public Renderer(IUPnPDevice device)
        {
            _device = device;
            Name = device.FriendlyName;
            _transport.Init(device);
            _renderingControl.Init(device);
            _transport.StateVariableChanged += OnStateVariableChanged;
            _renderingControl.StateVariableChanged += OnStateVariableChanged;
        }

        #region Transport
        /// <summary>
        /// Loads the item's resource first unless it is the item already loaded, so a paused item resumes.
        /// A container has no resource and can't be played.
        /// </summary>
        public bool Play(PlayListItem item)
        {
            LibraryContainer media = item.LibraryContainer;
            if (media == null || string.IsNullOrEmpty(media.ResourceUri))
                return false;

            return Call(() =>
            {
                if (item != _loadedItem)
                {
                    _transport.SetAVTransportURI(media.ResourceUri, media.Metadata);
                    _loadedItem = item;
                }
                _transport.Play();
            });
        }

        public bool Pause(PlayListItem item)
        {
            return Call(_transport.Pause);
        }

        public bool Stop(PlayListItem item)
        {
            return Call(_transport.Stop);
        }

        public bool Seek(PlayListItem item, TimeSpan position)
        {
            string target = string.Format("{0}:{1:00}:{2:00}", (int)position.TotalHours, position.Minutes, position.Seconds);
            return Call(() => _transport.Seek(target));
        }

        public PlayListItemPosition GetCurrentTrackPosition(PlayListItem item)
        {
            string duration, position;
            try
            {
                _transport.GetPositionInfo(out duration, out position);
            }
            catch (COMException)
            {
                throw new StandardErrorException(StandardError.DeviceInternalError);
            }
            return new PlayListItemPosition { Duration = Helper.GetTimeSpan(duration), Position = Helper.GetTimeSpan(position) };
        }
        #endregion

        #region Rendering control
        /// <summary>
        /// -1 when the renderer can't tell its volume.
        /// </summary>
        public double GetVolume()
        {
            try
            {
                return _renderingControl.GetVolume();
            }
            catch (COMException)
            {
                return -1;
            }
        }

        public bool SetVolume(double volume)
        {
            return Call(() => _renderingControl.SetVolume((int)Math.Round(volume)));
        }

        /// <summary>
        /// null when the renderer can't tell whether it is muted.
        /// </summary>
        public bool? GetMute()
        {
            try
            {
                return _renderingControl.GetMute();
            }
            catch (COMException)
            {
                return null;
            }
        }

        public bool SetMute(bool mute)
        {
            return Call(() => _renderingControl.SetMute(mute));
        }
        #endregion

        public void ReportRemoval()
        {
            Removed?.Invoke(this, EventArgs.Empty);
        }

        private void OnStateVariableChanged(string name, string value)
        {
            StateChanged?.Invoke(name, value);
        }

        private static bool Call(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
