// Stand-in for the UPnP AV toolkit COM library (UPNPAVTOOLKITlib) and for the devices on the network:
// the finder always finds one MediaRenderer and one MediaServer, both simulated in this process.
// The server shares a local folder; the renderer keeps a real transport state, clock, volume and mute.
using System;
using System.Collections.Generic;

namespace UPNPAVTOOLKITlib
{
    public interface IUPnPDevice
    {
        string UniqueDeviceName { get; }
        string FriendlyName { get; }
        string Description { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string Type { get; }
    }

    public delegate void DeviceRemovedHandler(string udn);

    /// <summary>
    /// Finds the stand-in devices: one renderer and one server, created afresh on each search.
    /// </summary>
    public class UPnPDeviceFinderClass
    {
        public const string MediaRendererType = "urn:schemas-upnp-org:device:MediaRenderer:1";
        public const string MediaServerType = "urn:schemas-upnp-org:device:MediaServer:1";

        public static event DeviceRemovedHandler DeviceRemoved;

        public List<IUPnPDevice> FindByType(string typeUri)
        {
            var devices = new List<IUPnPDevice>();
            if (typeUri == MediaRendererType)
                devices.Add(new RendererDevice());
            else if (typeUri == MediaServerType)
            {
                string folder = Environment.GetEnvironmentVariable("MEDIACONTROLLER_MEDIA");
                if (string.IsNullOrEmpty(folder))
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                devices.Add(new ServerDevice(folder));
            }
            return devices;
        }

        internal static void OnDeviceRemoved(string udn)
        {
            DeviceRemoved?.Invoke(udn);
        }
    }
}
