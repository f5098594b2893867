/*
 * Lets the user name and save a bookmark for a connection row. The constructor builds the
 * controls, prefills a name from the row's fields, and wires the title bar's OK button to
 * okBtn_Click. That handler rejects empty or already-used names before handing the row and name to
 * sydeTixData. Control bounds recorded at build time are rescaled on each resize to the primary
 * screen's working area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using soldeTec;
using VeltaLio;
using SQMAssembly;
using taltaFen;


namespace mivaRen
{
	public class AddBookmarkForm : Form
	{
		const float nOriginalWidth = 240f;
		const float nOriginalHeight = 294f;
		/// <summary>
		/// Design-time bounds keyed by control; OnResize always scales from these originals, so
		/// repeated resizes do not compound.
		/// </summary>
		Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		/// <summary>
		/// Static, so it is shared by every instance; OnResize aligns the title-bar buttons only
		/// while it is true.
		/// </summary>
		private static bool bFormCreated	= false;
		int lastHeigh					= 0;
		int lastWidth					= 0;
		private taltaFen.sydeTixTitleBar mTitleBar = null;
		private AppMenu			mMenu					= null;
		private TextBox dummynameTextBox;
		private VeltaLio.LimitingTextBox nameTextBox;
		private Label nameLabel;

		private DataRow mRow = null;

		public AddBookmarkForm(DataRow iRow)
		{
			mRow = iRow;
			MyInitializeComponent();

			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00013.ModifyBookmark"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")), new EventHandler(okBtn_Click));
			// OK closes only from okBtn_Click: under Mono a DialogResult set by the title bar closes
			// the dialog even when the handler sets it back to None.
			mTitleBar.bDontClose = true;
			
            nameTextBox.Text = (string)mRow["ConnectName"];
 
			try
			{
				if ((string)mRow["RowType"] == "DIALUP")
				{
					if (iRow["DialStringOutsideLine"].ToString() != "" && iRow["DialStringOutsideLine"].ToString() != " ")
					{
						nameTextBox.Text = nameTextBox.Text + " " + iRow["DialStringOutsideLine"] + "," + (string)mRow["DialStringToAreacode"] + " " + (string)mRow["DialStringToNumber"];
					}
					else
					{
						nameTextBox.Text = nameTextBox.Text + " " + (string)mRow["DialStringToAreacode"] + " " + (string)mRow["DialStringToNumber"];
					}
				}
				else if ((string)mRow["RowType"] == "WIRELESS")
				{
					// A name that is empty, or already equal to the SSID, becomes just the SSID,
					// so the SSID is never doubled.
					if (nameTextBox.Text != (string)mRow["SSID"] && nameTextBox.Text != "")
					{
						nameTextBox.Text = nameTextBox.Text + " " + (string)mRow["SSID"];
					}
					else
					{
						nameTextBox.Text = (string)mRow["SSID"];
					}
				}
				// Set only when every cast above succeeds; a throw leaves the text built so far
				// and the flag unchanged.
				bFormCreated = true;
			}
			catch(Exception)
			{
			}
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void MyInitializeComponent()
		{
            this.dummynameTextBox = new System.Windows.Forms.TextBox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            dummynameTextBox.Parent = this;
            nameLabel.Parent = this;
            this.nameTextBox = new VeltaLio.LimitingTextBox(this.dummynameTextBox);
            this.ControlInitalRegion[this.nameTextBox] = this.nameTextBox.Bounds = new Rectangle(81, 45, 156, 22);
            this.ControlInitalRegion[this.nameLabel] = this.nameLabel.Bounds = new Rectangle(9, 45, 60, 20);
            // 
			// dummynameTextBox
			// 
			dummynameTextBox.Text = "";
			// 
			// nameLabel
			// 
			nameLabel.Text = ResWrapper.GetString("00013.Name");

            // 
			// nameTextBox
			// 
			this.nameTextBox.AllowedChars = ResWrapper.GetString("G0002.JustSimpleText");
			this.nameTextBox.CaseInsensitive = true;
            this.nameTextBox.Parent = this;
            this.nameTextBox.MaxLength = 255;
            // 
			// AddBookmarkForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "AddBookmarkForm";
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closed += new System.EventHandler(this.OnClose);
			this.ResumeLayout(false);
            
		}

		private void InitializeComponent()
		{
			this.dummynameTextBox = new System.Windows.Forms.TextBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// dummynameTextBox
			// 
			this.dummynameTextBox.Location = new System.Drawing.Point(81, 45);
			this.dummynameTextBox.Name = "dummynameTextBox";
			this.dummynameTextBox.Size = new System.Drawing.Size(156, 21);
            
			this.dummynameTextBox.TabIndex = 1;
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(9, 45);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(60, 20);
			this.nameLabel.Text = "NaMe";
			// 
			// AddBookmarkForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.dummynameTextBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddBookmarkForm";
			this.Text = "AddBookmarkForm";
			this.Resize += new System.EventHandler(this.OnResize);
			this.ResumeLayout(false);

		}

		// Override OnPaint event to add bitmap.
		protected override void OnPaint(PaintEventArgs e)
		{
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}

		// Events
		private void helpBtn_Click(object sender, System.EventArgs e)
		{
			HelpWrapper.DoHelp("AddBookmarkForm");
		}

		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
			// On an empty or duplicate name, resetting DialogResult to None keeps the dialog open
			// for correction; only the last branch saves.
			if(nameTextBox.Text == "")
			{
				MessageBox.Show(ResWrapper.GetString("C0002.NameError"));
				DialogResult = DialogResult.None;
			}
			else if(IsBookMarkNameExists(nameTextBox.Text))
			{
				MessageBox.Show(ResWrapper.GetString("C0003.NameError"));
				DialogResult = DialogResult.None;
			}
			else
			{
				sydeTixData.MakeBookmarkFromCurrentConnectRow(mRow, nameTextBox.Text);
				// Somehow, setting DialogResult to OK closes the form.
				DialogResult = DialogResult.OK;
			}
		}

		private bool IsBookMarkNameExists(string bookmarkName)
		{
			// Exact, case-sensitive comparison against the ConnectName of each bookmark; with no
			// bookmarks this returns false.
			DataRow[] bookmarkRows = sydeTixData.GetAllBookmark().Select();
			foreach(DataRow bookmarkRow in bookmarkRows)
			{
				if(bookmarkName == (string)bookmarkRow["ConnectName"])
					return true;
			}

			return false;
		}

		private void OnResize(object sender, System.EventArgs e)
		{
			// Title-bar buttons realign on every resize once the form is built, even when the size
			// check below returns early.
			if (bFormCreated)
			{
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignCancelButton();
				mTitleBar.AllignOkButton();
			}
			//it is possible that resize is called without anything changed
			if (lastHeigh == this.Height && lastWidth == this.Width) { return; }
			lastHeigh = this.Height;
			lastWidth = this.Width;

			// Working area divided by the 240x294 design size; for example a 480x588 area gives
			// 2.0 both ways, applied to every stored rectangle.
			float ratioVertical = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / AddBookmarkForm.nOriginalHeight;
			float ratioHorizontal = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / AddBookmarkForm.nOriginalWidth;
			
			this.SuspendLayout();
			foreach (KeyValuePair<Control, Rectangle> kv in ControlInitalRegion)
			{
				VeltaLio.Device.AlignControl(kv.Key, kv.Value, ratioHorizontal, ratioVertical);
			}
			this.ResumeLayout();
		}

         private void OnClose(object sender, System.EventArgs e)
        {
            // Clears the shared flag, so OnResize skips title-bar alignment until a constructor
            // sets it again.
            bFormCreated = false;
        }

	} // End of class

} // End of namespace
