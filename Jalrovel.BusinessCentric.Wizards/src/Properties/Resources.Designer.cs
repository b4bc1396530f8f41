namespace Jalrovel.BusinessCentric.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary> The wizards' resources (Resources.resx): the images of the page banners. </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager ?? (resourceManager = new ResourceManager("Jalrovel.BusinessCentric.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Bitmap Info48
        {
            get { return (Bitmap)ResourceManager.GetObject("Info48"); }
        }

        internal static Bitmap Renderer48
        {
            get { return (Bitmap)ResourceManager.GetObject("Renderer48"); }
        }
    }
}
