/*
 * Draws its whole banner in OnPaint. The image sits 8 pixels from the right edge and is centred
 * vertically; the bold description wraps in the width left over; an etched line runs along the
 * bottom. Setting Description or Image invalidates the control, so the next paint shows the new
 * value.
 */
namespace Jalrovel.Reegenerator.Wizards
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary> The banner atop a wizard page or dialog: its description on the left, a 48x48 image on the right. </summary>
    public class Header : UserControl
    {
        private string description;
        private Image image;

        public Header()
        {
            // UserPaint with AllPaintingInWmPaint and double buffering does all drawing in OnPaint
            // without flicker. ResizeRedraw repaints the whole control on resize, because the
            // layout depends on Width.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
            Size = new Size(400, 58);
        }

        [Category("Appearance"), DefaultValue(null), Localizable(true)]
        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                Invalidate();
            }
        }

        [Category("Appearance"), DefaultValue(null)]
        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int textRight = Width - 8;
            if (image != null)
            {
                // Example: Width 400 with a 48-pixel image gives textRight 336, so the image is
                // drawn at x 344 and the text fills x 12 to 336. Without an image textRight is
                // 392.
                textRight = Width - image.Width - 16;
                e.Graphics.DrawImage(image, textRight + 8, (Height - image.Height) / 2, image.Width, image.Height);
            }
            // The bold font is created for each paint and disposed at once.
            using (var bold = new Font(Font, FontStyle.Bold))
            {
                // The text rectangle stops 2 pixels above the bottom, leaving that strip for the
                // etched line drawn next.
                TextRenderer.DrawText(e.Graphics, description, bold, new Rectangle(12, 0, textRight - 12, Height - 2), ForeColor,
                                      TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
            ControlPaint.DrawBorder3D(e.Graphics, 0, Height - 2, Width, 2, Border3DStyle.Etched, Border3DSide.Top);
        }
    }
}
