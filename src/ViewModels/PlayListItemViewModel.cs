/*
 * Wraps a PlayListItem for data binding, exposing its library container's metadata, a position
 * view model, a display number and a current-track flag. A static constructor starts a
 * low-priority worker thread that waits on an auto-reset event. Reading Name for an invalid item,
 * or calling UpdateDataItem, pushes a weak reference to the instance onto a shared stack and
 * signals that event. The worker then drains the stack under its lock, skipping collected targets.
 * Art images are built lazily and cached per instance, and LoadSingleBitmap builds a query-varied
 * art URI and assigns the image on the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MediaController.Common;
using MediaController.ViewModels;
using MediaController.Utils;
using System.Collections.Generic;
using System.Threading;
using MediaController.ViewUtils;

namespace MediaController.ViewModels
{
    public class PlayListItemViewModel : ViewModelBase
    {
        private PlayListItem _PlayListItem;
        private BitmapImage img;
        private bool _CurrentTrack;
        private string _number;

        /// <summary>
        /// Weak references keep queued requests from holding view models alive. Stacks hand out the
        /// most recent request first, and each stack is its own lock.
        /// </summary>
        private static Stack<TypedWeakReference<PlayListItemViewModel>> pendingImageUpdates = new Stack<TypedWeakReference<PlayListItemViewModel>>();
        private static Stack<TypedWeakReference<PlayListItemViewModel>> pendingLCUpdates = new Stack<TypedWeakReference<PlayListItemViewModel>>();

        /// <summary>
        /// Auto-reset, so several Set calls made before the worker waits wake it only once; that
        /// single wake drains the whole stack.
        /// </summary>
        private static AutoResetEvent evtLCUpdate;
        private static Thread thLCUpdate;

        private PlayListItemPositionViewModel _currentPosition;
        public PlayListItem DataItem { get { return _PlayListItem; } }

        /// <summary>
        /// Writes through to the underlying item and raises no change notification.
        /// </summary>
        public int ListIndex { get { return _PlayListItem.ListIndex; } set { _PlayListItem.ListIndex = value; } }

        public string Number
        {
            get { return _number; }
            set 
            {
                if (_number != value)
                {
                    _number = value;
                    OnPropertyChanged("Number");
                }
            }
        }

        public string Name 
        { 
            get 
            {
                // Each read of Name for an invalid item queues another request, with no duplicate
                // check, and returns the current title at once without waiting.
                if (!DataItem.IsValid)
                {
                    lock (pendingLCUpdates)
                        pendingLCUpdates.Push(new TypedWeakReference<PlayListItemViewModel>(this));
                    evtLCUpdate.Set();
                }

                return _PlayListItem.LibraryContainer.Title; 
            } 
        }
        public string Album { get { return _PlayListItem.LibraryContainer.Album; } }
        public string Artist { get { return _PlayListItem.LibraryContainer.Artist; } }
        public string Genre { get { return _PlayListItem.LibraryContainer.Genre; } }
        /// <summary>
        /// Duration goes through Helper.GetTimeSpan, and Size is converted to double before
        /// formatting.
        /// </summary>
        public TimeSpan Duration { get { return Helper.GetTimeSpan(_PlayListItem.LibraryContainer.Duration); } }
        public string Size { get { return Helper.GetFileSizeString(Convert.ToDouble(_PlayListItem.LibraryContainer.Size)); } }
        public bool IsContainer { get { return _PlayListItem.LibraryContainer.IsContainer; } }
        public bool IsMusicAlbum { get { return _PlayListItem.LibraryContainer.IsMusicAlbum; } }
        public bool IsPhotoAlbum { get { return _PlayListItem.LibraryContainer.IsPhotoAlbum; } }
        public bool IsMusicPlayList { get { return _PlayListItem.LibraryContainer.IsMusicPlayList; } }
        public bool IsMusicTrack { get { return _PlayListItem.LibraryContainer.IsMusicItem; } }
        public bool IsPictureTrack { get { return _PlayListItem.LibraryContainer.IsPhotoItem; } }
        public bool IsVideoTrack { get { return _PlayListItem.LibraryContainer.IsVideoItem; } }

        public PlayListItemPositionViewModel CurrentPosition 
        { 
            get 
            {
                return _currentPosition; 
            } 
            // Replacing the position raises no change notification, so bindings keep the old
            // object.
            set
            {
                _currentPosition = value;
            }
        }

        public bool CurrentTrack
        {
            get { return _CurrentTrack; }
            // Raises the notification even when the value is unchanged.
            set 
            { 
                _CurrentTrack = value;
                OnPropertyChanged("CurrentTrack");
            }
        }
        public BitmapImage Icon
        {
            get
            {
                // The art image is created once per view model and cached; an empty ArtUri falls
                // back to the shared no-art image. A server-relative ArtUri is resolved against the
                // server's network address.
                if (img == null)
                    if (!string.IsNullOrEmpty(_PlayListItem.LibraryContainer.ArtUri))
                        return img = new BitmapImage(new Uri(new Uri(Uri.UriSchemeHttp + "://" + _PlayListItem.LibraryContainer.Server.NetworkInterfaceAddress + "/"), _PlayListItem.LibraryContainer.ArtUri));
                    else
                        return img = DefaultResources.NoArtImg;
                else
                    return img;
            }
        }

        /// <summary>
        /// Number stays null with this constructor.
        /// </summary>
        public PlayListItemViewModel(PlayListItem item)
        {
            _PlayListItem = item;

            this._currentPosition = new PlayListItemPositionViewModel(item.CurrentPosition);
        }

        /// <summary>
        /// Setting Number here raises a change notification during construction.
        /// </summary>
        public PlayListItemViewModel(int number, PlayListItem item)
        {
            this.Number = number.ToString();
            this._PlayListItem = item;

            this._currentPosition = new PlayListItemPositionViewModel(item.CurrentPosition);
        }

        /// <summary>
        /// Runs once, before the type's first use, so the worker thread exists as soon as any
        /// instance or static member is touched.
        /// </summary>
        static PlayListItemViewModel()
        {
            evtImageLoaded = new AutoResetEvent(false);
            evtLCUpdate = new AutoResetEvent(false);

            thLCUpdate = new Thread(new ThreadStart(LCUpdateProcessingThread));
            thLCUpdate.Start();
        }

        /// <summary>
        /// Appended to art URIs and incremented on each load, so repeated loads of one ArtUri
        /// request different addresses.
        /// </summary>
        static int dummyCnt = 0;

        /// <summary>
        /// For example, ArtUri "/art?id=5" with dummyCnt 0 becomes "/art?id=5&amp;dummy=0", while
        /// "/a.jpg" becomes "/a.jpg?dummy=0".
        /// </summary>
        private static void LoadSingleBitmap(object plObj)
        {
            Thread.CurrentThread.IsBackground = true;

            PlayListItemViewModel pl = plObj as PlayListItemViewModel;
            string uri = pl._PlayListItem.LibraryContainer.ArtUri;

            if (uri.Contains("?"))
                uri = uri + "&dummy=" + dummyCnt.ToString();
            else
                uri = uri + "?dummy=" + dummyCnt.ToString();
            dummyCnt++;

            if (!uri.StartsWith(Uri.UriSchemeHttp))
            {
                uri = Uri.UriSchemeHttp + "://" + pl._PlayListItem.LibraryContainer.Server.NetworkInterfaceAddress.ToString() + uri;
            }

            // BitmapImage is a DispatcherObject, so it is created and assigned on the UI thread.
            // Invoke blocks this thread until the bound properties have been notified.
            Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                BitmapImage image = new BitmapImage(new Uri(uri));
                pl.img = image;
                pl.OnPropertyChanged("Icon");
                pl.OnPropertyChanged("CurrentTrack.Icon");
            }), System.Windows.Threading.DispatcherPriority.DataBind);
        }

        private void OnImageUpdated(object sender, EventArgs e)
        {
            BitmapImage image = sender as BitmapImage;
            // Frozen so the image can be used from the UI thread although it was created
            // elsewhere.
            image.Freeze();

            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.img = image;
                    this.OnPropertyChanged("Icon");
                    this.OnPropertyChanged("CurrentTrack.Icon");
                }), System.Windows.Threading.DispatcherPriority.DataBind);
            // Shuts down the calling thread's dispatcher, then signals evtImageLoaded.
            Dispatcher.CurrentDispatcher.InvokeShutdown();
            evtImageLoaded.Set();
        }

        /// <summary>
        /// Pops art requests, skips collected targets, and loads art only for items with a
        /// non-empty ArtUri. The bare catch swallows every exception so the loop keeps running.
        /// </summary>
        private static void ImageUpdateProcessingThread()
        {
            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            UPNPAVTOOLKITlib.ContentDirectoryClass dir = null;
            UPNPAVTOOLKITlib.IUPnPDevice currentDevice = null;

            while(true)
            {

                try
                {
                    lock (pendingImageUpdates)
                        if (pendingImageUpdates.Count == 0)
                            continue;
                    while (true)
                    {
                        PlayListItemViewModel pl;
                        lock (pendingImageUpdates)
                        {
                            if (pendingImageUpdates.Count == 0)
                                break;
                            TypedWeakReference<PlayListItemViewModel> reference = pendingImageUpdates.Pop();
                            if (!reference.IsAlive)
                                continue;

                            pl = reference.Target;
                        }

                        // The content directory object is rebuilt on the UI thread only when the
                        // server device differs from the last one handled.
                        if (currentDevice != pl.DataItem.LibraryContainer.Server.InternalDevice)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                dir = new UPNPAVTOOLKITlib.ContentDirectoryClass();
                                dir.Init(pl.DataItem.LibraryContainer.Server.InternalDevice);
                            }));
                            currentDevice = pl.DataItem.LibraryContainer.Server.InternalDevice;
                        }

                        if (!string.IsNullOrEmpty(pl.DataItem.LibraryContainer.ArtUri))
                            LoadSingleBitmap(pl);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Only requests still on the stack are dropped; one already popped still completes.
        /// </summary>
        public static void CancelPendingImageUpdates()
        {
            lock (pendingImageUpdates)
                pendingImageUpdates.Clear();
        }

        private static void LCUpdateProcessingThread()
        {
            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;

            while (true)
            {
                try
                {
                    // WaitOne with no timeout returns only after a signal, so the thread blocks
                    // here while no requests are queued.
                    if (!evtLCUpdate.WaitOne())
                        break;

                    lock (pendingLCUpdates)
                        if (pendingLCUpdates.Count == 0)
                            continue;

                    // Pops until the stack is empty, one lock per pop, so producers can push
                    // between pops. Exceptions are swallowed and the thread returns to waiting.
                    while (true)
                    {
                        lock (pendingLCUpdates)
                        {
                            if (pendingLCUpdates.Count == 0)
                                break;
                            TypedWeakReference<PlayListItemViewModel> reference = pendingLCUpdates.Pop();
                            if (!reference.IsAlive)
                                continue;

                            PlayListItemViewModel pl = reference.Target;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public static void CancelPendingLCUpdates()
        {
            // Reset drops a signal not yet consumed, and the stack is then cleared. A request
            // pushed afterwards signals again.
            evtLCUpdate.Reset();
            lock (pendingLCUpdates)
                pendingLCUpdates.Clear();
        }

        /// <summary>
        /// Queues the same request Name does, but unconditionally, whether or not the item is
        /// valid.
        /// </summary>
        public void UpdateDataItem()
        {
            lock (pendingLCUpdates)
                pendingLCUpdates.Push(new TypedWeakReference<PlayListItemViewModel>(this));
            evtLCUpdate.Set();
        }

        /// <summary>
        /// Created in the static constructor and set by OnImageUpdated after each image is
        /// assigned.
        /// </summary>
        private static AutoResetEvent evtImageLoaded;
    }
}
