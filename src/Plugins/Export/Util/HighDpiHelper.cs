using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Util
{
    /// <summary>
    /// Scales the images of a control made at 96 dpi to the dpi of the screen it is shown on.
    /// </summary>
    public static class HighDpiHelper
    {
        /// <summary>Scales the images of the control's buttons and labels.</summary>
        public static void AdjustControlImagesDpiScale(Control control)
        {
            foreach (Control c in control.Controls)
            {
                if (c is ButtonBase && ((ButtonBase)c).Image != null)
                    ((ButtonBase)c).Image = ScaleImage(c, ((ButtonBase)c).Image);
                else if (c is Label && ((Label)c).Image != null)
                    ((Label)c).Image = ScaleImage(c, ((Label)c).Image);
                AdjustControlImagesDpiScale(c);
            }
        }

        /// <summary>The image at the control's dpi; the same image at 96 dpi.</summary>
        public static Image ScaleImage(Control control, Image image)
        {
            if (image == null)
                return null;
            float scale;
            using (Graphics g = control.CreateGraphics())
                scale = g.DpiX / 96f;
            if (scale == 1f)
                return image;
            return new Bitmap(image, new Size((int)(image.Width * scale), (int)(image.Height * scale)));
        }
    }
}
