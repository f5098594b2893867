/*
 * Shows three centered lines of contact text read from the profile, each with a fallback value,
 * under a title bar with help and OK buttons but no cancel. The labels are laid out in code and
 * rescaled with the screen's working area, as in the other forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using taltaFen;
using VeltaLio;

namespace mivaRen
{
	/// <summary>
	/// Help, Technical support: who to contact, from uiconfig.ini (product, company, home page).
	/// </summary>
	public class TechnicalSupportForm : Form
	{
		private const float nOriginalWidth = 240;
		private const float nOriginalHeight = 294;
		private static bool bFormCreated = false;
		private sydeTixTitleBar mTitleBar;
		private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		private int lastHeigh = 0;
		private int lastWidth = 0;

		public TechnicalSupportForm()
		{
			string[] lines = new string[] {
				AppHelpers.GetPrivateProfileString("", "ProductName", "sydeTixConnect"),
				AppHelpers.GetPrivateProfileString("", "AbbrCompanyName", ""),
				"http://" + AppHelpers.GetPrivateProfileString("", "sydeTixHomeUrl", "www.vendor.example") };
			for (int i = 0; i < lines.Length; i++)
			{
				Label label = new Label();
				label.Parent = this;
				// Label i sits at y = 60 + 28 x i, that is 60, 88 and 116 for the three lines.
				ControlInitalRegion[label] = label.Bounds = new Rectangle(12, 60 + 28 * i, 216, 22);
				label.Text = lines[i];
				label.TextAlign = ContentAlignment.TopCenter;
			}
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			Text = "TechnicalSupportForm";
			AutoScaleDimensions = new SizeF(96, 96);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(240, 268);
			Resize += new EventHandler(OnResize);
			Closed += new EventHandler(OnClose);

			// The title bar is made after the size and handlers are set, and bFormCreated is set
			// last, so resizes during setup skip button alignment.
			mTitleBar = new sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("M0033.TechnicalSupport"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
			bFormCreated = true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		private void helpBtn_Click(object sender, EventArgs e)
		{
			HelpWrapper.DoHelp("TechnicalSupportForm");
		}

		/// <summary>
		/// OK needs no action: nothing on the form can be edited.
		/// </summary>
		private void okBtn_Click(object sender, EventArgs e)
		{
		}

		private void OnResize(object sender, EventArgs e)
		{
			if (bFormCreated)
			{
				// Only help and OK are aligned, the two buttons this title bar has.
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignOkButton();
			}
			if (lastHeigh != Height || lastWidth != Width)
			{
				lastHeigh = Height;
				lastWidth = Width;
				float ratio_y = Screen.PrimaryScreen.WorkingArea.Height / nOriginalHeight;
				float ratio_x = Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;
				SuspendLayout();
				foreach (KeyValuePair<Control, Rectangle> cr in ControlInitalRegion)
					Device.AlignControl(cr.Key, cr.Value, ratio_x, ratio_y);
				ResumeLayout();
			}
		}

		private void OnClose(object sender, EventArgs e)
		{
			bFormCreated = false;
		}
	}
}
