/*
 * Reads Solution Explorer images through comctl32 and user32 P/Invoke. GetSolutionExplorerIcons
 * copies the hierarchy's native image list into a managed 16x16 ImageList. GetSolutionExplorerIcon
 * picks one item's image by its icon index. The list comes through a Func, so it is built or
 * fetched only when the item actually reports an index.
 */
namespace Jalrovel.Reegenerator
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary> Solution Explorer's images of hierarchy items. </summary>
    public static partial class Extensions
    {
        [DllImport("comctl32.dll")]
        private static extern int ImageList_GetImageCount(IntPtr imageList);

        [DllImport("comctl32.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr imageList, int index, uint flags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);

        /// <summary> The hierarchy's images (its native VSHPROPID_IconImgList); empty when it has none. </summary>
        public static ImageList GetSolutionExplorerIcons(this IVsHierarchy hierarchy)
        {
            // The list is 32-bit 16x16, and each copied icon is scaled to that size when added.
            var images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            object handle;
            if (hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_IconImgList, out handle) == VSConstants.S_OK && handle != null)
            {
                // The property returns the native handle as a boxed integer; Convert.ToInt64
                // accepts either int or long.
                var imageList = new IntPtr(Convert.ToInt64(handle));
                for (int i = 0; i < ImageList_GetImageCount(imageList); i++)
                {
                    IntPtr icon = ImageList_GetIcon(imageList, i, 0);
                    // Icon.FromHandle does not take ownership of the native icon. The bitmap copy
                    // is made first and the handle is then freed with DestroyIcon.
                    using (Icon managed = Icon.FromHandle(icon))
                    {
                        images.Images.Add(managed.ToBitmap());
                    }
                    DestroyIcon(icon);
                }
            }
            return images;
        }

        /// <summary> An item's image: the one at its VSHPROPID_IconIndex in <paramref name="images"/>, else the system's application icon. </summary>
        public static Image GetSolutionExplorerIcon(this IVsHierarchy hierarchy, Func<ImageList> images, uint itemId)
        {
            object index;
            if (hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_IconIndex, out index) == VSConstants.S_OK && index != null)
            {
                ImageList list = images();
                int i = Convert.ToInt32(index);
                // A null list, or an index outside the list's range, falls back to the default
                // image below.
                if (list != null && i >= 0 && i < list.Images.Count)
                {
                    return list.Images[i];
                }
            }
            // A new 16x16 bitmap is made on each fallback, so each caller gets its own image.
            return new Bitmap(SystemIcons.Application.ToBitmap(), 16, 16);
        }
    }
}
