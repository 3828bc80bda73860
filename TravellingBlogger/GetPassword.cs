/*
 * A modal Windows CE dialog that asks for a password, with the user name filled in by the caller
 * through Username. The OK and Cancel menu items set DialogResult and close the form, and the
 * caller reads Password when the result is OK. DoSize keeps the scrolling panel filling the client
 * area and shortens it while the soft input panel is shown. It runs on every resize and whenever
 * the input panel is toggled.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TravellingBlogger
{
	public class GetPassword : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel ctlContainer;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtUsername;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;
		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.MenuItem mnuOK;
		private System.Windows.Forms.MenuItem mnuCancel;

		public GetPassword()
		{
			this.InitializeComponent();
			this.txtPassword.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.lblCaption = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.ctlMainMenu = new System.Windows.Forms.MainMenu();
			
			this.mnuOK = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.ctlContainer.SuspendLayout();
			this.SuspendLayout();
			
			// Panel
			this.ctlContainer.AutoScroll = true;
			this.ctlContainer.Controls.Add(this.lblCaption);
			this.ctlContainer.Controls.Add(this.lblPassword);
			this.ctlContainer.Controls.Add(this.lblUsername);
			this.ctlContainer.Controls.Add(this.txtPassword);
			this.ctlContainer.Controls.Add(this.txtUsername);
			this.ctlContainer.Location = new System.Drawing.Point(4, 4);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(233, 287);

			// Label
			this.lblCaption.Location = new System.Drawing.Point(33, 10);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(175, 20);
			this.lblCaption.Text = "Please enter your password";

			// Label
			this.lblPassword.Location = new System.Drawing.Point(33, 69);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(69, 20);
			this.lblPassword.Text = "Password";

			// Label
			this.lblUsername.Location = new System.Drawing.Point(33, 41);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(69, 20);
			this.lblUsername.Text = "User name";

			// Textbox
			this.txtPassword.Location = new System.Drawing.Point(108, 68);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(100, 21);
			this.txtPassword.TabIndex = 8;

			//Textbox
			this.txtUsername.Location = new System.Drawing.Point(108, 41);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(100, 21);
			this.txtUsername.TabIndex = 6;
			
			// Input Panel
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			
			// Main menu					
			this.ctlMainMenu.MenuItems.Add(this.mnuOK);
			this.ctlMainMenu.MenuItems.Add(this.mnuCancel);

			this.mnuOK.Text = "OK";
			this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			
			// Form
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.MinimizeBox = false;
			this.Name = "GetPassword";
			this.Text = "TBlogger";
			this.TopMost = true;
			this.ctlContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			this.DoSize();
		}

		private void ctlInputPanel_EnabledChanged(object sender, EventArgs e)
		{
			this.DoSize();
		}

		private void DoSize()
		{
			try
			{
				this.ctlContainer.Top = 0;
				this.ctlContainer.Left = 0;
				this.ctlContainer.Width = this.ClientSize.Width;
				if (this.ctlInputPanel.Enabled)
				{
					// For example, a client height of 268 with an 80-pixel input panel leaves 188
					// for the container, so the fields stay visible above the keyboard.
					this.ctlContainer.Height = this.ClientSize.Height - this.ctlInputPanel.Bounds.Height;
				}
				else
				{
					this.ctlContainer.Height = this.ClientSize.Height;
				}
			}
			catch (ObjectDisposedException)
			{
				// not too worried here as it indicates the control has already been disposed of which will happen as we leave the window
			}
		}

		private void mnuOK_Click(object sender, EventArgs e)
		{
			// ShowDialog returns the value set here, and Synchronise copies Password into the
			// config only on OK.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		public string Username
		{
			get { return txtUsername.Text; }
			set { txtUsername.Text = value; }
		}

		public string Password
		{
			get { return txtPassword.Text; }
			set { txtPassword.Text = value; }
		}
	}
}
