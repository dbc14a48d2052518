/*
 * Names the renderer failures shown to the user and carries one in an exception whose message is
 * the member's name, so handlers can switch on Error rather than parse text.
 */
using System;

namespace MediaController.Common
{
    /// <summary>
    /// The failures a renderer reports to the user.
    /// </summary>
    public enum StandardError
    {
        DeviceInternalError,
        IllegalSeekTarget,
        InvalidMuteValue,
        SeekModeDenied,
        TransitionNotAvailable,
        TransportLockedError
    }

    public class StandardErrorException : Exception
    {
        private StandardError _error;

        public StandardError Error { get { return _error; } }

        public StandardErrorException(StandardError error)
            : base(error.ToString())
        {
            _error = error;
        }
    }
}
