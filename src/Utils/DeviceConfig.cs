namespace MediaController.Utils
{
    /// <summary>
    /// A device's saved user settings (the renderer's custom name), kept in RendererConfigList.
    /// </summary>
    public class DeviceConfig
    {
        public string UniqueDeviceName { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public bool IsMarked { get; set; }
    }
}
