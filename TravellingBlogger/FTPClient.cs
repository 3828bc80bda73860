/*
 * Hosts an FTP browsing control and connects it to one stored FTPConfiguration. Assigning Config
 * logs the display off and builds a new Ftp component from the configuration's host, credentials,
 * port, passive flag and timeout. It asks for a password when none is saved, then hands the
 * component to the display, moves to the start directory and lists the files. The menus pass
 * refresh, interrupt, make-directory and upload commands to the display, feedback is shown only
 * while the form is active, and the content panel is resized to leave room for the soft input
 * panel.
 */
using System;
using System.Windows.Forms;

using nsoftware.IPWorks;

using TravellingBlogger.API;

namespace TravellingBlogger
{
	/// <summary>
	/// Summary description for FTPClient.
	/// </summary>
	public class FTPClient : System.Windows.Forms.Form
	{
		private TravellingBlogger.API.FTPConfiguration _config;

		#region Constructors

		public FTPClient() 
		{
			InitializeComponent();

			this.ctlFTPDisplay.LocalFolderChanged += new EventHandler(ctlFTPDisplay_LocalFolderChanged);
		}

		#endregion

		#region Handlers

		private void ctlFTPDisplay_LocalFolderChanged(object sender, System.EventArgs e)
		{
			// Upload whole folder is enabled only while the display has a non-empty local folder.
			this.mnuUploadAll.Enabled = this.ctlFTPDisplay.LocalFolder != string.Empty;
		}

		#endregion

		#region Menu handlers

		private void mnuUploadAll_Click(object sender, System.EventArgs e)
		{
			// Only Yes starts the upload; No and Cancel both leave the files alone.
			if (MessageBox.Show("Upload all local files?", "Upload", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)  == DialogResult.Yes)
			{
				this.ctlFTPDisplay.UploadAll();
			}
		}

		private void mnuMakeDirectory_Click(object sender, EventArgs e)
		{
			this.ctlFTPDisplay.MakeDirectory();
		}

		private void mnuRefresh_Click(object sender, System.EventArgs e)
		{
			this.ctlFTPDisplay.Reset();
		}

		#endregion

		#region Overrides

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
			this.ctlFTPDisplay.ShowFeedback = true;
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate (e);
			this.ctlFTPDisplay.ShowFeedback = false;
			// The cursor is forced back to the default so it does not stay changed once the form
			// loses focus.
			Cursor.Current = Cursors.Default;
		}

		#endregion

		#region Handlers

		private void mnuInterrupt_Click(object sender, System.EventArgs e)
		{
			this.ctlFTPDisplay.Interrupt();
			// The cursor is reset after the interrupt, the same way as on deactivation.
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// The window is kept and shown again, so closing it by hand only hides it.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Closes for any other reason go ahead as normal.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			DoSize();
		}

		private void ctlInputPanel_EnabledChanged(object sender, System.EventArgs e)
		{
			DoSize();
		}

		#endregion

		#region Misc.

