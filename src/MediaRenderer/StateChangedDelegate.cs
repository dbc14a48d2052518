namespace MediaController.MediaRenderer
{
    /// <summary>
    /// A state variable of the renderer changed, e.g. ("TransportState", "PLAYING") or ("Volume", "40").
    /// </summary>
    public delegate void StateChangedDelegate(string message, string value);

    public enum RendererType
    {
        UpnpMediaRenderer
    }
}
