using System;
using System.Windows.Media.Imaging;

namespace MediaController.Utils
{
    /// <summary>
    /// Shared images built in as WPF Resources.
    /// </summary>
    public static class DefaultResources
    {
        private static BitmapImage _noArtImg;

        /// <summary>
        /// Blank placeholder for items without art; created once and frozen.
        /// </summary>
        public static BitmapImage NoArtImg
        {
            get
            {
                if (_noArtImg == null)
                {
                    BitmapImage img = new BitmapImage(new Uri("pack://application:,,,/MediaController;component/Images/NoArt.png"));
                    img.Freeze();
                    _noArtImg = img;
                }
                return _noArtImg;
            }
        }
    }
}
