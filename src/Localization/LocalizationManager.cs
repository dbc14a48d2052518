/*
 * Gives access to the localized strings embedded in this assembly under the base name
 * MediaController.Localization.LocalizationManager. The ResourceManager is built on the first read
 * of the property and reused on every later read.
 */
namespace MediaController.Localization
{
    /// <summary>
    /// Strongly-typed access to the localized strings of LocalizationManager.resx.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalizationManager
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource name (namespace plus class),
                    // or lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MediaController.Localization.LocalizationManager", typeof(LocalizationManager).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
