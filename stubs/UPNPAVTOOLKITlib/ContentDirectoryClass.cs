// Stand-in for the ContentDirectory service of the UPnP AV toolkit COM library, run by the stand-in server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace UPNPAVTOOLKITlib
{
    /// <summary>
    /// Browses the shared folder as DIDL-Lite: sub-folders are containers, media files are items.
    /// Object ids are paths relative to the shared folder with '/' separators; "0" is the folder itself.
    /// A folder's art is its first picture by name, served over HTTP: a container and its audio and
    /// video items carry it as upnp:albumArtURI, a picture item carries its own file.
    /// </summary>
    public class ContentDirectoryClass
    {
        private static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace UpnpNs = "urn:schemas-upnp-org:metadata-1-0/upnp/";
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".wav", "audio/wav" }, { ".mp3", "audio/mpeg" }, { ".wma", "audio/x-ms-wma" }, { ".flac", "audio/flac" },
            { ".m4a", "audio/mp4" }, { ".ogg", "audio/ogg" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".png", "image/png" }, { ".gif", "image/gif" }, { ".bmp", "image/bmp" }, { ".avi", "video/x-msvideo" },
            { ".mp4", "video/mp4" }, { ".wmv", "video/x-ms-wmv" }, { ".mkv", "video/x-matroska" }, { ".mpg", "video/mpeg" }
        };

        private ServerDevice _device;

        public void Init(IUPnPDevice device)
        {
            _device = (ServerDevice)device;
        }

        public string Browse(string objectId)
        {
            if (!Directory.Exists(_device.Folder))
            {
                UPnPDeviceFinderClass.OnDeviceRemoved(_device.UniqueDeviceName);
                throw new COMException("The media server is gone", 501);
            }
            string prefix = objectId == "0" ? "" : objectId + "/";
            string folder = Path.Combine(_device.Folder, prefix.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(folder))
                throw new COMException("No such object", 701);
            FileServer files = _device.Files.Value;
            string folderArt = FirstPicture(folder);

            var didl = new XElement(Didl + "DIDL-Lite",
                new XAttribute(XNamespace.Xmlns + "dc", Dc), new XAttribute(XNamespace.Xmlns + "upnp", UpnpNs));
            foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                List<string> mimes = Directory.GetFiles(dir).Select(MimeType).Where(m => m != null).ToList();
                string kind = mimes.Any(m => m.StartsWith("audio/")) ? "album.musicAlbum"
                    : mimes.Any(m => m.StartsWith("image/")) ? "album.photoAlbum" : "storageFolder";
                didl.Add(new XElement(Didl + "container",
                    new XAttribute("id", prefix + Path.GetFileName(dir)), new XAttribute("parentID", objectId),
                    new XAttribute("childCount", Directory.GetDirectories(dir).Length + mimes.Count),
                    new XElement(Dc + "title", Path.GetFileName(dir)),
                    new XElement(UpnpNs + "class", "object.container." + kind),
                    AlbumArt(files, prefix + Path.GetFileName(dir) + "/", FirstPicture(dir))));
            }
            foreach (var file in new DirectoryInfo(folder).GetFiles().OrderBy(f => f.Name))
            {
                string mime = MimeType(file.FullName);
                if (mime == null)
                    continue;
                string kind = mime.StartsWith("audio/") ? "audioItem.musicTrack" : mime.StartsWith("image/") ? "imageItem.photo" : "videoItem";
                var res = new XElement(Didl + "res", new Uri(file.FullName).AbsoluteUri,
                    new XAttribute("protocolInfo", "http-get:*:" + mime + ":*"), new XAttribute("size", file.Length));
                res.SetAttributeValue("duration", mime.StartsWith("image/") ? null : MediaDuration(file.FullName));
                didl.Add(new XElement(Didl + "item",
                    new XAttribute("id", prefix + file.Name), new XAttribute("parentID", objectId),
                    new XElement(Dc + "title", Path.GetFileNameWithoutExtension(file.Name)),
                    new XElement(UpnpNs + "class", "object.item." + kind),
                    new XElement(UpnpNs + "album", file.Directory.Name),
                    new XElement(Dc + "date", file.LastWriteTime.ToString("yyyy-MM-dd")), res,
                    AlbumArt(files, prefix, mime.StartsWith("image/") ? file.Name : folderArt)));
            }
            return didl.ToString(SaveOptions.DisableFormatting);
        }

        internal static string MimeType(string file)
        {
            MimeTypes.TryGetValue(Path.GetExtension(file), out string mime);
            return mime;
        }

        // The name of the folder's first picture by name; null when it holds none.
        private static string FirstPicture(string folder)
        {
            return Directory.GetFiles(folder).Where(f => (MimeType(f) ?? "").StartsWith("image/"))
                .Select(Path.GetFileName).OrderBy(n => n).FirstOrDefault();
        }

        // upnp:albumArtURI of a picture in the folder with the given id prefix; null for no picture.
        private static XElement AlbumArt(FileServer files, string prefix, string picture)
        {
            return picture == null ? null : new XElement(UpnpNs + "albumArtURI", files.UriOf(prefix + picture));
        }

        // The length read by TagLibSharp; null when it can't read the file (its readers throw
        // CorruptFileException, UnsupportedFormatException or a plain Exception).
        private static string MediaDuration(string file)
        {
            try
            {
                using (TagLib.File media = TagLib.File.Create(file))
                    return Upnp.FormatTime(media.Properties.Duration);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
