using System.Drawing;
using System.Windows.Forms;

namespace ESRI.ArcGIS.Desktop.Framework.Globalization
{
    /// <summary>Base of the configuration pages.</summary>
    public class UserControl : System.Windows.Forms.UserControl
    {
    }

    /// <summary>Panel of the configuration pages.</summary>
    public class Panel : System.Windows.Forms.Panel
    {
    }

    public static class RTLHelper
    {
        /// <summary>Mirrors each image of the list, for right-to-left layouts.</summary>
        public static void ImageListFlipX(ImageList imageList)
        {
            for (int i = 0; i < imageList.Images.Count; i++)
            {
                Image image = imageList.Images[i];
                image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                imageList.Images[i] = image;
            }
        }
    }
}
