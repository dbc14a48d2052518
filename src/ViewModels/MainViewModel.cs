/*
 * Holds the main window's state. A single discovery pass in the constructor wraps each media
 * renderer and media server it finds in a view model, and the first renderer becomes selected.
 * Removals arrive from the device finder or from a renderer's Removed event. They are queued onto
 * the dispatcher captured at construction, which takes the matching renderer or server out of its
 * collection. SetError logs an exception and replaces the error banner with a new one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using MediaController.MediaRenderer;
using MediaController.MediaServer;
using MediaController.Utils;
using MediaController.ViewUtils;
using UPNPAVTOOLKITlib;

namespace MediaController.ViewModels
{
    /// <summary>
    /// View model of the main window: the renderers and servers found on the network, the selected
    /// renderer and the error banner.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// Captured at construction, so the view model must be created on the UI thread for
        /// removals to run there.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private ObservableCollection<RendererViewModel> _renderers = new ObservableCollection<RendererViewModel>();
        private ObservableCollection<ServerViewModel> _servers = new ObservableCollection<ServerViewModel>();
        private RendererViewModel _selectedRenderer;
        /// <summary>
        /// Starts with no message; SetError disposes it before replacing it.
        /// </summary>
        private InformationErrorViewModel _error = new InformationErrorViewModel(null);
        #endregion

        #region Properties
        public ObservableCollection<RendererViewModel> Renderers
        {
            get
            {
                return _renderers;
            }
        }

        public ObservableCollection<ServerViewModel> Servers
        {
            get
            {
                return _servers;
            }
        }

        /// <summary>
        /// A newly selected renderer is activated so its controls show its current state.
        /// </summary>
        public RendererViewModel SelectedRenderer
        {
            get
            {
                return _selectedRenderer;
            }
            set
            {
                // Setting the same renderer again does nothing, so it is not activated twice and
                // no change is raised.
                if (_selectedRenderer != value)
                {
                    _selectedRenderer = value;
                    // Clearing the selection with null still raises the change but activates
                    // nothing.
                    if (value != null)
                    {
                        value.OnRendererViewActivated();
                    }
                    OnPropertyChanged("SelectedRenderer");
                }
            }
        }

        public InformationErrorViewModel Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                OnPropertyChanged("Error");
            }
        }
        #endregion

        #region Constructor
        public MainViewModel()
        {
            UPnPDeviceFinderClass finder = new UPnPDeviceFinderClass();
            // Discovery runs only here; only removal is subscribed, so devices that appear later
            // are not added.
            foreach (IUPnPDevice device in finder.FindByType(UPnPDeviceFinderClass.MediaRendererType))
            {
                Renderer renderer = new Renderer(device);
                // A renderer's own removal report joins the same removal path as the finder's
                // notifications.
                renderer.Removed += Renderer_Removed;
                _renderers.Add(new RendererViewModel(this, renderer));
            }
            foreach (IUPnPDevice device in finder.FindByType(UPnPDeviceFinderClass.MediaServerType))
            {
                _servers.Add(new ServerViewModel(new Server(device)));
            }
            // A static event, so it can report devices in neither list; RemoveDevice ignores names
            // it doesn't find.
            UPnPDeviceFinderClass.DeviceRemoved += DeviceFinder_DeviceRemoved;

            // Goes through the setter, so the first renderer is activated; with no renderers the
            // selection stays null.
            SelectedRenderer = _renderers.FirstOrDefault();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Logs the exception and shows its message in the error banner.
        /// </summary>
        public void SetError(Exception ex)
        {
            FileLogger.Instance.Log(LogLevel.Error, ex);
            // The old banner is disposed before the Error setter swaps in the new one and notifies
            // bindings.
            _error.Dispose();
            Error = new InformationErrorViewModel(ex.Message);
        }

        public void AddToPlayList(LibraryContainerViewModel item)
        {
            // With no renderer selected, the item is dropped without any message.
            if (SelectedRenderer != null)
            {
                SelectedRenderer.AddToPlayListAsync(item.ItemData);
            }
        }

        public void ExecuteKeyboardAction(KeyboardAction action)
        {
            if (SelectedRenderer != null)
            {
                SelectedRenderer.ExecuteKeyboardAction(action);
            }
        }
        #endregion

        #region Device removal
        private void Renderer_Removed(object sender, EventArgs e)
        {
            // The sender must be a Renderer, or the cast throws.
            DeviceFinder_DeviceRemoved(((Renderer)sender).UniqueDeviceName);
        }

        /// <summary>
        /// Removal can be reported on any thread, so it is handled on the UI dispatcher.
        /// </summary>
        private void DeviceFinder_DeviceRemoved(string udn)
        {
            // BeginInvoke does not wait, so the reporting thread returns before the collections
            // change.
            _dispatcher.BeginInvoke(new Action<string>(RemoveDevice), udn);
        }

        /// <summary>
        /// A removed renderer leaves the list and is disposed. A removed server leaves the list,
        /// and its media leaves every renderer's playlist.
        /// </summary>
        private void RemoveDevice(string udn)
        {
            // The match ignores case, and the same name is checked against both lists, so a device
            // listed as renderer and server leaves both.
            RendererViewModel renderer = _renderers.FirstOrDefault(r => r.UniqueDeviceName.Equals(udn, StringComparison.OrdinalIgnoreCase));
            if (renderer != null)
            {
                // The selection is cleared first so it never points at a removed, disposed
                // renderer.
                if (SelectedRenderer == renderer)
                {
                    SelectedRenderer = null;
                }
                _renderers.Remove(renderer);
                renderer.Dispose();
            }

            ServerViewModel server = _servers.FirstOrDefault(s => s.UniqueDeviceName.Equals(udn, StringComparison.OrdinalIgnoreCase));
            if (server != null)
            {
                _servers.Remove(server);
                // Runs over the renderers that remain, after any removed renderer has already left
                // the list.
                foreach (RendererViewModel rvm in _renderers)
                {
                    rvm.RemoveServerMedia(server);
                }
            }
        }
        #endregion
    }
}
