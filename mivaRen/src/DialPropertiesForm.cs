/*
 * Builds the dialing-properties form in code, at fixed positions on a 240-wide layout.
 * setupDialString fills the controls from the DialString and okBtn_Click writes them back. Each
 * control's starting rectangle is kept in ControlInitalRegion, so OnResize can rescale all of them
 * from the screen's working area. The three from-location controls are enabled only while the
 * same-location box is clear, and the calling card form edits the same DialString object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using soldeTec;
using taltaFen;
using VeltaLio;

namespace mivaRen
{
	/// <summary>
	/// Dialing properties: outside line, call waiting, tone or pulse, location rules and where
	/// the user dials from; the calling card button opens DialPropertiesCallingCardForm. OK
	/// copies the values into the DialString passed in; the caller saves it.
	/// </summary>
	public class DialPropertiesForm : Form
	{
		private const float nOriginalWidth = 240;
		private const float nOriginalHeight = 294;
		/// <summary>
		/// Static, so every instance shares it. It is set once the title bar exists and cleared on
		/// close, which keeps OnResize from aligning title buttons before they are made, since
		/// resize events can fire while the form is being built.
		/// </summary>
		private static bool bFormCreated = false;
		private sydeTixTitleBar mTitleBar;
		private AppMenu mMenu;
		private DialString mDialString;
		private DataTable mCountries;
		private TextBox outsideLineTextBox;
		private ComboBox callWaitingComboBox;
		private RadioButton toneRadioButton;
		private RadioButton pulseRadioButton;
		private CheckBox useLocationRulesCheckBox;
		private CheckBox sameLocationCheckBox;
		private ComboBox fromCountryComboBox;
		private ComboBox areaCodeRuleComboBox;
		private TextBox fromAreaCodeTextBox;
		/// <summary>
		/// Starting bounds of each control added through add. OnResize always scales from these,
		/// not from the current bounds, so repeated resizes do not compound.
		/// </summary>
		private Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		/// <summary>
		/// Size at the last rescale; controls are rescaled only when width or height has changed
		/// since then.
		/// </summary>
		private int lastHeigh = 0;
		private int lastWidth = 0;

		public DialPropertiesForm(ref DialString iDialString)
		{
			mDialString = iDialString;
			MyInitializeComponent();
			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("M0013.DialingProperties"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
			bFormCreated = true;
			setupDialString();
		}

		/// <summary>
		/// Parents the control to the form, sets its bounds and records them as its starting
		/// region; a null text leaves the control's text unchanged. The control is returned so the
		/// caller can cast it.
		/// </summary>
		private Control add(Control iControl, int x, int y, int width, int height, string iText)
		{
			iControl.Parent = this;
			ControlInitalRegion[iControl] = iControl.Bounds = new Rectangle(x, y, width, height);
			if (iText != null)
				iControl.Text = iText;
			return iControl;
		}

		private void MyInitializeComponent()
		{
			SuspendLayout();
			add(new Label(), 8, 30, 110, 20, ResWrapper.GetString("00006.OutsideLine"));
			outsideLineTextBox = (TextBox)add(new TextBox(), 120, 28, 112, 22, null);
			add(new Label(), 8, 56, 110, 20, ResWrapper.GetString("00006.DisableCallWaiting"));
			callWaitingComboBox = (ComboBox)add(new ComboBox(), 120, 54, 112, 22, null);
			toneRadioButton = (RadioButton)add(new RadioButton(), 8, 80, 110, 22, ResWrapper.GetString("00006.Tone"));
			pulseRadioButton = (RadioButton)add(new RadioButton(), 120, 80, 112, 22, ResWrapper.GetString("00006.Pulse"));
			useLocationRulesCheckBox = (CheckBox)add(new CheckBox(), 8, 106, 224, 22, ResWrapper.GetString("00006.UseLocationRules"));
			sameLocationCheckBox = (CheckBox)add(new CheckBox(), 8, 130, 224, 22, ResWrapper.GetString("00006.SameLocation"));
			add(new Label(), 8, 158, 110, 20, ResWrapper.GetString("G0001.Country"));
			fromCountryComboBox = (ComboBox)add(new ComboBox(), 120, 156, 112, 22, null);
			add(new Label(), 8, 184, 110, 20, ResWrapper.GetString("00006.AreaCodeRule"));
			areaCodeRuleComboBox = (ComboBox)add(new ComboBox(), 120, 182, 112, 22, null);
			add(new Label(), 8, 210, 110, 20, ResWrapper.GetString("G0003.AreaCode"));
			fromAreaCodeTextBox = (TextBox)add(new TextBox(), 120, 208, 112, 22, null);
			Button callingCardBtn = (Button)add(new Button(), 8, 238, 224, 24, ResWrapper.GetString("00006.CallingCardBtn"));
			callingCardBtn.Click += new EventHandler(callingCardBtn_Click);

			callWaitingComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			fromCountryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			areaCodeRuleComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			sameLocationCheckBox.CheckedChanged += new EventHandler(sameLocationCheckBox_CheckedChanged);

			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			Text = "DialPropertiesForm";
			AutoScaleDimensions = new SizeF(96, 96);
			AutoScaleMode = AutoScaleMode.Dpi;
			ClientSize = new Size(240, 268);
			Resize += new EventHandler(OnResize);
			Closed += new EventHandler(OnClose);
			ResumeLayout(false);
		}

		private void setupDialString()
		{
			outsideLineTextBox.Text = mDialString.OutsideLine;
			callWaitingComboBox.Items.AddRange(mDialString.DisableCallWaitingItems);
			// A stored value that is not in the list gives IndexOf -1, and Max turns that into 0,
			// so the first item is shown rather than nothing.
			callWaitingComboBox.SelectedIndex = Math.Max(0, Array.IndexOf(mDialString.DisableCallWaitingItems, mDialString.DisableCallWaiting));
			// Any DialUsing other than exactly "PULSE" shows tone.
			pulseRadioButton.Checked = mDialString.DialUsing == "PULSE";
			toneRadioButton.Checked = !pulseRadioButton.Checked;
			useLocationRulesCheckBox.Checked = mDialString.UseLocationRules;
			sameLocationCheckBox.Checked = mDialString.LocationSame;
			// Countries are added in row order, so an item's index is also its row index, which
			// okBtn_Click uses to find the ISO code. If no row matches, no country is selected.
			mCountries = sydeTixData.GetCountryNameList(null, null);
			if (mCountries != null)
				foreach (DataRow row in mCountries.Rows)
				{
					int index = fromCountryComboBox.Items.Add((string)row["CountryName"]);
					if ((string)row["CountryISOCode"] == mDialString.FromCountryISOCode)
						fromCountryComboBox.SelectedIndex = index;
				}
			areaCodeRuleComboBox.Items.AddRange(mDialString.AreacodeRuleItems);
			// AreacodeRuleIndex is a string; it must parse as an integer within the item range, or
			// the conversion or the assignment throws.
			areaCodeRuleComboBox.SelectedIndex = Convert.ToInt32(mDialString.AreacodeRuleIndex);
			fromAreaCodeTextBox.Text = mDialString.FromAreacode;
			// Called directly so the enabled state matches the loaded value: setting Checked above
			// raises no CheckedChanged when the value does not change.
			sameLocationCheckBox_CheckedChanged(null, null);
		}

		private void sameLocationCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			fromCountryComboBox.Enabled = !sameLocationCheckBox.Checked;
			areaCodeRuleComboBox.Enabled = !sameLocationCheckBox.Checked;
			fromAreaCodeTextBox.Enabled = !sameLocationCheckBox.Checked;
		}

		private void callingCardBtn_Click(object sender, EventArgs e)
		{
			// The calling card form gets this form's DialString, so its changes land in the object
			// that OK fills and the caller saves.
			DialPropertiesCallingCardForm f = new DialPropertiesCallingCardForm(ref mDialString);
			f.ShowDialog();
			f.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		private void helpBtn_Click(object sender, EventArgs e)
		{
			HelpWrapper.DoHelp("DialPropertiesForm");
		}

		/// <summary>
		/// Nothing to undo: the DialString is changed only in okBtn_Click.
		/// </summary>
		private void cancelBtn_Click(object sender, EventArgs e)
		{
		}

		private void okBtn_Click(object sender, EventArgs e)
		{
			mDialString.OutsideLine = outsideLineTextBox.Text;
			mDialString.DisableCallWaiting = (string)callWaitingComboBox.SelectedItem;
			mDialString.DialUsing = pulseRadioButton.Checked ? "PULSE" : "TONE";
			mDialString.UseLocationRules = useLocationRulesCheckBox.Checked;
			mDialString.LocationSame = sameLocationCheckBox.Checked;
			// With no country selected, the stored ISO code is kept.
			if (fromCountryComboBox.SelectedIndex >= 0)
				mDialString.FromCountryISOCode = (string)mCountries.Rows[fromCountryComboBox.SelectedIndex]["CountryISOCode"];
			// Written back as a string, the form setupDialString reads; -1 is written when no rule
			// is selected.
			mDialString.AreacodeRuleIndex = areaCodeRuleComboBox.SelectedIndex.ToString();
			mDialString.FromAreacode = fromAreaCodeTextBox.Text;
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
				// Ratios are the working area over the 240 x 294 design size; a 480 x 588 working
				// area gives 2.0 for both.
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
			// Clearing the shared flag makes OnResize skip button alignment until a new form of
			// this kind has made its title bar.
			bFormCreated = false;
		}
	}
}
