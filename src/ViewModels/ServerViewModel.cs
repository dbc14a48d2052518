/*
 * Wraps a media server for data binding, where it appears as a container node. Name, description
 * and unique device name are read straight from the wrapped server on each access. Only
 * IncludeInAggregation and ItemSelected raise change notifications, and only when the new value
 * differs. Children are loaded from the server on first read, not in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;

using MediaController.Common;
using MediaController.MediaServer;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The media-item and container visibilities are fixed, so this node always shows as a
    /// container.
    /// </summary>
    public class ServerViewModel : ViewModelBase
    {
        private Visibility _visibility = Visibility.Collapsed;
        private ObservableCollection<LibraryContainerViewModel> _containers = new ObservableCollection<LibraryContainerViewModel>();
        private bool _includeInAggregation = true;

        public Server _server;
        public Server ItemData { get { return _server; } }
        public string UniqueDeviceName { get { return _server.UniqueDeviceName; } }
        public string Name { get { return _server.Name; } }
        public string Description { get { return _server.Description; } }
        public string Detail { get { return String.Empty; } }

        public bool IncludeInAggregation
        {
            get { return _includeInAggregation; }

            set
            {
                if (_includeInAggregation != value)
                {
                    _includeInAggregation = value;
                    OnPropertyChanged("IncludeInAggregation");
                }
            }
        }

        public Visibility ItemSelected
        {
            get { return _visibility; }

            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    OnPropertyChanged("ItemSelected");
                }
            }
        }

        public Visibility IsMediaItem { get { return Visibility.Collapsed; } }
        public Visibility IsContainerItem { get { return Visibility.Visible; } }

        public ServerViewModel(Server server)
        {
            _server = server;
        }

        public BitmapImage Icon { get { return null; } }

        /// <summary>
        /// The getter loads lazily: if the collection is empty, it asks the server for its
        /// containers and wraps each one in a LibraryContainerViewModel.
        /// </summary>
        public ObservableCollection<LibraryContainerViewModel> Children
        {
            get
            {
                if (_containers.Count == 0)
                {
                    var containerList = _server.GetContainers();
                    containerList.ForEach(lc => _containers.Add(new LibraryContainerViewModel(lc)));
                    // An empty result leaves the collection empty, so every later read asks the
                    // server again. Each of those reads throws the localized cannot-connect error
                    // to whatever reads the property, including bindings.
                    if (_containers.Count == 0)
                        throw new ApplicationException(Localization.LocalizationManager.ResourceManager.GetString("ErrorText_CannotConnect"));
                }
                return _containers;
            }
        }
    }
}
