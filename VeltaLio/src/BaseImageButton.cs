/*
 * A button that draws its bitmap into an off-screen buffer and then copies the buffer to the
 * screen in one step. Mouse down and mouse up flip m_IsPushed and repaint. The pushed state draws
 * the image one pixel down and to the right.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for BaseImageButton.
	/// </summary>
	public class BaseImageButton : Control
	{
		private Image		m_Image;
		private bool		m_IsPushed;
		private Color		m_TransparentColor;
		private Bitmap		m_bmpOffScreen;
		private int			m_ImageTop;
		private int			m_ImageLeft;

		public BaseImageButton(Bitmap iBitmap, Color iBackgroundColor)
		{
			m_IsPushed = false;
			m_Image = iBitmap;
			Size = new Size(m_Image.Width, m_Image.Height);
			// The color of the top-left pixel is treated as transparent when drawing, so the image
			// should have its background color there.
			m_TransparentColor = iBitmap.GetPixel(0, 0);
			BackColor = iBackgroundColor;
            TabStop = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Capture the Graphics object
			Graphics g;

			// Draw to a memory bitmap first
			if (m_bmpOffScreen == null)
			{
				// Created only once, at the client size of the first paint.
				m_bmpOffScreen = new Bitmap (ClientSize.Width, ClientSize.Height);
				m_ImageLeft = (Width - m_Image.Width) / 2;
				m_ImageTop = (Height - m_Image.Height) / 2;
			}
			g = Graphics.FromImage (m_bmpOffScreen);
			g.Clear (BackColor);
			if (m_Image != null)
			{
				Rectangle r = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
				if (m_IsPushed == true)
				{
					r.X += 1;
					r.Y += 1;
				}
				var ia = new ImageAttributes();
				// A key range of one color makes only that color transparent, which lets the
				// BackColor from Clear show through.
				ia.SetColorKey(m_TransparentColor, m_TransparentColor);
				g.DrawImage(m_Image, r, 0, 0, m_Image.Width, m_Image.Height, GraphicsUnit.Pixel, ia);
			}

			// Blit the finished product to the screen
			e.Graphics.DrawImage (m_bmpOffScreen, 0, 0);
			base.OnPaint (e);
		}
	
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Do not paint the background, to avoid flicker
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_IsPushed = true;
            Invalidate();
        }

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_IsPushed = false;
			Invalidate();
		}
	}
}