		/// <summary>
		/// Sizes container based on whether input panel is visible
		/// </summary>
		private void DoSize()
		{
			// Resize and input panel events can arrive after the controls are disposed, and the
			// exception is ignored then.
			try
			{
				this.ctlContainer.Top = 0;
				this.ctlContainer.Left = 0;
				this.ctlContainer.Width = this.ClientSize.Width;

				if (this.ctlInputPanel.Enabled)
				{
					// For example, a 268-pixel client height and an 80-pixel input panel give the
					// container 188 pixels, so the panel does not cover it.
					this.ctlContainer.Height = this.ClientSize.Height - ctlInputPanel.Bounds.Height;
				}
				else
				{
					this.ctlContainer.Height = this.ClientSize.Height;
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets blog configuration
		/// </summary>
		public FTPConfiguration Config
		{
			get {return this._config;}
			set
			{
				// Null clears the configuration without logging off or touching the display.
				if (value == null)
				{
					this._config = null;
					return;
				}

				// An equal Id with an existing connection returns early, so assigning the current
				// blog again neither reconnects nor asks for the password again.
				if (this._config != null && 
					this._config.Id == value.Id &&
					this.ctlFTPDisplay.Ftp != null)
				{
					//this is same blog, do nothing
					return;
				}

				nsoftware.IPWorks.Ftp newFtp = new nsoftware.IPWorks.Ftp(Utilities.IP_LIC);

				// The old session is logged off before the new settings are stored, even if the
				// password prompt is cancelled later.
				this.ctlFTPDisplay.Logoff();

				this._config = value;
				newFtp.RemoteHost = this._config.RemoteHost;
				newFtp.User = this._config.UserName;
				newFtp.Password = this._config.Password;
				newFtp.RemotePort = this._config.Port;
				newFtp.Passive = this._config.Passive;
				newFtp.Timeout = this._config.Timeout;

				// When the password is not saved, the typed password replaces the stored one.
				// Cancelling closes the form and returns before the display gets the new
				// component, while _config already holds the new value.
				if (!this._config.SavePassword)
				{
					GetPassword getPassword = new GetPassword();
					getPassword.Username = this._config.UserName;
					if (getPassword.ShowDialog() == DialogResult.OK)
					{
						newFtp.Password = getPassword.Password;
					}
					else
					{
						this.Close();
						return;
					}
				}

				this.ctlFTPDisplay.Ftp = newFtp;

				// A blank or whitespace-only start directory is skipped, so the display keeps its
				// current path.
				if (this._config.StartDirectory.Trim() != string.Empty)
				{
					this.ctlFTPDisplay.SetPath(this._config.StartDirectory);
				}

				this.ctlFTPDisplay.RefreshFileList();
			}
		}

		#endregion

		#region Designer code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.MenuItem mnuFTP;
		private System.Windows.Forms.MenuItem mnuMakeDirectory;
		private System.Windows.Forms.MenuItem mnuUploadAll;
		private System.Windows.Forms.MenuItem mnuRefresh;
		private System.Windows.Forms.MenuItem mnuInterrupt;
		private System.Windows.Forms.Panel ctlContainer;
		private TravellingBlogger.Controls.FTPDisplay ctlFTPDisplay;
		private System.Windows.Forms.MenuItem mnuFile;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;



		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.ctlMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuFTP = new System.Windows.Forms.MenuItem();
			this.mnuRefresh = new System.Windows.Forms.MenuItem();
			this.mnuInterrupt = new System.Windows.Forms.MenuItem();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuMakeDirectory = new System.Windows.Forms.MenuItem();
			this.mnuUploadAll = new System.Windows.Forms.MenuItem();
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.ctlFTPDisplay = new TravellingBlogger.Controls.FTPDisplay();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.ctlContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuFTP);
			this.ctlMainMenu.MenuItems.Add(this.mnuFile);
			// 
			// mnuFTP
			// 
			this.mnuFTP.MenuItems.Add(this.mnuRefresh);
			this.mnuFTP.MenuItems.Add(this.mnuInterrupt);
			this.mnuFTP.Text = "Menu";
			// 
			// mnuRefresh
			// 
			this.mnuRefresh.Text = "Refresh";
			this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
			// 
			// mnuInterrupt
			// 
			this.mnuInterrupt.Text = "Interrupt";
			this.mnuInterrupt.Click += new System.EventHandler(this.mnuInterrupt_Click);
			// 
			// mnuFile
			// 
			this.mnuFile.MenuItems.Add(this.mnuMakeDirectory);
			this.mnuFile.MenuItems.Add(this.mnuUploadAll);
			this.mnuFile.Text = "File";
			// 
			// mnuMakeDirectory
			// 
			this.mnuMakeDirectory.Text = "Make directory";
			this.mnuMakeDirectory.Click += new System.EventHandler(this.mnuMakeDirectory_Click);
			// 
			// mnuUploadAll
			// 
			this.mnuUploadAll.Text = "Upload whole folder";
			this.mnuUploadAll.Click += new System.EventHandler(this.mnuUploadAll_Click);
			// 
			// ctlContainer
			// 
			this.ctlContainer.AutoScroll = true;
			this.ctlContainer.Controls.Add(this.ctlFTPDisplay);
			this.ctlContainer.Location = new System.Drawing.Point(4, 0);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(233, 265);
			// 
			// ctlFTPDisplay
			// 
			this.ctlFTPDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlFTPDisplay.Location = new System.Drawing.Point(0, 0);
			this.ctlFTPDisplay.Name = "ctlFTPDisplay";
			this.ctlFTPDisplay.Size = new System.Drawing.Size(233, 265);
			this.ctlFTPDisplay.TabIndex = 1;
			// 
			// ctlInputPanel
			// 
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			// 
			// FTPClient
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.Name = "FTPClient";
			this.Text = "TBlogger";
			this.ctlContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
