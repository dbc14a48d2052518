/*
 * Exposes the saved renderer configurations, stored in the application's user-scoped settings,
 * through one shared instance. The constructor replaces a missing list with an empty one, so the
 * list starts out non-null. Changes are persisted only when SaveSettings is called.
 */
using System.Collections.Generic;
using MediaController.Properties;

namespace MediaController.Utils
{
    /// <summary>
    /// The user's saved settings, kept in the user-scoped settings of Properties.Settings.
    /// </summary>
    public class UserSettings
    {
        private static readonly UserSettings _instance = new UserSettings();

        public static UserSettings Instance { get { return _instance; } }

        private UserSettings()
        {
            if (Settings.Default.RendererConfigList == null)
                Settings.Default.RendererConfigList = new List<DeviceConfig>();
        }

        public List<DeviceConfig> RendererConfigList { get { return Settings.Default.RendererConfigList; } }

        public void SaveSettings()
        {
            Settings.Default.Save();
        }
    }
}
