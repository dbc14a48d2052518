/*
 * Turns one DIDL-Lite element from a media server browse into a library node. The constructor
 * reads the Dublin Core and UPnP child elements and the first res element into string properties.
 * It sets the kind flags from the upnp:class prefix and builds LibraryPath from the parent passed
 * in. Children are fetched on first read through Server.Browse, which builds each child with this
 * node as its parent, so paths chain down from the top.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using MediaController.MediaServer;

namespace MediaController.Common
{
    /// <summary>
    /// One DIDL-Lite container or item of a media server. Values the DIDL-Lite doesn't give are null.
    /// </summary>
    public class LibraryContainer
    {
        /// <summary>
        /// Child lookups must use these exact namespace URIs; with any other, Element returns null
        /// and the property stays null.
        /// </summary>
        private static readonly XNamespace Didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";

        /// <summary>
        /// Stays null until Children is first read; an empty result is a non-null list, so it is
        /// cached and not browsed again.
        /// </summary>
        private List<LibraryContainer> _children;

        internal string Id { get; private set; }
        public Server Server { get; private set; }

        /// <summary>
        /// A DIDL-Lite document holding just this element, as the renderer takes it with the resource URI.
        /// </summary>
        public string Metadata { get; private set; }
        public string Title { get; private set; }
        public string Album { get; private set; }
        public string Artist { get; private set; }
        public string Genre { get; private set; }
        public string TrackNumber { get; private set; }
        public string Duration { get; private set; }
        public string Size { get; private set; }
        public string Date { get; private set; }
        public string ArtUri { get; private set; }
        public string ResourceUri { get; private set; }

        public bool IsContainer { get; private set; }
        public bool IsMusicAlbum { get; private set; }
        public bool IsPhotoAlbum { get; private set; }
        public bool IsMusicPlayList { get; private set; }
        public bool IsMusicItem { get; private set; }
        public bool IsPhotoItem { get; private set; }
        public bool IsVideoItem { get; private set; }
        public bool IsTopLevel { get; private set; }

        /// <summary>
        /// "/" + the titles from the top, e.g. "/Album/Track".
        /// </summary>
        public string LibraryPath { get; private set; }

        /// <summary>
        /// The server's own path of the object. DIDL-Lite names none, so it stays null and
        /// LibraryContainerViewModel shows LibraryPath.
        /// </summary>
        public string StoragePath { get; private set; }

        /// <summary>
        /// The element must sit under a parent (the DIDL-Lite root), or reading element.Parent.Name
        /// below throws NullReferenceException.
        /// </summary>
        internal LibraryContainer(Server server, LibraryContainer parent, XElement element)
        {
            Server = server;
            Id = (string)element.Attribute("id");
            // Copies the root's name and attributes, including its namespace declarations, but
            // none of the siblings, so the result is a one-element DIDL-Lite document on a single
            // line.
            Metadata = new XElement(element.Parent.Name, element.Parent.Attributes(), element).ToString(SaveOptions.DisableFormatting);
            Title = (string)element.Element(Dc + "title");
            Album = (string)element.Element(Upnp + "album");
            // Falls back to dc:creator only when upnp:artist is absent.
            Artist = (string)element.Element(Upnp + "artist") ?? (string)element.Element(Dc + "creator");
            Genre = (string)element.Element(Upnp + "genre");
            TrackNumber = (string)element.Element(Upnp + "originalTrackNumber");
            Date = (string)element.Element(Dc + "date");
            ArtUri = (string)element.Element(Upnp + "albumArtURI");

            // Element returns only the first res; any further res entries are ignored.
            XElement res = element.Element(Didl + "res");
            if (res != null)
            {
                ResourceUri = res.Value;
                Duration = (string)res.Attribute("duration");
                Size = (string)res.Attribute("size");
            }

            // A missing class becomes an empty string, so every class-based flag is false, while
            // IsContainer can still be true.
            string upnpClass = (string)element.Element(Upnp + "class") ?? string.Empty;
            // A prefix match also covers subclasses, e.g. "object.item.audioItem.musicTrack" sets
            // IsMusicItem; ordinal comparison is case-sensitive.
            Func<string, bool> isClass = prefix => upnpClass.StartsWith(prefix, StringComparison.Ordinal);
            IsContainer = element.Name == Didl + "container";
            IsMusicAlbum = isClass("object.container.album.musicAlbum");
            IsPhotoAlbum = isClass("object.container.album.photoAlbum");
            IsMusicPlayList = isClass("object.container.playlistContainer");
            IsMusicItem = isClass("object.item.audioItem");
            IsPhotoItem = isClass("object.item.imageItem");
            IsVideoItem = isClass("object.item.videoItem");
            // "0" is the root id that Server.Browse(null) requests, so the top-level children
            // carry it as parentID.
            IsTopLevel = (string)element.Attribute("parentID") == "0";
            // Example: a parent path "/Music" and the title "Jazz" give "/Music/Jazz"; with no
            // parent the result is "/Jazz", and a null title adds nothing after the slash.
            LibraryPath = (parent == null ? string.Empty : parent.LibraryPath) + "/" + Title;
        }

        /// <summary>
        /// Browsed from the server on first use, then kept.
        /// </summary>
        public List<LibraryContainer> Children
        {
            get
            {
                // A failed browse throws out of this getter and caches nothing, so the next read
                // tries again.
                if (_children == null)
                    _children = Server.Browse(this);
                return _children;
            }
        }
    }
}
