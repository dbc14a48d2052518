/*
 * Wraps a LibraryContainer for binding. Each property returns an empty or false default when no
 * container is present. Album art loads lazily: reading Icon queues a weak reference and signals
 * one static worker thread. The worker drains the queue and starts a loader thread for each item
 * that has an ArtUri, and the evtImageLoaded event spaces these starts apart. Each loader runs its
 * own dispatcher until the bitmap download completes or fails. The result is then frozen and
 * handed to the UI thread, which stores it and raises Icon. NumItems counts instances that have
 * not yet been finalized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaController.Common;
using MediaController.Utils;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Interop;

namespace MediaController.ViewModels
{
    public class LibraryContainerViewModel : ViewModelBase
    {
        LibraryContainer _LibraryContainer;
        /// <summary>
        /// May be null; every property below falls back to a default in that case, except Path.
        /// </summary>
        public LibraryContainer ItemData { get { return _LibraryContainer; } }
        
        public string Name 
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Title;
            }
        }

        public string Metadata
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Metadata;
            }
        }

        public string Album
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Album;
            }
        }

        public string Artist
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Artist;
            }
        }

        public string Genre
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Genre;
            }
        }

        public string TrackNumber
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.TrackNumber;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                if (_LibraryContainer == null) return TimeSpan.Zero;
                return Helper.GetTimeSpan(_LibraryContainer.Duration);
            }
        }

        public double Size
        {
            get
            {
                if (_LibraryContainer == null) return 0;
                return Convert.ToDouble(_LibraryContainer.Size);
            }
        }

        public string Date
        {
            get
            {
                if (_LibraryContainer == null) return string.Empty;
                return _LibraryContainer.Date;
            }
        }

        public bool IsContainer
        {
            get
            {
                if(_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsContainer;
            }
        }

        public bool IsMusicAlbum
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicAlbum;
            }
        }

        public bool IsPhotoAlbum
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsPhotoAlbum;
            }
        }

        public bool IsMusicPlayList
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicPlayList;
            }
        }

        public bool IsMusicTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicItem;
            }
        }

        public bool IsPictureTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsPhotoItem;
            }
        }

        public bool IsVideoTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsVideoItem;
            }
        }

        string path;
        /// <summary>
        /// Built once from the server name plus StoragePath, or plus LibraryPath when StoragePath
        /// is empty, with no separator between them. A server named "S" with LibraryPath "/a/b"
        /// gives "S/a/b". An empty result is rebuilt on every read.
        /// </summary>
        public string Path
        {
            get 
            {
                if (string.IsNullOrEmpty(path))
                {
                    if (string.IsNullOrEmpty(_LibraryContainer.StoragePath))
                        path = _LibraryContainer.Server.Name + _LibraryContainer.LibraryPath;
                    else
                        path = _LibraryContainer.Server.Name + _LibraryContainer.StoragePath;
                }
                return path;
            }
        }

        public string DisplayPath
        {
            get
            {
                return Helper.ExtractPathBranch(Path, 2);
            }
        }

        public Visibility IsContainerItem
        {
            get
            {
                if(_LibraryContainer != null && _LibraryContainer.IsContainer)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visible only for leaf items; top-level entries and containers are collapsed.
        /// </summary>
        public Visibility IsMediaItem
        {
            get
            {
                if (_LibraryContainer == null)
                    return Visibility.Collapsed;

                if (_LibraryContainer.IsTopLevel || _LibraryContainer.IsContainer)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared by all instances and guarded by locking the queue itself. Weak references let a
        /// view model that is no longer bound be collected while its request is still queued.
        /// </summary>
        private static Queue<TypedWeakReference<LibraryContainerViewModel>> pendingImageUpdates = new Queue<TypedWeakReference<LibraryContainerViewModel>>();
        /// <summary>
        /// AutoResetEvent: several enqueues before the worker wakes merge into one signal, but the
        /// worker drains the whole queue each time it wakes.
        /// </summary>
        private static AutoResetEvent evtImageUpdate;
        private static Thread thImageUpdate;

        /// <summary>
        /// Written only on the UI thread, in OnImageUpdated.
        /// </summary>
        BitmapImage img = null;
        /// <summary>
        /// Returns null at first. A read with no image queues a background load, and the bitmap
        /// arrives later through PropertyChanged("Icon"). Until then every read queues again.
        /// </summary>
        public BitmapImage Icon
        {
            get
            {
                try
                {
                    if (_LibraryContainer != null && img == null)
                    {
                        TypedWeakReference<LibraryContainerViewModel> item = new TypedWeakReference<LibraryContainerViewModel>(this);
                        lock (pendingImageUpdates)
                            pendingImageUpdates.Enqueue(item);
                        // The signal is set after the lock is released, so the worker can take the
                        // lock as soon as it wakes.
                        evtImageUpdate.Set();
                    }
                }
                catch (Exception exc)
                {
                    FileLogger.Instance.Log(LogLevel.Error, exc);
                }
                return img;
            }
        }
        
        /// <summary>
        /// Runs for the life of the process as a low-priority background thread, so it never keeps
        /// the app alive. The outer catch swallows every error so the loop keeps going.
        /// </summary>
        static void ImageUpdateProcessingThread()
        {
            Thread.CurrentThread.IsBackground = true;
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            while (true)
            {
                try
                {
                    bool hasSignal = evtImageUpdate.WaitOne();
                    if (hasSignal == false)
                        break;

                    lock (pendingImageUpdates)
                    {
                        // The queue can be emptied between the signal and this check, for example
                        // by CancelPendingUpdates, and the worker then goes back to waiting.
                        if (pendingImageUpdates.Count == 0)
                            continue;
                    }

                    // The lock is held only while an item is dequeued, so Icon reads on the UI
                    // thread never wait through the 500 ms pause below.
                    while (true)
                    {
                        LibraryContainerViewModel resultItem = null;

                        lock (pendingImageUpdates)
                        {
                            if (pendingImageUpdates.Count == 0)
                                break;

                            TypedWeakReference<LibraryContainerViewModel> element = pendingImageUpdates.Dequeue();
                            if (!element.IsAlive)
                                continue;

                            resultItem = element.Target;
                            // The target can be collected between the IsAlive check and this read.
                            if (resultItem == null)
                                continue;
                        }

                        // Items without an ArtUri are dropped here, and their img stays null.
                        if (!String.IsNullOrEmpty(resultItem._LibraryContainer.ArtUri))
                        {
                            // The event starts out signalled, so the first loader starts at once.
                            // Each later loader waits until the previous one signals, or at most
                            // 500 ms, and then starts anyway because the result is ignored.
                            evtImageLoaded.WaitOne(500);
                            // A separate thread is used because Dispatcher.Run blocks the thread
                            // that owns the bitmap until its download ends.
                            Thread imgLoader = new Thread(new ParameterizedThreadStart(LoadSingleBitmap));
                            imgLoader.IsBackground = true;
                            imgLoader.Priority = ThreadPriority.Lowest;
                            imgLoader.Start(resultItem);
                        }
                    }
                }

                catch { }
            }
        }

        static void LoadSingleBitmap(object lcObj)
        {
            LibraryContainerViewModel lc = lcObj as LibraryContainerViewModel;
            string path = lc._LibraryContainer.ArtUri;

            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                if (path.Contains("?"))
                    path += "&dummy=" + Environment.TickCount; //force retrieve of art uri
                else
                    path += "?dummy=" + Environment.TickCount; //force retrieve of art uri

                if (!path.StartsWith(Uri.UriSchemeHttp))
                {
                    path = Uri.UriSchemeHttp + "://" + lc._LibraryContainer.Server.NetworkInterfaceAddress.ToString() + path;
                }
                bmp.UriSource = new Uri(path);
                // Only the width is set, so the image decodes 32 pixels wide and its height scales
                // to keep the aspect ratio.
                bmp.DecodePixelWidth = 32;
                // Both handlers are attached before EndInit, so a download that starts and ends
                // quickly still raises an event someone is listening to.
                bmp.DownloadCompleted += lc.OnImageUpdated;
                bmp.DownloadFailed += lc.OnImageFailed;
                bmp.EndInit();
                // A cached image is ready at once and raises no download event, so it is stored
                // here. Otherwise this pumps the thread's dispatcher so the download events can
                // fire; either handler shuts the pump down, which ends the thread.
                if (!bmp.IsDownloading)
                    lc.OnImageUpdated(bmp, EventArgs.Empty);
                else
                    Dispatcher.Run();
            }
            catch (Exception exc)
            {
                // Releases the next loader as a failed download does.
                FileLogger.Instance.Log(LogLevel.Error, exc);
                evtImageLoaded.Set();
            }
        }

        /// <summary>
        /// Raised on the loader thread. It releases the next loader and stops Dispatcher.Run so
        /// that the thread exits. img stays null.
        /// </summary>
        private void OnImageFailed(object sender, EventArgs e)
        {
            evtImageLoaded.Set();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Freezing lets the UI thread use a bitmap owned by the loader thread. Invoke blocks until
        /// the UI thread stores the image at ContextIdle priority, and only then are the next
        /// loader released and this dispatcher shut down.
        /// </summary>
        private void OnImageUpdated(object sender, EventArgs e)
        {
            BitmapImage bmp = sender as BitmapImage;
            bmp.Freeze();

            Application.Current.Dispatcher.Invoke(new Action(
                delegate()
                {
                    img = bmp;
                    OnPropertyChanged("Icon");
                }
                ), DispatcherPriority.ContextIdle);

            evtImageLoaded.Set();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        public LibraryContainerViewModel(LibraryContainer libraryContainer)
        {
            _LibraryContainer = libraryContainer;
            // Incremented atomically here and decremented in the finalizer, so the count tracks
            // instances that have not yet been finalized.
            Interlocked.Increment(ref NumItems);
        }

        static Collection<DispatcherOperation> collectionDispatcherOperation = new Collection<DispatcherOperation>();
        static AutoResetEvent evtImageLoaded = new AutoResetEvent(true);

        /// <summary>
        /// Runs on first use of the type, creates evtImageUpdate and starts the single worker thread.
        /// </summary>
        static LibraryContainerViewModel()
        {
            // Static field initializers, including pendingImageUpdates and evtImageLoaded, run
            // before this body, so the worker never sees them unset.
            NumItems = 0;
            evtImageUpdate = new AutoResetEvent(false);
            thImageUpdate = new Thread(new ThreadStart(ImageUpdateProcessingThread));
            thImageUpdate.Start();
        }

        public static int NumItems;

        /// <summary>
        /// Runs on the finalizer thread, hence the Interlocked decrement.
        /// </summary>
        ~LibraryContainerViewModel()
        {
            Interlocked.Decrement(ref NumItems);
        }

        /// <summary>
        /// Reset drops a signal that has not yet been consumed, and Clear drops queued requests.
        /// Loader threads that have already started still finish and set Icon.
        /// </summary>
        public static void CancelPendingUpdates()
        {
            if(evtImageUpdate != null)
                evtImageUpdate.Reset();

            lock (pendingImageUpdates)
            {
                pendingImageUpdates.Clear();
            }
        }
    }
}
