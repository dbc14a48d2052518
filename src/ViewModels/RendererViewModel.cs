/*
 * A WPF view model that drives one media renderer. It keeps a playlist, turns user and keyboard
 * commands into calls on the Renderer, and mirrors the renderer's reported transport state and
 * volume back into bindable properties. State-change events from the renderer and ticks of a
 * one-shot timer can arrive on other threads, so both re-post themselves to the dispatcher before
 * touching state. Each tick polls the track position, or a slideshow clock for picture items, and
 * advances the playlist near the end of an item. CurrentIndex and currentState are the shared
 * state; most operations change one of them and then raise a batch of property notifications so
 * buttons, slider and icons re-evaluate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaController.MediaRenderer;
using MediaController.MediaServer;
using System.Windows.Media.Imaging;
using MediaController.ViewUtils;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using MediaController.Common;
using MediaController.Utils;

namespace MediaController.ViewModels
{
	/// <summary>
	/// Disposal stops and releases the position timer and unhooks the renderer's StateChanged
	/// handler; the finalizer only marks the instance disposed.
	/// </summary>
	public class RendererViewModel : ViewModelBase, IDisposable
	{
        /// <summary>
        /// AddToPlayList stops adding once the list holds 999 items; further items are skipped
        /// without any error.
        /// </summary>
        private const int MAX_PLAYLIST_COUNT = 999;
        /// <summary>
        /// Timer intervals in milliseconds: GetTimerUpdateTime uses 300 while the current item is a
        /// picture so the slideshow clock is checked more often, and 1000 otherwise.
        /// </summary>
        private const int POSITION_TIMEOUT = 1000;
        private const int PICTURE_POSITION_TIMEOUT = 300;

        /// <summary>
        /// Set when OnPlay starts playback and cleared when the playlist is cleared; PlayAsync
        /// plays after an index change only while this is true, so selecting an item before
        /// anything has played does not start playback.
        /// </summary>
        private bool _hasStartedPlaying = false;

        #region Private Fields
        private bool disposed = false;
		private MainViewModel _mainViewModel;
		private bool _canDoVolume = true;
		private bool _canDoMute = true;
		private Timer _timer;
		private Renderer _renderer;
		private BitmapImage img = null;
		/// <summary>
		/// -1 means no item selected; reading CurrentTrack on a non-empty list moves it to 0.
		/// </summary>
		private int _currentIndex = -1;
		/// <summary>
		/// Running counter handed to each new PlayListItem; nothing in this class resets it,
		/// clearing the playlist included.
		/// </summary>
		private int _listIndex = 0;
		private bool _isOnHold = false;
		private bool _isRepeat = false;
		private bool _isShuffle = false;
		/// <summary>
		/// While true the timer tick skips position polling; it is set during seeks and while the
		/// renderer reports TRANSITIONING.
		/// </summary>
		private bool _pauseTrackPositionUpdate = false;
		/// <summary>
		/// While true, Volume reports from the renderer are ignored so they do not overwrite a
		/// value being changed locally.
		/// </summary>
		private bool _pauseVolumePositionUpdate = false;
		/// <summary>
		/// While true, the CurrentIndex setter neither stops the old item nor queues auto-play; the
		/// removal methods set it around their index updates.
		/// </summary>
		private bool isRemovingPlayListItem = false;
		#endregion

		#region Properties
		/// <summary>
		/// While true, every write to CurrentIndex is ignored.
		/// </summary>
		public bool IsShufflingPlayList
		{
			get;
			set;
		}

		public Renderer Renderer
		{
			get
			{
				return _renderer;
			}
		}

		public string UniqueDeviceName
		{
			get
			{
				return _renderer.UniqueDeviceName;
			}
		}

		public string Name
		{
			get
			{
				return _renderer.Name;
			}
			set
			{
				// Only a real change is stored, and it is persisted to user settings before
				// listeners are notified.
				if (value != _renderer.Name)
				{
					_renderer.Name = value;
					SaveOrUpdateCustomName();
					OnPropertyChanged("Name");
				}
			}
		}

		public string Description
		{
			get
			{
				return _renderer.Description;
			}
		}

        PlayListViewModel _playListViewModel = new PlayListViewModel();
		public PlayListViewModel PlayList
		{
			get
			{
				return _playListViewModel;
			}
			set
			{
				_playListViewModel = value;
			}
		}

		/// <summary>
		/// Visible in every state except Playing; PauseImage is its exact complement.
		/// </summary>
		public Visibility PlayImage
		{
			get
			{
				if (currentState == PlayState.Playing)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public Visibility PauseImage
		{
			get
			{
				if (currentState != PlayState.Playing)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Because PlayImage and PauseImage are complements, the result equals PlayImage: Visible
		/// when not Playing, Collapsed while Playing.
		/// </summary>
		public Visibility PlayButton
		{
			get
			{
				if (PlayImage == Visibility.Collapsed && PauseImage == Visibility.Collapsed)
				{
					return Visibility.Collapsed;
				}
				else
				{
					if (PauseImage == Visibility.Visible)
					{
						return Visibility.Collapsed;
					}
					else
					{
						return Visibility.Visible;
					}
				}
			}
		}

		public Visibility PlayerIcons
		{
			get
			{				
				return Visibility.Visible;
			}
		}

		public Visibility ViewControls
		{
			get
			{
				// Reading CanPlay reads CurrentTrack, which can select index 0 as a side effect.
				if (CanPlay == false && PlayList.Count <= 0)
				{
					return Visibility.Hidden;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public bool SliderEnabled
		{
			get
			{				
				return this.CanPlay;
			}
		}

		public bool BinEnabled
		{
			get
			{
				return (this.PlayList.Count > 0);
			}
		}

		/// <summary>
		/// Setting true stops the current item first; the setter raises no property notifications
		/// itself, so the Can* bindings refresh only when something else notifies them.
		/// </summary>
		public bool IsOnHold
		{
			get
			{
				return _isOnHold;
			}
			set
			{
				if (value == true)
				{
					Stop();
				}
				_isOnHold = value;
			}
		}

		public bool IsRepeat
		{
			get
			{
				return _isRepeat;
			}
			set
			{
				if (_isRepeat != value)
				{
					_isRepeat = value;
					OnPropertyChanged("IsRepeat");
				}
			}
		}

		public bool IsShuffle
		{
			get
			{
				return _isShuffle;
			}
			set
			{
				if (_isShuffle != value)
				{
					_isShuffle = value;
					OnPropertyChanged("IsShuffle");
				}
			}
		}

		/// <summary>
		/// The setter stops the old item, marks the new one as current, refreshes the control
		/// bindings and then queues PlayAsync; the removal flag suppresses the stop and the
		/// auto-play.
		/// </summary>
		public int CurrentIndex
		{
			get
			{
				return _currentIndex;
			}
			set
			{
				if (IsShufflingPlayList)
				{
					return;
				}

				if (_currentIndex != value)
				{
					// A stop is needed only when an item was selected before, that is when the old
					// index is 0 or higher.
					if (_currentIndex >= 0 && !isRemovingPlayListItem)
					{
						Stop();
					}
					_currentIndex = value;
					// Marks exactly the item at the new index as current and clears the marker on
					// all others.
					foreach (PlayListItemViewModel plvm in PlayList)
					{
						plvm.CurrentTrack = (plvm == this.CurrentTrack);
					}

					OnPropertyChanged("PlayImage");
					OnPropertyChanged("PauseImage");
					OnPropertyChanged("SliderEnabled");
					OnPropertyChanged("BinEnabled");
					OnPropertyChanged("CurrentIndex");
					OnPropertyChanged("CurrentTrack");
					OnPropertyChanged("PlayButton");
					OnPropertyChanged("CanPlay");
					OnPropertyChanged("CanStop");
					OnPropertyChanged("CanPause");
					if (!isRemovingPlayListItem)
					{
						PlayAsync();
					}
				}
			}
		}

		/// <summary>
		/// Has a side effect: on a non-empty list with index -1 it assigns CurrentIndex = 0 through
		/// the setter, which raises notifications and queues PlayAsync. It returns null on an empty
		/// list and does not range-check the index.
		/// </summary>
		public PlayListItemViewModel CurrentTrack
		{
			get
			{
				if (PlayList.Count > 0)
				{
					if (CurrentIndex == -1)
					{
						CurrentIndex = CurrentIndex + 1;
					}
					return PlayList[CurrentIndex];
				}
				else
					return null;
			}
		}

        /// <summary>
        /// Looked up once from the renderer's model name and number, then cached.
        /// </summary>
        public BitmapImage Icon
		{
			get
			{
				if (img == null)
				{
					img = RendererIconMapping.GetImage(_renderer.ModelName, _renderer.ModelNumber);
				}
				return img;
			}
		}

        PlayState currentState = PlayState.Stopped;
		public PlayState CurrentState
		{
			get
			{
				return currentState;
			}
			set
			{
				// Only a real change raises notifications; UpdatePlayerControls then refreshes
				// every dependent control property.
				if (currentState != value)
				{
					currentState = value;
					OnPropertyChanged("CurrentState");
					OnPropertyChanged("CanPlay");
					OnPropertyChanged("CanStop");
					OnPropertyChanged("CanPause");
					UpdatePlayerControls();
				}
			}
		}
		
		/// <summary>
		/// CanMovePrevious and CanMoveNext use the same rule: not on hold, list non-empty, and the
		/// renderer is not Transitioning.
		/// </summary>
		public bool CanMovePrevious
		{
			get
			{
				return !IsOnHold && PlayList.Count > 0 && !(currentState == PlayState.Transitioning);
			}
		}

		public bool CanMoveNext
		{
			get
			{
				return !IsOnHold && PlayList.Count > 0 && !(currentState == PlayState.Transitioning);
			}
		}

		public bool CanPlay
		{
			get
			{
				// Reading CurrentTrack here may select the first item, as described on
				// CurrentTrack.
				return !IsOnHold && CurrentTrack != null && !(currentState == PlayState.Transitioning);
			}
		}

		public bool CanPause
		{
			get
			{
				return !IsOnHold && CurrentTrack != null && CurrentState == PlayState.Playing;
			}
		}

		public bool CanStop
		{
			get
			{
				return !IsOnHold && CurrentTrack != null && !(CurrentState == PlayState.Stopped);
			}
		}

		double _volume;
		public double Volume
		{
			get
			{
				return _volume;
			}
			// SetVolume is tried first and the stored value is re-read from the renderer only if
			// it succeeds; on failure _volume keeps its old value, yet Volume is still notified so
			// a bound slider returns to it. The local muted flag is cleared either way.
			set
			{
				if (value != _volume)
				{
					if (SetVolume(value))
					{
						_volume = GetVolume();
					}
					OnPropertyChanged("Volume");
					this._isMuted = false;
					OnPropertyChanged("IsMuted");
					OnPropertyChanged("my_IsMuted");
				}
			}
		}

        bool _isMuted = false;
		public bool IsMuted
		{
			get
			{
				return _isMuted;
			}
			// On unmute the volume is reloaded from the renderer and assigned through the Volume
			// setter, which sends it back to the renderer.
			set
			{
				if (_isMuted != value)
				{
					_isMuted = value;
					SetMute(_isMuted);
					if (_isMuted == false)
					{
						Volume = Renderer.GetVolume();
					}
					OnPropertyChanged("IsMuted");
					OnPropertyChanged("my_IsMuted");
				}
			}
		}

		/// <summary>
		/// String form of the muted flag, either "True" or "False", for bindings that need text.
		/// </summary>
		public string my_IsMuted
		{
			get
			{
				return _isMuted.ToString();
			}
		}

		private bool? _supportsSetVolume = null;
		/// <summary>
		/// When not on hold and not Playing or Paused the answer is false. Otherwise support is
		/// probed once by writing the renderer's current volume back to it; the result is cached
		/// for the lifetime of this instance.
		/// </summary>
		public bool CanSetVolume
		{
			get
			{
				if (!IsOnHold && CurrentState != PlayState.Playing && CurrentState != PlayState.Paused)
				{
					return false;
				}

				if (_supportsSetVolume.HasValue)
				{
					return _supportsSetVolume.Value;
				}

				try
				{
					_renderer.SetVolume(_renderer.GetVolume());
					_supportsSetVolume = true;
				}
				catch
				{
					_supportsSetVolume = false;
				}

				return _supportsSetVolume.Value;
			}
		}

		private Visibility _clearPlayListConfirmVisibility = Visibility.Hidden;
		/// <summary>
		/// Visibility of the clear-playlist confirmation; OnClearPlayListConfirmCommand shows it
		/// and OnCloseConfirmCommand hides it.
		/// </summary>
		public Visibility ClearPlayListConfirm
		{
			get
			{
				return _clearPlayListConfirmVisibility;
			}
			set
			{
				if (value != _clearPlayListConfirmVisibility)
				{
					_clearPlayListConfirmVisibility = value;
					OnPropertyChanged("ClearPlayListConfirm");
				}
			}
		}



		#endregion

		#region Constructor
		public RendererViewModel(MainViewModel mainViewModel, Renderer renderer)
		{
			this._mainViewModel = mainViewModel;
			this._renderer = renderer;

			IsShufflingPlayList = false;

            // Applies a stored display name whose device name matches case-insensitively; if
            // several match, the last one wins.
            foreach (DeviceConfig sc in Utils.UserSettings.Instance.RendererConfigList)
			{
				if (renderer.UniqueDeviceName.Equals(sc.UniqueDeviceName, StringComparison.OrdinalIgnoreCase))
				{
					renderer.Name = sc.DisplayName;
				}
			}
			// With a period of Timeout.Infinite the timer fires once; TrackUpdatePosition re-arms
			// it in its finally block, so ticks never overlap.
			_timer = new Timer(TrackUpdatePosition, null, GetTimerUpdateTime(), Timeout.Infinite);
			_renderer.StateChanged += new StateChangedDelegate(Renderer_StateChanged);
		}

		/// <summary>
		/// Handles renderer notifications from any thread. Off the dispatcher thread it re-posts
		/// itself with the same arguments, so the switch only runs on the UI thread; with no
		/// current Application the event is dropped.
		/// </summary>
		private void Renderer_StateChanged(string message, string value)
		{
            System.Console.WriteLine("Message " + message + " value " + value);
			if (Application.Current != null)
			{
				if (Application.Current.Dispatcher.CheckAccess())
				{
					switch (message)
					{
						case "Volume":
							// Values that do not parse as a double are ignored.
							if (!_pauseVolumePositionUpdate)
							{
								double volume;
								if (double.TryParse(value, out volume))
								{
									_volume = volume;
									OnPropertyChanged("Volume");
								}
							}
							break;
						case "TransportStatus":
							break;

						case "TransportState":
							// Maps the UPnP AVTransport TransportState strings, compared
							// case-insensitively; any unknown value is treated as Stopped.
							switch (value.ToUpperInvariant())
							{
								case "NO_MEDIA_PRESENT":
								case "STOPPED":
									{
										CurrentState = PlayState.Stopped;
									} break;
								case "PAUSED_PLAYBACK":
									{
										CurrentState = PlayState.Paused;
									} break;
								case "PLAYING":
									{
										// Starts the slideshow clock, resumes position polling,
										// and refreshes the volume, since GetVolume only queries
										// the renderer while Playing or Paused.
										StartSlideshowHelper();
										DisableTrackPositionUpdates(false);
										CurrentState = PlayState.Playing;
										_volume = GetVolume();
										OnPropertyChanged("Volume");
									} break;

								case "TRANSITIONING":
									{
										CurrentState = PlayState.Transitioning;
										// Polling is paused so ticks do not read a position while
										// the renderer changes items; the next PLAYING report
										// resumes it.
										DisableTrackPositionUpdates(true);
									} break;
								default:
									{
										CurrentState = PlayState.Stopped;
									} break;
							}
							// A stopped item shows position zero on its slider.
							if (CurrentTrack != null && CurrentState == PlayState.Stopped)
							{
								CurrentTrack.CurrentPosition.Position = System.TimeSpan.Zero;
							}

							OnPropertyChanged("CanPlay");
							OnPropertyChanged("CanStop");
							OnPropertyChanged("CanPause");
							break;
					}
				}
				else
				{
					Application.Current.Dispatcher.BeginInvoke(new StateChangedDelegate(Renderer_StateChanged), System.Windows.Threading.DispatcherPriority.Normal, new object[] { message, value });
				}
			}
		}

		/// <summary>
		/// Creates the slideshow clock on first use and starts it; it is called on every PLAYING
		/// report, including for non-picture items.
		/// </summary>
		private void StartSlideshowHelper()
		{
			if (_slideshowHelper == null)
			{
				_slideshowHelper = new SlideshowHelper();
			}
			_slideshowHelper.Start();
		}

		#endregion

		#region Command functions

		#region Play Command
		/// <summary>
		/// Each command is created on first access and then reused for the life of this instance.
		/// </summary>
		DelegateCommand _playCommand;
		public ICommand PlayCommand
		{
			get
			{
				if (_playCommand == null)
				{
					_playCommand = new DelegateCommand(new Action(OnPlay));
				}
				return _playCommand;
			}
		}
		#endregion

		#region Next Command
		DelegateCommand _nextCommand;
		public ICommand NextCommand
		{
			get
			{
				if (_nextCommand == null)
				{
					_nextCommand = new DelegateCommand(new Action(OnNext));
				}
				return _nextCommand;
			}
		}
		#endregion

		#region Stop Command
		DelegateCommand _stopCommand;
		public ICommand StopCommand
		{
			get
			{
				if (_stopCommand == null)
				{
					_stopCommand = new DelegateCommand(new Action(OnStop));
				}
				return _stopCommand;
			}
		}
		#endregion

		#region Mute Command
		DelegateCommand _muteCommand;
		public ICommand MuteCommand
		{
			get
			{
				if (_muteCommand == null)
				{
					_muteCommand = new DelegateCommand(new Action(ToggleMute));
				}
				return _muteCommand;
			}
		}
		#endregion

		#region Previous Command
		DelegateCommand _previousCommand;
		public ICommand PreviousCommand
		{
			get
			{
				if (_previousCommand == null)
				{
					_previousCommand = new DelegateCommand(new Action(OnPrevious));
				}
				return _previousCommand;
			}
		}
		#endregion

		#region Remove Item Command
		DelegateCommand<string> _removeItemCommand;
		public ICommand RemoveItemCommand
		{
			get
			{
				if (this._removeItemCommand == null)
				{
					this._removeItemCommand = new DelegateCommand<string>(new Action<string>(OnRemoveItemCommand));
				}
				return this._removeItemCommand;
			}
		}
		#endregion


		#region Clear PlayList Confirm Command
		DelegateCommand _closeConfirmCommand;
		public ICommand CloseConfirmCommand
		{
			get
			{
				if (_closeConfirmCommand == null)
				{
					_closeConfirmCommand = new DelegateCommand(new Action(OnCloseConfirmCommand));
				}
				return _closeConfirmCommand;
			}
		}
		#endregion

		#region Clear Play List Command
		DelegateCommand _clearPlayListConfirmCommand;
		public ICommand ClearPlayListConfirmCommand
		{
			get
			{
				if (_clearPlayListConfirmCommand == null)
				{
					_clearPlayListConfirmCommand = new DelegateCommand(new Action(OnClearPlayListConfirmCommand));
				}
				return _clearPlayListConfirmCommand;
			}
		}

		DelegateCommand _clearPlayListCommand;
		public ICommand ClearPlayListCommand
		{
			get
			{
				if (_clearPlayListCommand == null)
				{
					_clearPlayListCommand = new DelegateCommand(new Action(OnClearPlayListCommand));
				}
				return _clearPlayListCommand;
			}
		}
		#endregion

		#region Command Methods


		protected void OnClearPlayListConfirmCommand()
		{
			ClearPlayListConfirm = Visibility.Visible;
		}

		protected void OnCloseConfirmCommand()
		{
			ClearPlayListConfirm = Visibility.Hidden;
		}

		/// <summary>
		/// _hasStartedPlaying is cleared first, so the PlayAsync queued by resetting CurrentIndex
		/// to -1 does nothing when it runs.
		/// </summary>
		protected void OnClearPlayListCommand()
		{
            _hasStartedPlaying = false;

			if (CurrentState == PlayState.Playing || CurrentState == PlayState.Paused)
			{
				if (CurrentTrack != null)
				{
					if (Renderer.Stop(CurrentTrack.DataItem))
					{
						CurrentState = PlayState.Stopped;
					}
					else
					{
						// A refused stop is reported, but the state is left unchanged and the
						// playlist is still cleared.
						SetError(StandardError.TransportLockedError);
					}
				}
			}
			ClearPlayListConfirm = Visibility.Hidden;
			PlayList.Clear();
			CurrentIndex = -1;
			OnPropertyChanged("PlayList");
			OnPropertyChanged("PlayImage");
			OnPropertyChanged("PlayButton");
			OnPropertyChanged("PauseImage");
			OnPropertyChanged("CurrentTrack");
			OnPropertyChanged("ViewControls");
			OnPropertyChanged("PlayerIcons");
			OnCloseConfirmCommand();

			UpdatePlayerControls();
		}

		/// <summary>
		/// The item is found by its Number; First throws InvalidOperationException when no item
		/// matches. The index is then set directly to the current item's new place. Example: items
		/// A, B, C with B current at 1; removing A leaves B at 0. If the removed item was current,
		/// IndexOf gives -1.
		/// </summary>
		public void OnRemoveItemCommand(string number)
		{
			isRemovingPlayListItem = true;
			PlayListItemViewModel trackToRemove = PlayList.First(p => p.Number.Equals(number));
			if (CurrentTrack == trackToRemove)
			{
				OnStop();
			}
			PlayListItemViewModel currentTrack = CurrentTrack;
			PlayList.Remove(trackToRemove);
			if (currentTrack != null)
			{
				_currentIndex = PlayList.IndexOf(currentTrack);
				OnPropertyChanged("CurrentIndex");
			}
			if (PlayList.Count == 0)
			{
				CurrentState = PlayState.Stopped;
			}			
			OnPropertyChanged("PlayList");
			OnPropertyChanged("CurrentTrack");
			OnPropertyChanged("PlayImage");
			OnPropertyChanged("PlayButton");
			OnPropertyChanged("PauseImage");
			OnPropertyChanged("ViewControls");
			OnPropertyChanged("PlayerIcons");
			UpdatePlayerControls();
			isRemovingPlayListItem = false;
		}


		protected void OnCloseCommand()
		{			
			// Hides the main window element named "Player" when one exists.
			FrameworkElement player = Application.Current.MainWindow.FindName("Player") as FrameworkElement;
			if (player != null)
			{
				player.Visibility = Visibility.Collapsed;
			}
		}

		protected void OnStop()
		{
			Stop();
		}

		protected void OnPause()
		{
			// Picture items are paused locally on the slideshow clock without a renderer call.
			if (CurrentTrack.IsPictureTrack)
			{
				CurrentState = PlayState.Paused;
				_slideshowHelper.Pause();
			}
			else
			{
				if (Renderer.Pause(CurrentTrack.DataItem))
				{
					CurrentState = PlayState.Paused;
					OnPropertyChanged("PlayImage");
					OnPropertyChanged("PauseImage");
					OnPropertyChanged("PlayButton");
				}
				else
				{
					// When the renderer refuses to pause, the error is reported and the item is
					// stopped instead.
					SetError(StandardError.SeekModeDenied);
					OnStop();
				}
			}
		}

		/// <summary>
		/// Works as a toggle: while Playing it pauses, and from Stopped or Paused it plays; CanPlay
		/// already excludes Transitioning and on-hold.
		/// </summary>
		protected void OnPlay()
		{
            if (CanPlay)
			{
				if (CurrentState == PlayState.Playing)
				{
					OnPause();
				}
				else if (CurrentState == PlayState.Stopped || CurrentState == PlayState.Paused)
				{
                    _hasStartedPlaying = true;
                    if (CurrentTrack.IsPictureTrack)
					{
						if (_slideshowHelper == null)
						{
							_slideshowHelper = new SlideshowHelper();
						}
						// The position fields are loaded from the slideshow clock before Play is
						// sent.
						CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
						CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
						if (Renderer.Play(CurrentTrack.DataItem))
						{
							// currentState still holds the previous state here, so a paused
							// slideshow resumes while a stopped one restarts; CurrentState becomes
							// Playing only afterwards.
							if (currentState == PlayState.Paused)
							{
								_slideshowHelper.Resume();
							}
							else
							{
								_slideshowHelper.Start();
							}

							CurrentState = PlayState.Playing;
							CurrentTrack.CurrentTrack = true;							
							OnPropertyChanged("PlayImage");
							OnPropertyChanged("PauseImage");
							OnPropertyChanged("PlayButton");							
						}
					}
					else
					{
						try
						{                           
                            // Polling is enabled before Play so the first tick after starting
                            // reads the new position.
                            DisableTrackPositionUpdates(false);
							if (Renderer.Play(CurrentTrack.DataItem))
							{
								CurrentTrack.CurrentTrack = true;
								// Slider seeks are routed here while this track plays or is paused.
								// Stop, Next and Previous detach the handler; it is detached here
								// first too, so resuming after a pause does not attach it twice.
								CurrentTrack.CurrentPosition.SeekPosition -= new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
								CurrentTrack.CurrentPosition.SeekPosition += new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
								CurrentState = PlayState.Playing;
								OnPropertyChanged("PlayImage");
                                OnPropertyChanged("PauseImage");
                                OnPropertyChanged("PlayButton");
							}
							else
							{								
								// A false return is turned into an exception so both failure paths
								// share one catch, which reports the error and sets Stopped.
								throw new StandardErrorException(StandardError.TransitionNotAvailable);
							}
						}
						catch (StandardErrorException seex)
						{
							SetError(seex.Error);
							CurrentState = PlayState.Stopped;
						}

					}
				}
			}
		}
        private SlideshowHelper _slideshowHelper;


		/// <summary>
		/// The position argument is a percentage from 0 to 100. Polling is suspended for the seek;
		/// because ticks only update while Playing, a paused item has its position recomputed here
		/// from the slider. The finally block re-enables polling even if the seek throws.
		/// </summary>
		private void CurrentPosition_SeekPosition(double position)
		{
			_pauseTrackPositionUpdate = true;
			try
			{
				SeekToPosition(position);
				if (CurrentState == PlayState.Paused)
				{
					CurrentTrack.CurrentPosition.Position = GetPositionFromDouble(CurrentTrack.CurrentPosition.PositionView);
				}
			}
			finally
			{
				_pauseTrackPositionUpdate = false;
			}
		}

		private void ToggleMute()
		{
			// GetMute returns false when the renderer cannot report mute, so in that case this
			// always sends a mute.
			bool fMute = GetMute();
			SetMute(!fMute);
			// Unmuting reloads the volume, as the IsMuted setter does.
			if (fMute)
			{
				Volume = Renderer.GetVolume();
			}
		}

		/// <summary>
		/// Detaches the seek handler from the old item, moves the index forward with wrap-around to
		/// 0 after the last item, then attaches the handler to the new item. Example: three items
		/// at index 2 move to index 0.
		/// </summary>
		protected void OnNext()
		{
			if (CanMoveNext)
			{
				PlayList[CurrentIndex].CurrentTrack = false;
				CurrentTrack.CurrentPosition.SeekPosition -= new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);


				if (CurrentIndex < PlayList.Count-1)
				{
					// The CurrentIndex setter stops the old item and queues PlayAsync;
					// TryPlayCurrentItem then sends Play at once.
					CurrentIndex += 1;
					TryPlayCurrentItem();
				}
				else
				{
                    CurrentIndex = 0;
                    TryPlayCurrentItem();
				}

				PlayList[CurrentIndex].CurrentTrack = true;
				CurrentTrack.CurrentPosition.SeekPosition += new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
				if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
				{
					// Each picture item gets a fresh slideshow clock that starts immediately.
					_slideshowHelper = new SlideshowHelper();
					CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
					CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
					_slideshowHelper.Start();
				}
				OnPropertyChanged("CurrentTrack");
				UpdatePlayerControls();
			}
		}

		/// <summary>
		/// Moves the index back with wrap-around: from index 0 in a four-item list it goes to index
		/// 3. Position fields are updated as in OnNext.
		/// </summary>
		protected void OnPrevious()
		{
			if (CanMovePrevious)
			{
				if (CurrentState == PlayState.Playing)
				{
					// While playing, if the position is past 3 seconds, Previous seeks to the start
					// and keeps the same track.
					if(PlayList[CurrentIndex].CurrentPosition.Position.TotalSeconds > 3)
					{   
						SeekToPosition(0);
						return;
					}
						
				}
				CurrentTrack.CurrentPosition.SeekPosition -= new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
				PlayList[CurrentIndex].CurrentTrack = false;
				if(CurrentIndex > 0)
				{
					CurrentIndex -= 1;
					TryPlayCurrentItem();
				}
				else
				{
					CurrentIndex = PlayList.Count - 1;
					TryPlayCurrentItem();
				}
				
				PlayList[CurrentIndex].CurrentTrack = true;
				CurrentTrack.CurrentPosition.SeekPosition += new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
				if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
				{
					// Here the new slideshow clock is created but not started;
					// StartSlideshowHelper starts it when the renderer reports PLAYING.
					_slideshowHelper = new SlideshowHelper();
					CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
					CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
				}
				OnPropertyChanged("CurrentTrack");
				UpdatePlayerControls();
			}
		}

		/// <summary>
		/// A false result from Play is reported as TransitionNotAvailable and the state is set to
		/// Stopped.
		/// </summary>
		private void TryPlayCurrentItem()
		{
			try
			{
				if (!Renderer.Play(CurrentTrack.DataItem))
				{					
					throw new StandardErrorException(StandardError.TransitionNotAvailable);
				}
			}
			catch (StandardErrorException seex)
			{
				SetError(seex.Error);
				CurrentState = PlayState.Stopped;
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Queued at Background priority, so it runs after pending Normal-priority work such as the
		/// notifications from the CurrentIndex setter; the flag is checked when it runs, not when
		/// queued.
		/// </summary>
		public void PlayAsync()
		{            
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate()
			{
                if(_hasStartedPlaying)
				    OnPlay();
			}, System.Windows.Threading.DispatcherPriority.Background,null);
		}

		public void Play()
		{
			OnPlay();
		}

		public void Stop()
		{
			Stop(true);
		}

		/// <summary>
		/// Does nothing without a current item. The current marker and seek handler are removed
		/// before asking the renderer to stop; the state becomes Stopped whether or not the
		/// renderer agreed, and displayMessage false suppresses the error, as RemoveServerMedia
		/// uses it.
		/// </summary>
		public void Stop(bool displayMessage)
		{
			if (CurrentTrack == null)
				return;
			
            CurrentTrack.CurrentTrack = false;
			CurrentTrack.CurrentPosition.SeekPosition -= new PlayListItemPositionViewModel.SeekPositionEventHandler(CurrentPosition_SeekPosition);
			if (Renderer.Stop(CurrentTrack.DataItem))
			{
				CurrentTrack.CurrentPosition.PositionView = 0;
				CurrentState = PlayState.Stopped;
			}
			else
			{
				if (displayMessage)
				{
					SetError(StandardError.TransportLockedError);
				}
                CurrentState = PlayState.Stopped;				
			}
			UpdatePlayerControls();
		}

		public void Update(string property)
		{
			OnPropertyChanged(property);
		}

		/// <summary>
		/// Queued at Background priority on the dispatcher; AddToPlayList then runs on the UI
		/// thread.
		/// </summary>
		public void AddToPlayListAsync(LibraryContainer libraryContainer)
		{
			Application.Current.Dispatcher.BeginInvoke((ParameterizedThreadStart)delegate(object state)
			{
				AddToPlayList(state as LibraryContainer);
			}, System.Windows.Threading.DispatcherPriority.Background, libraryContainer);
			
		}

		/// <summary>
		/// A container's music and photo albums are expanded recursively in child order, and its
		/// other children are added as items; a non-container is added alone. Numbers are 1-based
		/// from the current count: an empty list given a track, then an album of three tracks, gets
		/// items numbered 1 to 4.
		/// </summary>
		public void AddToPlayList(LibraryContainer libraryContainer)
		{
			if (libraryContainer.IsContainer)
			{
				foreach (LibraryContainer item in libraryContainer.Children)
				{
					if ((item.IsMusicAlbum || item.IsPhotoAlbum))
					{
						AddToPlayList(item);
					}
					else
					{
						if (PlayList.Count < MAX_PLAYLIST_COUNT)
						{
							PlayList.Add(new PlayListItemViewModel(this.PlayList.Count + 1, new PlayListItem(item, _listIndex++)));
						}
					}
				}
				
			}
			else
			{
				if (PlayList.Count < MAX_PLAYLIST_COUNT)
				{
					PlayList.Add(new PlayListItemViewModel(this.PlayList.Count + 1, new PlayListItem(libraryContainer, _listIndex++)));
				}
			}

			OnPropertyChanged("PlayList");
			OnPropertyChanged("CurrentTrack");
			OnPropertyChanged("ViewControls");
			OnPropertyChanged("PlayerIcons");
			UpdatePlayerControls();

		}

		/// <summary>
		/// The position is a percentage from 0 to 100. For picture items the slideshow clock is
		/// replaced and the requested position is not used.
		/// </summary>
		public void SeekToPosition(double position)
		{
			if (this.CurrentTrack != null && this.CurrentTrack.IsPictureTrack)
			{
				_slideshowHelper = new SlideshowHelper();
				CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
				CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
				return;
			}

			System.TimeSpan positionTimeSpan = GetPositionFromDouble(position);

			if (!Renderer.Seek(CurrentTrack.DataItem, positionTimeSpan))
			{
				// A failed seek to position 0 is not reported.
				if (position > 0)
				{
					SetError(StandardError.IllegalSeekTarget);
				}
			}
		}

		/// <summary>
		/// Converts a percentage to a time span: with a 200-second duration each percent is 2
		/// seconds, so 25 gives 50 seconds.
		/// </summary>
		private System.TimeSpan GetPositionFromDouble(double position)
		{
			double duration = CurrentTrack.CurrentPosition.Duration.TotalSeconds / 100;
			return System.TimeSpan.FromSeconds(duration * position);
		}

		private delegate void TrackUpdatePositionDelegate(object state);

		/// <summary>
		/// Static, so position ticks of every renderer view model are serialized on one lock.
		/// </summary>
		static object _SyncLock = new object();		
		/// <summary>
		/// Runs first on a thread-pool thread and re-posts itself to the dispatcher. On the UI
		/// thread the timer is halted, the position is polled, and the timer is re-armed in finally
		/// with an interval chosen by the item's type. With no current Application it returns
		/// without re-arming, so the polling ends.
		/// </summary>
		private void TrackUpdatePosition(object state)
		{
			if (Application.Current != null)
			{

				try
				{
					if (Application.Current.Dispatcher.CheckAccess())
					{
						lock (_SyncLock)
						{
							if (_timer != null)
								_timer.Change(Timeout.Infinite, Timeout.Infinite);
							try
							{
								// Polling happens only while Playing with no pause in effect.
								if (CurrentTrack != null && !_pauseTrackPositionUpdate && CurrentState == PlayState.Playing)
								{
									if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
									{
                                        if (_slideshowHelper == null)
										{
											_slideshowHelper = new SlideshowHelper();
										}
										// When a picture's display time has run out, the clock
										// values are published and MoveToNextTrack decides what
										// comes next.
										if (_slideshowHelper.HasExpired())
										{
											CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
											CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
											MoveToNextTrack();
										}
										else
										{
											CurrentTrack.CurrentPosition.Duration = _slideshowHelper.Duration;
											CurrentTrack.CurrentPosition.Position = _slideshowHelper.Position;
										}
									}
									else
									{
										if (CurrentTrack != null)
										{
											try
											{
												PlayListItemPosition playListItemPosition = Renderer.GetCurrentTrackPosition(CurrentTrack.DataItem);
												// A zero duration means the renderer did not report
												// one; the previous duration is kept and no advance
												// is attempted.
												if (playListItemPosition.Duration != System.TimeSpan.Zero)
												{
													CurrentTrack.CurrentPosition.Duration = playListItemPosition.Duration;
												}
												CurrentTrack.CurrentPosition.Position = playListItemPosition.Position;

												if (playListItemPosition.Duration != System.TimeSpan.Zero)
												{
													MoveToNextTrack();
												}
											}
											catch (StandardErrorException)
											{
												// A renderer error while polling pauses further
												// polling and reports the renderer as removed.
												DisableTrackPositionUpdates(true);
												Renderer.ReportRemoval();
											}
										}
									}
								}
							}
							finally
							{
								if (_timer != null)
									_timer.Change(GetTimerUpdateTime(), Timeout.Infinite);
							}
						}
					}
					else
					{
						Application.Current.Dispatcher.BeginInvoke(new TrackUpdatePositionDelegate(TrackUpdatePosition), System.Windows.Threading.DispatcherPriority.Normal, new object[] { state });
					}
				}
				catch (InvalidOperationException)
				{
					// An InvalidOperationException from the dispatcher causes the tick to be
					// re-posted to it.
					Application.Current.Dispatcher.BeginInvoke(new TrackUpdatePositionDelegate(TrackUpdatePosition), System.Windows.Threading.DispatcherPriority.Normal, new object[] { state });
				}
			}
		}
		
		/// <summary>
		/// Acts only when less than 2 seconds remain: a 180-second item at 178.5 seconds has 1.5
		/// left and advances. A single picture item stops unless repeat is on; the last item wraps
		/// to the first only with repeat and otherwise stops; any other item moves to the next.
		/// </summary>
		private void MoveToNextTrack()
		{
			TimeSpan timeSpan = CurrentTrack.CurrentPosition.Duration.Subtract(CurrentTrack.CurrentPosition.Position);
			if (timeSpan < new TimeSpan(0, 0, 2))
			{
				if (PlayList.Count == 1 && PlayList[0] == this.CurrentTrack && this.CurrentTrack.IsPictureTrack)
				{
					if (this.IsRepeat == false)
					{
						Stop();
					}
				}
				else if (CanMoveNext)
				{
					if (PlayList.Count == 1 || CurrentIndex == PlayList.Count - 1)
					{
						if (IsRepeat)
						{
							OnNext();
						}
						else
						{
							Stop();
						}
					}
					else
					{
						OnNext();
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Raises notifications for every property that depends on state, index or playlist
		/// contents.
		/// </summary>
		public void UpdatePlayerControls()
		{
			OnPropertyChanged("CurrentState");
			OnPropertyChanged("CanMovePrevious");
			OnPropertyChanged("CanMoveNext");
			OnPropertyChanged("CanPlay");
			OnPropertyChanged("CanSetVolume");
			OnPropertyChanged("PlayImage");
			OnPropertyChanged("PauseImage");
			OnPropertyChanged("PlayButton");
			OnPropertyChanged("SliderEnabled");
			OnPropertyChanged("BinEnabled");
			OnPropertyChanged("DragNote");
			OnPropertyChanged("ViewControls");
			OnPropertyChanged("PlayerIcons");
		}

		#region Set/Get rendering control handling		
		public bool SetVolume(double volume)
		{
			// Returns false without a renderer call unless Playing or Paused; picture items report
			// success without a renderer call.
			if (currentState != PlayState.Playing && currentState != PlayState.Paused)
			{
				return false;
			}

			if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
				return true;

			if (Renderer.SetVolume(volume))
			{
				// A volume of 0 also mutes the renderer and any other accepted value unmutes it.
				if (volume == 0)
				{
					this.SetMute(true);
				}
				else
				{
					this.SetMute(false);
				}
				return true;
			}
			else
			{
				SetError(StandardError.DeviceInternalError);
				return false;
			}
		}

		/// <summary>
		/// Returns 50 when not Playing or Paused, for picture items, and when volume is
		/// unsupported. A renderer reply of -1 marks volume unsupported and stops all later queries
		/// for this instance.
		/// </summary>
		public double GetVolume()
		{
			if (_canDoVolume)
			{
				if (currentState != PlayState.Playing && currentState != PlayState.Paused)
				{
					return 50;
				}

				if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
					return 50;

				double volume = Renderer.GetVolume();
				if (volume == -1)
				{
					_canDoVolume = false;
				}
				else
				{
					return volume;
				}
			}
			return 50;
		}

		public bool SetMute(bool fMute)
		{
			if (Renderer.SetMute(fMute))
			{
				return true;
			}
			else
			{
				SetError(StandardError.InvalidMuteValue);
				return false;
			}
		}

		/// <summary>
		/// A null reply marks mute unsupported for this instance; later calls return false and
		/// CanMute collapses the mute control.
		/// </summary>
		public bool GetMute()
		{
			if (_canDoMute)
			{
				bool? mute = Renderer.GetMute();
				if (mute != null)
				{
					return mute.Value;
				}
				else
				{
					_canDoMute = false;
				}
			}
			return false;
		}

		public Visibility CanMute
		{
			get
			{
				if (_canDoMute == false)
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		#endregion

		#region Utils
		/// <summary>
		/// Updates the matching settings entry, compared case-insensitively by device name, or
		/// appends a new UPnP media renderer entry; settings are saved either way.
		/// </summary>
		private void SaveOrUpdateCustomName()
		{
            foreach (DeviceConfig sc in Utils.UserSettings.Instance.RendererConfigList)
			{
				if (sc.UniqueDeviceName.Equals(UniqueDeviceName, StringComparison.OrdinalIgnoreCase))
				{
					sc.DisplayName = Name;
                    Utils.UserSettings.Instance.SaveSettings();
					return;
				}
			}
            Utils.UserSettings.Instance.RendererConfigList.Add(new Utils.DeviceConfig { UniqueDeviceName = UniqueDeviceName, DisplayName = Name, Type = RendererType.UpnpMediaRenderer.ToString(), IsMarked = false });
            Utils.UserSettings.Instance.SaveSettings();
		}

		private int GetTimerUpdateTime()
		{
			if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
			{
				return PICTURE_POSITION_TIMEOUT;
			}
			else
			{
				return POSITION_TIMEOUT;
			}
		}

		/// <summary>
		/// Wraps the code in an exception and passes it to the main view model for display.
		/// </summary>
		public void SetError(StandardError eCode)
		{
			_mainViewModel.SetError(new StandardErrorException(eCode));
		}

		public void RemoveServerMedia(ServerViewModel svm)
		{
			RemoveServerMedia(svm.ItemData);
		}

		public void RemoveServerMedia(Server server)
		{
			// As in OnRemoveItemCommand, the index is moved to the current track's new place.
			isRemovingPlayListItem = true;
			PlayListItemViewModel currentTrack = CurrentTrack;
			List<PlayListItemViewModel> itemsToRemove = new List<PlayListItemViewModel>();
			// Matching items are collected first and removed afterwards, since removing from the
			// list inside this foreach would end the enumeration with an exception.
			foreach (PlayListItemViewModel track in PlayList)
			{
				if (track.DataItem.LibraryContainer.Server.UniqueDeviceName.Equals(server.UniqueDeviceName, StringComparison.OrdinalIgnoreCase))
				{
					if (track.CurrentTrack)
					{
						Stop(false);
					}
					itemsToRemove.Add(track);                    
				}
			}

			itemsToRemove.ForEach(tr =>
			{
				PlayList.Remove(tr);
			});
			// If the current item came from this server, IndexOf gives -1.
			_currentIndex = PlayList.IndexOf(currentTrack);

			OnPropertyChanged("PlayList");
			OnPropertyChanged("PlayImage");
			OnPropertyChanged("PlayButton");
			OnPropertyChanged("PauseImage");
			OnPropertyChanged("CurrentTrack");
			OnPropertyChanged("ViewControls");
			OnPropertyChanged("PlayerIcons");
			OnPropertyChanged("CurrentIndex");
			UpdatePlayerControls();
			isRemovingPlayListItem = false;
		}

		public void DisableTrackPositionUpdates(bool status)
		{
			_pauseTrackPositionUpdate = status;
		}

		public void DisableVolumePositionUpdates(bool status)
		{
			_pauseVolumePositionUpdate = status;
		}

		/// <summary>
		/// Fast forward and rewind step 4 percent and seek only if the result stays strictly
		/// between 0 and 100: at 98 percent, 102 is out of range and nothing happens. Volume steps
		/// of 10 are clamped to 0 and 100. These call SetVolume directly, so the stored Volume
		/// value is not changed here.
		/// </summary>
		public void ExecuteKeyboardAction(KeyboardAction action)
		{
			switch (action)
			{
				case KeyboardAction.Play:
					OnPlay();
					break;
				case KeyboardAction.Stop:
					OnStop();
					break;
				case KeyboardAction.NextTrack:
					OnNext();
					break;
				case KeyboardAction.PreviousTrack:
					OnPrevious();
					break;
				case KeyboardAction.Repeat:
					IsRepeat = !IsRepeat;
					break;
				case KeyboardAction.FastForwardTrack:
					{
						double position = CurrentTrack.CurrentPosition.PositionView;
						if (position + 4 < 100)
						{
							SeekToPosition(position + 4);
						}
					}
					break;
				case KeyboardAction.RewindTrack:
					{
						double position = CurrentTrack.CurrentPosition.PositionView;
						if (position - 4 > 0)
						{
							SeekToPosition(position - 4);
						}
					}
					break;
				case KeyboardAction.VolumeUp:
					{
						double volume = GetVolume();
						if (volume + 10 < 100)
						{
							SetVolume(volume + 10);
						}
						else
						{
							SetVolume(100);
						}
					}
					break;
				case KeyboardAction.VolumeDown:
					{
						double volume = GetVolume();
						if (volume - 10 > 0)
						{
							SetVolume(volume - 10);
						}
						else
						{
							SetVolume(0);
						}
					}
					break;
				case KeyboardAction.Mute:
					{
						SetMute(true);
					}
					break;
				default:
					break;
			}
		}

		public void OnRendererViewActivated()
		{
			if (_renderer != null)
			{
				if (CurrentTrack != null && CurrentTrack.IsPictureTrack == false)
				{
					// The pause flag is cleared only for this one position query and then
					// restored; the returned position is not used.
					bool pauseUpdate = _pauseTrackPositionUpdate;
					_pauseTrackPositionUpdate = false;
					Renderer.GetCurrentTrackPosition(CurrentTrack.DataItem);
					_pauseTrackPositionUpdate = pauseUpdate;
				}
				Application.Current.Dispatcher.Invoke(new Action(UpdatePlayerControls));
				UpdatePlayerControls();
			}
		}
		#endregion		

		#region Implements IDisposable and Destructor
        /// <summary>
        /// IDisposable dispose implementation
        /// </summary>
		public void Dispose()
		{
			Dispose(true);			
			System.GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Implementation for IDisposable
        /// </summary>
        /// <param name="disposing">true if managed and unmanaged should be disposed, false if only unmanaged should be disposed</param>
		public void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (_timer != null)
					{
						_timer.Change(Timeout.Infinite, Timeout.Infinite);
						_timer.Dispose();
						_timer = null;
					}
					_renderer.StateChanged -= new StateChangedDelegate(Renderer_StateChanged);
				}
			}
			disposed = true;
		}

		~RendererViewModel()
		{
			//do not do managed cleanup
			Dispose(false);
		}
		#endregion

	}
}
