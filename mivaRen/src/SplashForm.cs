using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLio;

using System.Resources;
using System.Threading;


namespace mivaRen
{
    public class SplashForm : System.Windows.Forms.Form
    {
	private const int kNumAnimationCells = 3;
        #region Members

        Bitmap bmpSplash = null;
        /// <summary>
        /// Destination rectangle on screen. splashSrc below is the part of the bitmap that is
        /// drawn.
        /// </summary>
        Rectangle splashRegion = new Rectangle(0, 0, 0, 0);
		Rectangle splashSrc = new Rectangle(0, 0, 0, 0);
        Graphics g = null;
        string mSplashFile = "";
        System.Threading.Timer splashTimer = null;
        #endregion Members

        #region Construction

        public SplashForm(string iBasePath)
        {
            // Build the images path
            string splashPath =
                VeltaLio.FileHelpers.AppendPath ( iBasePath, "Support\\Images" );
            mSplashFile = FileHelpers.AppendPath ( splashPath, "splash.bmp" );
            bmpSplash = new Bitmap ( mSplashFile );

            InitializeComponent();
        }
	
	/**
	 * <summary>Free Up all the Memory</summary>
	 */
	protected override void Dispose( bool disposing )
	{
	    // The animation stops with the form, so it no longer draws into a closed window; its
	    // Graphics and the bitmap, which holds the file open, go with it.
	    lock(this)
	    {
		if (splashTimer != null)
		    splashTimer.Dispose();
		if (g != null)
		    g.Dispose();
		g = null;
		bmpSplash.Dispose();
	    }
	    base.Dispose( disposing );
	}

	/**
	 * <summary>Initialize the Component</summary>
	 */
	private void InitializeComponent()
	{
	    System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SplashForm));
	    
	    // 
	    // SplashForm
	    // 
	    this.ControlBox = false;
	    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
	    this.MaximizeBox = false;
	    this.MinimizeBox = false;

	    // 
	    // Attach the Event Handlers
	    // 
	    this.Load += new System.EventHandler(this.SplashForm_Load);
	}

            /// <summary>
        ///   Calculate Default splash region to be centered if:
        ///      Splash bitmap is smaller than the screen size
        /// </summary>
        private void CalculateSplashRegion()
        {
            // A bitmap narrower or shorter than the screen is centred. For a 240-pixel screen and
            // a 200-pixel bitmap, X becomes 20 and Width becomes 200.
            int displace;
            // These offsets are added with +=, so SplashForm_Load resets the rectangles before
            // calling this method.
            if (bmpSplash.Width < Screen.PrimaryScreen.Bounds.Width)
            {
                displace = (Screen.PrimaryScreen.Bounds.Width - bmpSplash.Width) / 2;
                splashRegion.X += displace;
                splashRegion.Width = bmpSplash.Width;
            }
            if (bmpSplash.Height < Screen.PrimaryScreen.Bounds.Height)
            {
                displace = (Screen.PrimaryScreen.Bounds.Height - bmpSplash.Height) / 2;
                splashRegion.Y += displace;
                splashRegion.Height = bmpSplash.Height;
            }
        }

        /// <summary>
        ///   Calculate centered splash Source if:
        ///      Splash bitmap is larger than the screen size
        /// </summary>
        private void CalculateSplashSource()
        {
            int displace;
            // A bitmap larger than the screen is cropped around its centre. For a 300-pixel bitmap
            // on a 240-pixel screen, the source X becomes 30.
            if (bmpSplash.Width > Screen.PrimaryScreen.Bounds.Width)
            {
                displace = (bmpSplash.Width - Screen.PrimaryScreen.Bounds.Width) / 2;
                splashRegion.Width = bmpSplash.Width;
                splashSrc.X += displace;
            }
            if (bmpSplash.Height > Screen.PrimaryScreen.Bounds.Height)
            {
                displace = (bmpSplash.Height - Screen.PrimaryScreen.Bounds.Height) / 2;
                splashRegion.Height = bmpSplash.Height;
                splashSrc.Y += displace;
            }
        }


        private void SplashForm_Load(object sender, System.EventArgs e)
        {
			// Set the Dialog to the Whole Screen and not Show Buttons
			this.Text = "";
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;

			this.WindowState = FormWindowState.Maximized;
			this.Menu = null;

            // Recalculate regions
            splashRegion.X = 0;
            splashRegion.Y = 0;
            splashRegion.Width = Screen.PrimaryScreen.Bounds.Width;
            splashRegion.Height = Screen.PrimaryScreen.Bounds.Height;
            splashSrc.X = 0;
            splashSrc.Y = 0;
            splashSrc.Width = bmpSplash.Width;
            splashSrc.Height = bmpSplash.Height;

            CalculateSplashRegion();
            CalculateSplashSource();

            // Get the Graphics of the Parent, update on the paint
            g = this.CreateGraphics();
            Draw();

            // Start A Timer for the Animation
            TimerCallback timerDelegate = new TimerCallback(this.Draw);
            // Redraws after 100 ms and then every 500 ms on a thread-pool thread, until the form
            // closes.
            splashTimer = new System.Threading.Timer(timerDelegate, null, 100, 500);
        }

        /// <summary>
        ///  Draw the Form Contents
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Static, so the device resolution is taken once per process, from the DPI of the
            // first splash paint.
            if (bResolutionNotSet)
            {
                Device.SetResolution(e.Graphics.DpiX);
                // Integer truncation: 192 DPI over 96 gives 2, while 144 over 96 gives 1.
                Device.ScalingFactor = (int)(Device.Resolution / Device.DefaultDpi);
                bResolutionNotSet = false;
            }
            Draw();
        }

        /// <summary>
        /// The background erase is suppressed, so each paint only draws the image over what is
        /// already on screen.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do Nothing
        }

        /// <summary>
        ///  Close Us Down, Sent here by the Main Form
        /// <summary>
        public void KillMe(object o, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        ///  Draw the Contents of the Screen. Called by the Timer
        ///
        ///  <param name="state">Required By The System</param>
        /// <summary>
        protected void Draw( object state ) 
        {
            Draw();
        }

        //
        //  Draw the Contents of the Window
        //
        protected void Draw()
        {
            // A timer tick can arrive after the form is disposed: its Graphics is then gone, and an
            // ObjectDisposedException from the closed window is swallowed.
            try
            {
                if (g == null)
                {
                    return;
                }

                // The timer thread and the UI thread both draw through the same Graphics. The lock
                // serialises them.
                lock(this)
                {
                    if (g != null)
                        g.DrawImage(bmpSplash, splashRegion, splashSrc, GraphicsUnit.Pixel);
                }
            }
            catch (ObjectDisposedException)
            {

            }
        }

        #endregion Methods
        private static bool bResolutionNotSet = true;
    }
}
