using System.Windows;

namespace MediaController.Utils
{
    /// <summary>
    /// The application's ResourceDictionary, set by App at startup.
    /// </summary>
    public static class ResourceDictionaryUtil
    {
        public static ResourceDictionary Resources { get; set; }
    }
}
