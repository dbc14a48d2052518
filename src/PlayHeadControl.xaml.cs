/*
 * Code-behind for a playback control that ties its buttons and sliders to the RendererViewModel it
 * finds in DataContext. Checking the volume button refreshes the volume and starts a two-second
 * timer that unchecks it again; any mouse press in the main window cancels that timer and each
 * release restarts it. Swapping DataContext or PlayList moves the event handlers, so a list change
 * always scrolls the list box to its last item. Slider presses pause incoming position or volume
 * updates until release, and the shuffle toggle either swaps in a shuffled copy of the list or
 * unshuffles the list in place.
 */
namespace MediaController
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using MediaController.Common;
    using MediaController.ViewModels;

    /// <summary>
    /// Interaction logic for PlayHeadControl.xaml
    /// </summary>
    public partial class PlayHeadControl : UserControl
    {
        /// <summary>
        /// Holds at most one pending close of the volume panel; resetTimer replaces it and a mouse
        /// press in the main window disposes it.
        /// </summary>
        private Timer _volumePanelTimer;
        private RendererViewModel _vm;

        public PlayHeadControl()
        {
            // In design mode InitializeComponent is skipped, so no handler is wired and the
            // control shows nothing.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                InitializeComponent();
                this.DataContextChanged += PlayHeadControl_DataContextChanged;

                this.VolumeBtn.Checked += new RoutedEventHandler(VolumeBtn_Checked);

                // Preview events tunnel from the window down, so a press or release anywhere in
                // the main window reaches these handlers first. They are hooked only if a main
                // window already exists when the control is built.
                if (Application.Current != null)
                {
                    var mainWin = Application.Current.MainWindow;
                    if (mainWin != null)
                    {
                        mainWin.PreviewMouseDown += new MouseButtonEventHandler(win_PreviewMouseDown);
                        mainWin.PreviewMouseUp += new MouseButtonEventHandler(win_PreviewMouseUp);
                    }
                }
            }
        }

        /// <summary>
        /// Reading GetVolume into Volume when the panel opens makes the slider start at the current
        /// level.
        /// </summary>
        void VolumeBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.Volume = _vm.GetVolume();
            }

            resetTimer();
        }

        /// <summary>
        /// Disposing the old timer first keeps a single close pending. For example, a release at
        /// t=1 s followed by one at t=1.5 s closes the panel at t=3.5 s, not at t=3 s.
        /// </summary>
        private void resetTimer()
        {
            if (_volumePanelTimer != null)
            {
                _volumePanelTimer.Dispose();
            }
            _volumePanelTimer = new Timer(onTimer, null, TimeSpan.FromSeconds(2), Timeout.InfiniteTimeSpan);
        }

        void win_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            resetTimer();
        }

        /// <summary>
        /// While a button is held the panel cannot close; the next release starts a fresh
        /// two-second wait.
        /// </summary>
        void win_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_volumePanelTimer != null)
            {
                _volumePanelTimer.Dispose();
            }
        }

        /// <summary>
        /// The timer callback runs on a thread-pool thread, so setting IsChecked has to be
        /// marshalled to the UI thread through the dispatcher.
        /// </summary>
        private void onTimer(object obj)
        {
            Application.Current.Dispatcher.Invoke(
                new Action(
                    delegate()
                    {
                        VolumeBtn.IsChecked = false;
                    })
               );

        }

        /// <summary>
        /// Subscribes to each new RendererViewModel that becomes the DataContext and unsubscribes
        /// from the previous one.
        /// </summary>
        private void PlayHeadControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_vm != null)
            {
                _vm.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
            }
            _vm = this.DataContext as RendererViewModel;
            if (_vm != null)
            {
                _vm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vm_PropertyChanged);
            }
        }

        /// <summary>
        /// The PlayList that last got the auto-scroll handler. Each new PlayList instance, such as
        /// the one shuffle swaps in, gets the handler once, and the previous list loses it.
        /// </summary>
        PlayListViewModel _handledPlayList = null;

        void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler moves only when the PlayList notification brings a different non-null
            // list; raising it again for the same list does nothing, so the list never gets the
            // handler twice.
            if (_vm != null && e.PropertyName == "PlayList" && _handledPlayList != _vm.PlayList && _vm.PlayList != null)
            {
                if (_handledPlayList != null)
                {
                    _handledPlayList.CollectionChanged -= PlayList_CollectionChanged;
                }
                _handledPlayList = _vm.PlayList; //make sure it is added only once per list
                _vm.PlayList.CollectionChanged += PlayList_CollectionChanged;
            }
        }

        /// <summary>
        /// Any change, including a removal, scrolls to the last item; an empty list box is skipped
        /// because it has no last item.
        /// </summary>
        void PlayList_CollectionChanged(object s, System.Collections.Specialized.NotifyCollectionChangedEventArgs evt)
        {
            if(PlayListListBox.Items.Count > 0)
                PlayListListBox.ScrollIntoView(PlayListListBox.Items[PlayListListBox.Items.Count - 1]);
        }

        /// <summary>
        /// The slider value is rounded up before it is applied, so 12.3 becomes 13. Position
        /// updates are turned back on only after the seek has been applied, so a stale update
        /// cannot move the thumb back.
        /// </summary>
        private void SeekPosition(double value)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.CurrentTrack.CurrentPosition.PositionView = Math.Ceiling(value);
                viewModel.CurrentTrack.CurrentPosition.ApplyPositionChange();
                viewModel.DisableTrackPositionUpdates(false);
            }
        }

        private void playhead_slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SeekPosition(((Slider)sender).Value);
        }

        /// <summary>
        /// Updates stay off during the drag so that progress reports do not pull the thumb away
        /// from the user.
        /// </summary>
        private void playhead_slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.DisableTrackPositionUpdates(true);
            }
        }

        /// <summary>
        /// The volume slider follows the same pattern; updates stay off from press to release.
        /// </summary>
        private void Slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.DisableVolumePositionUpdates(true);
            }
        }

        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.DisableVolumePositionUpdates(false);
            }
        }

        /// <summary>
        /// The shuffled copy is filled before it is assigned, so its Add calls raise no
        /// auto-scroll. Assigning it and then raising PlayList lets vm_PropertyChanged move the
        /// scroll handler to the new list. IsShufflingPlayList is true for the whole swap.
        /// </summary>
        private void ShuffleToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.IsShufflingPlayList = true;
                PlayListViewModel shuffleList = new PlayListViewModel();
                foreach (var item in viewModel.PlayList)
                {
                    shuffleList.Add(item);
                }

                //get correct index for all cases.
                if (viewModel.CurrentState == PlayState.Stopped || viewModel.CurrentState == PlayState.Paused)
                {//stopped state - use playindex stored in model
                    // When stopped or paused, CurrentIndex is passed to Shuffle, and the index
                    // itself is left unchanged.
                    shuffleList.Shuffle(viewModel.CurrentIndex);
                }
                else
                {//playing - use currentTrack index
                    // While playing, Shuffle gets -1 and the index is reset to 0.
                    shuffleList.Shuffle(-1);
                    viewModel.CurrentIndex = 0;
                }
                viewModel.IsShuffle = true;
                viewModel.PlayList = shuffleList;
                viewModel.Update("PlayList");
                viewModel.IsShufflingPlayList = false;
            }
        }

        /// <summary>
        /// Unshuffles the current list in place, then notifies PlayList, CurrentTrack and CurrentIndex.
        /// </summary>
        private void ShuffleToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as RendererViewModel;
            if (viewModel != null)
            {
                viewModel.IsShufflingPlayList = true;
                // The list instance stays the same here, so the scroll handler stays attached to
                // it.
                viewModel.PlayList.UnShuffle();
                viewModel.IsShuffle = false;
                viewModel.Update("PlayList");
                viewModel.Update("CurrentTrack");
                viewModel.Update("CurrentIndex");
                viewModel.IsShufflingPlayList = false;
            }
        }
    }
}
