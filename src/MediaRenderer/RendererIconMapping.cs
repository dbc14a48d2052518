using System.Windows.Media.Imaging;
using MediaController.Utils;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// Picks a renderer's icon by model; one blank placeholder serves every model.
    /// </summary>
    public static class RendererIconMapping
    {
        public static BitmapImage GetImage(string modelName, string modelNumber)
        {
            return DefaultResources.NoArtImg;
        }
    }
}
