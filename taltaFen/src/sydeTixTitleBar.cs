/*
 * Paints a silver title strip across the top of a parent form and places up to three image buttons
 * along it, right to left. Each initialize*Button call positions its button at the running
 * mXOffset, so the order of the calls sets the order on screen. After a resize, AllignHelpButton
 * resets the offset, so it must run before the Cancel and OK versions. The OK and Cancel buttons
 * set the parent's DialogResult, and bDontClose stops the OK button from doing so.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VeltaLio;
using System.Resources;

namespace taltaFen
{
	/// <summary>
	/// Wraps up all the functionality necessary to demonstrate the proper behavior of a
	/// title bar for the sydeTix PPCApp.
	/// </summary>
	public class sydeTixTitleBar
	{
		//colors used
		protected Color kTitleBkColor = Color.Silver;
		protected Color kTitleTxtColor = Color.DarkBlue;
		//button information
		Form mParent;
		protected BaseImageButton  mHelpBtn;
		protected BaseImageButton  mCancelBtn;
		protected BaseImageButton  mOkBtn;

		
		/// <summary>
		/// Unscaled distance from the form's right edge; each placed button adds 22, so the first
		/// sits 22 units in and the second 44.
		/// </summary>
		protected int	mXOffset = 22;
		protected int	mYOffset = 2;
		protected string mTitle;

		//Added newly to close the wireless connection mini window button
		public bool bDontClose;

		public sydeTixTitleBar(Form iParent)
		{
			mParent = iParent;
			bDontClose = false;
		}


		public void initializeTitle(string iAppName, string iTitle)
		{
			mParent.Text = iAppName;
			mTitle		 = iTitle;
		}


		public void initializeHelpButton(Bitmap iBitmap, EventHandler iEventHandler)
		{
			mHelpBtn = new BaseImageButton(iBitmap, kTitleBkColor);
			InitializeButtons(mHelpBtn);
			if(iEventHandler != null)
				mHelpBtn.Click += iEventHandler;

			mParent.Controls.Add(mHelpBtn);
		}
		
		public void initializeCancelButton(Bitmap iBitmap, EventHandler iEventHandler)
		{
			mCancelBtn = new BaseImageButton(iBitmap, kTitleBkColor);
			InitializeButtons(mCancelBtn);
			mCancelBtn.Click +=new EventHandler(mCancelBtn_Click);
			if(iEventHandler != null)
				mCancelBtn.Click += iEventHandler;
			mParent.Controls.Add(mCancelBtn);
		}

		public void initializeOkButton(Bitmap iBitmap, EventHandler iEventHandler)
		{

			mOkBtn = new BaseImageButton(iBitmap, kTitleBkColor);
			InitializeButtons(mOkBtn);
			mOkBtn.Click+=new EventHandler(mOkBtn_Click);
			if(iEventHandler != null)
				mOkBtn.Click += iEventHandler;
			mParent.Controls.Add(mOkBtn);
		}


		public void InitializeButtons(BaseImageButton mButton)
		{
			try{
				// Scales the button's own size by the device factor before positioning it. Any
				// exception is shown in a message box rather than thrown.
				mButton.Height *= Device.ScalingFactor;
				mButton.Width  *= Device.ScalingFactor;
			
				mButton.Location = new Point(mParent.ClientRectangle.Right - Device.ScalingFactor * mXOffset,
				mParent.ClientRectangle.Y + mYOffset);
				mXOffset += 22;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}


		public void OnPaint(System.Windows.Forms.PaintEventArgs e){
			Brush brush;
			brush = new SolidBrush(kTitleBkColor);
			Rectangle rt = new Rectangle(mParent.ClientRectangle.X, mParent.ClientRectangle.Y,
				mParent.ClientRectangle.Width, Device.ScalingFactor * 24);
			e.Graphics.FillRectangle(brush, rt);
			Font mySmallfont;
			mySmallfont = new Font("Tahoma", 10, FontStyle.Bold);
			brush = new SolidBrush(kTitleTxtColor);
			rt.Y += 5;
			rt.X += 2; // this is to get around some TAB driver bug when inverting a RTL for the pen
			e.Graphics.DrawString(mTitle, mySmallfont, brush, rt);
		}
		
		private void mOkBtn_Click(object sender, EventArgs e)
		{
			// While bDontClose is set, an OK click leaves DialogResult unchanged, though any
			// caller handler still runs.
			if(!bDontClose)
			mParent.DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		private void mCancelBtn_Click(object sender, EventArgs e)
		{
			mParent.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}



		//The following are 3 methods called by the parent to allign the buttons after its size has been altered
		public void AllignHelpButton()
		{
			mXOffset = 22;
			mHelpBtn.Location = new Point(mParent.ClientRectangle.Right - Device.ScalingFactor * mXOffset,
				mParent.ClientRectangle.Y + mYOffset);
			mXOffset += 22;
		}

		public void AllignCancelButton()
		{
			mCancelBtn.Location = new Point(mParent.ClientRectangle.Right - Device.ScalingFactor * mXOffset,
				mParent.ClientRectangle.Y + mYOffset);
			mXOffset += 22;
		}
		public void AllignOkButton()
		{
			mOkBtn.Location = new Point(mParent.ClientRectangle.Right - Device.ScalingFactor * mXOffset,
				mParent.ClientRectangle.Y + mYOffset);
			mXOffset += 22;
		}
	}


}
