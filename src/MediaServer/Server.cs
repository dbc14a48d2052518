using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using MediaController.Common;
using UPNPAVTOOLKITlib;

namespace MediaController.MediaServer
{
    /// <summary>
    /// One UPnP media server, browsed through its ContentDirectory service.
    /// </summary>
    public class Server
    {
        private IUPnPDevice _device;
        private ContentDirectoryClass _directory = new ContentDirectoryClass();

        public string UniqueDeviceName { get { return _device.UniqueDeviceName; } }
        public string Name { get { return _device.FriendlyName; } }
        public string Description { get { return _device.Description; } }
        public IUPnPDevice InternalDevice { get { return _device; } }

        /// <summary>
        /// Relative art URIs are resolved against this address. The stand-in server runs on this machine.
        /// </summary>
        public IPAddress NetworkInterfaceAddress { get { return IPAddress.Loopback; } }

        public Server(IUPnPDevice device)
        {
            _device = device;
            _directory.Init(device);
        }

        /// <summary>
        /// The top-level containers; an empty list when the server can't be browsed.
        /// </summary>
        public List<LibraryContainer> GetContainers()
        {
            try
            {
                return Browse(null);
            }
            catch (Exception)
            {
                return new List<LibraryContainer>();
            }
        }

        /// <summary>
        /// The children of a container, or of the root for null.
        /// </summary>
        internal List<LibraryContainer> Browse(LibraryContainer parent)
        {
            XDocument didl = XDocument.Parse(_directory.Browse(parent == null ? "0" : parent.Id));
            return didl.Root.Elements().Select(element => new LibraryContainer(this, parent, element)).ToList();
        }
    }
}
