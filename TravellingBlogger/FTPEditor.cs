/*
 * Edits one FTPConfiguration in a form. Assigning Config copies its fields into the text boxes,
 * up-down controls and check boxes, and closing the form copies them back and saves them to the
 * registry. Closing runs through FTPEditor_Closing, which checks that name, host and user name are
 * filled, saves, and cancels the close if either step fails. The Cancel and Delete menus set
 * _ignoreSave before closing so that saving is skipped; Delete first removes the stored settings.
 * The field panel is resized to leave room for the soft input panel.
 */
using System;
using System.Windows.Forms;

using TravellingBlogger.API;

namespace TravellingBlogger
{
	/// <summary>
	/// Summary description for FTPEditor.
	/// </summary>
	public class FTPEditor : System.Windows.Forms.Form
	{
		private TravellingBlogger.API.FTPConfiguration _config;
		/// <summary>
		/// Set when a close must not save: after Cancel, after a successful Delete, and once the
		/// save inside Closing has run. It is never cleared, so every later close skips saving.
		/// </summary>
		private bool _ignoreSave = false;

		#region Constructors

		public FTPEditor() 
		{
			InitializeComponent();
		}

		#endregion

		#region Overrides

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			DoSize();
		}

		#endregion

		#region Handlers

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
			try
			{
				this.ctlContainer.Top = 0;
				this.ctlContainer.Left = 0;
				this.ctlContainer.Width = this.ClientSize.Width;

				if (this.ctlInputPanel.Enabled)
				{
					// For example, a 268-pixel client height and an 80-pixel input panel leave 188
					// pixels, and the panel's AutoScroll lets the hidden fields be scrolled into
					// view.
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
		public TravellingBlogger.API.FTPConfiguration Config
		{
			get { return this._config; }
			set 
			{
				// Values load at once, so the value must not be null, and its Port and Timeout
				// must lie within the designer ranges of the up-down controls: 1 to 65535 and 0 to
				// 10000.
				this._config = value;
				LoadValues();
			}
		}

		/// <summary>
		/// Loads values from configuration object
		/// </summary>
		private void LoadValues()
		{
			this.txtName.Text = this._config.Name;
			this.txtRemoteHost.Text = this._config.RemoteHost;
			this.txtUsername.Text = this._config.UserName;
			this.txtPassword.Text = this._config.Password;
			this.txtStartDirectory.Text = this._config.StartDirectory;
			this.udTimeout.Value = this._config.Timeout;
			this.chkPassiveMode.Checked = this._config.Passive;
			this.chkSavePassword.Checked = this._config.SavePassword;
			this.udPort.Value = this._config.Port;
		}

		private void ShowError(string message)
		{
			MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Validates input
		/// </summary>
		/// <returns>True if input is valid, otherwise false</returns>
		private bool Validate()
		{
			bool retVal = true;

			// Checks stop at the first empty field, in the order name, host, user name, so only
			// one message is shown. Whitespace-only text counts as empty. Password, start
			// directory and the numbers are not checked.
			if (this.txtName.Text.Trim() == string.Empty)
			{
				this.ShowError("Name is a required field.");
				retVal = false;
			}
			else if (this.txtRemoteHost.Text.Trim() == string.Empty)
			{
				this.ShowError("Remote host is a required field and must be a valid URI.");
				retVal = false;
			}
			else if (this.txtUsername.Text.Trim() == string.Empty)
			{
				this.ShowError ("User name is a required field.");
				retVal = false;
			}
			
			return retVal;
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Saved values to configuration object
		/// </summary>
		private void SaveValues()
		{
			this._config.Name = this.txtName.Text;
			this.txtRemoteHost.Text = this.txtRemoteHost.Text.Replace("ftp://", string.Empty);
			this._config.RemoteHost = this.txtRemoteHost.Text;
			this._config.UserName = this.txtUsername.Text;
			this._config.Password = this.txtPassword.Text;
			this._config.StartDirectory = this.txtStartDirectory.Text;
			// The up-down values are decimals cast to int, and their designer ranges keep them
			// within int.
			this._config.Timeout = (int) this.udTimeout.Value;
			this._config.Passive = this.chkPassiveMode.Checked;
			this._config.SavePassword = this.chkSavePassword.Checked;
			this._config.Port = (int) this.udPort.Value;
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Delete settings?", "Delete", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)  == DialogResult.Yes)
			{
				try
				{
					// The flag is set only after Delete succeeds, so Closing does not write the
					// deleted settings back. If Delete throws, the form stays open and shows the
					// error.
					this._config.Delete();
					this._ignoreSave = true;
					this.Close();

				}
				catch (Exception ex)
				{
					this.ShowError("Could not delete settings:" + Utilities.FormatMessage(ex));
				}
			}

		}

		private void FTPEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this._ignoreSave)
			{
				return;
			}

			// A failed check or save sets e.Cancel, so the form stays open with the entered values
			// for correction.
			if (this.Validate())
			{
				try
				{
					this.SaveValues();
					this._config.SaveToRegistry();
					// Close is called again from inside Closing, after the settings are saved;
					// the flag keeps it from validating and saving a second time.
					this._ignoreSave = true;
					this.Close();
				}
				catch (Exception ex)
				{
					e.Cancel = true;
					this.ShowError("Could not save settings:" + Utilities.FormatMessage(ex));
				}
			}
			else
			{
				e.Cancel = true;
			}
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			//set this to avoid saving
			this._ignoreSave = true;
			this.Close();
		}

		#endregion

		#region Designer code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuCancel;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;
		private System.Windows.Forms.Panel ctlContainer;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.NumericUpDown udPort;
		private System.Windows.Forms.Label lblTimeout;
		private System.Windows.Forms.Label lblStartDirectory;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.Label lblHost;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.CheckBox chkPassiveMode;
		private System.Windows.Forms.CheckBox chkSavePassword;
		private System.Windows.Forms.NumericUpDown udTimeout;
		private System.Windows.Forms.TextBox txtStartDirectory;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUsername;
		private System.Windows.Forms.TextBox txtRemoteHost;
		private System.Windows.Forms.TextBox txtName;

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
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.lblPort = new System.Windows.Forms.Label();
			this.udPort = new System.Windows.Forms.NumericUpDown();
			this.lblTimeout = new System.Windows.Forms.Label();
			this.lblStartDirectory = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblHost = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.chkPassiveMode = new System.Windows.Forms.CheckBox();
			this.chkSavePassword = new System.Windows.Forms.CheckBox();
			this.udTimeout = new System.Windows.Forms.NumericUpDown();
			this.txtStartDirectory = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.txtRemoteHost = new System.Windows.Forms.TextBox();
			this.txtName = new System.Windows.Forms.TextBox();
			this.ctlContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuDelete);
			this.ctlMainMenu.MenuItems.Add(this.mnuCancel);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// ctlInputPanel
			// 
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			// 
			// ctlContainer
			// 
			this.ctlContainer.AutoScroll = true;
			this.ctlContainer.Controls.Add(this.lblPort);
			this.ctlContainer.Controls.Add(this.udPort);
			this.ctlContainer.Controls.Add(this.lblTimeout);
			this.ctlContainer.Controls.Add(this.lblStartDirectory);
			this.ctlContainer.Controls.Add(this.lblPassword);
			this.ctlContainer.Controls.Add(this.lblUsername);
			this.ctlContainer.Controls.Add(this.lblHost);
			this.ctlContainer.Controls.Add(this.lblName);
			this.ctlContainer.Controls.Add(this.chkPassiveMode);
			this.ctlContainer.Controls.Add(this.chkSavePassword);
			this.ctlContainer.Controls.Add(this.udTimeout);
			this.ctlContainer.Controls.Add(this.txtStartDirectory);
			this.ctlContainer.Controls.Add(this.txtPassword);
			this.ctlContainer.Controls.Add(this.txtUsername);
			this.ctlContainer.Controls.Add(this.txtRemoteHost);
			this.ctlContainer.Controls.Add(this.txtName);
			this.ctlContainer.Location = new System.Drawing.Point(3, 3);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(234, 262);
			// 
			// lblPort
			// 
			this.lblPort.Location = new System.Drawing.Point(10, 65);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(86, 20);
			this.lblPort.Text = "Remote port";
			// 
			// udPort
			// 
			this.udPort.Location = new System.Drawing.Point(102, 65);
			this.udPort.Maximum = new System.Decimal(new int[] {
																   65535,
																   0,
																   0,
																   0});
			this.udPort.Minimum = new System.Decimal(new int[] {
																   1,
																   0,
																   0,
																   0});
			this.udPort.Name = "udPort";
			this.udPort.Size = new System.Drawing.Size(123, 22);
			this.udPort.TabIndex = 12;
			this.udPort.Value = new System.Decimal(new int[] {
																 100,
																 0,
																 0,
																 0});
			// 
			// lblTimeout
			// 
			this.lblTimeout.Location = new System.Drawing.Point(10, 176);
			this.lblTimeout.Name = "lblTimeout";
			this.lblTimeout.Size = new System.Drawing.Size(91, 20);
			this.lblTimeout.Text = "Timeout";
			// 
			// lblStartDirectory
			// 
			this.lblStartDirectory.Location = new System.Drawing.Point(10, 147);
			this.lblStartDirectory.Name = "lblStartDirectory";
			this.lblStartDirectory.Size = new System.Drawing.Size(91, 20);
			this.lblStartDirectory.Text = "Start directory";
			// 
			// lblPassword
			// 
			this.lblPassword.Location = new System.Drawing.Point(10, 120);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(86, 20);
			this.lblPassword.Text = "Password";
			// 
			// lblUsername
			// 
			this.lblUsername.Location = new System.Drawing.Point(10, 93);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(86, 20);
			this.lblUsername.Text = "User name";
			// 
			// lblHost
			// 
			this.lblHost.Location = new System.Drawing.Point(10, 38);
			this.lblHost.Name = "lblHost";
			this.lblHost.Size = new System.Drawing.Size(86, 20);
			this.lblHost.Text = "Remote host";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(9, 11);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(87, 20);
			this.lblName.Text = "Name";
			// 
			// chkPassiveMode
			// 
			this.chkPassiveMode.Location = new System.Drawing.Point(102, 231);
			this.chkPassiveMode.Name = "chkPassiveMode";
			this.chkPassiveMode.Size = new System.Drawing.Size(123, 20);
			this.chkPassiveMode.TabIndex = 23;
			this.chkPassiveMode.Text = "Use passive FTP";
			// 
			// chkSavePassword
			// 
			this.chkSavePassword.Location = new System.Drawing.Point(102, 204);
			this.chkSavePassword.Name = "chkSavePassword";
			this.chkSavePassword.Size = new System.Drawing.Size(123, 20);
			this.chkSavePassword.TabIndex = 22;
			this.chkSavePassword.Text = "Save password";
			// 
			// udTimeout
			// 
			this.udTimeout.Location = new System.Drawing.Point(102, 175);
			this.udTimeout.Maximum = new System.Decimal(new int[] {
																	  10000,
																	  0,
																	  0,
																	  0});
			this.udTimeout.Name = "udTimeout";
			this.udTimeout.Size = new System.Drawing.Size(123, 22);
			this.udTimeout.TabIndex = 20;
			this.udTimeout.Value = new System.Decimal(new int[] {
																	100,
																	0,
																	0,
																	0});
			// 
			// txtStartDirectory
			// 
			this.txtStartDirectory.Location = new System.Drawing.Point(102, 147);
			this.txtStartDirectory.Name = "txtStartDirectory";
			this.txtStartDirectory.Size = new System.Drawing.Size(123, 21);
			this.txtStartDirectory.TabIndex = 17;
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(102, 120);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(123, 21);
			this.txtPassword.TabIndex = 15;
			// 
			// txtUsername
			// 
			this.txtUsername.Location = new System.Drawing.Point(102, 93);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(123, 21);
			this.txtUsername.TabIndex = 13;
			// 
			// txtRemoteHost
			// 
			this.txtRemoteHost.Location = new System.Drawing.Point(102, 38);
			this.txtRemoteHost.Name = "txtRemoteHost";
			this.txtRemoteHost.Size = new System.Drawing.Size(123, 21);
			this.txtRemoteHost.TabIndex = 11;
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(102, 11);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(123, 21);
			this.txtName.TabIndex = 9;
			// 
			// FTPEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.MinimizeBox = false;
			this.Name = "FTPEditor";
			this.Text = "TBlogger";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FTPEditor_Closing);
			this.ctlContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
