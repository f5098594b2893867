/*
 * Builds a two-tab form in code. The general tab shows two config values as read-only text. The
 * modem tab lists the modems from HALWrapper, with the one saved for the Modem access type
 * preselected, and OK saves the chosen modem. Only the tab control's bounds are recorded for
 * OnResize, so a rescale moves the tab control while the labels and list inside keep their set
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HardwareAssembly;
using soldeTec;
using taltaFen;
using VeltaLio;

namespace mivaRen
{
	/// <summary>
	/// File, Connection settings, Dial-up. The first page shows the dialing limits from config;
	/// the second (modem) page lists the device's modems, and OK saves the chosen one as the modem
	/// of every dial-up access type (modem, GSM, PHS).
	/// </summary>
	public class DialupConnectionSettingsForm : Form
	{
		private const float nOriginalWidth = 240;
		private const float nOriginalHeight = 294;
		/// <summary>
		/// OK writes the modem name and type under a key for each of these, for example
		/// DialConnectionSettings.GSM.ModemName.
		/// </summary>
		private static readonly string[] kAccessTypes = { "Modem", "GSM", "PHS" };
		private static bool bFormCreated = false;
		private sydeTixTitleBar mTitleBar;
		private AppMenu mMenu;
		public TabControl tabControl1;
		private ListBox modemListBox;
		private DataTable mModems;
		private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		private int lastHeigh = 0;
		private int lastWidth = 0;

		public DialupConnectionSettingsForm()
		{
			MyInitializeComponent();
			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00008.DialupConnectionSettings"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
			bFormCreated = true;
		}

		/// <summary>
		/// Modems are read once, when the form is built, and listed in row order, so a list index
		/// is also a row index in mModems. The preselection reads only the Modem key.
		/// </summary>
		private void MyInitializeComponent()
		{
			SuspendLayout();
			tabControl1 = new TabControl();
			tabControl1.Parent = this;
			ControlInitalRegion[tabControl1] = tabControl1.Bounds = new Rectangle(4, 30, 232, 234);
			TabPage generalPage = new TabPage(ResWrapper.GetString("00008.GeneralTab"));
			TabPage modemPage = new TabPage(ResWrapper.GetString("00008.ModemTab"));
			tabControl1.TabPages.Add(generalPage);
			tabControl1.TabPages.Add(modemPage);

			string[] limits = {
				ResWrapper.GetString("00008.RedialAttempts") + " " + sydeTixData.GetConfigValue("RedialAttempts"),
				ResWrapper.GetString("00008.DialTimeout") + " " + sydeTixData.GetConfigValue("DialTimeout") };
			for (int i = 0; i < limits.Length; i++)
			{
				Label label = new Label();
				label.Parent = generalPage;
				label.Bounds = new Rectangle(8, 12 + 26 * i, 210, 22);
				label.Text = limits[i];
			}

			Label modemLabel = new Label();
			modemLabel.Parent = modemPage;
			modemLabel.Bounds = new Rectangle(8, 8, 210, 20);
			modemLabel.Text = ResWrapper.GetString("00008.SelectModem");
			modemListBox = new ListBox();
			modemListBox.Parent = modemPage;
			modemListBox.Bounds = new Rectangle(8, 32, 210, 160);
			mModems = HALWrapper.GetModems();
			string current = sydeTixData.GetUserPrefValue("DialConnectionSettings.Modem.ModemName", "");
			if (mModems != null)
				foreach (DataRow row in mModems.Rows)
				{
					int index = modemListBox.Items.Add((string)row["ModemName"]);
					if ((string)row["ModemName"] == current)
						modemListBox.SelectedIndex = index;
				}

			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			Text = "DialupConnectionSettingsForm";
			AutoScaleDimensions = new SizeF(96, 96);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(240, 268);
			Resize += new EventHandler(OnResize);
			Closed += new EventHandler(OnClose);
			ResumeLayout(false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		private void helpBtn_Click(object sender, EventArgs e)
		{
			HelpWrapper.DoHelp("DialupConnectionSettingsForm");
		}

		/// <summary>
		/// Nothing is written before OK, so cancel has nothing to undo.
		/// </summary>
		private void cancelBtn_Click(object sender, EventArgs e)
		{
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			// With no modem selected, OK saves nothing and the existing preferences stay.
			if (modemListBox.SelectedIndex < 0)
				return;
			DataRow modem = mModems.Rows[modemListBox.SelectedIndex];
			// The one chosen modem is saved for all three access types, so after OK they always
			// match.
			foreach (string accessType in kAccessTypes)
			{
				sydeTixData.SetUserPrefValue("DialConnectionSettings." + accessType + ".ModemName", (string)modem["ModemName"]);
				sydeTixData.SetUserPrefValue("DialConnectionSettings." + accessType + ".ModemType", (string)modem["ModemType"]);
			}
		}

		private void OnResize(object sender, EventArgs e)
		{
			if (bFormCreated)
			{
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignCancelButton();
				mTitleBar.AllignOkButton();
			}
			if (lastHeigh != Height || lastWidth != Width)
			{
				lastHeigh = Height;
				lastWidth = Width;
				// Same scaling as the other forms: working area over the 240 x 294 design size.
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
