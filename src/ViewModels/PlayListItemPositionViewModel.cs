using System;
using MediaController.Common;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The duration and position of a playlist item. PositionView is the position as a percent of
    /// the duration, as the playhead slider shows it.
    /// </summary>
    public class PlayListItemPositionViewModel : ViewModelBase
    {
        public delegate void SeekPositionEventHandler(double position);
        public event SeekPositionEventHandler SeekPosition;

        private PlayListItemPosition _position;

        public PlayListItemPositionViewModel(PlayListItemPosition position)
        {
            _position = position;
        }

        public TimeSpan Duration
        {
            get
            {
                return _position.Duration;
            }
            set
            {
                _position.Duration = value;
                OnPropertyChanged("Duration");
                OnPropertyChanged("PositionView");
            }
        }

        public TimeSpan Position
        {
            get
            {
                return _position.Position;
            }
            set
            {
                _position.Position = value;
                OnPropertyChanged("Position");
                OnPropertyChanged("PositionView");
            }
        }

        /// <summary>
        /// 0 when the duration is zero. Setting it moves Position to that percent of the duration.
        /// </summary>
        public double PositionView
        {
            get
            {
                if (Duration == TimeSpan.Zero)
                {
                    return 0;
                }
                return Position.TotalSeconds * 100 / Duration.TotalSeconds;
            }
            set
            {
                Position = TimeSpan.FromSeconds(Duration.TotalSeconds * value / 100);
            }
        }

        /// <summary>
        /// Asks the renderer to seek to the current PositionView.
        /// </summary>
        public void ApplyPositionChange()
        {
            SeekPositionEventHandler handler = SeekPosition;
            if (handler != null)
            {
                handler(PositionView);
            }
        }
    }
}
