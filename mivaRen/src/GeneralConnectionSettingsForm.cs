/*
 * A settings dialog where the user chooses whether the default web browser is launched and manages
 * a list of post-connection programs. The constructor builds the controls, records each control's
 * design bounds, sets up the menu and title bar, and loads the list and checkbox state from
 * sydeTixData. OnResize rescales every control from those stored bounds. The Add, Modify and
 * Delete buttons change the Post actions and then reload the list. OK writes the LaunchBrowser
 * setting and rebuilds the LaunchDefaultBrowser action.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

using soldeTec;
using ThruputAssembly;
using HelpAssembly;
using VeltaLio;

namespace mivaRen
{
	/// <summary>
	/// Summary description for GeneralConnectionSettingsForm.
	/// </summary>
	public class GeneralConnectionSettingsForm : System.Windows.Forms.Form
	{
		// Local variables //
		private taltaFen.sydeTixTitleBar mTitleBar;
		
		private AppMenu mMenu;

		/// <summary>
		/// Holds the table from the last populateActionListView call. Row i matches list item i,
		/// and modify and delete rely on that when they turn a selected item into a row index.
		/// </summary>
		private DataTable mActionTable;

		// Controls //
      	private System.Windows.Forms.CheckBox defaultWebBrowserCheckBox;
		private System.Windows.Forms.Label launchProgramsLabel;
		private System.Windows.Forms.ListView actionListView;
		private System.Windows.Forms.Button addBtn;
		private System.Windows.Forms.Button modifyBtn;
		private System.Windows.Forms.Button deleteBtn;
		private System.Windows.Forms.ColumnHeader descriptionHeader;
		private System.Windows.Forms.ColumnHeader locationHeader;
		private System.Windows.Forms.Label afterConnectingLabel;
		/// <summary>
		/// Base layout width and height used as divisors for the resize ratios in OnResize.
		/// </summary>
		private const float nOriginalWidth = 240;
		private const float nOriginalHeight = 294;
	  	/// <summary>
	  	/// Design bounds of each control, filled in MyInitializeComponent. OnResize always scales
	  	/// from these values rather than from current bounds, so repeated resizes don't compound.
	  	/// </summary>
	  	private	Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary <Control, Rectangle >();
		/// <summary>
		/// Last size that OnResize handled, used to skip rescaling when the size has not changed.
		/// </summary>
		private int lastHeigh = 0;
		private int lastWidth = 0;
		/// <summary>
		/// Static, so it is shared by all instances. It is set at the end of the constructor and
		/// cleared on Closed. OnResize skips the title bar buttons while it is false, because
		/// mTitleBar is only assigned after Menu is set.
		/// </summary>
		private static bool bFormCreated = false;

		public GeneralConnectionSettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			MyInitializeComponent();

			// Initialize the AppMenu
			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			// Initialize the Title
			mTitleBar = new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString ("00009.GeneralConnectionSettings"));

			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new System.EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage (ResWrapper.GetString("BG000.CancelBtnImage")), new System.EventHandler(cancelBtn_Click));
			mTitleBar.initializeOkButton(ResWrapper.GetImage (ResWrapper.GetString("BG000.OkBtnImage")), new System.EventHandler(okBtn_Click));

			defaultWebBrowserCheckBox.Text = ResWrapper.GetString ("00009.WebBrowserCheck");
			afterConnectingLabel.Text = ResWrapper.GetString ("00009.AfterConnectLabel");
			launchProgramsLabel.Text = ResWrapper.GetString ("00009.LaunchProgramsLabel");
			addBtn.Text = ResWrapper.GetString ("00009.AddBtn");
			modifyBtn.Text = ResWrapper.GetString ("00009.ModifyBtn");
			deleteBtn.Text = ResWrapper.GetString ("00009.DeleteBtn");
			descriptionHeader.Text = ResWrapper.GetString ("00009.DescriptionHeader");
			locationHeader.Text = ResWrapper.GetString ("00009.LocationHeader");

			populateActionListView();
		    if (string.Compare(sydeTixData.GetConfigValue("LaunchBrowserSettable"), "no", true) == 0) 	defaultWebBrowserCheckBox.Enabled = false;
			if (string.Compare(sydeTixData.GetConfigValue("LaunchBrowser"), "no", true) == 0) 	defaultWebBrowserCheckBox.Checked = false;
			else 	defaultWebBrowserCheckBox.Checked = true;
			bFormCreated =true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
		    base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void MyInitializeComponent()
		{
			this.afterConnectingLabel = new System.Windows.Forms.Label();
			this.launchProgramsLabel = new System.Windows.Forms.Label();
	    	this.defaultWebBrowserCheckBox = new System.Windows.Forms.CheckBox();
			this.actionListView = new System.Windows.Forms.ListView();
			this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.locationHeader = new System.Windows.Forms.ColumnHeader();
			this.addBtn = new System.Windows.Forms.Button();
			this.modifyBtn = new System.Windows.Forms.Button();
			this.deleteBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();

			// 
			// afterConnectingLabel
			// 
			this.afterConnectingLabel.Parent = this;

			// 
			// launchProgramsLabel
			// 
			this.launchProgramsLabel.Parent = this;

			// 
			// defaultWebBrowserCheckBox
			// 
			this.defaultWebBrowserCheckBox.Parent = this;

			// 
			// actionListView
			// 
			actionListView.Parent = this;

			this.actionListView.Columns.Add(descriptionHeader);
			this.actionListView.Columns.Add(locationHeader);
			this.descriptionHeader.Width = 100;
			this.locationHeader.Width = 116;
	    	this.defaultWebBrowserCheckBox.Text = ResWrapper.GetString ("00009.WebBrowserCheck");
			this.afterConnectingLabel.Text = ResWrapper.GetString ("00009.AfterConnectLabel");
			this.launchProgramsLabel.Text = ResWrapper.GetString ("00009.LaunchProgramsLabel");
			this.addBtn.Text = ResWrapper.GetString ("00009.AddBtn");
			this.modifyBtn.Text = ResWrapper.GetString ("00009.ModifyBtn");
			this.deleteBtn.Text = ResWrapper.GetString ("00009.DeleteBtn");
			this.descriptionHeader.Text = ResWrapper.GetString ("00009.DescriptionHeader");
			this.locationHeader.Text = ResWrapper.GetString ("00009.LocationHeader");

	    	this.actionListView.View = System.Windows.Forms.View.Details;
	    	this.actionListView.SelectedIndexChanged += new System.EventHandler(this.actionListView_SelectedIndexChanged);

			// 
			// addBtn
			// 
			addBtn.Parent = this;
	    	this.addBtn.Click += new System.EventHandler(this.addBtn_Click);

			// 
			// modifyBtn
			// 
			modifyBtn.Parent = this;
			this.modifyBtn.Enabled = false;
	    	this.modifyBtn.Click += new System.EventHandler(this.modifyBtn_Click);

			// 
			// deleteBtn
			// 
			this.deleteBtn.Parent = this;
			this.deleteBtn.Enabled = false;
			this.deleteBtn.Click += new System.EventHandler(this.deleteBtn_Click);

			ControlInitalRegion[afterConnectingLabel]=	afterConnectingLabel.Bounds = new Rectangle(4,38, 228, 20);
			ControlInitalRegion[defaultWebBrowserCheckBox] = defaultWebBrowserCheckBox.Bounds = new Rectangle(12,66, 216, 20);
			ControlInitalRegion[launchProgramsLabel]=	launchProgramsLabel.Bounds = new Rectangle(4,110, 216, 20);
			ControlInitalRegion[actionListView]=		actionListView.Bounds = new Rectangle(12, 140, 216, 100);
			ControlInitalRegion[addBtn] =		addBtn.Bounds = new Rectangle(8, 251, 76, 20);
			ControlInitalRegion[modifyBtn] =	modifyBtn.Bounds = new Rectangle(84, 251, 72, 20);
			ControlInitalRegion[deleteBtn]=		deleteBtn.Bounds = new Rectangle(156, 251, 76, 20);
			// 
			// GeneralConnectionSettingsForm
			// 
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "GeneralConnectionSettingsForm";
			base.AutoScaleDimensions = new SizeF(96f, 96f);        	
			base.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closed += new System.EventHandler(this.OnClose);

			this.ResumeLayout(false);
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.afterConnectingLabel = new System.Windows.Forms.Label();
	    	this.defaultWebBrowserCheckBox = new System.Windows.Forms.CheckBox();
			this.launchProgramsLabel = new System.Windows.Forms.Label();
			this.actionListView = new System.Windows.Forms.ListView();
			this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.locationHeader = new System.Windows.Forms.ColumnHeader();
	    	this.addBtn = new System.Windows.Forms.Button();
	    	this.modifyBtn = new System.Windows.Forms.Button();
			this.deleteBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// afterConnectingLabel
			// 
			this.afterConnectingLabel.Location = new System.Drawing.Point(4, 21);
			this.afterConnectingLabel.Name = "afterConnectingLabel";
			this.afterConnectingLabel.Size = new System.Drawing.Size(228, 20);
			this.afterConnectingLabel.Text = "AftEr CoNnEcTiNg";
			// 
			// defaultWebBrowserCheckBox
			// 
			this.defaultWebBrowserCheckBox.Location = new System.Drawing.Point(12, 60);
	    	this.defaultWebBrowserCheckBox.Name = "defaultWebBrowserCheckBox";
	    	this.defaultWebBrowserCheckBox.Size = new System.Drawing.Size(216, 20);
	    	this.defaultWebBrowserCheckBox.TabIndex = 5;
	    	this.defaultWebBrowserCheckBox.Text = "DeFaUlT WeB BrOwSeR";
			// 
			// launchProgramsLabel
			// 
			this.launchProgramsLabel.Location = new System.Drawing.Point(3, 104);
			this.launchProgramsLabel.Name = "launchProgramsLabel";
			this.launchProgramsLabel.Size = new System.Drawing.Size(216, 20);
			this.launchProgramsLabel.Text = "LaUnCh PrOgRaMs";
			// 
			// actionListView
			// 
			this.actionListView.Columns.Add(descriptionHeader);
			this.actionListView.Columns.Add(locationHeader);
			this.actionListView.Location = new System.Drawing.Point(12, 138);
			this.actionListView.Name = "actionListView";
			this.actionListView.Size = new System.Drawing.Size(216, 100);
			this.actionListView.TabIndex = 3;
			this.actionListView.View = System.Windows.Forms.View.Details;
			this.actionListView.SelectedIndexChanged += new System.EventHandler(this.actionListView_SelectedIndexChanged);
			// 
			// descriptionHeader
			// 
			this.descriptionHeader.Text = "DeScRiPtIoN";
			this.descriptionHeader.Width = 100;
			this.locationHeader.Text = "LoCaTiOn";
			this.locationHeader.Width = 116;
			// 
			// addBtn
			// 
			this.addBtn.Location = new System.Drawing.Point(8, 244);
			this.addBtn.Name = "addBtn";
			this.addBtn.Size = new System.Drawing.Size(76, 20);
			this.addBtn.TabIndex = 2;
			this.addBtn.Text = "AdD";
			this.addBtn.Click += new System.EventHandler(this.addBtn_Click);
			// 
			// modifyBtn
			// 
			this.modifyBtn.Enabled = false;
			this.modifyBtn.Location = new System.Drawing.Point(84, 244);
			this.modifyBtn.Name = "modifyBtn";
			this.modifyBtn.Size = new System.Drawing.Size(72, 20);
			this.modifyBtn.TabIndex = 1;
			this.modifyBtn.Text = "MoDiFy";
			this.modifyBtn.Click += new System.EventHandler(this.modifyBtn_Click);
			// 
			// deleteBtn
			// 
			this.deleteBtn.Enabled = false;
			this.deleteBtn.Location = new System.Drawing.Point(156, 244);
			this.deleteBtn.Name = "deleteBtn";
			this.deleteBtn.Size = new System.Drawing.Size(76, 20);
			this.deleteBtn.TabIndex = 0;
			this.deleteBtn.Text = "DeLeTe";
			this.deleteBtn.Click += new System.EventHandler(this.deleteBtn_Click);
			// 
			// GeneralConnectionSettingsForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.deleteBtn);
			this.Controls.Add(this.modifyBtn);
			this.Controls.Add(this.addBtn);
			this.Controls.Add(this.actionListView);
			this.Controls.Add(this.launchProgramsLabel);
			this.Controls.Add(this.defaultWebBrowserCheckBox);
			this.Controls.Add(this.afterConnectingLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GeneralConnectionSettingsForm";
			this.Text = "GeneralConnectionSettingsForm";
			this.ResumeLayout(false);
		}
		#endregion

		#region Events
		protected override void OnPaint(PaintEventArgs e)
		{
			// The custom title bar is drawn before the base paint.
			mTitleBar.OnPaint(e);
			base.OnPaint(e);
		}
		private void OnResize(object sender, System.EventArgs e)
		{

			if(bFormCreated)
			{
				mTitleBar.AllignHelpButton(); 
				mTitleBar.AllignCancelButton();
				mTitleBar.AllignOkButton();
			}
			// This check comes after the title bar buttons are realigned, so they are realigned
			// even when the size is unchanged.
			if(lastHeigh == this.Height && lastWidth == this.Width)
			{
				return;
			}
			lastHeigh = this.Height;
			lastWidth = this.Width;
			// Height of the screen not in the working area. Example: a 640-high screen with a
			// 588-high working area gives 52, so yRatio = 588 / (294 + 52) ≈ 1.70. A 480-wide
			// working area gives xRatio = 480 / 240 = 2.0.
			float titleBarHeight = (Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height) ;
			float yRatio = (float)Screen.PrimaryScreen.WorkingArea.Height/ (nOriginalHeight + titleBarHeight);

			float xRatio = (float)Screen.PrimaryScreen.WorkingArea.Width/nOriginalWidth;
			const int nFontBaseValue = 92;
			float finalRatio = yRatio * ((float) nFontBaseValue / VeltaLio.Device.Resolution) ;
			this.SuspendLayout();
			// Layout is suspended so all controls are moved before one layout pass.
			foreach( KeyValuePair<Control, Rectangle> cControl in ControlInitalRegion )
			{
				VeltaLio.Device.AlignControl (cControl.Key, cControl.Value, xRatio, yRatio);
			}
			
			this.ResumeLayout();

		}
		private void OnClose(object sender, System.EventArgs e)
		{
			bFormCreated =false;					
		}
		private void helpBtn_Click(object sender, System.EventArgs e)
		{
			HelpWrapper.DoHelp("GeneralConnectionSettingsForm");
		}

		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
			// Both branches delete any existing LaunchDefaultBrowser Post action first, so
			// pressing OK with the box checked leaves exactly one such entry rather than adding
			// duplicates.
			if (!defaultWebBrowserCheckBox.Checked)
			{
				sydeTixData.SetConfigValue("LaunchBrowser","no");
				sydeTixData.ActionDeleteByDescription(EActionStates.Post, "LaunchDefaultBrowser", true, false);
			}
			else
			{
				sydeTixData.SetConfigValue("LaunchBrowser","yes");
				sydeTixData.ActionDeleteByDescription(EActionStates.Post, "LaunchDefaultBrowser", true, false);
				sydeTixData.ActionAddRow(EActionStates.Post, "LaunchDefaultBrowser", @"\Windows\iexplore.exe", "", true, false);
			}
		}
		#endregion

		#region Action ListView Stuff
		protected void populateActionListView()
		{
			actionListView.Items.Clear();

			// Reloaded from the data store on each call, replacing the previous table.
			mActionTable = sydeTixData.GetActionTable(EActionStates.Post, false, true);

			foreach (DataRow mActionRow in mActionTable.Rows)
			{
				ListViewItem mNewItem = new ListViewItem();
				ListViewItem.ListViewSubItem mNewSubItem = new ListViewItem.ListViewSubItem();

				// A DBNull in Description or Program makes these casts throw InvalidCastException.
				mNewItem.Text = (string) mActionRow["Description"];
				mNewSubItem.Text= (string) mActionRow["Program"];

				mNewItem.SubItems.Add(mNewSubItem);
				actionListView.Items.Add(mNewItem);
			}
		}
		#endregion

		#region Events
		private void actionListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection s = actionListView.SelectedIndices;

			// Modify and Delete are enabled only while an item is selected.
			if ( s.Count > 0 ) 
			{
				modifyBtn.Enabled = true;
				deleteBtn.Enabled = true;
			}
			else			
			{
				modifyBtn.Enabled = false;
				deleteBtn.Enabled = false;
			}
		}

		private void addBtn_Click(object sender, System.EventArgs e)
		{
			AddPostActionForm addPostActionForm = new AddPostActionForm();

			// The add form gets -1 here, whereas modify passes the selected row index.
			addPostActionForm.ActionTableIndex = -1;

			// The dialog is shown again for as long as it returns DialogResult.None.
			while (addPostActionForm.ShowDialog() == DialogResult.None)
			{
			}

			addPostActionForm.Dispose();

			populateActionListView();
		}

		private void modifyBtn_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection s = actionListView.SelectedIndices;

			if ( s.Count <= 0 ) 
			{
				modifyBtn.Enabled = false;
				deleteBtn.Enabled = false;
				return;
			}

			AddPostActionForm modifyPostActionForm = new AddPostActionForm();

			modifyPostActionForm.ActionTableIndex = -1;
			int viewindex = 0;
			// Turns the selected view position into a table row. Because populateActionListView
			// adds one item per row in order, this yields s[0] when it is in range. Example: with
			// 3 rows and s[0] = 1, the index is 1.
			for (int i = 0; i < mActionTable.Rows.Count; i++)
			{
				if (viewindex == s[0])
					modifyPostActionForm.ActionTableIndex = i;

				viewindex++;
			}

			// If no row matched, the index stays -1 and no dialog is shown.
			if (modifyPostActionForm.ActionTableIndex < 0)
				return;
		
			while (modifyPostActionForm.ShowDialog() == DialogResult.None)
			{
			}

			modifyPostActionForm.Dispose();

			populateActionListView();
		}

		private void deleteBtn_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection s = actionListView.SelectedIndices;

			if ( s.Count <= 0 ) 
			{
				modifyBtn.Enabled = false;
				deleteBtn.Enabled = false;
				return;
			}
			
			int viewindex = 0;
			int actionindex = -1;
			// Uses the same view-to-row mapping as modifyBtn_Click.
			for (int i = 0; i < mActionTable.Rows.Count; i++)
			{
				if (viewindex == s[0])
					actionindex = i;

				viewindex++;
			}

			if (actionindex < 0)
				return;

			// Deletes by table row index, then reloads so the list and mActionTable stay aligned.
			sydeTixData.ActionDeleteByIndex(EActionStates.Post, actionindex, false, true);

			populateActionListView();
		}
		#endregion
	}
}
