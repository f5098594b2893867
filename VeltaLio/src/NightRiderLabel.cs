/*
 * A label-like control that draws centered text over its background and, while Activate is on, a
 * bar that sweeps back and forth across it. Each Pulse call only invalidates. OnPaint moves the
 * bar 7 pixels per paint and reverses it at either edge, so the sweep speed follows how often
 * Pulse is called. The text position is cached in mTextRect and worked out again after the text or
 * size changes.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace VeltaLio
{
	/// <summary>
	/// Summary description for NightRiderLabel.
	/// </summary>
	public class NightRiderLabel : Control
	{
		private string			 mText;
		private bool			 mTextRectValid;
		private Rectangle		 mTextRect;
		private Form			 mParent;
		
		// Night rider variables
		private int				mIncrement;
		private int				mCurrentX;
		private SolidBrush		mLightBrush;
		private SolidBrush		mDarkBrush;
		private SolidBrush		mTextBrush;
		private bool			mActivate;	// On/off status

		public string Text
		{
			get
			{
				return mText;
			}
			set
			{
				if (mText == value)
					return;

				mText = value;
				mTextRectValid = false;
				Invalidate ();
			}
		}
		
		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				// The background fill uses BackColor itself. The bar uses BackColor with each
				// channel cut by 3/16, so a red of 160 gives 160 - 30 = 130.
				mDarkBrush.Color = BackColor;

				// make light
				mLightBrush.Color = Color.FromArgb(BackColor.R - 3 * BackColor.R / 16,
											BackColor.G - 3 * BackColor.G / 16,
											BackColor.B - 3 * BackColor.B / 16);
			}
		}
		
		public new Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				mTextBrush.Color = ForeColor;
				Invalidate ();
			}
		}

		public bool Activate
		{
			get
			{
				return mActivate;
			}
			set
			{
				// Turning it on from off puts the bar back at the left edge.
				if (value && !mActivate)
				{
					mIncrement = 1;
					mCurrentX = 0;
				}
				mActivate = value;
				Invalidate();
			}
		}

		public NightRiderLabel(Control	iControl,
								Form	iParent)
			: base ()
		{
			// Takes the place of iControl by copying its bounds and hiding it.
			Bounds = new Rectangle(iControl.Bounds.X, iControl.Bounds.Y, iControl.Bounds.Width, iControl.Bounds.Height);
			iControl.Visible = false;
            mLightBrush = new SolidBrush(BackColor);
            mDarkBrush = new SolidBrush(BackColor);
			mTextBrush = new SolidBrush (ForeColor);
			mCurrentX = 0;
			mIncrement = 7;
			mTextRectValid = false;
			mParent = iParent;
		}

		// Switch the direction every time the text is off one end or the other.
		public void Pulse()
		{
			if (mActivate)
				Invalidate();
		}

		protected override void OnResize(System.EventArgs e)
		{
			mTextRectValid = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

            // fill in the background
			g.FillRectangle (mDarkBrush, new Rectangle(0, 0, Bounds.Width, Bounds.Height));

			if (mActivate)
			{
				// With a width of 100, the bar moves 7, 14, ... 91, turns once it is past 86, and
				// comes back down to 0 before turning again.
				if (mCurrentX > Bounds.Width - 14)
				{
					mIncrement = -7;
				}
				else if (mCurrentX <= 0)
				{
					mIncrement = 7;
				}
				mCurrentX += mIncrement;

				g.FillRectangle(mLightBrush, new Rectangle(mCurrentX, 0, Device.ScalingFactor * 7, Bounds.Height));
			}

			// fill in the text
			if (mTextRectValid == false)
			{
				// center the string
				SizeF	size = g.MeasureString(mText, Font);
				if (size.IsEmpty)
				{
					size.Height = 0;
					size.Width = 0;
				}
				// The rectangle spans the full bounds from this offset, so drawing starts where
				// the centered text begins.
				int topx = (Bounds.Width - (int) size.Width) / 2;
				int topy = (Bounds.Height - (int) size.Height) / 2;
				mTextRect = new Rectangle (topx, topy, Bounds.Width, Bounds.Height);
				mTextRectValid = true;
			}

			g.DrawString (mText, Font, mTextBrush, mTextRect);
		}
	}
}
