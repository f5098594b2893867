/*
 * Holds a background thread that turns signalled wait handles into events, and a form that lets
 * the user browse past connections, view their details, clear them or reconnect. The thread polls
 * its handle array until a handle is signalled, the wait fails or abandons, or termination is
 * requested. The form binds a copy of the history table to its list box and passes the selected
 * index back to sydeTixData to fetch the matching row, so the list order must match the stored
 * order. Reconnecting runs login, password and modem checks, starts SQM data for the row type and
 * sets DialogResult to OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


using VeltaLio;
using soldeTec;
using HardwareAssembly;
using taltaFen;
using SQMAssembly;
using ThruputAssembly;

namespace mivaRen
{
	public class SystemNotificationThread:BaseThread
	{
		public delegate void SystemNotificationEventHandler(object sender, string arg);
		public event SystemNotificationEventHandler OnSystemNotificationEvent;

		/// <summary>
		/// Handles waited on by realThreadProc; null until SetMessageQueues runs, which must happen
		/// before the thread starts because the wait reads Length.
		/// </summary>
		protected int[]		mMessageQueues;

		public SystemNotificationThread():base("SystemNotificationThread")
		{
			mMessageQueues = null;
		}

		public void SetMessageQueues(int[] iMessageQueues)
		{
			// The array is sized by the first call only; later calls copy into that same array
			// element by element.
			if( mMessageQueues == null )
				mMessageQueues = new int[iMessageQueues.Length];

			for( int i = 0 ; i < iMessageQueues.Length ; i++ )
			{
				mMessageQueues[i] = iMessageQueues[i];
			}
		}
		protected override void realThreadProc()
		{
			DebugLogger.SLogLine(this, LogFlag.Info, "Start realThreadProc");

			bool bHandleError = false;
			do
			{
				// The 100 ms timeout bounds each wait, so shouldTerminate is rechecked at least
				// that often when nothing is signalled.
				uint iResult = Win32.WaitForMultipleObjects(mMessageQueues.Length, mMessageQueues, 0, 100);
				if( iResult == Win32.WAIT_TIMEOUT )
				{
					// Nothing really happens, loop.
				}
				else if( iResult == Win32.WAIT_FAILED ||
					iResult == Win32.WAIT_ABANDONED )
				{
					// A failed or abandoned wait ends the loop after this pass without raising the
					// event.
					bHandleError = true;
				}
				else
				{// Signalled.
					// Any other result counts as a signal; subscribers get a null argument and are
					// not told which handle fired.
					OnSystemNotificationEvent(this, null);
				}
			}while(
				!shouldTerminate()
				&& !bHandleError );

			DebugLogger.SLogLine(this, LogFlag.Info, "Exiting thread");
		}
	}

	public class HistoryForm : System.Windows.Forms.Form
	{
		const float nOriginalWidth = 240f;
		const float nOriginalHeight = 294f;
		Dictionary<Control, Rectangle> ControlInitalRegion = new Dictionary<Control, Rectangle>();
		/// <summary>
		/// Static, so it is shared by all HistoryForm instances; set at the end of the constructor
		/// and cleared on close, it gates title-bar alignment in OnResize.
		/// </summary>
		private static bool bFormCreated	= false;
		int lastHeigh					= 0;
		int lastWidth					= 0;
		private taltaFen.sydeTixTitleBar mTitleBar = null;
		private AppMenu			mMenu					= null;
		private System.Windows.Forms.ListBox historyListBox;
		private System.Windows.Forms.Button historyClearBtn;
		private System.Windows.Forms.Button historyConnectBtn;
		private System.Windows.Forms.Button historyDetailsBtn;

		public HistoryForm()
		{
			MyInitializeComponent();

			mMenu = new AppMenu();
			Menu = mMenu.GetMainMenu();
			mMenu.DisableMenu(true);

			mTitleBar = new taltaFen.sydeTixTitleBar(this);
			mTitleBar.initializeTitle(jalsaLor3App.GetProductString(), ResWrapper.GetString("00021.History"));
			mTitleBar.initializeHelpButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.HelpBtnImage")), new EventHandler(helpBtn_Click));
			mTitleBar.initializeCancelButton(ResWrapper.GetImage(ResWrapper.GetString("BG000.CancelBtnImage")), new EventHandler(cancelBtn_Click));
            bFormCreated = true;
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void MyInitializeComponent()
		{
			this.historyDetailsBtn = new System.Windows.Forms.Button();
			this.historyClearBtn = new System.Windows.Forms.Button();
			this.historyConnectBtn = new System.Windows.Forms.Button();
			this.historyListBox = new System.Windows.Forms.ListBox();

			this.SuspendLayout();

			//set parent
			historyListBox.Parent = this;
            historyDetailsBtn.Parent = this;
            historyClearBtn.Parent = this;
            historyConnectBtn.Parent = this;

			historyDetailsBtn.Enabled = false;
			historyClearBtn.Enabled = false;
			historyConnectBtn.Enabled = false;
			this.ControlInitalRegion[this.historyListBox] = this.historyListBox.Bounds = new Rectangle(8, 50, 224, 184);
			this.ControlInitalRegion[this.historyDetailsBtn] = this.historyDetailsBtn.Bounds = new Rectangle(84, 244, 72, 20);
			this.ControlInitalRegion[this.historyClearBtn] = this.historyClearBtn.Bounds = new Rectangle(8, 244, 72, 20);
			this.ControlInitalRegion[this.historyConnectBtn] = this.historyConnectBtn.Bounds = new Rectangle(160, 244, 72, 20);

			// 
			// historyListBox
			// 
			this.historyListBox.TabIndex = 0;
			// 
			// historyClearBtn
			// 
			this.historyClearBtn.TabIndex = 1;
			this.historyClearBtn.Text = ResWrapper.GetString("00001.HistoryClearBtn");
			// 
			// historyDetailsBtn
			// 
			this.historyDetailsBtn.TabIndex = 2;
			this.historyDetailsBtn.Text = ResWrapper.GetString("00001.HistoryDetailsBtn");
			// 
			// historyConnectBtn
			// 
			this.historyConnectBtn.TabIndex = 3;
			this.historyConnectBtn.Text = ResWrapper.GetString("00001.HistoryConnectBtn");
			// 
			// data setup events
			// 
			historyDetailsBtn.Click += new System.EventHandler(this.historyDetailsBtn_Click);
			historyClearBtn.Click += new System.EventHandler(this.historyDeleteBtn_Click);
			historyConnectBtn.Click += new System.EventHandler(this.historyConnectBtn_Click);
			historyListBox.SelectedIndexChanged += new System.EventHandler(this.historyListBox_SelectedIndexChanged);
			// 
			// historyForm events
			// 
			this.Load += new System.EventHandler(this.HistoryForm_Load);

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Resize += new System.EventHandler(this.OnResize);
			this.Closed += new System.EventHandler(this.OnClose);
			this.ResumeLayout(false);

		}

		private void InitializeComponent()
		{
			this.historyListBox = new System.Windows.Forms.ListBox();
			this.historyClearBtn = new System.Windows.Forms.Button();
			this.historyDetailsBtn = new System.Windows.Forms.Button();
			this.historyConnectBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// historyListBox
			// 
			this.historyListBox.Location = new System.Drawing.Point(8, 50);
			this.historyListBox.Name = "historyListBox";
			this.historyListBox.Size = new System.Drawing.Size(224, 184);
			this.historyListBox.TabIndex = 3;
			// 
			// historyClearBtn
			// 
			this.historyClearBtn.Location = new System.Drawing.Point(8, 240);
			this.historyClearBtn.Name = "historyClearBtn";
			this.historyClearBtn.Size = new System.Drawing.Size(72, 20);
			this.historyClearBtn.TabIndex = 2;
			this.historyClearBtn.Text = "ClEaR";
			// 
			// historyDetailsBtn
			// 
			this.historyDetailsBtn.Location = new System.Drawing.Point(84, 240);
			this.historyDetailsBtn.Name = "historyDetailsBtn";
			this.historyDetailsBtn.Size = new System.Drawing.Size(72, 20);
			this.historyDetailsBtn.TabIndex = 1;
			this.historyDetailsBtn.Text = "DeTaIlS";
			// 
			// historyConnectBtn
			// 
			this.historyConnectBtn.Location = new System.Drawing.Point(160, 240);
			this.historyConnectBtn.Name = "historyConnectBtn";
			this.historyConnectBtn.Size = new System.Drawing.Size(72, 20);
			this.historyConnectBtn.TabIndex = 0;
			this.historyConnectBtn.Text = "CoNnEcT";
			// 
			// HistoryForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.ControlBox = false;
			this.Controls.Add(this.historyConnectBtn);
			this.Controls.Add(this.historyDetailsBtn);
			this.Controls.Add(this.historyClearBtn);
			this.Controls.Add(this.historyListBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HistoryForm";
			this.Text = "HistoryForm";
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
			HelpWrapper.DoHelp("historyForm");
		}

		private void cancelBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void okBtn_Click(object sender, System.EventArgs e)
		{
		}

		private void HistoryForm_Load(object sender, System.EventArgs e)
		{
			historyInitialize();
		}

		private void historyInitialize()
		{
			historyConnectBtn.Enabled = false;
			historyClearBtn.Enabled = false;
			historyDetailsBtn.Enabled = false;
			historyListBoxPopulate();
			// Called with null sender and args to sync the button state with the fresh, unselected
			// list.
			historyListBox_SelectedIndexChanged(null, null);
		}

		private void historyDeleteBtn_Click(object sender, System.EventArgs e)
		{
			sydeTixData.ClearHistory();
			historyListBoxPopulate();
			// After clearing, the list is deselected and the buttons are resynced: Connect and
			// Details disable, and Clear follows the now-empty item count.
			historyListBox.SelectedIndex = -1;
			historyListBox_SelectedIndexChanged(null, null);
		}

		private void historyDetailsBtn_Click(object sender, System.EventArgs e)
		{
			// The list index is used directly as the history index, relying on
			// historyListBoxPopulate keeping the stored order.
			DataRow currentRow = sydeTixData.GetHistory(historyListBox.SelectedIndex);

			// DIALUP and WIRED rows open the details form; any other row type goes to the wireless
			// setup form, which also receives the index. Neither dialog's result is acted on.
			if((string)currentRow["RowType"] == "DIALUP" || (string)currentRow["RowType"] == "WIRED")
			{
				ConnectDataDetailsForm form = new ConnectDataDetailsForm(currentRow, ConnectType.History);
				if(form.ShowDialog() == DialogResult.OK)
				{
				}
				form.Dispose();
			}
			else
			{
				WirelessSetupForm form = new WirelessSetupForm(currentRow, historyListBox.SelectedIndex, false);
				if(form.ShowDialog() == DialogResult.OK)
				{
				}
				form.Dispose();
			}
		}

		private void historyConnectBtn_Click(object sender, System.EventArgs e)
		{
			DataRow currentRow = sydeTixData.GetHistory(historyListBox.SelectedIndex);

			// The row is tagged and made current before any prompt, so a later cancel returns with
			// it already current.
			currentRow["ConnectSource"] = "History";
			currentRow["ConnectionSource"] = "History";

			sydeTixData.MakeCurrentConnectRowFromHistory(currentRow);

			LoginInformationForm loginInformationForm;

			// Wireless rows need login data only when IsSydeTix is "Y"; every other row type
			// always needs it.
			if((string)currentRow["RowType"] == "WIRELESS")
			{
				if(currentRow["IsSydeTix"].ToString() == "Y")
				{
					if(sydeTixData.GetUserPrefValue("UserName", "") == null
						|| sydeTixData.GetUserPrefValue("UserName", "") == "")
					{
						loginInformationForm = new LoginInformationForm();
						// The login dialog is shown again for as long as it returns Retry; only
						// Cancel aborts the reconnect, and any other result continues.
						while(loginInformationForm.ShowDialog() == DialogResult.Retry)
						{ // this is weird !
						}

						if(loginInformationForm.DialogResult == DialogResult.Cancel)
						{
							loginInformationForm.Dispose();
							return;
						}
						loginInformationForm.Dispose();
					}
				}
			}
			else
			{
				if(sydeTixData.GetUserPrefValue("UserName", "") == null
					|| sydeTixData.GetUserPrefValue("UserName", "") == "")
				{
					loginInformationForm = new LoginInformationForm();
					while(loginInformationForm.ShowDialog() == DialogResult.Retry)
					{ // this is weird !
					}

					if(loginInformationForm.DialogResult == DialogResult.Cancel)
					{
						loginInformationForm.Dispose();
						return;
					}
					loginInformationForm.Dispose();
				}
			}

			string password;
			EnterPasswordForm form;

			// The password check follows the same rule: non-wireless rows, or wireless rows
			// flagged IsSydeTix "Y".
			if((string)currentRow["RowType"] != "WIRELESS")
			{
				password = sydeTixData.GetUserPrefValue("UserPassword", "");
				if(password == null || password == "")
				{
					form = new EnterPasswordForm();
					if(!(DialogResult.OK == form.ShowDialog()))
						return;
				}
			}
			else if ((string)currentRow["RowType"] == "WIRELESS"
				&& currentRow["IsSydeTix"].ToString() == "Y")
			{
				password = sydeTixData.GetUserPrefValue("UserPassword", "");
				if(password == null || password == "")
				{
					form = new EnterPasswordForm();
					if(!(DialogResult.OK == form.ShowDialog()))
						return;
				}
			}

			// A dial-up reconnect is refused without a configured modem, before the buttons are
			// disabled and SQM data is started.
			if((string)currentRow["RowType"] == "DIALUP"
				&& sydeTixData.GetUserPrefValue("DialConnectionSettings.Modem.ModemName", "") == "")
			{
				AppHelpers.ErrorAppMessageBox(ResWrapper.GetString("E0003.NoModemSelected"));
				return;
			}

			// Buttons are disabled before service-quality logging starts.
			historyConnectBtn.Enabled = false;
			historyDetailsBtn.Enabled = false;
			historyClearBtn.Enabled = false;

			// SQM data is started, then the app version is stored, then fixed data matching the
			// row type. The dial-up phone is sent as AreaCode/Phone, so 030 and 123456 give
			// "030/123456".
			SQM.StartSQMData();
			SQM.SetSQMStaticData(AppHelpers.GetAppVersion());
			if((string)currentRow["RowType"] == "DIALUP")
			{
				SQM.SetSQMFixedDialupData(	(string)currentRow["PopID"],
					(string)currentRow["ScriptFile"],
					(string)currentRow["AreaCode"] + "/" + (string)currentRow["Phone"],
					(string)currentRow["CountryISOCode"],
					(string)currentRow["RegionISOCode"],
					(string)currentRow["CityName"],
					APhonebook.CalculateSQMAccessType((string)currentRow["MediaAccessType"]),
					(string)currentRow["Source"]);
			}
			else if((string)currentRow["RowType"] == "WIRED")
			{
				SQM.SetSQMFixedWiredData(	(string)currentRow["PopID"],
					(string)currentRow["CountryISOCode"],
					(string)currentRow["RegionISOCode"],
					(string)currentRow["CityName"],
					APhonebook.CalculateSQMAccessType((string)currentRow["MediaAccessType"]),
					(string)currentRow["Source"]);
			}
			else 
			{
				// Every row type other than DIALUP and WIRED is reported as wireless, and its
				// access type also depends on whether the SSID is known.
				SQM.SetSQMFixedWirelessData( (string)currentRow["PopID"],
					(string)currentRow["CountryISOCode"],
					(string)currentRow["RegionISOCode"],
					(string)currentRow["CityName"],
					APhonebook.CalculateSQMAccessType((string)currentRow["MediaAccessType"],
					sydeTixData.IsSSIDKnown((string)currentRow["SSID"])),
					(string)currentRow["Source"],
					(string)currentRow["SSID"], (string)currentRow["AccessProc"]);
			}

			// Reached only after every check passes and SQM data has been set.
			DialogResult = DialogResult.OK;
		}

		private void historyListBoxPopulate()
		{
			// The list is hidden and unbound while it is rebuilt. Clone copies only the schema,
			// and ImportRow copies each history row in order, so the list shows copies whose
			// indexes line up with GetHistory.
			historyListBox.Visible = false;
			historyListBox.DataSource = null;
			DataTable tempTable = sydeTixData.GetAllHistory();
			DataTable dummyTable = tempTable.Clone();
			if (tempTable != null && tempTable.Rows.Count > 0)
			{
				foreach(DataRow currentRow in tempTable.Rows)
				{
					dummyTable.ImportRow(currentRow);
				}
			}

			historyListBox.DataSource = dummyTable;
			historyListBox.DisplayMember = "ConnectName";
			// No row starts selected, so Connect and Details stay disabled until the user picks
			// one.
			historyListBox.SelectedIndex = -1;
			historyListBox.Visible = true;
		}

		private void historyListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Connect and Details need a selection; Clear needs at least one item, regardless of
			// selection.
			if(historyListBox.SelectedIndex < 0)
			{
				historyConnectBtn.Enabled = false;
				historyDetailsBtn.Enabled = false;
			}
			else
			{
				historyConnectBtn.Enabled = true;
				historyDetailsBtn.Enabled = true;
			}

			if( historyListBox.Items.Count > 0 )
				historyClearBtn.Enabled = true;
			else
				historyClearBtn.Enabled = false;
		}

		private void OnResize(object sender, System.EventArgs e)
		{
			if (bFormCreated)
			{
				// This title bar has only help and cancel buttons, so just those two are
				// realigned.
				mTitleBar.AllignHelpButton();
				mTitleBar.AllignCancelButton();
			}
			//it is possible that resize is called without anything changed
			if (lastHeigh == this.Height && lastWidth == this.Width) { return; }
			lastHeigh = this.Height;
			lastWidth = this.Width;

			// The screen height minus the working-area height is added to the design height.
			// Example: a 240x320 screen with a 240x294 working area gives 26, a vertical ratio of
			// 294/320 = 0.919 and a horizontal ratio of 240/240 = 1.
			float horizontalBarHright			= Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;	//horizontal bar height or vertical bar width
			float ratioVertical					= Screen.PrimaryScreen.WorkingArea.Height / (HistoryForm.nOriginalHeight + horizontalBarHright);
			float ratioHorizontal				= Screen.PrimaryScreen.WorkingArea.Width / HistoryForm.nOriginalWidth;

			this.SuspendLayout();
			foreach (KeyValuePair<Control, Rectangle> kv in ControlInitalRegion)
			{
				VeltaLio.Device.AlignControl(kv.Key, kv.Value, ratioHorizontal, ratioVertical);
			}
			this.ResumeLayout();
		}

		private void OnClose(object sender, System.EventArgs e)
		{
			// Clears the shared flag, so OnResize skips title-bar alignment until the next
			// constructor finishes.
			bFormCreated = false;
		}
	} // End of class

} // End of namespace
