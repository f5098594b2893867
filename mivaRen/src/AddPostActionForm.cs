/*
 * Dialog for entering or editing an "other" action: a description, a program to launch and its
 * parameters. The caller sets ActionTableIndex before ShowDialog; a non-negative index loads that
 * row from sydeTixData into the text boxes, while -1 starts with empty boxes. The title bar's OK
 * button runs okBtn_Click, which rejects an empty description or program and any description
 * already used by another row, then either changes the loaded row or adds a new one. OnResize
 * rescales each control from the bounds recorded in MyInitializeComponent, using the ratio between
 * the screen's working area and the 240-wide, 294-high design size.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data; 
using System.Text;
using VeltaLio;
using soldeTec;
using HelpAssembly;

namespace mivaRen
{
	public class AddPostActionForm : System.Windows.Forms.Form
	{
		// For resizing.. 
		private const float nOriginalWidth  = 240;
		private const float nOriginalHeight =	294;
		// Data..
		taltaFen.sydeTixTitleBar mTitleBar;
		AppMenu mMenu;
		/// <summary>
		/// Index into the OTHER action table; it defaults to 0, so a caller adding a new action
		/// must set it to -1 before ShowDialog.
		/// </summary>
		public int ActionTableIndex;
		/// <summary>
		/// Order value read with the row in ShowDialog and passed back unchanged to
		/// ActionChangeRow.
		/// </summary>
		string mActionOrder;
		
		// VS generated stuff..
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label launchProgramLabel;
		private System.Windows.Forms.Label parametersLabel;
		private System.Windows.Forms.TextBox actionDescriptionTextBox;
		private System.Windows.Forms.TextBox programTextBox;
		private System.Windows.Forms.TextBox parameterTextBox;
		private System.Windows.Forms.Button browseBtn;

		// For resizing - to scale sizes properly..
		Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control,Rectangle>();
		
		// resizing stuff..
		static bool bFormCreated = false;
		int lastHeigh = 0;
		int lastWidth = 0;

		
		public AddPostActionForm()
		{
			MyInitializeComponent();

			mMenu = new AppMenu();
			this.Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(),ResWrapper.GetString("00010.PostAction"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")),new System.EventHandler(this.helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")),new System.EventHandler(this.cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.OkBtnImage")),new System.EventHandler(this.okBtn_Click));
			// OK closes only from okBtn_Click: under Mono a DialogResult set by the title bar closes
			// the dialog even when the handler sets it back to None.
			mTitleBar.bDontClose = true;
			
			this.actionDescriptionTextBox.Focus();

			// Set last so that resize events raised while the menu and title bar are being built
			// skip the button alignment.
			bFormCreated = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// <summary>
		/// Sets each control's bounds and records them in ControlInitalRegion in the same
		/// statement; OnResize scales only controls recorded there, so a new control needs an entry
		/// too.
		/// </summary>
		private void MyInitializeComponent()
		{
			this.actionDescriptionTextBox = new System.Windows.Forms.TextBox();
			this.browseBtn = new System.Windows.Forms.Button();
			this.programTextBox = new System.Windows.Forms.TextBox();
			this.parameterTextBox = new System.Windows.Forms.TextBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.launchProgramLabel = new System.Windows.Forms.Label();
			this.parametersLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();

			this.actionDescriptionTextBox.Parent = this;
			this.browseBtn.Parent = this;
			this.programTextBox.Parent = this;
			this.parameterTextBox.Parent = this;
			this.descriptionLabel.Parent = this;
			this.launchProgramLabel.Parent = this;
			this.parametersLabel.Parent = this;
			
			ControlInitalRegion[this.descriptionLabel] = this.descriptionLabel.Bounds = new Rectangle(8,42,224,20);
			ControlInitalRegion[this.launchProgramLabel] = this.launchProgramLabel.Bounds = new Rectangle(8,101,120,20);
			ControlInitalRegion[this.parametersLabel] = this.parametersLabel.Bounds = new Rectangle(8,160,224,20);
			ControlInitalRegion[this.browseBtn]=this.browseBtn.Bounds = new Rectangle(134, 101, 96, 20);
			ControlInitalRegion[this.actionDescriptionTextBox] = this.actionDescriptionTextBox.Bounds = new Rectangle(8,65,224,22);
			ControlInitalRegion[this.programTextBox] = this.programTextBox.Bounds = new Rectangle(8,124,224,21);
			ControlInitalRegion[this.parameterTextBox] = this.parameterTextBox.Bounds = new Rectangle(8,183,224,85);

			this.descriptionLabel.Text = ResWrapper.GetString("00010.Description");
			this.launchProgramLabel.Text = ResWrapper.GetString("00010.LaunchProgram");
			this.parametersLabel.Text = ResWrapper.GetString("00010.Parameters");
			this.browseBtn.Text = ResWrapper.GetString("00010.BrowseBtn");
			this.actionDescriptionTextBox.MaxLength = 255;
			this.actionDescriptionTextBox.Text = "";
			this.programTextBox.Text = "";
			this.parameterTextBox.Text = "";
			this.parameterTextBox.Multiline = true;
		this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "AddPostActionForm";
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closed += new System.EventHandler(this.OnClose);
			this.ResumeLayout(false);
		}
		// end all generated stuff

		
		private void InitializeComponent()
		{
				this.descriptionLabel = new System.Windows.Forms.Label();
				this.launchProgramLabel = new System.Windows.Forms.Label();
				this.parametersLabel = new System.Windows.Forms.Label();
				this.browseBtn = new System.Windows.Forms.Button();
				this.actionDescriptionTextBox = new System.Windows.Forms.TextBox();
				this.programTextBox = new System.Windows.Forms.TextBox();
				this.parameterTextBox = new System.Windows.Forms.TextBox();
				this.SuspendLayout();
				// 
				// descriptionLabel
				// 
				this.descriptionLabel.Location = new System.Drawing.Point(8, 42);
				this.descriptionLabel.Name = "descriptionLabel";
				this.descriptionLabel.Size = new System.Drawing.Size(224, 20);
				this.descriptionLabel.Text = "DeScRiPtIoN";
				// 
				// launchProgramLabel
				// 
				this.launchProgramLabel.Location = new System.Drawing.Point(8, 101);
				this.launchProgramLabel.Name = "launchProgramLabel";
				this.launchProgramLabel.Size = new System.Drawing.Size(120, 20);
				this.launchProgramLabel.Text = "LaUnCh PrOgRaM";
				// 
				// parametersLabel
				// 
				this.parametersLabel.Location = new System.Drawing.Point(8, 160);
				this.parametersLabel.Name = "parametersLabel";
				this.parametersLabel.Size = new System.Drawing.Size(224, 20);
				this.parametersLabel.Text = "PaRaMeTeRs";
				// 
				// browseBtn
				// 
				this.browseBtn.Location = new System.Drawing.Point(134, 101);
				this.browseBtn.Name = "browseBtn";
				this.browseBtn.Size = new System.Drawing.Size(100, 20);
				this.browseBtn.TabIndex = 3;
				this.browseBtn.Text = "BrOwSe";
				this.browseBtn.Click += new System.EventHandler(this.browseBtn_Click);
				// 
				// actionDescriptionTextBox
				// 
				this.actionDescriptionTextBox.Location = new System.Drawing.Point(8, 65);
				this.actionDescriptionTextBox.Name = "actionDescriptionTextBox";
				this.actionDescriptionTextBox.Size = new System.Drawing.Size(224, 21);
				this.actionDescriptionTextBox.TabIndex = 2;
				// 
				// programTextBox
				// 
				this.programTextBox.Location = new System.Drawing.Point(8, 124);
				this.programTextBox.Name = "programTextBox";
				this.programTextBox.Size = new System.Drawing.Size(228, 21);
				this.programTextBox.TabIndex = 1;
				// 
				// parameterTextBox
				// 
				this.parameterTextBox.Location = new System.Drawing.Point(8, 183);
				this.parameterTextBox.Multiline = true;
				this.parameterTextBox.Name = "parameterTextBox";
				this.parameterTextBox.Size = new System.Drawing.Size(224, 85);
				this.parameterTextBox.TabIndex = 0;
				// 
				// AddPostActionForm
				// 
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
				this.ClientSize = new System.Drawing.Size(240, 294);
				this.ControlBox = false;
				this.Controls.Add(this.parameterTextBox);
				this.Controls.Add(this.programTextBox);
				this.Controls.Add(this.actionDescriptionTextBox);
				this.Controls.Add(this.browseBtn);
				this.Controls.Add(this.parametersLabel);
				this.Controls.Add(this.launchProgramLabel);
				this.Controls.Add(this.descriptionLabel);
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "AddPostActionForm";
				this.Text = "AddPostActionForm";
				this.ResumeLayout(false);
		}

		/// <summary>
		/// The title bar is drawn before the base painting runs.
		/// </summary>
		protected  override void OnPaint( PaintEventArgs e )
		{
			this.mTitleBar.OnPaint(e);
			base.OnPaint (e);
		}
		/// <summary>
		/// Hides Form.ShowDialog rather than overriding it, so the row is loaded only when the call
		/// is made through an AddPostActionForm reference. Columns 0 to 3 of the row are read as
		/// description, program, parameters and order.
		/// </summary>
		new public DialogResult ShowDialog()
		{
			if(	ActionTableIndex >= 0)
			{
				DataRow workRow =
					sydeTixData.ActionGetByIndex(EActionStates.OTHER, ActionTableIndex, false, true);
				actionDescriptionTextBox.Text = (string)workRow[0];
				programTextBox.Text = (string)workRow[1];
				parameterTextBox.Text = (string)workRow[2];
				mActionOrder = (string)workRow[3];
			}
			else
			{
				mActionOrder = "-1"; // not set till programm set it up..
			}
			return base.ShowDialog();
		}

		// EVENTS
		private void helpBtn_Click(object sender, System.EventArgs e)
		{
			HelpWrapper.DoHelp("AddPostActionForm");
		}	
		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
		}
		private void okBtn_Click(object sender, System.EventArgs e)
		{
			// An empty description or program saves nothing and keeps the dialog open.
			if(this.actionDescriptionTextBox.Text == ""
				|| this.programTextBox.Text == "")
			{
				taltaFen.AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("C0004.EmptyActionError"));
				this.DialogResult = DialogResult.None;
				return;
			}

			DataTable workTable = sydeTixData.GetActionTable(EActionStates.OTHER, false, true);
			int nCount = 0;
			// Rows are counted by position so that the row at ActionTableIndex, the one being
			// edited, is skipped; with -1 no position matches and every row is compared. The
			// comparison is exact, so names that differ only in case pass.
			foreach(DataRow workRow in workTable.Rows)
			{
				if(this.ActionTableIndex != nCount && this.actionDescriptionTextBox.Text ==(string)workRow["Description"])
				{
					taltaFen.AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("C0004.SameNameError"));
					this.DialogResult = DialogResult.None;					
					return;
				}
				nCount++;
			}
			// An existing row keeps its order value; a new row is added without one.
			if( ActionTableIndex >= 0)
			{
				sydeTixData.ActionChangeRow(
						EActionStates.OTHER, 
						ActionTableIndex, 
						actionDescriptionTextBox.Text,
						programTextBox.Text,
						parameterTextBox.Text,
						mActionOrder,
						false,
						true);
			}
			else
			{		 
				sydeTixData.ActionAddRow(
							EActionStates.OTHER, 
							actionDescriptionTextBox.Text,
							programTextBox.Text,
							parameterTextBox.Text,
							false,
							true);
			}
			this.DialogResult = DialogResult.OK;
		}
		
		private void browseBtn_Click(object sender, System.EventArgs e)
		{
			FullOpenFileDialog openFileDialog1 = new FullOpenFileDialog();

			openFileDialog1.Filter = "*.exe";
			openFileDialog1.InitialDirectory = @"\windows";
			openFileDialog1.SetStrings(ResWrapper.GetString("G0000.OpenFile"),ResWrapper.GetString("G0000.OKBtn"),ResWrapper.GetString("G0000.CancelBtn"));
			if ( openFileDialog1.ShowDialog() == DialogResult.OK )
			{
				// For a selection whose FileName is "calc.exe" the description becomes "calc", the
				// program box takes FilePath and the parameters are cleared.
				int i =	openFileDialog1.FileName.LastIndexOf(".");

				actionDescriptionTextBox.Text = openFileDialog1.FileName.Substring(0,i);
				programTextBox.Text = openFileDialog1.FilePath;
				parameterTextBox.Text = "";
			}
		}
		// Resizing..
		private void OnResize(object sender, System.EventArgs e)
		{
			if (bFormCreated)
			{
				this.mTitleBar.AllignHelpButton();
				this.mTitleBar.AllignCancelButton();
				this.mTitleBar.AllignOkButton();
			}

			// Stop from infinite calling on resize
			if (lastHeigh == this.Height && lastWidth == this.Width)
				return;

			lastHeigh = this.Height;
			lastWidth = this.Width;

			// --- Original New calculation
			float nowTitleBarAddition = ((float)Screen.PrimaryScreen.Bounds.Height - (float)Screen.PrimaryScreen.WorkingArea.Height);

			// Calculate the height and size difference for our "new" device..
			float nHeight = (float)Screen.PrimaryScreen.WorkingArea.Height / (nOriginalHeight + nowTitleBarAddition);
			// Example: a working area 480 wide gives nWidth 2; a screen 640 high with a 588-high
			// working area adds 52, so nHeight is 588 / (294 + 52), about 1.70.
			float nWidth = (float)Screen.PrimaryScreen.WorkingArea.Width / nOriginalWidth;

			// really a divisor
			float TitleBarFactor = nHeight * (92f / Device.Resolution);
			
			// Now resize the form..
			SuspendLayout();
			// Each control is passed its design-time rectangle with both ratios, rather than its
			// current bounds.
			foreach (KeyValuePair<Control,Rectangle> item in this.ControlInitalRegion)
			{
				Device.AlignControl(item.Key, item.Value, nWidth, nHeight);
			}

			ResumeLayout();
		}
		private void OnClose(object sender, System.EventArgs e)
		{
			bFormCreated = false;
		}
	}
}
