/*
 * Holds static display settings (a resolution, a settable scaling factor and a fixed default dpi
 * of 96) and uses them to scale a control's bounds and font by given width and height factors.
 * AlignControl divides by Resolution, so SetResolution should be called before it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class Device
	{
		private static float nResolution;
        private static int fScalingFactor;
        private static int DEFAULTDPI = 96;

		public static float Resolution
		{
			get
			{
				return nResolution;
			}
		}

        public static int ScalingFactor
        {
            get
            {
                return fScalingFactor;
            }
            set
            {
                fScalingFactor = value;
            }
        }

		public static void SetResolution(float fValue)
		{
			nResolution = fValue;
		}

        public static int DefaultDpi
        {
            get
            {
                return DEFAULTDPI;
            }
        }

        public static void AlignControl(Control ctrl,
										Rectangle Rect,
										float ResizeWidth, 
										float ResizeHeight)
		{
			Rectangle ExSize = Rect;

			// Scale the font
			float fNewFontSize = ResizeHeight * ((float) 105 / Resolution);
			// The font size is 10 points times ResizeHeight times 105 over Resolution; e.g.
			// ResizeHeight 1 at Resolution 96 gives 10 × 1.09375 = 10.9375 points.
			System.Drawing.Font newFont = new Font("Tahoma",  (10.0f * fNewFontSize), FontStyle.Regular);

			// Horizontal values use ResizeWidth and vertical ones ResizeHeight, truncated toward
			// zero; e.g. Left 15 with ResizeWidth 1.5 becomes 22.
			ctrl.Width = (int)(ExSize.Width	 * ResizeWidth);
			ctrl.Height = (int)(ExSize.Height * ResizeHeight);
			ctrl.Left = (int)(ExSize.Left * ResizeWidth);
			ctrl.Top = (int)(ExSize.Top * ResizeHeight);
			// Only the short type name is compared, so subclasses of Panel, TabPage or PictureBox
			// still get the new font.
			String strCtrlype = ctrl.GetType().ToString();
			strCtrlype = strCtrlype.Substring(strCtrlype.LastIndexOf('.') + 1);
			if (strCtrlype != "Panel" &&
				strCtrlype != "TabPage" &&
				strCtrlype != "PictureBox" )
			{
				ctrl.Font = newFont;
			}
		}
	}
}
