/*
 * The transport states a renderer can be in during playback.
 */
namespace MediaController.Common
{
    public enum PlayState
    {
        Stopped,
        Paused,
        Playing,
        Transitioning
    }
}
