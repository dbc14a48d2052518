/*
 * Defines the shared enums and the point struct used by the flick-scrolling and library view code,
 * plus the access flags passed to the native OpenEvent call.
 */
namespace MediaController.ViewUtils
{
    /// <summary>
    /// Values overlap: MIN and OFF are both 0, and LEARNING, MAX and DEFAULT are all 2. The valid
    /// range is therefore 0 to 2, and the default is learning mode.
    /// </summary>
    public enum FLICKMODE : short
    {
        FLICKMODE_MIN                           = 0,
        FLICKMODE_OFF                           = 0,
        FLICKMODE_ON                            = 1,
        FLICKMODE_LEARNING                      = 2,
        FLICKMODE_MAX                           = 2,
        FLICKMODE_DEFAULT                       = 2
    }

    public enum LibraryViewMode : int
    {
        MusicAlbum,
        MusicArtist,
        MusicSong,
        VideoFile,
        PictureFile,
    }

    public enum SCROLLDIRECTION : short
    {
        SCROLLDIRECTION_UP                      = 0,
        SCROLLDIRECTION_DOWN                    = 1
    }

    public enum FLICKACTION_COMMANDCODE : short
    {
        FLICKACTION_COMMANDCODE_NULL            = 0,
        FLICKACTION_COMMANDCODE_SCROLL          = 1,
        FLICKACTION_COMMANDCODE_APPCOMMAND      = 2,
        FLICKACTION_COMMANDCODE_CUSTOMKEY       = 3,
        FLICKACTION_COMMANDCODE_KEYMODIFIER     = 4
    }

    /// <summary>
    /// Each modifier is a separate bit, so they can be combined with OR. For example, CONTROL |
    /// SHIFT gives 0x0005.
    /// </summary>
    public enum KEYMODIFIER : short
    {
        KEYMODIFIER_CONTROL                     = 0x0001,
        KEYMODIFIER_MENU                        = 0x0002,
        KEYMODIFIER_SHIFT                       = 0x0004,
        KEYMODIFIER_WIN                         = 0x0008,
        KEYMODIFIER_ALTGR                       = 0x0010,
        KEYMODIFIER_EXT                         = 0x0020,
    }

    public enum KeyboardAction
    {
        Play, Stop, PreviousTrack, NextTrack, Repeat, FastForwardTrack, RewindTrack, VolumeUp, VolumeDown, Mute
    }

    /// <summary>
    /// The coordinates are 16-bit, so values outside -32768 to 32767 cannot be stored.
    /// </summary>
    public struct FLICK_POINT
    {
        public short x;      
        public short y;     
    };

    /// <summary>
    /// common event flags
    /// </summary>
    public enum OpenEventFlags : uint
    {
        SYNCHRONIZE = 0x00100000,

        EVENT_MODIFY_STATE = 0x00000002,

        STANDARD_RIGHTS_REQUIRED = 0x000F0000,

        /// <summary>
        /// Combining the three flags gives 0x00100000 | 0x00000002 | 0x000F0000, which is
        /// 0x001F0002.
        /// </summary>
        EVENT_ALL_ACCESS = (EVENT_MODIFY_STATE | SYNCHRONIZE | STANDARD_RIGHTS_REQUIRED)
    }
}
