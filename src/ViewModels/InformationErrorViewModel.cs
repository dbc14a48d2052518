/*
 * Presents one error message that hides itself. A non-null message makes the view model visible at
 * once, and a five-second timer or the Ok command sets it back to hidden. TagLineVisible is always
 * the opposite of ErrorVisible, so a single setter raises change notifications for both. Dispose
 * stops and releases the timer.
 */
using System;
using MediaController.ViewUtils;
using System.Windows;
using System.Threading;

namespace MediaController.ViewModels
{
    public class InformationErrorViewModel : ViewModelBase, IDisposable
    {
        Visibility _errorVisible = Visibility.Hidden;
        string _ExceptionMessage;
        Timer _displayTimeout;
        bool disposed;

        /// <summary>
        /// Never null; a view model built with a null message reports an empty string.
        /// </summary>
        public string Message
        {
            get
            {
                if(_ExceptionMessage != null)
                    return _ExceptionMessage;

                return string.Empty;
            }
        }

        public Visibility ErrorVisible
        {
            get
            {
                return _errorVisible;
            }
            set
            {
                // Notifications fire only on a real change. TagLineVisible is derived from
                // ErrorVisible, so it is raised as well.
                if (_errorVisible != value)
                {
                    _errorVisible = value;
                    OnPropertyChanged("ErrorVisible");
                    OnPropertyChanged("TagLineVisible");
                }
            }
        }

        public Visibility TagLineVisible
        {
            get
            {
                if (ErrorVisible == Visibility.Visible)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        public InformationErrorViewModel(string message)
        {
            // With a null message the view model stays hidden and no timer is created, so Dispose
            // has nothing to free.
            if (message != null)
            {
                _ExceptionMessage = message;
                OnPropertyChanged("Message");
                ErrorVisible = Visibility.Visible;
                // One-shot timer: due after 5 s, and an infinite period disables repeats. The
                // callback runs on a thread-pool thread, not the UI thread.
                _displayTimeout = new Timer((state) =>
                {
                    ErrorVisible = Visibility.Hidden;
                }, null, new TimeSpan(0, 0, 0, 5), Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Each read builds a new DelegateCommand around OnOkCommand.
        /// </summary>
        public DelegateCommand OkCommand
        {
            get
            {
                return new DelegateCommand(OnOkCommand);
            }
        }

        void OnOkCommand()
        {
            ErrorVisible = Visibility.Hidden;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from the finalizer, disposing is false and the timer is left alone, since it
        /// may already have been finalized. Change stops any pending callback before the timer is
        /// disposed, and setting the field to null makes a repeated call do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Free managed resources here
                    if (_displayTimeout != null)
                    {
                        _displayTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                        _displayTimeout.Dispose();
                        _displayTimeout = null;
                    }
                }
            }

            disposed = true;
        }
        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~InformationErrorViewModel()
        {
            Dispose(false);
        }
    }
}
